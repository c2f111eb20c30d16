// Stands in for the Play Games quests (GooglePlayGames.BasicApi.Quests): quests of the Play Games server replacement, accepted when chosen in the quest list and claimed by their milestone.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Quests
{
	public enum QuestState
	{
		Open,
		Accepted,
		Completed
	}

	public enum QuestFetchFlags
	{
		Accepted
	}

	public enum QuestUiResult
	{
		UserRequestsQuestAcceptance,
		UserRequestsMilestoneClaiming,
		UserCanceled
	}

	public enum QuestAcceptStatus
	{
		Success,
		QuestNoLongerAvailable
	}

	public enum QuestClaimMilestoneStatus
	{
		Success,
		MilestoneClaimFailed
	}

	/// <summary>
	/// Only Name and State are kept here, while the plug-in's IQuest also carries an id,
	/// description, start and expiry times and its milestone.
	/// </summary>
	public interface IQuest
	{
		string Name { get; }
		QuestState State { get; }
	}

	/// <summary>
	/// QuestName exists only in this stub. The plug-in's milestone names its quest by id and also
	/// carries its event, its current and target counts and its state.
	/// </summary>
	public interface IQuestMilestone
	{
		string QuestName { get; }
		byte[] CompletionRewardData { get; }
	}

	public interface IQuestsClient
	{
		void FetchMatchingState(DataSource _source, QuestFetchFlags _flags, Action<ResponseStatus, List<IQuest>> _callback);
		void ShowAllQuestsUI(Action<QuestUiResult, IQuest, IQuestMilestone> _callback);
		void Accept(IQuest _quest, Action<QuestAcceptStatus, IQuest> _callback);
		void ClaimMilestone(IQuestMilestone _milestone, Action<QuestClaimMilestoneStatus, IQuest, IQuestMilestone> _callback);
	}

	internal class Quest : IQuest
	{
		public string Name { get; set; }
		public QuestState State { get; set; }
	}

	internal class QuestMilestone : IQuestMilestone
	{
		public string QuestName { get; set; }
		public byte[] CompletionRewardData { get; set; }
	}

	internal class QuestsClient : IQuestsClient
	{
		/// <summary>
		/// _source and _flags are ignored, and the answer always lists just the accepted quests.
		/// The plug-in filters the quests by the flags it is given.
		/// </summary>
		public void FetchMatchingState(DataSource _source, QuestFetchFlags _flags, Action<ResponseStatus, List<IQuest>> _callback)
		{
			PlayGamesPlatform.Reply(() =>
			{
				if (!PlayGamesPlatform.Instance.localUser.authenticated)
				{
					_callback(ResponseStatus.NotAuthorized, null);
					return;
				}
				_callback(ResponseStatus.Success, PlayGamesServer.Current.Quests.Where(_quest => _quest.State == QuestState.Accepted).Select(ToQuest).ToList());
			});
		}

		/// <summary>
		/// The quest list, with the player's choice in it: the first completed quest's milestone is
		/// claimed, else the first open quest is to be accepted, else the list is closed.
		/// </summary>
		public void ShowAllQuestsUI(Action<QuestUiResult, IQuest, IQuestMilestone> _callback)
		{
			Debug.Log("Play Games quests:" + string.Concat(PlayGamesServer.Current.Quests.Select(_quest => " " + _quest.Name + " " + (_quest.Claimed ? "Claimed" : _quest.State.ToString()))));
			QuestUiResult result = QuestUiResult.UserCanceled;
			QuestRecord chosen = null;
			PlayGamesPlatform.Request(_signedIn => _callback(result, chosen == null ? null : ToQuest(chosen), result != QuestUiResult.UserRequestsMilestoneClaiming ? null : new QuestMilestone { QuestName = chosen.Name, CompletionRewardData = chosen.RewardData }), _server =>
			{
				chosen = _server.Quests.FirstOrDefault(_quest => _quest.State == QuestState.Completed && !_quest.Claimed);
				if (chosen != null)
				{
					result = QuestUiResult.UserRequestsMilestoneClaiming;
					return;
				}
				chosen = _server.Quests.FirstOrDefault(_quest => _quest.State == QuestState.Open);
				if (chosen != null)
				{
					result = QuestUiResult.UserRequestsQuestAcceptance;
				}
			});
		}

		public void Accept(IQuest _quest, Action<QuestAcceptStatus, IQuest> _callback)
		{
			QuestRecord quest = null;
			PlayGamesPlatform.Request(_signedIn => _callback(quest != null ? QuestAcceptStatus.Success : QuestAcceptStatus.QuestNoLongerAvailable, quest != null ? ToQuest(quest) : _quest), _server =>
			{
				quest = _server.Quests.FirstOrDefault(_record => _record.Name == _quest.Name && _record.State == QuestState.Open);
				if (quest != null)
				{
					quest.State = QuestState.Accepted;
					ulong count;
					_server.Events.TryGetValue(quest.EventId, out count);
					quest.StartCount = count;
				}
			});
		}

		public void ClaimMilestone(IQuestMilestone _milestone, Action<QuestClaimMilestoneStatus, IQuest, IQuestMilestone> _callback)
		{
			QuestRecord quest = null;
			PlayGamesPlatform.Request(_signedIn => _callback(quest != null ? QuestClaimMilestoneStatus.Success : QuestClaimMilestoneStatus.MilestoneClaimFailed, quest != null ? ToQuest(quest) : null, _milestone), _server =>
			{
				quest = _server.Quests.FirstOrDefault(_record => _record.Name == _milestone.QuestName && _record.State == QuestState.Completed && !_record.Claimed);
				if (quest != null)
				{
					quest.Claimed = true;
				}
			});
		}

		private static IQuest ToQuest(QuestRecord _record)
		{
			return new Quest { Name = _record.Name, State = _record.State };
		}
	}
}
