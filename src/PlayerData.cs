using System.Collections.Generic;

/// <summary>
/// The player's saved data (container "data"). Collections start empty; Player.GenerateData
/// fills in the defaults.
/// </summary>
public class PlayerData : You42.Core.Client.Object
{
	public int TotalButterfliesCollected;
	public int TotalLevelsCompleted;
	public int TotalChallengesCompleted;
	public float TotalDistanceTraveled;

	/// <summary>
	/// The chapter being played.
	/// </summary>
	public int CurrentChapter;

	/// <summary>
	/// The current level of each chapter played, by chapter id.
	/// </summary>
	public Dictionary<int, int> CurrentLevels = new Dictionary<int, int>();

	public int ActiveCostume;
	public CritterEscape.ControlSchemes ControlScheme = CritterEscape.ControlSchemes.DPad;
	public bool MusicEnabled = true;
	public bool Muted;

	/// <summary>
	/// Ids of the open chapters.
	/// </summary>
	public List<int> UnlockedChapters = new List<int>();

	/// <summary>
	/// Ids of the items owned (1 to 3).
	/// </summary>
	public List<int> Items = new List<int>();

	/// <summary>
	/// Costume unlock counters, by Player.UnlockableProps value.
	/// </summary>
	public Dictionary<int, int> CostumeUnlockProgress = new Dictionary<int, int>();
}
