// Stand-in for the Unity engine (UnityEngine): Time (scaled and unscaled game clock). Not Unity's code.
namespace UnityEngine
{
	/// <summary>The game clock; Host.Frame advances it.</summary>
	public static class Time
	{
		internal static double timeD;
		internal static double unscaledD;
		static float scale = 1f;

		public static float time { get { return (float)timeD; } }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get { return (float)unscaledD; } }
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0 ? 0 : value; }
		}

		internal static void Advance(float seconds)
		{
			frameCount++;
			deltaTime = seconds * scale;
			timeD += deltaTime;
			unscaledD += seconds;
		}

		internal static void Reset()
		{
			timeD = 0;
			unscaledD = 0;
			scale = 1f;
			deltaTime = 0;
			frameCount = 0;
		}
	}
}
