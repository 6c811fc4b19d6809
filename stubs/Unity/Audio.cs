// Stand-in for the Unity engine (UnityEngine): audio placeholders (AudioClip, AudioSource, AudioListener); no sound is made. Not Unity's code.
namespace UnityEngine
{
	/// <summary>A sound clip (blank here).</summary>
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	/// <summary>Keeps the play state of a clip.</summary>
	public class AudioSource : Behaviour
	{
		bool paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			paused = false;
		}

		public void Pause()
		{
			if (isPlaying)
			{
				isPlaying = false;
				paused = true;
			}
		}

		public void UnPause()
		{
			if (paused)
			{
				isPlaying = true;
				paused = false;
			}
		}

		public void Stop()
		{
			isPlaying = false;
			paused = false;
		}

		/// <summary>A temporary "One shot audio" object at position, gone after the clip's length.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
			if (clip is null)
			{
				return;
			}
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.spatialBlend = 1f;
			source.Play();
			Destroy(go, clip.length);
		}
	}

	/// <summary>The global listener.</summary>
	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
	}
}
