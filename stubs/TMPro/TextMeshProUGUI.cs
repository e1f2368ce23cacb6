// Stand-in for TextMesh Pro's UI text (TMPro.TextMeshProUGUI): a text and a colour.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : Graphic
	{
		public string text = string.Empty;
	}
}
