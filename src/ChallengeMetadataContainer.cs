using System.Collections.Generic;

/// <summary>
/// The challenge metadata as loaded from its container.
/// </summary>
public class ChallengeMetadataContainer : You42.Core.Client.Object
{
	public List<ChallengeMetadata> Challenges = new List<ChallengeMetadata>();
}
