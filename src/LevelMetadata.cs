/// <summary>
/// A level: its chapter, place in the chapter, challenge and scene.
/// </summary>
public class LevelMetadata
{
	public int LevelId;
	public int ChapterId;
	public int Index;

	/// <summary>
	/// A CritterEscape.ChallengeTypes value.
	/// </summary>
	public int Challenge;

	/// <summary>
	/// The challenge's target (e.g. seconds for Speedy, butterflies for Butterflies).
	/// </summary>
	public int ChallengeValue;

	/// <summary>
	/// The scene "Level{SceneId}".
	/// </summary>
	public int SceneId;

	/// <summary>
	/// The comic shown before the level; 0 for none.
	/// </summary>
	public int TransitionId;
}
