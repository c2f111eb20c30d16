// Stands in for UnityEngine.UI's Selectable, Button, Toggle, Slider and InputField: plain controls that keep their values; the start and the tests raise a button's onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	// The game wires no handler to a toggle or slider in code, so they raise no event.
	public class Toggle : Selectable
	{
		public bool isOn { get; set; }

		public void SetIsOnWithoutNotify(bool _value)
		{
			isOn = _value;
		}
	}

	public class Slider : Selectable
	{
		public float value { get; set; }

		public void SetValueWithoutNotify(float _value)
		{
			value = _value;
		}
	}

	public class InputField : Selectable
	{
		private string m_text = string.Empty;

		public string text
		{
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}
	}
}
