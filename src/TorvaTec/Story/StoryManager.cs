using System.Collections.Generic;
using GarneRa.utility;
using UnityEngine;

namespace TorvaTec.Story
{
	/// <summary>
	/// Holds the intro and the story dialogs of Data/StoryData and tells which dialog is due. A
	/// dialog shows once: it is saved as triggered in the player's persistent data.
	/// </summary>
	public class StoryManager : MonoBehaviour
	{
		public const string INTRO_ID = "Intro";

		/// <summary>
		/// Column indexes of a row; rows with the same id are the lines of one dialog, in order.
		/// </summary>
		private const int DATA_ID = 0;
		private const int DATA_STATE = 1;
		private const int DATA_TRIGGER = 2;
		private const int DATA_TRIGGER_VALUE = 3;
		private const int DATA_SPEAKER = 4;
		private const int DATA_PORTRAIT = 5;
		private const int DATA_TEXT = 6;

		private static StoryManager m_instance;

		private List<DialogData> m_dialogs;

		public static StoryManager Instance
		{
			get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<StoryManager>()); }
		}

		public DialogData IntroData { get; private set; }

		/// <summary>
		/// Reloads the intro and every dialog from the data file.
		/// </summary>
		public void Reset()
		{
			m_dialogs = new List<DialogData>();
			IntroData = null;
			Utils.LoadData("Data/StoryData", (string[] _row) =>
			{
				string id = _row[DATA_ID].Trim();
				DialogData dialog = id == INTRO_ID ? IntroData : m_dialogs.Find(_dialog => _dialog.Id == id);
				if (dialog == null)
				{
					dialog = new DialogData(id, _row[DATA_STATE].Trim(), _row[DATA_TRIGGER].Trim(), int.Parse(_row[DATA_TRIGGER_VALUE].Trim()));
					if (id == INTRO_ID)
					{
						IntroData = dialog;
					}
					else
					{
						m_dialogs.Add(dialog);
					}
				}
				dialog.Lines.Add(new DialogLine
				{
					Speaker = _row[DATA_SPEAKER].Trim(),
					Portrait = _row[DATA_PORTRAIT].Trim(),
					Text = _row[DATA_TEXT].Trim()
				});
			});
		}

		/// <summary>
		/// Drops the dialogs the loaded save has already shown.
		/// </summary>
		public void RemoveSavedTriggeredDialogs()
		{
			HashSet<string> triggered = Game.Instance.Player.PersistentData.TriggeredDialogs;
			m_dialogs.RemoveAll(_dialog => triggered.Contains(_dialog.Id));
		}

		/// <summary>
		/// Returns the first dialog of the current state whose trigger holds, marked as triggered so
		/// it never shows again, or null when none is due.
		/// </summary>
		public DialogData CheckDialogTriggers()
		{
			if (m_dialogs == null)
			{
				return null;
			}

			string stateName = Game.Instance.GameFsm.GetStateName();
			PersistentPlayerData playerData = Game.Instance.Player.PersistentData;
			foreach (DialogData dialog in m_dialogs)
			{
				if (dialog.State != stateName)
				{
					continue;
				}

				bool trigger = false;
				switch (dialog.Trigger)
				{
					case "Stars": trigger = (int)playerData.NumStarsEarned >= dialog.TriggerValue; break;
				}
				if (!trigger)
				{
					continue;
				}

				m_dialogs.Remove(dialog);
				playerData.AddTriggeredDialog(dialog.Id);
				return dialog;
			}
			return null;
		}
	}
}
