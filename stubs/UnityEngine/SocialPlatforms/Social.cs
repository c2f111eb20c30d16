// Stands in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms); it answers through the Play Games stand-in, the platform the game activates.
using System;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> _callback);
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
	}
}

namespace UnityEngine
{
	/// <summary>
	/// Every call goes to PlayGamesPlatform.Instance, where Unity's Social forwards to whatever
	/// platform Social.Active holds.
	/// </summary>
	public static class Social
	{
		public static ILocalUser localUser
		{
			get { return PlayGamesPlatform.Instance.localUser; }
		}

		public static void ReportProgress(string _achievementID, double _progress, Action<bool> _callback)
		{
			PlayGamesPlatform.Instance.ReportProgress(_achievementID, _progress, _callback);
		}

		public static void ReportScore(long _score, string _board, Action<bool> _callback)
		{
			PlayGamesPlatform.Instance.ReportScore(_score, _board, _callback);
		}

		public static void ShowAchievementsUI()
		{
			PlayGamesPlatform.Instance.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI()
		{
			PlayGamesPlatform.Instance.ShowLeaderboardUI();
		}
	}
}
