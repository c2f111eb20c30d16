// Stands in for the Play Games plug-in (GooglePlayGames): a local sign-in, and a replacement of the Play Games servers kept in memory and in PlayGamesServer.json under persistentDataPath, set up from PlayGamesConsole.txt beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GooglePlayGames.BasicApi.Quests;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	// Saved games are always on: the configuration carries nothing.
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames()
			{
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; internal set; }

		/// <summary>
		/// Signs the local player in; the answer comes on the next frame.
		/// </summary>
		public void Authenticate(Action<bool> _callback)
		{
			DeferredReplies.Post(() =>
			{
				authenticated = true;
				if (_callback != null)
				{
					_callback(true);
				}
			});
		}
	}

	public class PlayGamesAchievement : IAchievement
	{
		public string id { get; internal set; }
		public double percentCompleted { get; internal set; }
		public int currentSteps { get; internal set; }
	}

	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform m_instance;

		static PlayGamesPlatform()
		{
			EngineLoop.ResetEvent += () =>
			{
				m_instance = null;
				TestNoReply = false;
				PlayGamesServer.Forget();
			};
		}

		public static PlayGamesPlatform Instance
		{
			get { return m_instance ?? (m_instance = new PlayGamesPlatform()); }
		}

		/// <summary>
		/// Test only: while set, the servers take no request and send no reply (a lost connection).
		/// </summary>
		public static bool TestNoReply { get; set; }

		public ILocalUser localUser { get { return m_localUser; } }
		public ISavedGameClient SavedGame { get; } = new SavedGameClient();
		public IEventsClient Events { get; } = new EventsClient();
		public IQuestsClient Quests { get; } = new QuestsClient();

		private readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

		public static void InitializeInstance(PlayGamesClientConfiguration _configuration)
		{
		}

		/// <summary>
		/// UnityEngine.Social answers through this platform from the start.
		/// </summary>
		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public void SignOut()
		{
			m_localUser.authenticated = false;
		}

		public void ReportProgress(string _achievementId, double _progress, Action<bool> _callback)
		{
			Request(_callback, _server =>
			{
				AchievementRecord record = _server.Achievement(_achievementId);
				record.Percent = Math.Min(100.0, Math.Max(record.Percent, _progress));
			});
		}

		public void IncrementAchievement(string _achievementId, int _steps, Action<bool> _callback)
		{
			Request(_callback, _server =>
			{
				AchievementRecord record = _server.Achievement(_achievementId);
				record.Steps += _steps;
				if (record.TotalSteps > 0)
				{
					record.Percent = Math.Max(record.Percent, Math.Min(100.0, 100.0 * record.Steps / record.TotalSteps));
				}
			});
		}

		/// <summary>
		/// Answers every achievement reported so far, or null when signed out.
		/// </summary>
		public void LoadAchievements(Action<IAchievement[]> _callback)
		{
			Reply(() =>
			{
				_callback(!m_localUser.authenticated ? null : PlayGamesServer.Current.Achievements
					.Select(_pair => (IAchievement)new PlayGamesAchievement { id = _pair.Key, percentCompleted = _pair.Value.Percent, currentSteps = _pair.Value.Steps })
					.ToArray());
			});
		}

		/// <summary>
		/// The leaderboard keeps the player's best score.
		/// </summary>
		public void ReportScore(long _score, string _leaderboardId, Action<bool> _callback)
		{
			Request(_callback, _server =>
			{
				long best;
				_server.Scores[_leaderboardId] = _server.Scores.TryGetValue(_leaderboardId, out best) ? Math.Max(best, _score) : _score;
			});
		}

		public void ShowAchievementsUI()
		{
			if (m_localUser.authenticated)
			{
				Debug.Log("Play Games achievements:" + string.Concat(PlayGamesServer.Current.Achievements.Select(_pair => " " + _pair.Key + " " + _pair.Value.Percent + "%")));
			}
		}

		public void ShowLeaderboardUI()
		{
			if (m_localUser.authenticated)
			{
				Debug.Log("Play Games leaderboards:" + string.Concat(PlayGamesServer.Current.Scores.Select(_pair => " " + _pair.Key + " " + _pair.Value)));
			}
		}

		/// <summary>
		/// Posts a request that needs the player signed in: _change is applied to the stored server
		/// state on the next frame, then _callback learns whether it was taken.
		/// </summary>
		internal static void Request(Action<bool> _callback, Action<PlayGamesServer> _change)
		{
			Reply(() =>
			{
				bool signedIn = Instance.localUser.authenticated;
				if (signedIn)
				{
					_change(PlayGamesServer.Current);
					PlayGamesServer.Current.Save();
				}
				if (_callback != null)
				{
					_callback(signedIn);
				}
			});
		}

		internal static void Reply(Action _reply)
		{
			if (!TestNoReply)
			{
				DeferredReplies.Post(_reply);
			}
		}
	}

	internal class AchievementRecord
	{
		public double Percent { get; set; }
		public int Steps { get; set; }
		public int TotalSteps { get; set; }
	}

	internal class QuestRecord
	{
		public string Name { get; set; }
		public string EventId { get; set; }
		public ulong Count { get; set; }
		public byte[] RewardData { get; set; }
		public QuestState State { get; set; }
		public ulong StartCount { get; set; }
		public bool Claimed { get; set; }
	}

	internal class SavedGameRecord
	{
		public byte[] Data { get; set; }
		public long PlayedMilliseconds { get; set; }
	}

	/// <summary>
	/// What the Play Games servers hold for the player.
	/// </summary>
	internal class PlayGamesServer
	{
		private const string FILE_NAME = "PlayGamesServer.json";
		private const string CONSOLE_FILE_NAME = "PlayGamesConsole.txt";

		private static PlayGamesServer m_current;
		private static string m_path;

		public Dictionary<string, AchievementRecord> Achievements { get; set; } = new Dictionary<string, AchievementRecord>();
		public Dictionary<string, long> Scores { get; set; } = new Dictionary<string, long>();
		public Dictionary<string, ulong> Events { get; set; } = new Dictionary<string, ulong>();
		public List<QuestRecord> Quests { get; set; } = new List<QuestRecord>();
		public Dictionary<string, SavedGameRecord> SavedGames { get; set; } = new Dictionary<string, SavedGameRecord>();

		/// <summary>
		/// Read from the file under the current persistentDataPath when first needed; a new server
		/// starts with the console's setup.
		/// </summary>
		public static PlayGamesServer Current
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, FILE_NAME);
				if (m_current == null || m_path != path)
				{
					m_path = path;
					m_current = File.Exists(path) ? JsonSerializer.Deserialize<PlayGamesServer>(File.ReadAllText(path)) : FromConsole();
				}
				return m_current;
			}
		}

		/// <summary>
		/// The game's setup as the Play Games console holds it, one row a line, fields split on ';':
		/// Quest; name; event id; event count that completes it; reward data (the rest of the row),
		/// and Achievement; id; total steps of an incremental achievement.
		/// </summary>
		private static PlayGamesServer FromConsole()
		{
			PlayGamesServer server = new PlayGamesServer();
			foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "GooglePlayGames", CONSOLE_FILE_NAME)))
			{
				string[] fields = line.Replace("\t", string.Empty).Split(';');
				if (fields[0] == "Quest")
				{
					server.Quests.Add(new QuestRecord { Name = fields[1], EventId = fields[2], Count = ulong.Parse(fields[3]), RewardData = Encoding.UTF8.GetBytes(string.Join(";", fields, 4, fields.Length - 4)) });
				}
				else if (fields[0] == "Achievement")
				{
					server.Achievement(fields[1]).TotalSteps = int.Parse(fields[2]);
				}
			}
			return server;
		}

		public static void Forget()
		{
			m_current = null;
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(m_path));
			File.WriteAllText(m_path, JsonSerializer.Serialize(this));
		}

		public AchievementRecord Achievement(string _id)
		{
			AchievementRecord record;
			if (!Achievements.TryGetValue(_id, out record))
			{
				Achievements[_id] = record = new AchievementRecord();
			}
			return record;
		}

		public SavedGameRecord SavedGame(string _filename)
		{
			SavedGameRecord record;
			if (!SavedGames.TryGetValue(_filename, out record))
			{
				SavedGames[_filename] = record = new SavedGameRecord { Data = new byte[0] };
			}
			return record;
		}
	}
}
