using System.Collections.Generic;

/// <summary>
/// The level metadata as loaded from its container.
/// </summary>
public class LevelMetadataContainer : You42.Core.Client.Object
{
	public List<LevelMetadata> Levels = new List<LevelMetadata>();
}
