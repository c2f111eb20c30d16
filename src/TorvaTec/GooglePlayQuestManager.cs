/*
 * Links progress on ten prime planets to Google Play Games events and quests. Start builds
 * PrimeEvent from parallel arrays, and quests are tied to events when a quest name contains the
 * planet's name. LoadEventsAndQuests, after sign-in, fills EventList and QuestList. Until then, or
 * while no matching quest is accepted, IncrementEvent stores progress in the player's persistent
 * data. Loading accepted quests pushes that stored progress to the service and removes it.
 * Claiming a milestone reads its reward data and may credit soft currency.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GooglePlayGames.BasicApi.Quests;
using UnityEngine;

namespace TorvaTec
{
	public class GooglePlayQuestManager : MonoBehaviour
	{
		private static GooglePlayQuestManager m_instance;

		/// <summary>
		/// The three arrays are parallel by index: planet 16 pairs with EventIds[1] and "Xena".
		/// </summary>
		public static int[] PrimePlanetIds = new int[10] { 11, 16, 20, 23, 27, 31, 36, 41, 46, 50 };

		public static string[] EventIds = new string[10]
		{
			"YOUR_EVENT_ID_1", "YOUR_EVENT_ID_2", "YOUR_EVENT_ID_3", "YOUR_EVENT_ID_4", "YOUR_EVENT_ID_5", "YOUR_EVENT_ID_6", "YOUR_EVENT_ID_7", "YOUR_EVENT_ID_8", "YOUR_EVENT_ID_9", "YOUR_EVENT_ID_10"
		};

		public static string[] QuestPlanetNames = new string[10] { "Shahar", "Xena", "Tian", "Dari", "Solarii", "Velo", "Rigel", "Sigma", "Ranii", "Antares" };

		public static GooglePlayQuestManager Instance
		{
			get
			{
				// The lookup result is cached after the first search; if no instance is in the
				// scene, it stays null and the search repeats on the next access.
				return m_instance != null ? m_instance : (m_instance = Object.FindObjectOfType<GooglePlayQuestManager>());
			}
		}

		public List<IEvent> EventList { get; private set; }

		public List<IQuest> QuestList { get; private set; }

		public Dictionary<int, string> PrimeEvent { get; private set; }

		public void Start()
		{
			// Start has to run before IncrementEvent, which reads PrimeEvent.
			PrimeEvent = new Dictionary<int, string>();
			for (int i = 0; i < PrimePlanetIds.Length; i++)
			{
				PrimeEvent.Add(PrimePlanetIds[i], EventIds[i]);
			}
		}

		public void LoadEventsAndQuests()
		{
			if (Social.localUser.authenticated)
			{
				PlayGamesPlatform.Instance.Events.FetchAllEvents(DataSource.ReadCacheOrNetwork, OnEventsLoaded);
				PlayGamesPlatform.Instance.Quests.FetchMatchingState(DataSource.ReadCacheOrNetwork, QuestFetchFlags.Accepted, OnQuestsLoaded);
			}
		}

		public void IncrementEvent(int _planetId, int _value)
		{
			if (!PrimeEvent.ContainsKey(_planetId))
			{
				throw new System.ApplicationException("planet id does not exist in PrimeEventList!");
			}
			string eventId = PrimeEvent[_planetId];
			// IsQuestActive returns false while either list is still null, so progress is stored
			// locally instead.
			if (Social.localUser.authenticated && IsQuestActive(eventId))
			{
				PlayGamesPlatform.Instance.Events.IncrementEvent(eventId, (uint)_value);
			}
			else
			{
				// The locally stored amount is later sent and cleared by
				// IncrementQuestFromCurrentSaveGameData once accepted quests load.
				Game.Instance.Player.PersistentData.AddQuestCompletion(eventId, _value);
			}
		}

		public void ShowAllQuests()
		{
			if (Social.localUser.authenticated)
			{
				PlayGamesPlatform.Instance.Quests.ShowAllQuestsUI(ShowQuestDismissed);
			}
		}

		public void ShowQuestDismissed(QuestUiResult _result, IQuest _quest, IQuestMilestone _milestone)
		{
			if (_result == QuestUiResult.UserRequestsQuestAcceptance)
			{
				PlayGamesPlatform.Instance.Quests.Accept(_quest, OnQuestAccepted);
			}
			else if (_result == QuestUiResult.UserRequestsMilestoneClaiming)
			{
				PlayGamesPlatform.Instance.Quests.ClaimMilestone(_milestone, OnQuestClaimed);
			}
		}

		private void OnQuestAccepted(QuestAcceptStatus _status, IQuest _quest)
		{
			if (_status == QuestAcceptStatus.Success)
			{
				// Reloading accepted quests sends any stored progress for the newly accepted
				// quest.
				PlayGamesPlatform.Instance.Quests.FetchMatchingState(DataSource.ReadCacheOrNetwork, QuestFetchFlags.Accepted, OnQuestsLoaded);
			}
		}

		private void OnEventsLoaded(ResponseStatus _status, List<IEvent> _list)
		{
			// A failed fetch sets the list to null, which makes IsQuestActive return false.
			EventList = _status != ResponseStatus.Success ? null : _list;
		}

		private void OnQuestsLoaded(ResponseStatus _status, List<IQuest> _list)
		{
			QuestList = _status != ResponseStatus.Success ? null : _list;
			if (QuestList == null)
			{
				return;
			}
			foreach (IQuest quest in QuestList)
			{
				IncrementQuestFromCurrentSaveGameData(quest);
			}
		}

		private void IncrementQuestFromCurrentSaveGameData(IQuest _quest)
		{
			if (_quest == null)
			{
				return;
			}
			for (int i = 0; i < QuestPlanetNames.Length; i++)
			{
				// Matching is by substring, so a quest named "Rigel Run" matches index 6. A name
				// containing several planet names is handled for each of them.
				if (!_quest.Name.Contains(QuestPlanetNames[i]))
				{
					continue;
				}
				string eventId = EventIds[i];
				Dictionary<string, ObscuredInt> questCompletion = Game.Instance.Player.PersistentData.QuestCompletion;
				if (questCompletion.ContainsKey(eventId))
				{
					// The whole stored amount is sent as one increment, and the entry is then
					// removed so it is not sent twice.
					int amount = questCompletion[eventId];
					PlayGamesPlatform.Instance.Events.IncrementEvent(eventId, (uint)amount);
					Game.Instance.Player.PersistentData.RemoveQuestCompletion(eventId);
				}
			}
		}

		private void OnQuestClaimed(QuestClaimMilestoneStatus _status, IQuest _quest, IQuestMilestone _milestone)
		{
			if (_status != QuestClaimMilestoneStatus.Success)
			{
				return;
			}
			// Reward data is read as UTF-8 text of the form "kind;amount". For example, "retron;
			// 50" gives 50 after Trim. Other kinds parse the amount but credit nothing.
			string rewardData = System.Text.Encoding.UTF8.GetString(_milestone.CompletionRewardData);
			string[] reward = rewardData.Split(';');
			int amount = int.Parse(reward[1].Trim());
			if (reward[0] == "retron")
			{
				PersistentPlayerData persistentData = Game.Instance.Player.PersistentData;
				// SoftCurrency is cast to int, the amount is added, and the sum is assigned back.
				persistentData.SoftCurrency = (int)persistentData.SoftCurrency + amount;
				MNAndroidNative.showMessage("Congratulations!", "Quest " + _quest.Name + " completed. You received " + amount + " Retron.");
			}
		}

		private bool IsQuestActive(string _eventId)
		{
			if (EventList == null || QuestList == null)
			{
				return false;
			}
			// The event's index is found first, then an accepted quest whose name contains the
			// planet name at that same index is required.
			for (int i = 0; i < EventIds.Length; i++)
			{
				if (_eventId == EventIds[i])
				{
					foreach (IQuest quest in QuestList)
					{
						if (quest.Name.Contains(QuestPlanetNames[i]) && quest.State == QuestState.Accepted)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
