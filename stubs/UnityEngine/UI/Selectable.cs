// Stands in for UnityEngine.UI's Selectable, Button, Toggle, Slider and InputField: plain controls whose events the start and the tests can raise.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable()
		{
			if (!interactable)
			{
				return false;
			}
			for (Transform parent = transform; parent != null; parent = parent.parent)
			{
				foreach (CanvasGroup group in parent.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		private bool m_isOn;

		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn != value)
				{
					m_isOn = value;
					onValueChanged.Invoke(m_isOn);
				}
			}
		}

		public void SetIsOnWithoutNotify(bool _value)
		{
			m_isOn = _value;
		}
	}

	public class Slider : Selectable
	{
		private float m_value;
		private float m_minValue;
		private float m_maxValue = 1f;

		public class SliderEvent : UnityEvent<float>
		{
		}

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue
		{
			get { return m_minValue; }
			set { m_minValue = value; this.value = m_value; }
		}

		public float maxValue
		{
			get { return m_maxValue; }
			set { m_maxValue = value; this.value = m_value; }
		}

		public float value
		{
			get { return m_value; }
			set
			{
				float clamped = Mathf.Clamp(value, m_minValue, m_maxValue);
				if (m_value != clamped)
				{
					m_value = clamped;
					onValueChanged.Invoke(m_value);
				}
			}
		}

		public void SetValueWithoutNotify(float _value)
		{
			m_value = Mathf.Clamp(_value, m_minValue, m_maxValue);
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
