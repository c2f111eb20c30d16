using System.Collections.Generic;

namespace TorvaTec.Story
{
	/// <summary>
	/// A story dialog: the lines shown one after another once its trigger holds in its state. The
	/// intro is the dialog with the id StoryManager.INTRO_ID, each line a page.
	/// </summary>
	public class DialogData
	{
		public string Id { get; private set; }

		/// <summary>
		/// An FSM state name, e.g. PLANET_SELECTION.
		/// </summary>
		public string State { get; private set; }

		/// <summary>
		/// Stars: the dialog is due once the stars earned reach TriggerValue.
		/// </summary>
		public string Trigger { get; private set; }

		public int TriggerValue { get; private set; }

		public List<DialogLine> Lines { get; private set; }

		public DialogData(string _id, string _state, string _trigger, int _triggerValue)
		{
			Id = _id;
			State = _state;
			Trigger = _trigger;
			TriggerValue = _triggerValue;
			Lines = new List<DialogLine>();
		}
	}

	public class DialogLine
	{
		public string Speaker;

		/// <summary>
		/// Sprite name of the speaker's portrait, or the intro page's image.
		/// </summary>
		public string Portrait;

		/// <summary>
		/// Localization key of the line.
		/// </summary>
		public string Text;
	}
}
