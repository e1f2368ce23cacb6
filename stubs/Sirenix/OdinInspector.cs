// Stand-in for Odin Inspector (Sirenix): editor attributes only, and the serialized base classes.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
	public enum InfoMessageType { None, Info, Warning, Error }

	public class ButtonAttribute : Attribute { }
	public class ReadOnlyAttribute : Attribute { }
	public class ShowInInspectorAttribute : Attribute { }
	public class DisplayAsStringAttribute : Attribute { }
	public class BoxGroupAttribute : Attribute { public BoxGroupAttribute(string group) { } }
	public class GUIColorAttribute : Attribute { public GUIColorAttribute(float r, float g, float b) { } }
	public class CustomValueDrawerAttribute : Attribute { public CustomValueDrawerAttribute(string method) { } }
	public class PropertySpaceAttribute : Attribute
	{
		public float SpaceBefore;
		public PropertySpaceAttribute() { }
		public PropertySpaceAttribute(float spaceBefore) { }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class InfoBoxAttribute : Attribute { public InfoBoxAttribute(string message, InfoMessageType type, string visibleIf) { } }

	public class SerializedMonoBehaviour : MonoBehaviour { }

	public class SerializedScriptableObject : ScriptableObject { }
}

namespace Sirenix.Serialization { }

namespace Sirenix.Utilities { }
