// Plays the host's part for the tests, as the example does: a fresh engine, data folder and
// backend for each test, the shared scene content (Scenes), and frames until something happens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using You42;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestGame
{
	/// <summary>Every line the game logged since the last Reset.</summary>
	public static readonly List<string> Log = new List<string>();

	static TestGame()
	{
		Application.logMessageReceived += (condition, stackTrace, type) => Log.Add(type == LogType.Exception ? "EXCEPTION " + condition : condition);
	}

	/// <summary>A fresh engine and backend, with nothing booted, on a new data folder or the given
	/// one (a later start on the same device); returns the folder.</summary>
	public static string Reset(string dir = null)
	{
		dir = dir ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Host.Reset(dir);
		Host.BuildScene = Scenes.Build;
		Manager.Shutdown(() => { });
		LocalServer.Folder = null;
		LocalServer.FacebookId = null;
		LocalServer.RequiredClientVersion = null;
		ServerManager.Initialized = false;
		typeof(ServerManager).GetField("initializing", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(Player).GetProperty("Data").SetValue(null, null);
		CritterEscape.ResetLevelStats();
		CritterEscape.GameplayActive = false;
		CritterEscape.CurrentPrologueLevel = 0;
		CritterEscape.AllLevelsArePlayable = false;
		CritterEscape.EnemyViewMod = 1f;
		CritterEscape.TimeLevelEnded = 0f;
		Log.Clear();
		return dir;
	}

	/// <summary>Boots the game through the loading scene (ServerManager.Init) in a fresh folder.</summary>
	public static string Boot()
	{
		string dir = Reset();
		SceneManager.LoadScene("UI_Loading");
		Until(() => ServerManager.Initialized);
		return dir;
	}

	/// <summary>Runs frames until done() holds; fails after the given game seconds.</summary>
	public static void Until(Func<bool> done, float seconds = 10f)
	{
		for (float t = 0; t < seconds && !done(); t += 1f / 30f)
		{
			Host.Frame();
		}
		Assert.True(done(), "timed out");
	}

	/// <summary>Boots, loads the level through CritterEscape.LoadLevel (tapping any comic away) and
	/// runs until its gameplay starts; returns the player. withGuard false takes the guard out.</summary>
	public static CEPlayer Play(int levelId, bool withGuard = false)
	{
		Boot();
		Player.CurrentChapter = CritterEscape.Levels[levelId].ChapterId;
		CritterEscape.LoadLevel(levelId);
		ComicMenu comic = UnityEngine.Object.FindObjectOfType<ComicMenu>();
		if (comic != null)
		{
			comic.OnButtonTapped_Continue();
		}
		Until(() => CritterEscape.GameplayActive && Player.Object != null);
		if (!withGuard)
		{
			foreach (CEEnemy enemy in UnityEngine.Object.FindObjectsOfType<CEEnemy>())
			{
				UnityEngine.Object.DestroyImmediate(enemy.gameObject);
			}
		}
		return Player.Object;
	}
}
