// Level flow: challenges, sound, load, complete, fail, alarm, finish pad.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using CE = CritterEscape;
using Props = Player.UnlockableProps;
using Object = UnityEngine.Object;
using You42.Core.Client;

public class LevelFlowTests
{
	/// <summary>
	/// The name of the active scene, e.g. "Level3" or "UI_Tally".
	/// </summary>
	static string Scene => SceneManager.GetActiveScene().name;

	static T Saved<T>(string container) where T : You42.Core.Client.Object
	{
		// Stays null unless LoadLocal calls back before returning.
		T saved = null;
		Data.Utils.LoadLocal<T>(container, (c, d) => saved = d);
		return saved;
	}

	/// <summary>
	/// List.Find returns null when no saved entry has that id.
	/// </summary>
	static LevelData Progress(int id) => Saved<LevelDataContainer>("levels").Levels.Find(l => l.Id == id);

	/// <summary>
	/// Returns 0 for a prop with no saved entry.
	/// </summary>
	static int SavedUnlock(Props prop) => Saved<PlayerData>("data").CostumeUnlockProgress.GetValueOrDefault((int)prop);

	// The player put on the finish pad, for one frame.
	static void ToPad()
	{
		// The player is placed one unit below the pad's marker, and one frame is stepped.
		Player.Object.transform.position = GameObject.FindGameObjectWithTag("FinishPoint").transform.position - Vector3.up;
		Host.Frame();
	}

	// A level made current with fresh counters, not loaded.
	static void At(int id)
	{
		// The chapter comes from the level's metadata, so a planted or shipped level is judged in
		// its own chapter.
		Player.CurrentChapter = CE.Levels[id].ChapterId;
		Player.CurrentLevel = id;
		CE.ResetLevelStats();
	}

	// A level in chapter 3, scene 3 (e.g. of a type no shipped level has).
	static void Plant(int id, CE.ChallengeTypes type)
	{
		// Adds or replaces the entry in CE.Levels, so a planted id can reuse an existing one, as
		// 900 does.
		CE.Levels[id] = new LevelMetadata { LevelId = id, ChapterId = 3, Index = id, Challenge = (int)type, SceneId = 3 };
	}

	static void Judged(bool completed, bool failed, int level = 0)
	{
		// The level appears on both sides so that a failing case shows which level it was; only
		// the two flags are really compared.
		Assert.Equal((completed, failed, level), (CE.ChallengeCompleted, CE.ChallengeFailed, level));
	}

	// Notes each frame (after the coroutines) when an alarm sound plays.
	class AlarmEar : MonoBehaviour
	{
		public readonly List<float> Heard = new List<float>();

		void LateUpdate()
		{
			// Records the time of each frame in which an object named alarm_loop exists.
			if (GameObject.Find("alarm_loop") != null) Heard.Add(Time.time);
		}
	}

	[Fact]
	public void SneakyChallengeFailsOnceTheGuardSeesThePlayer()
	{
		TestGame.Play(1, true);
		// A sneaky level counts as met until the player is seen.
		Judged(true, false);
		Input.SetKey(KeyCode.W, true);
		TestGame.Until(() => CE.TimesSeenByEnemies > 0, 20);
		Judged(false, true);
	}

	[Fact]
	public void CountedChallengesPassOnlyAtTheirTotalsAndNeverFail()
	{
		TestGame.Boot();
		Plant(900, CE.ChallengeTypes.Clever);
		// oneOfTwo sets both total and defeated; twoOfTwo raises only defeated and relies on the
		// total of 2 still being in place.
		Action oneOfTwo = () => (CE.TotalEnemies, CE.EnemiesDefeated) = (2, 1), twoOfTwo = () => CE.EnemiesDefeated = 2;
		var cases = new (int level, Action below, Action reached)[]
		{
			(37, () => (CE.TotalPickups, CE.PickupsCollected) = (3, 2), () => CE.PickupsCollected = 3),
			(73, oneOfTwo, twoOfTwo),
			(900, oneOfTwo, twoOfTwo),
			(108, () => (CE.TotalEnemies, CE.TimesSeenByEnemies) = (2, 1), () => CE.TimesSeenByEnemies = 2),
			(109, () => (CE.BonusCrystalsTotal, CE.BonusCrystalsCollected) = (4, 3), () => CE.BonusCrystalsCollected = 4),
			(0, () => CE.PrologueCrystalsCounter = 1, () => CE.PrologueCrystalsCounter = 0),
			(133, () => Player.Data.TotalButterfliesCollected = 499, () => Player.Data.TotalButterfliesCollected = 500),
		};
		foreach (var c in cases)
		{
			// At resets the counters, so each below step has to set its total again.
			At(c.level);
			c.below();
			Judged(false, false, c.level);
			c.reached();
			Judged(true, false, c.level);
		}
		// No type, or no metadata: never judged.
		Plant(901, CE.ChallengeTypes.None);
		At(901);
		Judged(false, false);
		// Level 999 has no metadata, so neither flag is set.
		Player.CurrentLevel = 999;
		Judged(false, false);
	}

	[Fact]
	public void LostConditionsFailAndSpeedyJudgesTheRoundedRuntime()
	{
		TestGame.Boot();
		At(38);
		Judged(true, false);
		// At level 38 no pickups is met; a single pickup fails it.
		CE.PickupsCollected = 1;
		Judged(false, true);
		At(3);
		(CE.TrappedCritters, CE.RescuedCritters) = (3, 2);
		Judged(false, false);
		CE.RescuedCritters = 3;
		Judged(true, false);
		// A lost critter fails the level even with all three rescued.
		CE.LostCritters = 1;
		Judged(false, true);
		At(2);
		(CE.TimeLevelStarted, CE.TimeLevelPaused, CE.TimeLevelEnded) = (10f, 5f, 75.004f);
		Assert.Equal(60f, CE.LevelRuntime, 3);
		Judged(true, false);
		// 60.006 rounds to 60.01, over 60, so it fails.
		CE.TimeLevelEnded = 75.006f;
		Assert.Equal(60.01f, CE.LevelRuntime, 3);
		Judged(false, true);
		(CE.TimeLevelStarted, CE.TimeLevelPaused) = (0, 0);
	}

	[Fact]
	public void ThemeFollowsMenuAndChapterResumesAndToggles()
	{
		TestGame.Boot();
		SceneManager.LoadScene("UI_ChapterSelect");
		Host.Run(0.5f);
		AudioSource theme = CE.ActiveTheme;
		Assert.Equal("main_theme", theme.clip.name);
		Assert.True(theme.isPlaying && theme.loop && theme.volume == 1f && theme.spatialBlend == 0f);
		// One theme per chapter index 0 to 6.
		string[] themes = { "ce_training_theme2", "lab_theme", "testing_center_theme", "command_center_theme", "command_center_theme", "ce_training_theme2", "ce_meadow_music" };
		for (int chapter = 0; chapter < themes.Length; chapter++)
		{
			Player.CurrentChapter = chapter;
			CE.SetThemeToBase();
			Assert.Equal(themes[chapter], theme.clip.name);
		}
		// Chapter 9 is past the list and still gets the meadow music.
		Player.CurrentChapter = 9;
		CE.SetThemeToBase();
		Assert.Equal("ce_meadow_music", theme.clip.name);
		Player.CurrentChapter = 1;
		CE.SetThemeToBase();
		CE.LoadLevel(1);
		// LoadLevel stops the theme, and SetThemeToBase starts it again.
		Assert.False(theme.isPlaying);
		CE.SetThemeToBase();
		Assert.True(theme.isPlaying);
		Assert.Equal("ce_meadow_music", CE.LastActiveThemeClip.name);
		CE.ToggleMusic();
		CE.SetThemeToMain();
		// While music is toggled off, switching themes keeps the volume at 0.
		Assert.Equal(0f, theme.volume);
		CE.ToggleMusic();
		Assert.Equal(1f, theme.volume);
		CE.ToggleSound();
		Assert.Equal(0f, AudioListener.volume);
		CE.ToggleSound();
		Assert.Equal(1f, AudioListener.volume);
	}

	[Fact]
	public void SoundsPlayFlatOrOneUnitFromTheCameraUntilTheFrameEnds()
	{
		TestGame.Play(1);
		AudioClip clip = ResourceManager.GetAudioClip("death");
		// The flat sound is found by the clip's name, with no spatial blend and the given volume.
		CE.PlaySound(clip, 0.5f);
		AudioSource flat = GameObject.Find("death").GetComponent<AudioSource>();
		Assert.True(flat.isPlaying && flat.spatialBlend == 0f && flat.volume == 0.5f);
		Vector3 cam = CE.CameraController.CachedTransform.position;
		Vector3 far = cam + new Vector3(30, -20, 40);
		// Three positional calls: one far off, one at the camera, one with no clip.
		CE.PlaySound(clip, far, 0.7f);
		CE.PlaySound(clip, cam, 0.7f);
		CE.PlaySound(null, far, 0.7f);
		var shots = Object.FindObjectsOfType<AudioSource>().Where(s => s.name == "One shot audio").Select(s => s.transform.position).OrderBy(p => (p - cam).magnitude).ToList();
		// The call with the null clip makes no source, so two remain.
		Assert.Equal(2, shots.Count);
		Assert.Equal(cam, shots[0]);
		Assert.Equal(1f, (shots[1] - cam).magnitude, 3);
		// The far sound sits exactly one unit from the camera, in the direction of its position;
		// the one at the camera stays there.
		Assert.Equal(1f, Vector3.Dot(shots[1] - cam, Vector3.Normalize(far - cam)), 3);
		Host.Frame();
		// A frame later every source made here is gone.
		Assert.Null(GameObject.Find("death"));
		Assert.Null(GameObject.Find("One shot audio"));
		Object.DestroyImmediate(CE.CameraController.gameObject);
		CE.PlaySound(clip, far, 0.7f);
		// Without a camera controller, the sound is placed at the given position itself.
		Assert.Equal(far, GameObject.Find("One shot audio").transform.position);
	}

	[Fact]
	public void LoadLevelResetsStatsSavesTheLevelAndStartsItsScene()
	{
		TestGame.Boot();
		Plant(902, CE.ChallengeTypes.Clever);
		Player.CurrentChapter = 3;
		(CE.TimesSeenByEnemies, CE.LostCritters, CE.TimeLevelEnded, Time.timeScale) = (2, 1, 5f, 0.5f);
		CE.LoadLevel(902);
		Assert.Equal((0, 0, 1f), (CE.TimesSeenByEnemies, CE.LostCritters, Time.timeScale));
		// LoadLevel saves the level under its chapter id 3 before the scene changes.
		Assert.Equal(902, Saved<PlayerData>("data").CurrentLevels[3]);
		Host.Frame();
		// Planted level 902 has scene id 3, so "Level3" loads.
		Assert.Equal("Level3", Scene);
		TestGame.Until(() => CE.GameplayActive);
		Assert.Equal(0f, CE.TimeLevelEnded);
	}

	[Fact]
	public void IntroMovieOrTransitionComicComesBeforeTheLevel()
	{
		TestGame.Boot();
		foreach (int id in new[] { 37, 73 })
		{
			Player.CurrentChapter = CE.Levels[id].ChapterId;
			CE.LoadLevel(id);
			// Levels 37 and 73 play their chapter movie first, so the level scene doesn't follow
			// one frame later.
			Assert.Contains("Playing movie chapter" + Player.CurrentChapter + ".mp4", TestGame.Log);
			Host.Frame();
			Assert.NotEqual("Level" + id, Scene);
			TestGame.Until(() => Scene == "Level" + id && CE.GameplayActive);
		}
		Player.CurrentChapter = 1;
		CE.LoadLevel(2);
		// Level 2 waits on a transition comic until Continue is tapped; two seconds pass without a
		// change.
		Assert.Contains("Showing comic 2 (transition [True])", TestGame.Log);
		Host.Run(2f);
		Assert.NotEqual("Level2", Scene);
		Object.FindObjectOfType<ComicMenu>().OnButtonTapped_Continue();
		TestGame.Until(() => Scene == "Level2" && CE.GameplayActive);
		// The log is cleared so that only level 38's load is checked for movies and comics.
		TestGame.Log.Clear();
		Player.CurrentChapter = 2;
		CE.LoadLevel(38);
		Host.Frame();
		Assert.Equal("Level38", Scene);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Playing") || l.StartsWith("Showing"));
	}

	[Fact]
	public void WalkingOntoThePadCompletesAChapterLevelAndOpensTheTally()
	{
		TestGame.Play(1);
		CE.SetThemeToBase();
		(CE.EnemiesGassed, CE.EnemiesBurned, CE.EnemiesOozed, CE.EnemiesZapped, CE.FoundCrystal) = (2, 3, 4, 5, true);
		bool door = false;
		float volume = -1;
		// Captures, at the moment of completion, whether the end door exists and the theme's
		// volume.
		Action onDone = () => { door = GameObject.Find("end_level_door1") != null; volume = CE.ActiveTheme.volume; };
		CE.OnLevelCompleted += onDone;
		try
		{
			Input.SetKey(KeyCode.W, true);
			TestGame.Until(() => CE.LevelEscaped, 20);
		}
		finally
		{
			// Unsubscribed in finally, because the event is static and would otherwise run in
			// later cases.
			CE.OnLevelCompleted -= onDone;
		}
		float doneAt = Time.time, runtime = CE.LevelRuntime;
		Assert.Equal((true, 0f), (door, volume));
		// Three stars, the crystal saved, and level 2 unlocked.
		Assert.Equal((3, true, true), (Progress(1).Stars, Progress(1).Crystal, Progress(2).Unlocked));
		PlayerData data = Saved<PlayerData>("data");
		Assert.Equal((1, 1), (data.TotalLevelsCompleted, data.TotalChallengesCompleted));
		// The first four values come from the preset counters; sneaky and crystal add one each.
		Assert.Equal(new[] { 2, 3, 4, 5, 1, 1 }, new[] { Props.GaseousUse, Props.FireUse, Props.OozeUse, Props.ZapUse, Props.SneakyComplete, Props.CollectCrystal }.Select(SavedUnlock));
		Host.Run(0.5f);
		// The runtime is frozen once the level is escaped.
		Assert.Equal(runtime, CE.LevelRuntime);
		TestGame.Until(() => Scene == "UI_Tally", 3);
		// The tally scene opens 1 to 1.1 s after completion.
		Assert.InRange(Time.time - doneAt, 1f, 1.1f);
	}

	[Fact]
	public void EachMetChallengeTypeAddsToItsCostumeAndLevel108PlaysTheOutro()
	{
		TestGame.Boot();
		Plant(900, CE.ChallengeTypes.Clever);
		var expected = new Dictionary<int, Props?>
		{
			{ 37, Props.GreedyComplete }, { 2, Props.SpeedyComplete }, { 1, Props.SneakyComplete }, { 73, Props.GladiatorComplete },
			{ 38, Props.RiskyComplete }, { 3, Props.HeroicComplete }, { 108, Props.ShowoffComplete }, { 900, Props.CleverComplete }, { 133, null },
		};
		foreach (var e in expected)
		{
			At(e.Key);
			// A copy taken before completing, so the comparison below sees only what
			// LevelCompleted changed.
			var before = new Dictionary<int, int>(Player.Data.CostumeUnlockProgress);
			TestGame.Log.Clear();
			CE.LevelCompleted();
			Assert.Equal(e.Key == 108, TestGame.Log.Contains("Playing movie outro.mp4"));
			// A key new in the progress counts as changed, since its old value reads as 0.
			var changed = Player.Data.CostumeUnlockProgress.Where(kv => kv.Value != before.GetValueOrDefault(kv.Key)).Select(kv => (Props)kv.Key);
			// Level 133 changes nothing, and each other level changes only its one prop.
			Assert.Equal(e.Value == null ? new Props[0] : new[] { e.Value.Value }, changed);
		}
		At(1);
		CE.TimesSeenByEnemies = 1;
		int sneaky = Player.Data.CostumeUnlockProgress[(int)Props.SneakyComplete];
		// Once the player has been seen, level 1 no longer adds to the sneaky prop.
		CE.LevelCompleted();
		Assert.Equal(sneaky, Player.Data.CostumeUnlockProgress[(int)Props.SneakyComplete]);
	}

	[Fact]
	public void PrologueRunsThreeStagesThenChapterOne()
	{
		TestGame.Boot();
		SceneManager.LoadScene("UI_ChapterSelect");
		Host.Run(0.5f);
		Object.FindObjectOfType<ChapterSelectMenu>().OnButtonTapped_Prologue();
		Object.FindObjectOfType<ComicMenu>().OnButtonTapped_Continue();
		for (int stage = 1; stage <= 3; stage++)
		{
			TestGame.Until(() => Scene == "Level0" && CE.GameplayActive);
			Assert.Equal(stage, CE.CurrentPrologueLevel);
			// No progress is saved for level 0 until all three stages are done.
			Assert.Null(Progress(0));
			ToPad();
		}
		// After the third pad, chapter 1 level 1 loads.
		TestGame.Until(() => Scene == "Level1" && CE.GameplayActive);
		Assert.Equal((1, 1), (Player.CurrentChapter, Player.CurrentLevel));
		Assert.True(Progress(0).Stars > 0);
	}

	[Fact]
	public void BonusLevelAddsItsCrystalsOnlyTheFirstTime()
	{
		TestGame.Play(109);
		for (int run = 1; run <= 2; run++)
		{
			(CE.BonusCrystalsTotal, CE.FoundCrystal) = (6, true);
			ToPad();
			// The second run leaves CollectCrystal at 6, while TotalLevelsCompleted counts each
			// run.
			Assert.Equal((6, run, 1), (SavedUnlock(Props.CollectCrystal), Saved<PlayerData>("data").TotalLevelsCompleted, Progress(109).Stars));
			TestGame.Until(() => Scene == "UI_LevelSelect", 1.5f);
			CE.LoadLevel(109);
			TestGame.Until(() => CE.GameplayActive);
		}
		// The bonus level never counts as a challenge.
		Assert.Equal(0, Player.Data.TotalChallengesCompleted);
	}

	[Fact]
	public void CaughtPlayerFailsAndTheLevelRestartsAfterThreeSeconds()
	{
		TestGame.Play(1, true);
		CE.SetThemeToBase();
		LevelScript failed = CE.ActiveLevelScript;
		bool death = false;
		float volume = -1, failedAt = 0;
		// Captures, at the moment of failure, whether the death sound exists, the theme's volume
		// and the time.
		Action onFailed = () => { death = GameObject.Find("death") != null; volume = CE.ActiveTheme.volume; failedAt = Time.time; };
		CE.OnLevelFailed += onFailed;
		try
		{
			Input.SetKey(KeyCode.W, true);
			TestGame.Until(() => failedAt > 0, 20);
		}
		finally
		{
			CE.OnLevelFailed -= onFailed;
		}
		Input.SetKey(KeyCode.W, false);
		Assert.Equal((true, 0f), (death, volume));
		Assert.True(CE.TimesSeenByEnemies > 0);
		Host.Run(2.8f);
		// At 2.8 s the failed level's script is still active.
		Assert.Same(failed, CE.ActiveLevelScript);
		TestGame.Until(() => CE.ActiveLevelScript != failed && CE.GameplayActive, 1);
		// A fresh level script starts 3 to 3.2 s after the failure.
		Assert.InRange(Time.time - failedAt, 3f, 3.2f);
		Assert.Equal("Level1", Scene);
		// The restart resets the sightings, and the level's one enemy is counted again.
		Assert.Equal((0, 1), (CE.TimesSeenByEnemies, CE.TotalEnemies));
	}

	[Fact]
	public void AlarmRevealsThePlayerSoundsOnEvenSecondsAndStops()
	{
		TestGame.Play(1, true);
		// At z -30 the player stays unseen for two seconds.
		Player.Object.transform.position = new Vector3(0, 0, -30);
		Host.Run(2f);
		Assert.Equal(0, CE.TimesSeenByEnemies);
		AlarmEar ear = new GameObject("Ear").AddComponent<AlarmEar>();
		float start = Time.time;
		CE.ActivateAlarm(4f);
		Assert.NotNull(GameObject.Find("alarm_loop"));
		Host.Run(1.5f);
		// The alarm reveals the player to the level's enemy once.
		Assert.Equal(1, CE.TimesSeenByEnemies);
		Object.DestroyImmediate(Object.FindObjectOfType<CEEnemy>().gameObject);
		CE.ActivateAlarm(4f);
		TestGame.Until(() => CE.AlarmDuration == 0, 6);
		Assert.InRange(Time.time - start, 4.9f, 5.2f);
		// Apart from second 0, alarm_loop is heard only around the third second after the start.
		Assert.Equal(new[] { 3 }, ear.Heard.Select(t => (int)Math.Round(t - start)).Where(s => s > 0).Distinct());
		CE.ActivateAlarm(10f);
		Host.Run(1.5f);
		CE.DisableAlarm();
		ear.Heard.Clear();
		Host.Run(3f);
		// After DisableAlarm no loop object appears, and the duration is 0.
		Assert.Empty(ear.Heard);
		Assert.Equal(0f, CE.AlarmDuration);
	}

	[Fact]
	public void FinishPadTakesOnlyThePlayerOnceAndCallsCrittersIn()
	{
		TestGame.Play(1);
		GameObject crate = new GameObject("Crate");
		crate.transform.position = new Vector3(-1.5f, 1, 28.5f);
		crate.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
		GameObject go = new GameObject("RescuedCritter");
		go.SetActive(false);
		go.transform.position = new Vector3(3, 0, 25);
		go.AddComponent<CharacterController>().center = Vector3.up;
		// The critter is built inactive, like the enemies, so its fields are set before it is
		// activated.
		NPC_RescuedCritter critter = go.AddComponent<NPC_RescuedCritter>();
		critter.CachedModel = new GameObject("Model");
		critter.CachedModel.AddComponent<Animation>();
		critter.CachedCritterRenderer = critter.CachedModel.AddComponent<MeshRenderer>();
		go.SetActive(true);
		Host.Run(0.2f);
		Assert.True(CE.GameplayActive);
		ToPad();
		Player.Object.transform.position = Vector3.zero;
		// Leaving and reentering the pad still logs completion only once.
		Host.Frame();
		ToPad();
		Assert.Single(TestGame.Log, "Level Completed!");
		// The critter has to come within one unit of the player in under 0.9 s.
		TestGame.Until(() => (go.transform.position - Player.Object.transform.position).magnitude < 1f, 0.9f);
	}
}
