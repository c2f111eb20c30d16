using System;

namespace TorvaTec
{
	/// <summary>
	/// A cloud back end for saved games: GooglePlaySavedGame on Android, GameCenterSavedGame on
	/// iOS. Every call answers through its callback, at once when it cannot run.
	/// </summary>
	public interface ISavedGames
	{
		bool SavingInProgress { get; }

		bool LoadingInProgress { get; }

		void SaveGame(string _fileName, Action<bool> _savedDataCallback, byte[] _data, float _playTime);

		void SaveBackup(string _fileName, Action<bool> _savedDataCallback, byte[] _data, float _playTime);

		void LoadGame(string _fileName, Action<string, byte[]> _loadDataCallback, Action _loadDataFailedCallback);

		/// <summary>
		/// Fills the list that FileExists answers from.
		/// </summary>
		void FetchAllSavedGames(Action<bool> _fetchedAllSavedGames);

		bool FileExists(string _fileName);
	}
}
