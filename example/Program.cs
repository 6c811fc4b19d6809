// A console host that does the engine's part and no more. It drives frames and input
// and lets Scenes put each scene's objects in; the game's own classes do the rest. It boots
// through ServerManager.Init() (the loading scene), opens chapter select, taps Prologue, walks the
// three prologue stages to the finish pad with the W key into chapter 1's first level, is caught
// there by the guard and sees the level restart. The game's log is printed as it goes.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		Host.Reset(args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "data"));
		Host.BuildScene = Scenes.Build;

		SceneManager.LoadScene("UI_Loading");
		if (!RunUntil(() => ServerManager.Initialized, 10))
		{
			return Fail("the backend did not start");
		}

		// The main menu (not part of these scripts) would open chapter select.
		SceneManager.LoadScene("UI_ChapterSelect");
		Host.Run(0.5f);
		UnityEngine.Object.FindObjectOfType<ChapterSelectMenu>().OnButtonTapped_Prologue();

		// The prologue's transition comic shows first; the player taps it away.
		Host.Frame();
		ComicMenu comic = UnityEngine.Object.FindObjectOfType<ComicMenu>();
		if (comic != null)
		{
			comic.OnButtonTapped_Continue();
		}

		Input.SetKey(KeyCode.W, true);
		for (int stage = 1; stage <= 3; stage++)
		{
			if (!RunUntil(() => SceneManager.GetActiveScene().name == "Level0" && CritterEscape.GameplayActive, 10))
			{
				return Fail("prologue stage " + stage + " did not start");
			}
			Console.WriteLine("[host] prologue stage {0}", CritterEscape.CurrentPrologueLevel);
			if (!RunUntil(() => !CritterEscape.GameplayActive, 20))
			{
				return Fail("prologue stage " + stage + " was not finished");
			}
		}

		if (!RunUntil(() => SceneManager.GetActiveScene().name == "Level1" && CritterEscape.GameplayActive, 10))
		{
			return Fail("chapter 1 did not start");
		}
		Console.WriteLine("[host] chapter {0}, level {1}: walking on", Player.CurrentChapter, Player.CurrentLevel);
		if (!RunUntil(() => !CritterEscape.GameplayActive, 20) || CritterEscape.LevelEscaped)
		{
			return Fail("the guard did not catch the critter");
		}
		Input.SetKey(KeyCode.W, false);
		if (!RunUntil(() => CritterEscape.GameplayActive, 10))
		{
			return Fail("the level did not restart");
		}
		Console.WriteLine("[host] level {0} restarted in scene {1}", Player.CurrentLevel, SceneManager.GetActiveScene().name);
		return 0;
	}

	static bool RunUntil(Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds; t += 1f / 30f)
		{
			if (done())
			{
				return true;
			}
			Host.Frame();
		}
		return done();
	}

	static int Fail(string what)
	{
		Console.WriteLine("[host] failed: " + what);
		return 1;
	}
}
