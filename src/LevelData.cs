/// <summary>
/// The progress of one level.
/// </summary>
public class LevelData
{
	public int Id;
	public bool Unlocked;
	public int Stars;
	public bool Crystal;
}
