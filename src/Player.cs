using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The local player: the critter in the scene, the saved data and level progress, and the
/// settings. Camera values live here only for the session and are not saved.
/// </summary>
public static class Player
{
	/// <summary>
	/// Costume unlock counters, kept by number in PlayerData.CostumeUnlockProgress.
	/// </summary>
	public enum UnlockableProps
	{
		GaseousUse = 0,
		FireUse = 1,
		OozeUse = 2,
		ZapUse = 3,
		GladiatorComplete = 4,
		CleverComplete = 5,
		GreedyComplete = 6,
		HeroicComplete = 7,
		RiskyComplete = 8,
		ShowoffComplete = 9,
		SneakyComplete = 10,
		SpeedyComplete = 11,
		CollectCrystal = 12,
	}

	/// <summary>
	/// Chapters that are open without a purchase.
	/// </summary>
	private static readonly int[] FreeChapters = { 0, 1, 5, 6 };

	/// <summary>
	/// The player's critter in the current scene.
	/// </summary>
	public static CEPlayer Object;

	/// <summary>
	/// Camera zoom for this session.
	/// </summary>
	public static float CameraZoom = 2.5f;

	/// <summary>
	/// Camera pitch for this session (not saved).
	/// </summary>
	public static Vector3 CameraTilt = new Vector3(60f, 0f, 0f);

	/// <summary>
	/// Camera offset from its target for this session (not saved).
	/// </summary>
	public static Vector3 CameraOffset = new Vector3(0f, 15f, -8f);

	/// <summary>
	/// The saved player data ("data").
	/// </summary>
	public static PlayerData Data { get; private set; }

	/// <summary>
	/// The saved level progress ("levels").
	/// </summary>
	private static LevelDataContainer Progress;

	/// <summary>
	/// Makes fresh level progress, and fresh player data unless some is loaded, and saves both.
	/// </summary>
	public static void GenerateData()
	{
		if (Data == null)
		{
			Data = new PlayerData();
			Data.UnlockedChapters.AddRange(FreeChapters);
		}
		Progress = new LevelDataContainer();
		Save();
	}

	/// <summary>
	/// Sets the player data; null clears the local data and progress.
	/// </summary>
	public static void SetData(PlayerData data)
	{
		Data = data;
		if (data == null)
		{
			Progress = null;
			Save();
		}
	}

	/// <summary>
	/// Sets the level progress.
	/// </summary>
	public static void SetLevels(LevelDataContainer levels)
	{
		Progress = levels;
	}

	/// <summary>
	/// Stores the player data and level progress locally (a null container is removed).
	/// </summary>
	public static void Save()
	{
		You42.Core.Client.Data.Utils.SaveLocal<PlayerData>("data", Data, OnSaved);
		You42.Core.Client.Data.Utils.SaveLocal<LevelDataContainer>("levels", Progress, OnSaved);
	}

	private static void OnSaved(string container, bool success)
	{
		if (!success)
		{
			Debug.LogErrorFormat("Failed to save container [{0}]", container);
		}
	}

	/// <summary>
	/// The chapter being played.
	/// </summary>
	public static int CurrentChapter
	{
		get { return Data.CurrentChapter; }
		set { Data.CurrentChapter = value; }
	}

	/// <summary>
	/// The current level of the current chapter; the chapter's first level until one is set.
	/// </summary>
	public static int CurrentLevel
	{
		get
		{
			int id;
			if (Data.CurrentLevels.TryGetValue(CurrentChapter, out id))
			{
				return id;
			}
			return FindLevel(CurrentChapter, 1);
		}
		set { Data.CurrentLevels[CurrentChapter] = value; }
	}

	/// <summary>
	/// The level after the current one in its chapter, or -1 when there is none.
	/// </summary>
	public static int NextLevel
	{
		get
		{
			LevelMetadata level;
			if (!CritterEscape.Levels.TryGetValue(CurrentLevel, out level))
			{
				return -1;
			}
			return FindLevel(level.ChapterId, level.Index + 1);
		}
	}

	/// <summary>
	/// The id of the level of a chapter at an index, or -1.
	/// </summary>
	private static int FindLevel(int chapterId, int index)
	{
		foreach (LevelMetadata level in CritterEscape.Levels.Values)
		{
			if (level.ChapterId == chapterId && level.Index == index)
			{
				return level.LevelId;
			}
		}
		return -1;
	}

	/// <summary>
	/// The progress entry of a level, made when asked to create it.
	/// </summary>
	private static LevelData GetProgress(int id, bool create)
	{
		LevelData data = Progress.Levels.Find(l => l.Id == id);
		if (data == null && create)
		{
			data = new LevelData() { Id = id };
			Progress.Levels.Add(data);
		}
		return data;
	}

	/// <summary>
	/// Unlocks a level; -1 is ignored.
	/// </summary>
	public static void UnlockLevel(int id)
	{
		if (id == -1)
		{
			return;
		}
		GetProgress(id, true).Unlocked = true;
	}

	/// <summary>
	/// Whether a level has been completed (has at least one star).
	/// </summary>
	public static bool LevelCompleted(int id)
	{
		LevelData data = GetProgress(id, false);
		return data != null && data.Stars > 0;
	}

	/// <summary>
	/// Whether the crystal of a level has been collected.
	/// </summary>
	public static bool LevelCrystalCollected(int id)
	{
		LevelData data = GetProgress(id, false);
		return data != null && data.Crystal;
	}

	/// <summary>
	/// Records the current level as completed: one star for escaping, one for the challenge and
	/// one for the crystal, keeping the best.
	/// </summary>
	public static void UpdateCurrentLevelProgress()
	{
		int stars = 1 + (CritterEscape.ChallengeCompleted ? 1 : 0) + (CritterEscape.FoundCrystal ? 1 : 0);
		SetCurrentLevelProgress(stars);
		if (CritterEscape.FoundCrystal)
		{
			GetProgress(CurrentLevel, true).Crystal = true;
		}
	}

	/// <summary>
	/// Records stars for the current level, keeping the best.
	/// </summary>
	public static void SetCurrentLevelProgress(int stars)
	{
		LevelData data = GetProgress(CurrentLevel, true);
		data.Unlocked = true;
		data.Stars = Mathf.Max(data.Stars, stars);
	}

	/// <summary>
	/// Stars collected in every chapter but the prologue.
	/// </summary>
	public static int StarsCollected
	{
		get
		{
			int stars = 0;
			foreach (LevelData data in Progress.Levels)
			{
				LevelMetadata level;
				if (CritterEscape.Levels.TryGetValue(data.Id, out level) && level.ChapterId != (int)ChapterIdentifiers.PROLOGUE)
				{
					stars += data.Stars;
				}
			}
			return stars;
		}
	}

	/// <summary>
	/// Stars available in every chapter but the prologue (3 a level).
	/// </summary>
	public static int StarsAvailable
	{
		get
		{
			int count = 0;
			foreach (LevelMetadata level in CritterEscape.Levels.Values)
			{
				if (level.ChapterId != (int)ChapterIdentifiers.PROLOGUE)
				{
					count++;
				}
			}
			return count * 3;
		}
	}

	/// <summary>
	/// Stars collected in a chapter.
	/// </summary>
	public static int StarsCollectedForChapter(int chapterId)
	{
		int stars = 0;
		foreach (LevelData data in Progress.Levels)
		{
			LevelMetadata level;
			if (CritterEscape.Levels.TryGetValue(data.Id, out level) && level.ChapterId == chapterId)
			{
				stars += data.Stars;
			}
		}
		return stars;
	}

	/// <summary>
	/// Stars available in a chapter (3 a level).
	/// </summary>
	public static int StarsAvailableForChapter(int chapterId)
	{
		int count = 0;
		foreach (LevelMetadata level in CritterEscape.Levels.Values)
		{
			if (level.ChapterId == chapterId)
			{
				count++;
			}
		}
		return count * 3;
	}

	/// <summary>
	/// Whether a chapter is open.
	/// </summary>
	public static bool ChapterUnlocked(int chapterId)
	{
		return Data.UnlockedChapters.Contains(chapterId);
	}

	/// <summary>
	/// Opens a chapter (a bought one).
	/// </summary>
	public static void UnlockChapter(int chapterId)
	{
		if (!Data.UnlockedChapters.Contains(chapterId))
		{
			Data.UnlockedChapters.Add(chapterId);
		}
	}

	/// <summary>
	/// Whether the player owns an item (1 to 3).
	/// </summary>
	public static bool HasItem(int item)
	{
		return Data.Items.Contains(item);
	}

	/// <summary>
	/// Adds to a costume unlock counter (an UnlockableProps value).
	/// </summary>
	public static void UpdateCostumeUnlockProgress(int prop, int amount)
	{
		int current;
		Data.CostumeUnlockProgress.TryGetValue(prop, out current);
		Data.CostumeUnlockProgress[prop] = current + amount;
	}

	/// <summary>
	/// The costume worn.
	/// </summary>
	public static int ActiveCostume
	{
		get { return Data.ActiveCostume; }
		set { Data.ActiveCostume = value; }
	}

	/// <summary>
	/// The control scheme.
	/// </summary>
	public static CritterEscape.ControlSchemes ControlScheme
	{
		get { return Data.ControlScheme; }
		set { Data.ControlScheme = value; }
	}

	/// <summary>
	/// Whether music plays.
	/// </summary>
	public static bool MusicEnabled
	{
		get { return Data.MusicEnabled; }
		set { Data.MusicEnabled = value; }
	}

	/// <summary>
	/// Whether all sound is muted.
	/// </summary>
	public static bool Muted
	{
		get { return Data.Muted; }
		set { Data.Muted = value; }
	}
}
