// Stand-in for Unity UI Extensions' HorizontalScrollSnap: pages, the current page and its page-change event, plain.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
	public class HorizontalScrollSnap : MonoBehaviour
	{
		/// <summary>
		/// Set by hand here; the asset counts its pages from the content's children.
		/// </summary>
		public int _screens = 1;
		public UnityEvent<int> OnSelectionPageChangedEvent = new UnityEvent<int>();
		int page;

		public int CurrentPage { get { return page; } set { ChangePage(value); } }

		public void ChangePage(int index)
		{
			page = Mathf.Clamp(index, 0, _screens - 1);
			OnSelectionPageChangedEvent.Invoke(page);
		}
	}
}
