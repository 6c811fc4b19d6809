using System.Collections.Generic;

/// <summary>
/// The player's level progress (container "levels").
/// </summary>
public class LevelDataContainer : You42.Core.Client.Object
{
	public List<LevelData> Levels = new List<LevelData>();
}
