/// <summary>
/// A costume; BonusType 1 is a music costume, 0 none.
/// </summary>
public class CostumeMetadata
{
	public int Id;
	public int BonusType;
}
