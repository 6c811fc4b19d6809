using UnityEngine;
using System.Collections;

/// <summary>
/// Plays full-screen movies. No movie art ships with the game, so a movie is logged and ends at
/// the next frame.
/// </summary>
public class MoviePlayer : MonoBehaviour
{
	/// <summary>
	/// Plays a movie, then calls onDone.
	/// </summary>
	/// <param name="file">The movie file, e.g. "outro.mp4".</param>
	/// <param name="onDone">Called when the movie ends.</param>
	/// <param name="skippable">Whether the player may skip the movie.</param>
	public static void Play(string file, System.Action onDone, bool skippable)
	{
		Debug.LogFormat("Playing movie {0}", file);
		MoviePlayer player = new GameObject("MoviePlayer").AddComponent<MoviePlayer>();
		DontDestroyOnLoad(player.gameObject);
		player.StartCoroutine(player.PlayRoutine(onDone));
	}

	private IEnumerator PlayRoutine(System.Action onDone)
	{
		yield return null;
		Destroy(gameObject);
		if (onDone != null)
		{
			onDone();
		}
	}
}
