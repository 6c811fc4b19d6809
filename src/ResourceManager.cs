using UnityEngine;

/// <summary>
/// Loads audio clips, materials and prefabs by name from Resources.
/// </summary>
public static class ResourceManager
{
	public static AudioClip GetAudioClip(string name)
	{
		return Resources.Load("Audio/" + name, typeof(AudioClip)) as AudioClip;
	}

	public static Material GetMaterial(string name)
	{
		return Resources.Load("Materials/" + name, typeof(Material)) as Material;
	}

	public static GameObject GetPrefab(string name)
	{
		return Resources.Load("Prefabs/" + name, typeof(GameObject)) as GameObject;
	}
}
