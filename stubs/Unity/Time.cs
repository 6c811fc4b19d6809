// Stand-in for the Unity engine (UnityEngine): Time (the scaled game clock). Not Unity's code.
namespace UnityEngine
{
	/// <summary>The game clock; Host.Frame advances it.</summary>
	public static class Time
	{
		internal static double timeD;
		static float scale = 1f;

		public static float time { get { return (float)timeD; } }
		public static float deltaTime { get; private set; }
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
		}

		internal static void Reset()
		{
			timeD = 0;
			scale = 1f;
			deltaTime = 0;
			frameCount = 0;
		}
	}
}
