// Menus: the About menu, chapter select, chapter purchase and BaseMenu.OnMenuLoaded,
// driven as the host does: scenes from Scenes, taps = the menus' OnButtonTapped_* methods.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Drives the About, chapter-select and chapter-purchase menus by loading each scene with Open,
/// calling the tap handlers directly and reading the active scene through Scene. Every test starts
/// from TestGame.Reset or TestGame.Boot, which clears the static game and player state, and Boot is
/// used wherever player data must already exist. Many tests follow a navigating tap with a second
/// tap that must be ignored, which checks that a menu navigates only once and stays blocked while a
/// modal or a purchase is open. Star totals come from LevelsIn, so they follow the level table.
/// </summary>
public class MenuTests
{
	/// <summary>A store that takes payment (tests only).</summary>
	class PaidStore : Store
	{
		public override bool Charge(Product product)
		{
			return true;
		}
	}

	/// <summary>
	/// One frame after the load lets the new scene's objects start. Returns null when the scene
	/// holds no T.
	/// </summary>
	static T Open<T>(string scene) where T : UnityEngine.Object
	{
		SceneManager.LoadScene(scene);
		Host.Frame();
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// The frame comes first because a load asked for by a tap only takes effect on a later frame.
	/// Reading the name straight away would still give the old scene.
	/// </summary>
	static string Scene()
	{
		Host.Frame();
		return SceneManager.GetActiveScene().name;
	}

	static ChapterSelectMenuChapter Chapter(int id)
	{
		// First throws when no chapter widget in the scene has that id.
		return UnityEngine.Object.FindObjectsOfType<ChapterSelectMenuChapter>().First(c => c.ChapterId == id);
	}

	/// <summary>
	/// Counts the levels whose chapter id passes the filter. The callers multiply by three stars
	/// per level, so a chapter of 10 levels shows "0 / 30".
	/// </summary>
	static int LevelsIn(Func<int, bool> chapter)
	{
		return CritterEscape.Levels.Values.Count(l => chapter(l.ChapterId));
	}

	[Fact]
	public void About_BackLoadsMainOnce()
	{
		TestGame.Reset();
		AboutMenu menu = Open<AboutMenu>("UI_About");
		// Back is tapped first, so the Support tap after it must be dropped. No modal may appear,
		// and UI_Main is loaded only once.
		menu.OnButtonTapped_Back();
		menu.OnButtonTapped_SupportRequest();
		Assert.Null(UnityEngine.Object.FindObjectOfType<Modal_Support>());
		Assert.Equal("UI_Main", Scene());
	}

	[Fact]
	public void About_LinkButtonsOpenTheirUrls()
	{
		TestGame.Reset();
		AboutMenu menu = Open<AboutMenu>("UI_About");
		var taps = new (Action tap, string part)[]
		{
			(menu.OnButtonTapped_Twitter, "twitter"), (menu.OnButtonTapped_Facebook, "facebook"),
			(menu.OnButtonTapped_Youtube, "youtube"), (menu.OnButtonTapped_PrivacyPolicy, "privacypolicy"),
			(menu.OnButtonTapped_Selrolin, "studio-site"),
		};
		// Each tap must add exactly one URL containing its part. Afterwards all five URLs must
		// differ and the menu must not leave UI_About.
		foreach (var (tap, part) in taps)
		{
			int before = Host.OpenedUrls.Count;
			tap();
			Assert.Equal(before + 1, Host.OpenedUrls.Count);
			Assert.Contains(part, Host.OpenedUrls.Last());
		}
		Assert.Equal(5, Host.OpenedUrls.Distinct().Count());
		Assert.Equal("UI_About", Scene());
	}

	[Fact]
	public void About_SupportModalHoldsTheMenuUntilClosed()
	{
		TestGame.Reset();
		AboutMenu menu = Open<AboutMenu>("UI_About");
		menu.OnButtonTapped_SupportRequest();
		// The second tap must not open a second modal.
		menu.OnButtonTapped_SupportRequest();
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Modal_Support>());
		// Back is ignored while the modal is open.
		menu.OnButtonTapped_Back();
		Assert.Equal("UI_About", Scene());

		UnityEngine.Object.FindObjectOfType<Modal_Support>().OnButtonTapped_Close();
		// The frame lets the closed modal be destroyed before the search for it runs.
		Host.Frame();
		Assert.Null(UnityEngine.Object.FindObjectOfType<Modal_Support>());
		menu.OnButtonTapped_Back();
		Assert.Equal("UI_Main", Scene());
	}

	[Fact]
	public void ChapterSelect_ShowsStarsAndPlaysMainTheme()
	{
		TestGame.Boot();
		// Three stars in chapter 1 and two in the prologue (chapter 0) give "3 / …", because the
		// prologue is left out of both the collected stars and the total.
		Player.CurrentChapter = (int)ChapterIdentifiers.CHAPTER1;
		Player.CurrentLevel = 2;
		Player.SetCurrentLevelProgress(3);
		Player.CurrentChapter = (int)ChapterIdentifiers.PROLOGUE;
		Player.CurrentLevel = 0;
		Player.SetCurrentLevelProgress(2);
		CritterEscape.SetThemeToBase();

		ChapterSelectMenu menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		Assert.Equal("3 / " + LevelsIn(c => c != 0) * 3, menu.TotalStarsCollected.text);
		Assert.Equal("main_theme", CritterEscape.ActiveTheme.clip.name);
		Assert.True(CritterEscape.ActiveTheme.isPlaying);
		menu.OnButtonTapped_Back();
		Assert.Equal("UI_Main", Scene());
	}

	[Fact]
	public void ChapterSelect_ScrollPageRestoredAndSaved()
	{
		TestGame.Boot();
		ChapterSelectMenu menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		// A fresh boot starts on page 1. Back stores the page under the "csmp" pref, and the next
		// opening of the menu restores it.
		Assert.Equal(1, menu.controller.TargetPage);
		menu.controller.GoToScreen(4);
		menu.OnButtonTapped_Back();
		Assert.Equal("UI_Main", Scene());
		Assert.Equal(4, PlayerPrefs.GetInt("csmp", -1));

		menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		Assert.Equal(4, menu.controller.TargetPage);
	}

	[Fact]
	public void ChapterSelect_GrassyHillNeedsAllThreeItems()
	{
		TestGame.Boot();
		// Items 1 and 3 are owned and item 2 is missing. The hill stays locked, and the tap
		// neither navigates nor clears isReady.
		Player.Data.Items.AddRange(new[] { 1, 3 });
		ChapterSelectMenu menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		Assert.True(menu.GrassyHill_Locked.activeSelf);
		Assert.True(menu.GrassyHill_Item1_Owned.activeSelf);
		Assert.False(menu.GrassyHill_Item2_Owned.activeSelf);
		Assert.True(menu.GrassyHill_Item3_Owned.activeSelf);
		menu.OnButtonTapped_GrassyHill();
		Assert.True(menu.isReady);
		Assert.Equal("UI_ChapterSelect", Scene());

		// With AllLevelsArePlayable set, the lock is bypassed and the tap sets the hill chapter.
		CritterEscape.AllLevelsArePlayable = true;
		menu.OnButtonTapped_GrassyHill();
		Assert.Equal((int)ChapterIdentifiers.HILL, Player.CurrentChapter);

		CritterEscape.AllLevelsArePlayable = false;
		// Once all three items are owned, the reopened menu unlocks the hill, shows the butterfly
		// total, and starts a hill level whose scene is named "Level" plus its SceneId.
		Player.Data.Items.Add(2);
		Player.Data.TotalButterfliesCollected = 42;
		menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		Assert.False(menu.GrassyHill_Locked.activeSelf);
		Assert.Equal("42", menu.GrassyHill_Butterflies.text);
		menu.OnButtonTapped_GrassyHill();
		Assert.Equal((int)ChapterIdentifiers.HILL, CritterEscape.Levels[Player.CurrentLevel].ChapterId);
		Assert.Equal("Level" + CritterEscape.Levels[Player.CurrentLevel].SceneId, Scene());
	}

	[Fact]
	public void ChapterSelect_ChapterButtonsLoadLevelSelectOnce()
	{
		TestGame.Boot();
		Player.Data.UnlockedChapters.Remove((int)ChapterIdentifiers.CHAPTER1);
		ChapterSelectMenu menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		// With chapter 1 locked, this tap does nothing and the menu stays ready. Single also
		// proves that the Facebook tap after it is the first URL opened.
		menu.OnButtonTapped_Chapter1();
		Assert.True(menu.isReady);
		Assert.Equal("UI_ChapterSelect", Scene());
		menu.OnButtonTapped_Facebook();
		Assert.Contains("facebook", Host.OpenedUrls.Single());
		Player.Data.UnlockedChapters.Add((int)ChapterIdentifiers.CHAPTER1);

		var buttons = new List<(Action<ChapterSelectMenu> tap, ChapterIdentifiers chapter)>
		{
			(m => m.OnButtonTapped_Chapter1(), ChapterIdentifiers.CHAPTER1),
			(m => m.OnButtonTapped_Chapter2(), ChapterIdentifiers.CHAPTER2),
			(m => m.OnButtonTapped_Chapter3(), ChapterIdentifiers.CHAPTER3),
			(m => m.OnButtonTapped_Bonus(), ChapterIdentifiers.BONUS),
		};
		foreach (var (tap, chapter) in buttons)
		{
			menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
			// After each chapter tap, the Back and Prologue taps must be ignored, so the chapter
			// and the level-select scene come from the first tap only.
			tap(menu);
			menu.OnButtonTapped_Back();
			menu.OnButtonTapped_Prologue();
			Assert.Equal((int)chapter, Player.CurrentChapter);
			Assert.Equal("UI_LevelSelect", Scene());
		}
	}

	[Fact]
	public void ChapterSelect_PrologueLoadsItsLevelAfterTheComic()
	{
		TestGame.Boot();
		ChapterSelectMenu menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		menu.OnButtonTapped_Prologue();
		// The Prologue tap already set prologue level 1, so this Chapter2 tap is ignored.
		menu.OnButtonTapped_Chapter2();
		Assert.Equal((int)ChapterIdentifiers.PROLOGUE, Player.CurrentChapter);
		Assert.Equal(1, CritterEscape.CurrentPrologueLevel);
		Host.Run(1f);
		// A Unity object compares as false once it is destroyed. After a second the menu is gone,
		// but the scene is still UI_ChapterSelect until the comic's Continue loads the chapter-0
		// level.
		Assert.False(menu);
		Assert.Equal("UI_ChapterSelect", SceneManager.GetActiveScene().name);

		UnityEngine.Object.FindObjectOfType<ComicMenu>().OnButtonTapped_Continue();
		Assert.Equal("Level" + CritterEscape.Levels[Player.CurrentLevel].SceneId, Scene());
		Assert.Equal(0, CritterEscape.Levels[Player.CurrentLevel].ChapterId);
		TestGame.Until(() => CritterEscape.GameplayActive);
	}

	[Fact]
	public void ChapterPurchase_UnpaidLogsAndStaysLocked()
	{
		TestGame.Boot();
		ChapterSelectMenu menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		// After Boot, chapter 1 is unlocked and chapter 2 is locked.
		ChapterSelectMenuChapter open = Chapter(1), locked = Chapter(2);
		Assert.True(open.UnlockedPanel.activeSelf);
		Assert.False(open.LockedPanel.activeSelf);
		Assert.Equal("0 / " + LevelsIn(c => c == 1) * 3, open.Text_Stars.text);
		Assert.True(locked.LockedPanel.activeSelf);
		Assert.False(locked.UnlockedPanel.activeSelf);

		// The boot store rejects the charge. The log must name the product, and three seconds
		// later the chapter is still locked and the menu is ready again.
		locked.PurchaseButton.GetComponent<IAPButton>().Purchase();
		Assert.Contains(TestGame.Log, l => l.StartsWith("Purchase failed for product [chapter2]"));
		Host.Run(3f);
		Assert.False(Player.ChapterUnlocked(2));
		Assert.True(locked.LockedPanel.activeSelf);
		Assert.True(menu.isReady);
	}

	[Fact]
	public void ChapterPurchase_PaidUnlocksSavesAndRearmsTheMenu()
	{
		TestGame.Boot();
		Store.Current = new PaidStore();
		ChapterSelectMenu menu = Open<ChapterSelectMenu>("UI_ChapterSelect");
		ChapterSelectMenuChapter chapter = Chapter(3);
		chapter.PurchaseButton.GetComponent<IAPButton>().Purchase();
		// The menu stays not ready while the purchase is pending, so Back is ignored.
		Assert.False(menu.isReady);
		menu.OnButtonTapped_Back();
		Assert.Equal("UI_ChapterSelect", Scene());

		// Once the menu is ready again, the chapter must be unlocked, its panels swapped, its
		// stars shown and the unlock written to the local "data" save.
		TestGame.Until(() => menu.isReady);
		Assert.True(Player.ChapterUnlocked(3));
		Assert.False(chapter.LockedPanel.activeSelf);
		Assert.True(chapter.UnlockedPanel.activeSelf);
		Assert.Equal("0 / " + LevelsIn(c => c == 3) * 3, chapter.Text_Stars.text);
		PlayerData saved = null;
		You42.Core.Client.Data.Utils.LoadLocal<PlayerData>("data", (name, data) => saved = data);
		Assert.Contains(3, saved.UnlockedChapters);

		// A chapter that was just bought opens level select like any unlocked chapter.
		menu.OnButtonTapped_Chapter3();
		Assert.Equal("UI_LevelSelect", Scene());
	}

	[Fact]
	public void OnMenuLoaded_FiresWithTheMenusName()
	{
		TestGame.Boot();
		var names = new List<string>();
		Action<string> handler = names.Add;
		// OnMenuLoaded is a static event. The finally block unsubscribes the handler so that later
		// tests don't add to this list.
		BaseMenu.OnMenuLoaded += handler;
		try
		{
			Open<AboutMenu>("UI_About").OnButtonTapped_SupportRequest();
			Open<ChapterSelectMenu>("UI_ChapterSelect");
		}
		finally
		{
			BaseMenu.OnMenuLoaded -= handler;
		}
		// The support modal reports its own name between the two menus, in load order.
		Assert.Equal(new[] { "AboutMenu", "Modal_Support", "ChapterSelectMenu" }, names);
	}
}
