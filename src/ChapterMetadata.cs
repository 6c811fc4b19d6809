/// <summary>
/// A chapter; Name is a localized string id.
/// </summary>
public class ChapterMetadata
{
	public int Id;
	public int Name;
}
