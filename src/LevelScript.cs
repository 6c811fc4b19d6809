using UnityEngine;

/// <summary>
/// The level's own script, one per level scene. It registers itself as the active level script
/// and starts gameplay, with the level clock running again after the last level's end.
/// </summary>
public class LevelScript : MonoBehaviour
{
	void Awake()
	{
		CritterEscape.ActiveLevelScript = this;
	}

	void Start()
	{
		CritterEscape.TimeLevelEnded = 0f;
		CritterEscape.GameplayActive = true;
	}
}
