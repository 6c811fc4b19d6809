// Boot through ServerManager.Init on the You42 stand-in and the metadata look-ups.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using You42;
using Xunit;

public class BootTests
{
	/// <summary>A later start on the same device (TestGame.Reset keeping the folder); server folder
	/// and Facebook id given.</summary>
	static void Restart(string dir, string serverFolder = null, string facebookId = null)
	{
		TestGame.Reset(dir);
		// Passing null makes LocalServer.Folder fall back to persistentDataPath/You42/server. A
		// folder given explicitly lets a second device share one server.
		LocalServer.Folder = serverFolder;
		LocalServer.FacebookId = facebookId;
	}

	static void BootIn(string dir, string serverFolder = null, string facebookId = null)
	{
		Restart(dir, serverFolder, facebookId);
		SceneManager.LoadScene("UI_Loading");
		TestGame.Until(() => ServerManager.Initialized);
	}

	static string Local(string dir, string container)
	{
		// Mirrors the path Data.Utils.LocalPath builds, with dir as the data root.
		return Path.Combine(dir, "You42", "local", container + ".json");
	}

	static string ShippedFile(string name)
	{
		return Path.Combine(Path.GetDirectoryName(typeof(ServerManager).Assembly.Location), "Resources", "Data", name + ".json");
	}

	/// <summary>A container as shipped in the build's Resources/Data.</summary>
	static T Shipped<T>(string name)
	{
		return JsonConvert.DeserializeObject<T>(File.ReadAllText(ShippedFile(name)));
	}

	static JArray Accounts(string serverFolder)
	{
		// Reads the indented list that LocalServer.SaveAccounts writes, with one object per
		// account.
		return JArray.Parse(File.ReadAllText(Path.Combine(serverFolder, "accounts.json")));
	}

	[Fact]
	public void FirstStartCreatesAccountDataAndLoadsShippedMetadata()
	{
		string dir = TestGame.Boot();

		JArray accounts = Accounts(LocalServer.Folder);
		Assert.Single(accounts);
		// LocalServer.DeviceId trims the file text, so the account's DeviceId must equal the
		// trimmed text.
		Assert.Equal(File.ReadAllText(Path.Combine(dir, "You42", "device_id")).Trim(), (string)accounts[0]["DeviceId"]);
		// Method 0 is AuthenticationMethods.DEFAULT, the device login.
		Assert.Equal(0, JObject.Parse(File.ReadAllText(Local(dir, "login")))["Method"].Value<int>());
		Assert.Contains("Creating default data", TestGame.Log);
		Assert.Equal(new[] { 0, 1, 5, 6 }, JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(Local(dir, "data"))).UnlockedChapters);
		Assert.Empty(JsonConvert.DeserializeObject<LevelDataContainer>(File.ReadAllText(Local(dir, "levels"))).Levels);
		Assert.True(Player.ChapterUnlocked(1) && !Player.ChapterUnlocked(2));

		// Every shipped container is loaded and cached locally.
		var levels = new[] { "levels_a", "levels_b", "levels_c", "levels_d" }.SelectMany(n => Shipped<LevelMetadataContainer>(n).Levels);
		// Ids are sorted on both sides because only the set of ids from the four level files is
		// checked, not the order in which they are merged.
		Assert.Equal(levels.Select(l => l.LevelId).OrderBy(i => i), CritterEscape.Levels.Keys.OrderBy(i => i));
		Assert.Equal(Shipped<CostumeMetadataContainer>("costumes").Costumes.Select(c => c.Id), CritterEscape.Costumes.Keys);
		Assert.Equal(Shipped<ChapterMetadataContainer>("chapters").Chapters.Select(c => c.Id), CritterEscape.Chapters.Keys);
		Assert.Equal(Shipped<ChallengeMetadataContainer>("challenges").Challenges.Select(c => c.Id), CritterEscape.Challenges.Keys);
		Assert.Equal(Shipped<PreviewMetadataContainer>("previews").Previews.Select(c => c.Id), CritterEscape.Previews.Keys);
		foreach (string name in new[] { "costumes", "previews", "challenges", "chapters", "levels_a", "levels_b", "levels_c", "levels_d" })
		{
			Assert.True(File.Exists(Local(dir, name)), name);
		}

		// GetLanguageInfo builds the name from the enum: ENGLISH gives "E" + "nglish" = "English".
		// The pref 0 below is Languages.ENGLISH.
		Assert.Contains("Setting Language to [English] Succeeded!", TestGame.Log);
		Assert.Equal(0, PlayerPrefs.GetInt("lang", -1));
	}

	[Fact]
	public void LaterStartLoadsSavedDataAndCachedMetadataSkippingDuplicateIds()
	{
		string dir = TestGame.Boot();
		string server = LocalServer.Folder;
		Player.Data.TotalButterfliesCollected = 7;
		Player.CurrentChapter = 1;
		Player.CurrentLevel = 2;
		Player.SetCurrentLevelProgress(2);
		Player.Save();
		PlayerData before = Player.Data;

		// The cached levels_b copy loses level 38 and gains a second entry for level 1.
		var cached = JsonConvert.DeserializeObject<LevelMetadataContainer>(File.ReadAllText(Local(dir, "levels_b")));
		cached.Levels.RemoveAll(l => l.LevelId == 38);
		// Data.Utils.UpdateMetadata answers the locally saved copy. This edited cache is therefore
		// what loads, and the shipped file is not read again.
		cached.Levels.Add(new LevelMetadata() { LevelId = 1, ChapterId = 2, Index = 3, Challenge = 1, SceneId = 1 });
		File.WriteAllText(Local(dir, "levels_b"), JsonConvert.SerializeObject(cached));

		BootIn(dir);

		Assert.DoesNotContain("No default Login info exists.", TestGame.Log);
		Assert.DoesNotContain("Creating default data", TestGame.Log);
		Assert.Contains("Login Response returned with status [SUCCESS]", TestGame.Log);
		Assert.Single(Accounts(server));
		// A new PlayerData object shows the data was read back from disk rather than kept from the
		// earlier run.
		Assert.NotSame(before, Player.Data);
		Assert.Equal(7, Player.Data.TotalButterfliesCollected);
		Assert.True(Player.LevelCompleted(2));
		Assert.Equal(2, Player.StarsCollectedForChapter(1));

		Assert.False(CritterEscape.Levels.ContainsKey(38));
		Assert.True(CritterEscape.Levels.ContainsKey(37));
		// The first entry for id 1 is kept. The later entry, with chapter 2, is rejected and
		// logged.
		Assert.Equal(1, CritterEscape.Levels[1].ChapterId);
		Assert.Contains("Failed to add duplicate id [1] with chapter [2] and index [3]", TestGame.Log);
	}

	[Fact]
	public void MetadataNeitherCachedNorShippedLeavesItsTableEmptyAndBootCompletes()
	{
		string previews = ShippedFile("previews");
		// The shipped previews file is moved aside and restored in finally, even if Boot throws,
		// so later tests still find it.
		File.Move(previews, previews + ".off");
		try
		{
			TestGame.Boot();
		}
		finally
		{
			File.Move(previews + ".off", previews);
		}
		// With no local copy, UpdateMetadata answers null, and with no shipped file, Previews
		// stays empty. The other tables still fill and boot completes.
		Assert.Empty(CritterEscape.Previews);
		Assert.NotEmpty(CritterEscape.Chapters);
		Assert.NotEmpty(CritterEscape.Levels);
	}

	[Fact]
	public void TokenLoginKeepsItsTokenForTheNextStart()
	{
		string dir = TestGame.Boot();
		string token = (string)Accounts(LocalServer.Folder)[0]["Token"];
		// Method 2 is VALIDATION. The login file is rewritten to use the account's token.
		File.WriteAllText(Local(dir, "login"), new JObject { ["Method"] = 2, ["Token"] = token }.ToString());

		BootIn(dir);
		// A second boot proves the token kept after the first token login still works.
		BootIn(dir);

		Assert.Contains("Login Response returned with status [SUCCESS]", TestGame.Log);
		Assert.Equal(token, (string)JObject.Parse(File.ReadAllText(Local(dir, "login")))["Token"]);
	}

	[Fact]
	public void MissingLevelProgressIsMadeAnewKeepingTheSavedData()
	{
		string dir = TestGame.Boot();
		Player.Data.TotalButterfliesCollected = 77;
		Player.UnlockChapter(2);
		Player.Save();
		File.Delete(Local(dir, "levels"));
		// Every server copy of levels is removed too. Data.Update then finds neither copy and
		// answers null, so the progress must be made anew.
		Directory.GetFiles(LocalServer.Folder, "levels.json", SearchOption.AllDirectories).ToList().ForEach(File.Delete);

		BootIn(dir);

		Assert.DoesNotContain("Creating default data", TestGame.Log);
		Assert.Equal(77, Player.Data.TotalButterfliesCollected);
		Assert.True(Player.ChapterUnlocked(2));
		Assert.Equal(77, JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(Local(dir, "data"))).TotalButterfliesCollected);
		// The kept data is written back locally, and the new level progress starts empty.
		Assert.Empty(JsonConvert.DeserializeObject<LevelDataContainer>(File.ReadAllText(Local(dir, "levels"))).Levels);
	}

	[Fact]
	public void LostLoginInfoFallsBackToTheDeviceAccount()
	{
		string dir = TestGame.Boot();
		string server = LocalServer.Folder;
		Player.Data.TotalButterfliesCollected = 5;
		Player.Save();
		File.Delete(Local(dir, "login"));

		BootIn(dir);

		Assert.Contains("No default Login info exists.", TestGame.Log);
		// The device already owns an account, so creating one fails and the boot falls back to the
		// device login without adding a second account.
		Assert.Contains("Account Creation Response returned with status [FAILED_USER_EXISTS]", TestGame.Log);
		Assert.Contains("Default (Device) Login Response returned with status [SUCCESS]", TestGame.Log);
		Assert.Single(Accounts(server));
		Assert.Equal(0, JObject.Parse(File.ReadAllText(Local(dir, "login")))["Method"].Value<int>());
		Assert.Equal(5, Player.Data.TotalButterfliesCollected);
	}

	[Fact]
	public void UpdateRequiredShowsModalWhoseButtonOpensTheStore()
	{
		TestGame.Reset();
		// "99.0" is greater than the build's Application.version, so Manager.Init calls
		// onUpdateRequired and returns before setting Initialized.
		LocalServer.RequiredClientVersion = "99.0";
		SceneManager.LoadScene("UI_Loading");
		Host.Run(1f);

		Modal_NeedsUpdate modal = Object.FindObjectOfType<Modal_NeedsUpdate>();
		Assert.NotNull(modal);
		Assert.False(ServerManager.Initialized);
		Assert.False(Manager.Initialized);
		// No URL is opened before the button is tapped, and exactly one is opened after.
		Assert.Empty(Host.OpenedUrls);
		modal.OnButtonTapped_Update();
		Assert.Equal(new[] { "https://www.studio-site.example" }, Host.OpenedUrls);
	}

	[Fact]
	public void BindFacebookAnswersFailureThenSuccess()
	{
		TestGame.Boot();
		var answers = new List<bool>();

		// The first bind is expected to answer false and the second, after the server is given
		// "fb-1", true. The id is then stored on the one account.
		ServerManager.BindFacebook(answers.Add);
		LocalServer.FacebookId = "fb-1";
		ServerManager.BindFacebook(answers.Add);

		Assert.Equal(new[] { false, true }, answers);
		Assert.Equal("fb-1", (string)Accounts(LocalServer.Folder)[0]["FacebookId"]);
		Assert.True(Manager.Initialized);
	}

	[Fact]
	public void BindFacebookHeldByAnotherAccountLogsOutAndRestarts()
	{
		// Device A's data reaches the server at its second start; A binds the Facebook id.
		string dirA = TestGame.Boot();
		string server = LocalServer.Folder;
		Player.Data.TotalButterfliesCollected = 11;
		Player.Save();
		BootIn(dirA, null, "fb-1");
		var answers = new List<bool>();
		ServerManager.BindFacebook(answers.Add);

		// Device B (own data folder, same server) then tries to bind it.
		string dirB = dirA + "-b";
		// Device B has its own data root but is pointed at A's server folder, so both accounts
		// live in one accounts.json.
		BootIn(dirB, server, "fb-1");
		Assert.Equal(2, Accounts(server).Count);
		// The bind runs from another scene, so the later switch to UI_Loading can be seen.
		SceneManager.LoadScene("UI_About");
		Host.Frame();
		ServerManager.BindFacebook(answers.Add);

		// Only A's answer is recorded, since B's bind adds no answer of its own.
		Assert.Equal(new[] { true }, answers);
		Assert.Null(Player.Data);
		Assert.False(File.Exists(Local(dirB, "data")));
		Assert.False(File.Exists(Local(dirB, "levels")));
		// Method 3 is FACEBOOK_ID, so the next boot signs in with Facebook.
		Assert.Equal(3, JObject.Parse(File.ReadAllText(Local(dirB, "login")))["Method"].Value<int>());
		// Manager.Shutdown clears the logged-in id and sets Initialized to false.
		Assert.False(Manager.Initialized);
		Assert.Contains("[You42] Logged out.", TestGame.Log);
		Host.Frame();
		Assert.Equal("UI_Loading", SceneManager.GetActiveScene().name);

		// The loading screen boots again: it signs in with Facebook and gets A's data back from the server.
		TestGame.Until(() => ServerManager.Initialized);
		Assert.Contains(TestGame.Log, l => l.StartsWith("[You42] FACEBOOK_ID: SUCCESS"));
		// B has no local data file, so Data.Update restores A's server copy, which holds 11
		// butterflies.
		Assert.Equal(11, Player.Data.TotalButterfliesCollected);
	}

	[Fact]
	public void LookUpsAnswerKnownIdsAndLoggedFallbacks()
	{
		TestGame.Boot();

		LevelMetadata level = CritterEscape.GetLevelData(2);
		Assert.Same(CritterEscape.Levels[2], level);
		Assert.Same(CritterEscape.Chapters[level.ChapterId], CritterEscape.GetChapterData(level.ChapterId));
		ChallengeMetadata challenge = CritterEscape.GetChallengeData(level.Challenge);
		Assert.Same(CritterEscape.Challenges[level.Challenge], challenge);
		// challenge.Name is a string id, which GetString resolves to the text.
		Assert.Equal("Speedy", CritterEscape.GetString(challenge.Name));
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Returning default"));

		LevelMetadata noLevel = CritterEscape.GetLevelData(999);
		// An unknown level id still answers an object: the asked id with chapter 1, index 1 and
		// challenge 3, and a log line.
		Assert.Equal(new[] { 999, 1, 1, 3 }, new[] { noLevel.LevelId, noLevel.ChapterId, noLevel.Index, noLevel.Challenge });
		Assert.Contains("Returning default level metadata.", TestGame.Log);
		ChapterMetadata noChapter = CritterEscape.GetChapterData(999);
		Assert.Equal(new[] { 999, 0 }, new[] { noChapter.Id, noChapter.Name });
		Assert.Contains("Returning default chapter metadata.", TestGame.Log);
		ChallengeMetadata noChallenge = CritterEscape.GetChallengeData(999);
		Assert.Equal(new[] { 999, 0, 0 }, new[] { noChallenge.Id, noChallenge.Name, noChallenge.Description });
		Assert.Contains("Returning default challenge metadata.", TestGame.Log);
		// An unknown string id answers the marker "<NULL>".
		Assert.Equal("<NULL>", CritterEscape.GetString(999));
	}
}
