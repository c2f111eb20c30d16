// Stands in for the iOS native plug-in's Game Center saved games and results (ISN_*, GK_*, GameCenterManager): saves kept by a replacement of the iCloud store in memory and in GameCenterServer.json under persistentDataPath, answered on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GooglePlayGames;
using UnityEngine;

public class ISN_Error
{
	public int Code { get; private set; }
	public string Description { get; private set; }

	public ISN_Error(int _code, string _description)
	{
		Code = _code;
		Description = _description;
	}
}

public class ISN_Result
{
	public ISN_Error Error { get; private set; }
	public bool IsSucceeded { get { return Error == null; } }
	public bool IsFailed { get { return Error != null; } }

	public ISN_Result(ISN_Error _error)
	{
		Error = _error;
	}
}

public class GK_LeaderboardResult : ISN_Result
{
	public GK_LeaderboardResult(ISN_Error _error) : base(_error)
	{
	}
}

public static class GameCenterManager
{
	public static event Action<GK_LeaderboardResult> OnLeadrboardInfoLoaded;

	static GameCenterManager()
	{
		EngineLoop.ResetEvent += () => OnLeadrboardInfoLoaded = null;
	}
}

public class GK_SaveResult : ISN_Result
{
	public GK_SavedGame SavedGame { get; private set; }

	public GK_SaveResult(GK_SavedGame _savedGame) : base(null)
	{
		SavedGame = _savedGame;
	}
}

public class GK_FetchResult : ISN_Result
{
	public List<GK_SavedGame> SavedGames { get; private set; }

	public GK_FetchResult(List<GK_SavedGame> _savedGames) : base(null)
	{
		SavedGames = _savedGames;
	}
}

public class GK_SaveRemoveResult : ISN_Result
{
	public GK_SaveRemoveResult() : base(null)
	{
	}
}

public class GK_SavesResolveResult : ISN_Result
{
	public List<GK_SavedGame> SavedGames { get; private set; }

	public GK_SavesResolveResult(List<GK_SavedGame> _savedGames, ISN_Error _error) : base(_error)
	{
		SavedGames = _savedGames;
	}
}

public class GK_SaveDataLoaded : ISN_Result
{
	public GK_SavedGame SavedGame { get; private set; }

	public GK_SaveDataLoaded(GK_SavedGame _savedGame, ISN_Error _error) : base(_error)
	{
		SavedGame = _savedGame;
	}
}

/// <summary>
/// One stored copy of a save. Data is null until LoadData has answered.
/// </summary>
public class GK_SavedGame
{
	public string Id { get; set; }
	public string Name { get; set; }
	public DateTime ModificationDate { get; set; }
	public byte[] Data { get; set; }

	public event Action<GK_SaveDataLoaded> ActionDataLoaded;

	public void LoadData()
	{
		ISN_GameSaves.Reply(() =>
		{
			GK_SavedGame stored = ISN_GameSaves.Stored.FirstOrDefault(_save => _save.Id == Id);
			if (stored != null)
			{
				Data = (byte[])stored.Data.Clone();
			}
			ActionDataLoaded?.Invoke(new GK_SaveDataLoaded(this, stored != null ? null : new ISN_Error(1, "the saved game no longer exists")));
		});
	}
}

/// <summary>
/// Several copies stored under one name are in conflict until resolved.
/// </summary>
public class ISN_GameSaves
{
	private const string FILE_NAME = "GameCenterServer.json";

	private static ISN_GameSaves m_instance;
	private static List<GK_SavedGame> m_stored;
	private static string m_path;

	public static event Action<GK_SaveResult> ActionGameSaved;
	public static event Action<GK_FetchResult> ActionSavesFetched;
	public static event Action<GK_SaveRemoveResult> ActionSaveRemoved;
	public static event Action<GK_SavesResolveResult> ActionSavesResolved;

	static ISN_GameSaves()
	{
		EngineLoop.ResetEvent += () =>
		{
			m_instance = null;
			m_stored = null;
			TestNoReply = false;
			ActionGameSaved = null;
			ActionSavesFetched = null;
			ActionSaveRemoved = null;
			ActionSavesResolved = null;
		};
	}

	public static ISN_GameSaves Instance
	{
		get { return m_instance ?? (m_instance = new ISN_GameSaves()); }
	}

	/// <summary>
	/// Test only: while set, the store takes no request and sends no reply (a lost connection).
	/// </summary>
	public static bool TestNoReply { get; set; }

	/// <summary>
	/// Stored copies (data included), read from the file under the current persistentDataPath when
	/// first needed.
	/// </summary>
	internal static List<GK_SavedGame> Stored
	{
		get
		{
			string path = Path.Combine(Application.persistentDataPath, FILE_NAME);
			if (m_stored == null || m_path != path)
			{
				m_path = path;
				m_stored = File.Exists(path) ? JsonSerializer.Deserialize<List<GK_SavedGame>>(File.ReadAllText(path)) : new List<GK_SavedGame>();
			}
			return m_stored;
		}
	}

	/// <summary>
	/// Overwrites the newest copy named _name (others stay in conflict), or stores a new one.
	/// </summary>
	public void SaveGame(byte[] _data, string _name)
	{
		Reply(() =>
		{
			GK_SavedGame stored = Stored.Where(_save => _save.Name == _name).OrderByDescending(_save => _save.ModificationDate).FirstOrDefault();
			if (stored == null)
			{
				Stored.Add(stored = new GK_SavedGame { Id = Guid.NewGuid().ToString(), Name = _name });
			}
			stored.Data = (byte[])_data.Clone();
			stored.ModificationDate = DateTime.Now;
			Save();
			ActionGameSaved?.Invoke(new GK_SaveResult(Copy(stored)));
		});
	}

	public void FetchSavedGames()
	{
		Reply(() => ActionSavesFetched?.Invoke(new GK_FetchResult(Stored.Select(Copy).ToList())));
	}

	public void DeleteSavedGame(string _name)
	{
		Reply(() =>
		{
			Stored.RemoveAll(_save => _save.Name == _name);
			Save();
			ActionSaveRemoved?.Invoke(new GK_SaveRemoveResult());
		});
	}

	/// <summary>
	/// The given copies are replaced by one copy holding _data.
	/// </summary>
	public void ResolveConflictingSavedGames(List<GK_SavedGame> _conflicts, byte[] _data)
	{
		Reply(() =>
		{
			if (_conflicts.Count == 0)
			{
				ActionSavesResolved?.Invoke(new GK_SavesResolveResult(new List<GK_SavedGame>(), new ISN_Error(2, "no saved games to resolve")));
				return;
			}
			Stored.RemoveAll(_save => _conflicts.Any(_conflict => _conflict.Id == _save.Id));
			GK_SavedGame resolved = new GK_SavedGame { Id = Guid.NewGuid().ToString(), Name = _conflicts[0].Name, Data = (byte[])_data.Clone(), ModificationDate = DateTime.Now };
			Stored.Add(resolved);
			Save();
			ActionSavesResolved?.Invoke(new GK_SavesResolveResult(new List<GK_SavedGame> { Copy(resolved) }, null));
		});
	}

	/// <summary>
	/// Test only: a copy saved from another device, in conflict with any copy of the same name.
	/// </summary>
	public static void TestAddConflictingSave(string _name, byte[] _data)
	{
		Stored.Add(new GK_SavedGame { Id = Guid.NewGuid().ToString(), Name = _name, Data = (byte[])_data.Clone(), ModificationDate = DateTime.Now });
		Save();
	}

	internal static void Reply(Action _reply)
	{
		if (!TestNoReply)
		{
			DeferredReplies.Post(_reply);
		}
	}

	private static void Save()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(m_path));
		File.WriteAllText(m_path, JsonSerializer.Serialize(m_stored));
	}

	/// <summary>
	/// What the game is handed: the copy's name and date, its data only once loaded.
	/// </summary>
	private static GK_SavedGame Copy(GK_SavedGame _stored)
	{
		return new GK_SavedGame { Id = _stored.Id, Name = _stored.Name, ModificationDate = _stored.ModificationDate };
	}
}
