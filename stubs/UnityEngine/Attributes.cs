// Stand-in for Unity's inspector and script attributes (SerializeField, HideInInspector, Range, Header, Tooltip ...).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }

	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;
		public RangeAttribute(float _min, float _max) { min = _min; max = _max; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string _header) { header = _header; }
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string _tooltip) { tooltip = _tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;
		public SpaceAttribute() { height = 8f; }
		public SpaceAttribute(float _height) { height = _height; }
	}

	public class TextAreaAttribute : PropertyAttribute
	{
		public TextAreaAttribute() { }
		public TextAreaAttribute(int _minLines, int _maxLines) { }
	}

	public class MultilineAttribute : PropertyAttribute
	{
		public MultilineAttribute() { }
		public MultilineAttribute(int _lines) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;
		public RequireComponent(Type _type) { m_Type0 = _type; }
		public RequireComponent(Type _type, Type _type2) { m_Type0 = _type; m_Type1 = _type2; }
		public RequireComponent(Type _type, Type _type2, Type _type3) { m_Type0 = _type; m_Type1 = _type2; m_Type2 = _type3; }
	}

	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string _menuName) { }
		public AddComponentMenu(string _menuName, int _order) { }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string _itemName) { }
	}
}
