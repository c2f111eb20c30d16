// Stands in for the Play Games saved games (GooglePlayGames.BasicApi.SavedGame): opened, committed, read, listed and deleted in the Play Games server replacement.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success,
		AuthenticationError,
		BadInputError
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime
	}

	public enum SelectUIStatus
	{
		SavedGameSelected
	}

	public interface ISavedGameMetadata
	{
		bool IsOpen { get; }
		string Filename { get; }
		TimeSpan TotalTimePlayed { get; }
	}

	public interface IConflictResolver
	{
		void ChooseMetadata(ISavedGameMetadata _chosenMetadata);
	}

	public struct SavedGameMetadataUpdate
	{
		internal TimeSpan? PlayedTime;

		public class Builder
		{
			private SavedGameMetadataUpdate m_update;

			public Builder WithUpdatedPlayedTime(TimeSpan _playedTime)
			{
				m_update.PlayedTime = _playedTime;
				return this;
			}

			// The description is shown by no one, so it is not kept.
			public Builder WithUpdatedDescription(string _description)
			{
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return m_update;
			}
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string _filename, DataSource _source, ConflictResolutionStrategy _resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback);
		void CommitUpdate(ISavedGameMetadata _metadata, SavedGameMetadataUpdate _updateForMetadata, byte[] _updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback);
		void ReadBinaryData(ISavedGameMetadata _metadata, Action<SavedGameRequestStatus, byte[]> _completedCallback);
		void FetchAllSavedGames(DataSource _source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> _callback);
		void Delete(ISavedGameMetadata _metadata);
	}

	internal class SavedGameMetadata : ISavedGameMetadata
	{
		public bool IsOpen { get; set; }
		public string Filename { get; set; }
		public TimeSpan TotalTimePlayed { get; set; }

		public SavedGameMetadata(string _filename, SavedGameRecord _record, bool _open)
		{
			Filename = _filename;
			IsOpen = _open;
			TotalTimePlayed = TimeSpan.FromMilliseconds(_record.PlayedMilliseconds);
		}
	}

	internal class SavedGameClient : ISavedGameClient
	{
		/// <summary>
		/// Opens the file, making an empty one if there is none. With one device there is no conflict
		/// to resolve.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string _filename, DataSource _source, ConflictResolutionStrategy _resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback)
		{
			Answer(_callback, _server => new SavedGameMetadata(_filename, _server.SavedGame(_filename), true));
		}

		/// <summary>
		/// Writes the data to the stored copy and closes the metadata; the reply carries the new,
		/// closed metadata.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata _metadata, SavedGameMetadataUpdate _updateForMetadata, byte[] _updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback)
		{
			Answer(_callback, _server =>
			{
				if (_metadata == null || !_metadata.IsOpen || _updatedBinaryData == null)
				{
					return null;
				}
				((SavedGameMetadata)_metadata).IsOpen = false;
				SavedGameRecord record = _server.SavedGame(_metadata.Filename);
				record.Data = (byte[])_updatedBinaryData.Clone();
				record.PlayedMilliseconds = (long)(_updateForMetadata.PlayedTime ?? _metadata.TotalTimePlayed).TotalMilliseconds;
				return new SavedGameMetadata(_metadata.Filename, record, false);
			});
		}

		public void ReadBinaryData(ISavedGameMetadata _metadata, Action<SavedGameRequestStatus, byte[]> _completedCallback)
		{
			Answer(_completedCallback, _server =>
			{
				SavedGameRecord record;
				if (_metadata == null || !_metadata.IsOpen || !_server.SavedGames.TryGetValue(_metadata.Filename, out record))
				{
					return null;
				}
				return (byte[])record.Data.Clone();
			});
		}

		public void FetchAllSavedGames(DataSource _source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> _callback)
		{
			Answer(_callback, _server => _server.SavedGames
				.Select(_pair => (ISavedGameMetadata)new SavedGameMetadata(_pair.Key, _pair.Value, false))
				.ToList());
		}

		public void Delete(ISavedGameMetadata _metadata)
		{
			if (_metadata != null && _metadata.IsOpen && PlayGamesPlatform.Instance.localUser.authenticated && !PlayGamesPlatform.TestNoReply)
			{
				PlayGamesServer.Current.SavedGames.Remove(_metadata.Filename);
				PlayGamesServer.Current.Save();
			}
		}

		/// <summary>
		/// On the next frame: AuthenticationError when signed out, BadInputError when _work answers
		/// null, else Success with its answer (the server state is then stored).
		/// </summary>
		private static void Answer<T>(Action<SavedGameRequestStatus, T> _callback, Func<PlayGamesServer, T> _work) where T : class
		{
			PlayGamesPlatform.Reply(() =>
			{
				if (!PlayGamesPlatform.Instance.localUser.authenticated)
				{
					_callback(SavedGameRequestStatus.AuthenticationError, null);
					return;
				}
				T answer = _work(PlayGamesServer.Current);
				if (answer == null)
				{
					_callback(SavedGameRequestStatus.BadInputError, null);
					return;
				}
				PlayGamesServer.Current.Save();
				_callback(SavedGameRequestStatus.Success, answer);
			});
		}
	}
}
