// Stand-in for the Unity engine (UnityEngine.SceneManagement): scene loading through the host. Not Unity's code.
namespace UnityEngine.SceneManagement
{
	/// <summary>A loaded scene.</summary>
	public struct Scene
	{
		public string name { get; internal set; }
	}

	/// <summary>Scene loads take effect at the start of the next frame (Host.Frame calls Host.BuildScene).</summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			Host.pendingScene = sceneName;
		}

		public static Scene GetActiveScene()
		{
			return new Scene { name = Host.activeScene };
		}
	}
}
