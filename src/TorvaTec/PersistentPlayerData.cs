#region Using Statements
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
#endregion

namespace TorvaTec
{
	/// <summary>
	/// The player's progress and settings. SaveGameManager stores it as the bytes of ToBytes and
	/// reads it back with FromBytes; every member below is written.
	/// </summary>
	public class PersistentPlayerData
	{
		/// <summary>
		/// Written first, so FromBytes refuses data of another layout.
		/// </summary>
		public const int SAVE_VERSION = 1;

		public ObscuredBool IntroWatched;
		public ObscuredBool DeveloperTransmission;
		public ObscuredBool LeftHanded;
		public ObscuredBool BestQuality;
		public ObscuredBool PowerSave;

		/// <summary>
		/// Kept in step by AudioSystem, which holds the volumes while the game runs.
		/// </summary>
		public float TempMusicVolume;
		public float TempSfxVolume;

		public ObscuredInt SoftCurrency;
		public ObscuredInt PointsForPaidMode;
		public ObscuredInt NumStarsEarned;
		/// <summary>
		/// The star count the planet map's unlock animations have already shown.
		/// </summary>
		public ObscuredInt NumStarsInPlanetSelection;
		public ObscuredInt LastSelectedSystem;
		/// <summary>
		/// How often the rating popup was answered "later".
		/// </summary>
		public ObscuredInt RatingPopup;
		public ObscuredInt FinishedPlanets;
		public ObscuredInt FinishedPrimePlanets;
		/// <summary>
		/// In seconds.
		/// </summary>
		public ObscuredFloat PlayTime;
		/// <summary>
		/// Milliseconds since DateTime.MinValue, local time, of the last daily reward.
		/// </summary>
		public long LastDailyReward;

		/// <summary>
		/// Pending gacha draws: draw type (a difficulty below 6, 6 for ads, 7 for paid) to count.
		/// </summary>
		public Dictionary<int, ObscuredInt> GachaDraws { get; private set; }
		/// <summary>
		/// Owned gear: gear id to count.
		/// </summary>
		public Dictionary<int, ObscuredInt> Gears { get; private set; }
		/// <summary>
		/// Highest difficulty won per planet id.
		/// </summary>
		public Dictionary<int, ObscuredInt> LevelDifficulty { get; private set; }
		public HashSet<int> LevelsPlayed { get; private set; }
		/// <summary>
		/// Quest event progress made while the quest could not be reached: event id to amount.
		/// </summary>
		public Dictionary<string, ObscuredInt> QuestCompletion { get; private set; }
		public HashSet<ObscuredString> Achievements { get; private set; }
		/// <summary>
		/// Ids of story dialogs already shown.
		/// </summary>
		public HashSet<string> TriggeredDialogs { get; private set; }

		public PersistentPlayerData()
		{
			Init();
		}

		/// <summary>
		/// Starts over and saves that, so the stored save is cleared too.
		/// </summary>
		public void ResetSaveGame()
		{
			Init();
			SaveGameManager.Instance.Save(this);
		}

		private void Init()
		{
			IntroWatched = false;
			DeveloperTransmission = false;
			LeftHanded = false;
			BestQuality = true;
			PowerSave = false;
			TempMusicVolume = 1f;
			TempSfxVolume = 1f;
			SoftCurrency = 0;
			PointsForPaidMode = 0;
			NumStarsEarned = 0;
			NumStarsInPlanetSelection = 0;
			LastSelectedSystem = 1;
			RatingPopup = 0;
			FinishedPlanets = 0;
			FinishedPrimePlanets = 0;
			PlayTime = 0f;
			LastDailyReward = 0;
			GachaDraws = new Dictionary<int, ObscuredInt>();
			Gears = new Dictionary<int, ObscuredInt>();
			LevelDifficulty = new Dictionary<int, ObscuredInt>();
			LevelsPlayed = new HashSet<int>();
			QuestCompletion = new Dictionary<string, ObscuredInt>();
			Achievements = new HashSet<ObscuredString>();
			TriggeredDialogs = new HashSet<string>();
		}

		public void AddGachaDraws(int _type, int _count)
		{
			GachaDraws[_type] = GachaDraws.ContainsKey(_type) ? GachaDraws[_type] + _count : _count;
		}

		public void RemoveAllGachaDraws()
		{
			GachaDraws.Clear();
		}

		public void AddGear(int _id, int _count)
		{
			Gears[_id] = Gears.ContainsKey(_id) ? Gears[_id] + _count : _count;
		}

		/// <summary>
		/// Takes one of the gear; the entry goes when none is left.
		/// </summary>
		public void RemoveGear(int _id)
		{
			if (!Gears.ContainsKey(_id))
			{
				return;
			}
			if (Gears[_id] <= 1)
			{
				Gears.Remove(_id);
			}
			else
			{
				Gears[_id] = Gears[_id] - 1;
			}
		}

		public void AddGearsRewarded(int _id)
		{
			AddGear(_id, 1);
		}

		public void AddPlayedLevel(int _planetId)
		{
			LevelsPlayed.Add(_planetId);
		}

		/// <summary>
		/// Stores the difficulty won on the planet; a planet won on its top difficulty counts as
		/// finished, an elite one as a finished prime planet too.
		/// </summary>
		public void SetDifficultyForPlanet(int _planetId, int _difficulty, bool _finished, bool _elite)
		{
			LevelDifficulty[_planetId] = _difficulty;
			if (!_finished)
			{
				return;
			}
			FinishedPlanets++;
			if (_elite)
			{
				FinishedPrimePlanets++;
			}
		}

		public void AddQuestCompletion(string _eventId, int _value)
		{
			QuestCompletion[_eventId] = QuestCompletion.ContainsKey(_eventId) ? QuestCompletion[_eventId] + _value : _value;
		}

		public void RemoveQuestCompletion(string _eventId)
		{
			QuestCompletion.Remove(_eventId);
		}

		public void AddAchivementTriggered(string _id)
		{
			Achievements.Add(_id);
		}

		public void AddTriggeredDialog(string _id)
		{
			TriggeredDialogs.Add(_id);
		}

		public byte[] ToBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(SAVE_VERSION);
					writer.Write((bool)IntroWatched);
					writer.Write((bool)DeveloperTransmission);
					writer.Write((bool)LeftHanded);
					writer.Write((bool)BestQuality);
					writer.Write((bool)PowerSave);
					writer.Write(TempMusicVolume);
					writer.Write(TempSfxVolume);
					writer.Write((int)SoftCurrency);
					writer.Write((int)PointsForPaidMode);
					writer.Write((int)NumStarsEarned);
					writer.Write((int)NumStarsInPlanetSelection);
					writer.Write((int)LastSelectedSystem);
					writer.Write((int)RatingPopup);
					writer.Write((int)FinishedPlanets);
					writer.Write((int)FinishedPrimePlanets);
					writer.Write((float)PlayTime);
					writer.Write(LastDailyReward);
					WriteIntTable(writer, GachaDraws);
					WriteIntTable(writer, Gears);
					WriteIntTable(writer, LevelDifficulty);
					writer.Write(LevelsPlayed.Count);
					foreach (int level in LevelsPlayed)
					{
						writer.Write(level);
					}
					writer.Write(QuestCompletion.Count);
					foreach (KeyValuePair<string, ObscuredInt> entry in QuestCompletion)
					{
						writer.Write(entry.Key);
						writer.Write((int)entry.Value);
					}
					writer.Write(Achievements.Count);
					foreach (ObscuredString achievement in Achievements)
					{
						writer.Write((string)achievement);
					}
					writer.Write(TriggeredDialogs.Count);
					foreach (string dialog in TriggeredDialogs)
					{
						writer.Write(dialog);
					}
				}
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Null for empty, damaged or foreign data.
		/// </summary>
		public static PersistentPlayerData FromBytes(byte[] _data)
		{
			if (_data == null || _data.Length == 0)
			{
				return null;
			}
			try
			{
				using (BinaryReader reader = new BinaryReader(new MemoryStream(_data)))
				{
					if (reader.ReadInt32() != SAVE_VERSION)
					{
						return null;
					}
					PersistentPlayerData data = new PersistentPlayerData();
					data.IntroWatched = reader.ReadBoolean();
					data.DeveloperTransmission = reader.ReadBoolean();
					data.LeftHanded = reader.ReadBoolean();
					data.BestQuality = reader.ReadBoolean();
					data.PowerSave = reader.ReadBoolean();
					data.TempMusicVolume = reader.ReadSingle();
					data.TempSfxVolume = reader.ReadSingle();
					data.SoftCurrency = reader.ReadInt32();
					data.PointsForPaidMode = reader.ReadInt32();
					data.NumStarsEarned = reader.ReadInt32();
					data.NumStarsInPlanetSelection = reader.ReadInt32();
					data.LastSelectedSystem = reader.ReadInt32();
					data.RatingPopup = reader.ReadInt32();
					data.FinishedPlanets = reader.ReadInt32();
					data.FinishedPrimePlanets = reader.ReadInt32();
					data.PlayTime = reader.ReadSingle();
					data.LastDailyReward = reader.ReadInt64();
					ReadIntTable(reader, data.GachaDraws);
					ReadIntTable(reader, data.Gears);
					ReadIntTable(reader, data.LevelDifficulty);
					for (int i = reader.ReadInt32(); i > 0; i--)
					{
						data.LevelsPlayed.Add(reader.ReadInt32());
					}
					for (int i = reader.ReadInt32(); i > 0; i--)
					{
						data.QuestCompletion.Add(reader.ReadString(), reader.ReadInt32());
					}
					for (int i = reader.ReadInt32(); i > 0; i--)
					{
						data.Achievements.Add(reader.ReadString());
					}
					for (int i = reader.ReadInt32(); i > 0; i--)
					{
						data.TriggeredDialogs.Add(reader.ReadString());
					}
					return data;
				}
			}
			catch (IOException)
			{
				return null;
			}
		}

		private static void WriteIntTable(BinaryWriter _writer, Dictionary<int, ObscuredInt> _table)
		{
			_writer.Write(_table.Count);
			foreach (KeyValuePair<int, ObscuredInt> entry in _table)
			{
				_writer.Write(entry.Key);
				_writer.Write((int)entry.Value);
			}
		}

		private static void ReadIntTable(BinaryReader _reader, Dictionary<int, ObscuredInt> _table)
		{
			for (int i = _reader.ReadInt32(); i > 0; i--)
			{
				_table.Add(_reader.ReadInt32(), _reader.ReadInt32());
			}
		}
	}
}
