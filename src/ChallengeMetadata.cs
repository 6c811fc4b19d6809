/// <summary>
/// A challenge (Id = CritterEscape.ChallengeTypes value); Name and Description are localized
/// string ids.
/// </summary>
public class ChallengeMetadata
{
	public int Id;
	public int Name;
	public int Description;
}
