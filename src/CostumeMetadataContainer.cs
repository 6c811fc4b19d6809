using System.Collections.Generic;

/// <summary>
/// The costume metadata as loaded from its container.
/// </summary>
public class CostumeMetadataContainer : You42.Core.Client.Object
{
	public List<CostumeMetadata> Costumes = new List<CostumeMetadata>();
}
