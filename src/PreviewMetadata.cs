/// <summary>
/// A preview.
/// </summary>
public class PreviewMetadata
{
	public int Id;
}
