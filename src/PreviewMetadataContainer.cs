using System.Collections.Generic;

/// <summary>
/// The preview metadata as loaded from its container.
/// </summary>
public class PreviewMetadataContainer : You42.Core.Client.Object
{
	public List<PreviewMetadata> Previews = new List<PreviewMetadata>();
}
