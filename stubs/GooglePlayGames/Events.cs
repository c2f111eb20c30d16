// Stands in for the Play Games events (GooglePlayGames.BasicApi.Events): counts kept by the Play Games server replacement; an increment also advances the accepted quests on that event.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi.Quests;

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent
	{
		string Id { get; }
		ulong CurrentCount { get; }
	}

	public interface IEventsClient
	{
		void FetchAllEvents(DataSource _source, Action<ResponseStatus, List<IEvent>> _callback);
		void IncrementEvent(string _eventId, uint _stepsToIncrement);
	}

	internal class Event : IEvent
	{
		public string Id { get; set; }
		public ulong CurrentCount { get; set; }
	}

	internal class EventsClient : IEventsClient
	{
		/// <summary>
		/// Answers every event counted so far.
		/// </summary>
		public void FetchAllEvents(DataSource _source, Action<ResponseStatus, List<IEvent>> _callback)
		{
			PlayGamesPlatform.Reply(() =>
			{
				if (!PlayGamesPlatform.Instance.localUser.authenticated)
				{
					_callback(ResponseStatus.NotAuthorized, null);
					return;
				}
				_callback(ResponseStatus.Success, PlayGamesServer.Current.Events.Select(_pair => (IEvent)new Event { Id = _pair.Key, CurrentCount = _pair.Value }).ToList());
			});
		}

		/// <summary>
		/// An accepted quest on this event completes once the event has grown by the quest's count
		/// since it was accepted.
		/// </summary>
		public void IncrementEvent(string _eventId, uint _stepsToIncrement)
		{
			PlayGamesPlatform.Request(null, _server =>
			{
				ulong count;
				_server.Events.TryGetValue(_eventId, out count);
				_server.Events[_eventId] = count += _stepsToIncrement;
				foreach (QuestRecord quest in _server.Quests)
				{
					if (quest.EventId == _eventId && quest.State == QuestState.Accepted && count - quest.StartCount >= quest.Count)
					{
						quest.State = QuestState.Completed;
					}
				}
			});
		}
	}
}
