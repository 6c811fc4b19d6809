using System.Collections.Generic;

/// <summary>
/// The chapter metadata as loaded from its container.
/// </summary>
public class ChapterMetadataContainer : You42.Core.Client.Object
{
	public List<ChapterMetadata> Chapters = new List<ChapterMetadata>();
}
