using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using You42.Core.Client.Utilities;

/// <summary>
/// Static state here is shared by every scene. The per-level counters are valid only until
/// ResetLevelStats runs, which LoadLevel does on every load and on every restart after failure.
/// </summary>
public class CritterEscape : MonoBehaviour
{
	/// <summary>
	/// A dictionary containing level data, initialized in object.
	/// </summary>
	public static Dictionary<int, LevelMetadata> Levels = new Dictionary<int, LevelMetadata>();

	/// <summary>
	/// A dictionary containing costume data, initialized in object.
	/// </summary>
	public static Dictionary<int, CostumeMetadata> Costumes = new Dictionary<int, CostumeMetadata>();

	/// <summary>
	/// A dictionary containing chapter data, initialized in object.
	/// </summary>
	public static Dictionary<int, ChapterMetadata> Chapters = new Dictionary<int, ChapterMetadata>();

	/// <summary>
	/// A dictionary containing preview data, initialized in object.
	/// </summary>
	public static Dictionary<int, PreviewMetadata> Previews = new Dictionary<int, PreviewMetadata>();

	/// <summary>
	/// A dictionary containing challenge data, initialized in object.
	/// </summary>
	public static Dictionary<int, ChallengeMetadata> Challenges = new Dictionary<int, ChallengeMetadata>();

	/// <summary>
	/// A dictionary containing all string data, initialized in object.
	/// </summary>
	public static Dictionary<int, Dictionary<int, string>> LocalizedStrings = new Dictionary<int, Dictionary<int, string>>()
	{
		{
			// Localization Locale
			0,
			new Dictionary<int, string>()
			{
				{ 8, "Heroic" },
				{ 9, "Rescue all critters and escape!" },
				{ 10, "Risky" },
				{ 11, "Escape without using any powerups!" },
				{ 12, "Showoff" },
				{ 13, "Alert all captors and escape!" },
				{ 14, "Sneaky" },
				{ 15, "Escape without being detected!" },
				{ 16, "Speedy" },
				{ 17, "Escape before the timer expires!" },
				{ 18, "Bonus Levels" },
				{ 19, "Command Center" },
				{ 20, "Clever" },
				{ 21, "Grassy Hill" },
				{ 22, "Muck Labs" },
				{ 23, "Defeat all enemies using the environment and escape!" },
				{ 24, "Testing Facility" },
				{ 25, "Critter Training" },
				{ 26, "Costumes" },
				{ 27, "Cowboy" },
				{ 28, "Go Country and Western!" },
				{ 29, "Cyborg" },
				{ 30, "Don't Blink!" },
				{ 31, "Firefighter" },
				{ 32, "Protect against fire!" },
				{ 33, "Fruit Basket" },
				{ 34, "Have a tropical good time!" },
				{ 35, "Clobber" },
				{ 36, "Knock out all captors and escape!" },
				{ 37, "Hazmat" },
				{ 38, "Protect against ooze!" },
				{ 39, "MC Critter" },
				{ 40, "Groove to the beat!" },
				{ 41, "Helmet" },
				{ 42, "For safety!" },
				{ 43, "Jester" },
				{ 44, "Always clowning around!" },
				{ 45, "Gladiator" },
				{ 46, "Outta my way!" },
				{ 47, "Ninja" },
				{ 48, "Be extra stealthy!" },
				{ 49, "Pirate" },
				{ 50, "Arrrgh, matey!" },
				{ 51, "Science!" },
				{ 52, "Make friends with scientists!" },
				{ 53, "Top Hat" },
				{ 54, "Showcase your classic style!" },
				{ 55, "Viking" },
				{ 56, "Feel the thunder!" },
				{ 57, "Sparks" },
				{ 58, "Protect against lasers!" },
				{ 59, "Wings" },
				{ 60, "Move faster!" },
				{ 61, "Greedy" },
				{ 62, "Collect all powerups and escape!" },
				{ 63, "" },
				{ 76, "lift finger to begin moving" },
				{ 83, "tap critter to stop" },
				{ 87, "Bonus" },
				{ 88, "Collect all the crystals!" },
				{ 89, "Flutter By" },
				{ 90, "How many butterflies can you catch?" },
				{ 118, "Guardamaton" },
				{ 119, "Programmed to seek and destroy." },
				{ 120, "Welk Scientist" },
				{ 121, "Alerts all guards if alarmed." },
				{ 122, "TCB" },
				{ 123, "Test Control Bots eliminate muck." },
				{ 124, "Flash" },
				{ 125, "Increase your speed!" },
				{ 126, "Gaseous" },
				{ 127, "Noxious fumes daze your enemies." },
				{ 128, "Ghost" },
				{ 129, "Become invisible to enemies." },
				{ 130, "Rampage" },
				{ 131, "Dominate your enemies!" },
				{ 132, "Welk Uniform" },
				{ 133, "Blend in with your enemies." },
				{ 134, "Fire pits" },
				{ 135, "Flames torch muck and enemies." },
				{ 136, "Laser grids" },
				{ 137, "Approach with extreme caution." },
				{ 138, "Ooze pits" },
				{ 139, "Beware of toxic green ooze." },
				{ 140, "Switches and doors" },
				{ 141, "Step on switches to open doors." },
				{ 142, "Combat" },
				{ 143, "Swipe again to change direction." },
				{ 144, "Draw your chosen path." },
				{ 145, "Draw slowly for precise control." },
				{ 146, "Use flash pickup to run fast." },
				{ 147, "Hold touch to pause and redraw." },
				{ 148, "Navigation" },
				{ 149, "Steer to avoid obstacles." },
				{ 150, "Attack using the rampage powerup." },
				{ 151, "Roll touch to control speed." },
				{ 152, "Roll touch for precision." },
				{ 153, "Select your control scheme." },
				{ 154, "Speed Boost" },
				{ 155, "Touch screen and hold to steer." },
				{ 156, "Swipe screen to move." },
				{ 157, "Test" },
				{ 177, "Touch and drag to draw a line." },
				{ 178, "Training" },
				{ 179, "Item" },
				{ 180, "Obstacle" },
				{ 183, "Equip this costume to change the in-game music!" },
				{ 184, "Equip this costume to activate an in-game power!" },
				{ 185, "" },
				{ 186, "Use Gaseous powerups on 100 Enemies to unlock." },
				{ 187, "Complete 100 Risky Challenges to unlock." },
				{ 188, "Burn 300 Enemies with a Fire Pit to unlock." },
				{ 189, "Collect 500 Butterflies to unlock." },
				{ 190, "Sink 300 Enemies with a Ooze Pit to unlock." },
				{ 191, "Complete 100 Clever Challenges to unlock." },
				{ 192, "Zap 300 Enemies with a Laser Grid to unlock." },
				{ 193, "Complete 100 Showoff Challenges to unlock." },
				{ 194, "Complete 100 Sneaky Challenges to unlock." },
				{ 195, "Complete 100 Greedy Challenges to unlock." },
				{ 196, "Complete 100 Heroic Challenges to unlock." },
				{ 197, "Complete 100 Speedy Challenges to unlock." },
				{ 199, "Complete 100 Clobber Challenges to unlock." },
				{ 200, "Collect 250 Crystals to unlock." },
				{ 201, "Test subject learns how to move." },
				{ 202, "Test subject gains advanced movement abilities." },
				{ 203, "Test subject accesses super-strength formula." },
			}
		},
	};
	
	/// <summary>
	/// Retrieves the level data corresponding to an ID.
	/// </summary>
	/// <param name="levelId">The ID of the level data to be retrieved.</param>
	/// <returns>A LevelMetadata representing the level data specified.</returns>
	public static LevelMetadata GetLevelData(int levelId)
	{
		// Unknown ids get a logged fallback instead of an exception, so callers always receive an
		// object. The fallback is level 1 of chapter 1 with the Sneaky challenge.
		if (Levels == null || !Levels.ContainsKey(levelId))
		{
			Debug.LogFormat("Returning default level metadata.");
			return new LevelMetadata() { LevelId = levelId, Challenge = (int)ChallengeTypes.Sneaky, Index = 1, ChapterId = (int)ChapterIdentifiers.CHAPTER1 };
		}
		return Levels[levelId];
	}
	
	/// <summary>
	/// Retrieves the chapter data corresponding to an ID.
	/// </summary>
	/// <param name="chapterId">The ID of the chapter data to be retrieved.</param>
	/// <returns>A ChapterMetadata representing the chapter data specified.</returns>
	public static ChapterMetadata GetChapterData(int chapterId)
	{
		// Unknown ids get a fallback with Name 0, so callers always receive an object.
		if (Chapters == null || !Chapters.ContainsKey(chapterId))
		{
			Debug.LogFormat("Returning default chapter metadata.");
			return new ChapterMetadata() { Id = chapterId, Name = 0 };
		}
		return Chapters[chapterId];
	}
	
	/// <summary>
	/// Retrieves the challenge data corresponding to an ID.
	/// </summary>
	/// <param name="challengeId">The ID of the challenge data to be retrieved.</param>
	/// <returns>A ChallengeMetadata representing the challenge data specified.</returns>
	public static ChallengeMetadata GetChallengeData(int challengeId)
	{
		// Unknown ids get a fallback with Name and Description 0, so callers always receive an
		// object.
		if (Challenges == null || !Challenges.ContainsKey(challengeId))
		{
			Debug.LogFormat("Returning default challenge metadata.");
			return new ChallengeMetadata() { Id = challengeId, Name = 0, Description = 0 };
		}
		return Challenges[challengeId];
	}
	
	/// <summary>
	/// Gets a localized string for the current language.
	/// </summary>
	/// <param name="id">The id of the localization entry.</param>
	/// <returns>The string for the current language and the specified id.</returns>
	public static string GetString(int id)
	{
		// Only locale 0 exists, so every lookup uses it; a missing id returns the visible marker
		// "<NULL>" rather than throwing.
		if (!LocalizedStrings[0].ContainsKey(id)) return "<NULL>";
		return LocalizedStrings[0][id];
	}

    /// <summary>
    /// Delegate invoked when the level is completed.
    /// </summary>
    public static event Action OnLevelCompleted;
    
    /// <summary>
    /// Delegate invoked when the level is failed.
    /// </summary>
    public static event Action OnLevelFailed;

    /// <summary>
    /// Represents various challenge types in the game.
    /// </summary>
    public enum ChallengeTypes
    {
        /// <summary>
        /// Level data stores the challenge as an int that is cast to this enum, so these numbers
        /// must stay fixed. Any value not listed falls to the default branches and never counts as
        /// completed or failed.
        /// </summary>
        None = 0,
        Greedy = 1,
        Speedy = 2,
        Sneaky = 3,
        Bully = 4,
        Risky = 5,
        Heroic = 6,
        Showoff = 7,
        Clever = 8,
        Training = 9,
        Bonus = 10,
        Butterflies = 11,
    }

    /// <summary>
    /// Represents various control schemes in the game.
    /// </summary>
    public enum ControlSchemes
    {
        LineDraw = 0,
        DPad = 1,
    }
    
    /// <summary>
    /// Gets a boolean value indicating whether or not the current challenge is completed.
    /// </summary>
    public static bool ChallengeCompleted
    {
        get
        {
            // Without data for the current level no challenge can be judged, so this reports
            // false.
            if (Levels == null || !Levels.ContainsKey(Player.CurrentLevel))
                return false;
            var level = Levels[Player.CurrentLevel];
            switch ((ChallengeTypes)level.Challenge)
            {
                case ChallengeTypes.Bonus: return (BonusCrystalsCollected >= BonusCrystalsTotal);
                // Bully and Clever apply the same count test here.
                case ChallengeTypes.Bully: return EnemiesDefeated >= TotalEnemies;
                // Butterflies compares the player's lifetime total from Player.Data against
                // ChallengeValue, not a count for this level.
                case ChallengeTypes.Butterflies: return (Player.Data.TotalButterfliesCollected >= level.ChallengeValue);
                case ChallengeTypes.Clever: return EnemiesDefeated >= TotalEnemies;
                case ChallengeTypes.Greedy: return PickupsCollected >= TotalPickups;
                // Heroic needs every trapped critter rescued and none lost, so 3 of 3 rescued with
                // 1 lost still does not pass.
                case ChallengeTypes.Heroic: return (RescuedCritters >= TrappedCritters && LostCritters == 0);
                // Risky and Sneaky hold only while their counters stay at zero, so they pass until
                // the first pickup or detection.
                case ChallengeTypes.Risky: return PickupsCollected == 0;
                case ChallengeTypes.Showoff: return TimesSeenByEnemies >= TotalEnemies;
                case ChallengeTypes.Sneaky: return TimesSeenByEnemies == 0;
                // For Speedy, ChallengeValue is a limit in seconds compared with the rounded
                // runtime; 60.00 passes a limit of 60 and 60.01 does not.
                case ChallengeTypes.Speedy: return LevelRuntime <= level.ChallengeValue;
                case ChallengeTypes.Training: return (PrologueCrystalsCounter == 0);
                default: return false;
            }
        }
    }
    
    /// <summary>
    /// Gets a boolean value indicating whether or not the current challenge is failed.
    /// </summary>
    public static bool ChallengeFailed
    {
        get
        {
            // Only conditions that cannot recover within the level report failure: a lost critter,
            // a collected pickup, a detection, or time over the limit. Every other type returns
            // false here and is judged only by ChallengeCompleted.
            if (Levels == null || !Levels.ContainsKey(Player.CurrentLevel))
                return false;
            var level = Levels[Player.CurrentLevel];
            switch ((ChallengeTypes)level.Challenge)
            {
                case ChallengeTypes.Bonus: return false;
                case ChallengeTypes.Bully: return false;
                case ChallengeTypes.Butterflies: return false;
                case ChallengeTypes.Clever: return false;
                case ChallengeTypes.Greedy: return false;
                case ChallengeTypes.Heroic: return LostCritters > 0;
                case ChallengeTypes.Risky: return PickupsCollected > 0;
                case ChallengeTypes.Showoff: return false;
                case ChallengeTypes.Sneaky: return TimesSeenByEnemies > 0;
                case ChallengeTypes.Speedy: return LevelRuntime > level.ChallengeValue;
                case ChallengeTypes.Training: return false;
                default: return false;
            }
        }
    }
    
    /// <summary>
    /// Gets the level runtime in seconds.
    /// </summary>
    public static float LevelRuntime
    {
        // While TimeLevelEnded is 0 or less the clock runs on Time.time; once it is set the value
        // freezes. Paused time is subtracted and the result is rounded to hundredths. For example,
        // ended 75.237, started 10 and paused 5 gives 60.237, then 6023.7, rounded to 6024, which
        // is 60.24.
        get { return Mathf.Round(((TimeLevelEnded <= 0 ? Time.time : TimeLevelEnded) - (TimeLevelStarted + TimeLevelPaused)) * 100) * 0.01f; }
    }
    
    /// <summary>
    /// Gets the global CritterEscape object.
    /// </summary>
    public static CritterEscape Instance
    {
        get
        {
            // The instance is created on first access, and Initialized is cleared so the fresh
            // object counts as not set up. DontDestroyOnLoad keeps it, its theme AudioSource and
            // its alarm coroutine alive across LoadScene calls.
            if (_instance == null)
            {
                Initialized = false;
                _instance = new GameObject("CritterEscape").AddComponent<CritterEscape>();
                DontDestroyOnLoad(_instance);
            }
            return _instance;
        }
    }

    private static CritterEscape _instance = null;

    /// <summary>
    /// Boolean value indicating whether or not the object was initialized.
    /// </summary>
    public static bool Initialized = false;

    /// <summary>
    /// Stores the active line drawer in use by the current level.
    /// </summary>
    public static LineDrawer ActiveLineDrawer = null;

    /// <summary>
    /// Stores the active level script for the current level.
    /// </summary>
    public static LevelScript ActiveLevelScript = null;

    /// <summary>
    /// Stores the active camera controller for the current level.
    /// </summary>
    public static CameraController CameraController = null;

    /// <summary>
    /// Boolean value indicating whether or not all levels are playable or not.
    /// </summary>
    public static bool AllLevelsArePlayable = false;

    /// <summary>
    /// Boolean value indicating whether or not the level gameplay is active.
    /// </summary>
    public static bool GameplayActive = false;

    /// <summary>
    /// Distance before an object goes to sleep.
    /// </summary>
    public static float SleepDistance = 80f * 60f;

    /// <summary>
    /// Modifier for enemy view range.
    /// </summary>
    public static float EnemyViewMod = 1f;

    /// <summary>
    /// The time in seconds when the level was started.
    /// </summary>
    public static float TimeLevelStarted = 0f;

    /// <summary>
    /// The time in seconds spent paused during this level.
    /// </summary>
    public static float TimeLevelPaused = 0f;

    /// <summary>
    /// The time in seconds when the level was completed and passed.
    /// </summary>
    public static float TimeLevelEnded = 0f;

    /// <summary>
    /// Number of seconds the current alarm is active for.
    /// </summary>
    public static float AlarmDuration = 0f;

    /// <summary>
    /// How many times the player has been detected by enemies in this level.
    /// </summary>
    public static int TimesSeenByEnemies = 0;

    /// <summary>
    /// How many pickups the player has collected in this level.
    /// </summary>
    public static int PickupsCollected = 0;

    /// <summary>
    /// How many pickups are in the current level.
    /// </summary>
    public static int TotalPickups = 0;

    /// <summary>
    /// How many times the player defeated enemies in this level.
    /// </summary>
    public static int EnemiesDefeated = 0;

    /// <summary>
    /// How many enemies are in this level.
    /// </summary>
    public static int TotalEnemies = 0;

    /// <summary>
    /// How many critters were rescued in the current level.
    /// </summary>
    public static int RescuedCritters = 0;

    /// <summary>
    /// How many critters were in this level.
    /// </summary>
    public static int TrappedCritters = 0;

    /// <summary>
    /// How many critters were lost in this level.
    /// </summary>
    public static int LostCritters = 0;

    /// <summary>
    /// How many enemies were gassed in this level.
    /// </summary>
    public static int EnemiesGassed = 0;

    /// <summary>
    /// How many enemies were burned in this level.
    /// </summary>
    public static int EnemiesBurned = 0;

    /// <summary>
    /// How many enemies were oozed in this level.
    /// </summary>
    public static int EnemiesOozed = 0;

    /// <summary>
    /// How many enemies were zapped in this level.
    /// </summary>
    public static int EnemiesZapped = 0;

    /// <summary>
    /// Current level of the prologue being played.
    /// </summary>
    public static int CurrentPrologueLevel = 0;

    /// <summary>
    /// Number of crystals to collect in the prologue.
    /// </summary>
    public static int PrologueCrystalsCounter = 0;

    /// <summary>
    /// Number of bonus crystals collected.
    /// </summary>
    public static int BonusCrystalsCollected = 0;

    /// <summary>
    /// Number of bonus crystals in the level.
    /// </summary>
    public static int BonusCrystalsTotal = 0;

    /// <summary>
    /// Number of crystals in the level.
    /// </summary>
    public static int CrystalsCounter = 0;

    /// <summary>
    /// Number of collected hidden crystals.
    /// </summary>
    public static int HiddenCrystalsCounter = 0;

    /// <summary>
    /// How many gifts were collected in the level.
    /// </summary>
    public static int PresentsCounter = 0;

    /// <summary>
    /// Boolean value indicating whether or not the hidden crystals were found in the level.
    /// </summary>
    public static bool FoundCrystal = false;

    /// <summary>
    /// Boolean value indicating whether or not the level has been escaped.
    /// </summary>
    public static bool LevelEscaped = false;

    /// <summary>
    /// Stores the currently running theme.
    /// </summary>
    public static AudioSource ActiveTheme = null;

    /// <summary>
    /// Stores the last playing theme's clip.
    /// </summary>
    public static AudioClip LastActiveThemeClip = null;

    /// <summary>
    /// Resets the current level stats.
    /// </summary>
    public static void ResetLevelStats()
    {
        AlarmDuration = 0;
        TimesSeenByEnemies = 0;
        PickupsCollected = 0;
        TotalPickups = 0;
        EnemiesDefeated = 0;
        TotalEnemies = 0;
        RescuedCritters = 0;
        TrappedCritters = 0;
        LostCritters = 0;
        PrologueCrystalsCounter = 0;
        BonusCrystalsCollected = 0;
        BonusCrystalsTotal = 0;
        PresentsCounter = 0;
        CrystalsCounter = 0;
        HiddenCrystalsCounter = 0;
        EnemiesGassed = 0;
        EnemiesBurned = 0;
        EnemiesOozed = 0;
        EnemiesZapped = 0;
        FoundCrystal = false;
        LevelEscaped = false;
        // The time scale is restored to 1 so a new level does not inherit a slowed or stopped
        // clock.
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Sets the active theme with the specified clip.
    /// </summary>
    /// <param name="clip"></param>
    public static void SetTheme(AudioClip clip)
    {
        // The theme AudioSource is added lazily to the persistent instance, so it survives scene
        // loads.
        if (ActiveTheme == null) ActiveTheme = Instance.gameObject.AddComponent<AudioSource>();
        // A null clip pauses rather than stops, which keeps the playback position, and it returns
        // before loop and volume are reapplied.
        if (clip == null)
        {
            if (ActiveTheme != null) ActiveTheme.Pause();
            return;
        }
        else if (clip != ActiveTheme.clip)
        {
            // A different clip restarts from the beginning and the previous clip is kept in
            // LastActiveThemeClip. The same clip resumes where the pause left it.
            LastActiveThemeClip = ActiveTheme.clip;
            ActiveTheme.clip = clip;
            ActiveTheme.Play();
        }
        else
        {
            ActiveTheme.UnPause();
        }
        ActiveTheme.loop = true;
        ActiveTheme.spatialBlend = 0;
        // Disabled music is muted by volume instead of being stopped, so re-enabling picks up
        // mid-track. ToggleMusic sets the same value.
        ActiveTheme.volume = Player.MusicEnabled ? 1 : 0;
    }

    /// <summary>
    /// Sets the active theme to the theme used by the current level.
    /// </summary>
    public static void SetThemeToBase()
    {
        // Chapters outside 0 to 6 match no case and leave the current theme untouched.
        switch (Player.CurrentChapter)
        {
            case 0: SetTheme(ResourceManager.GetAudioClip("ce_training_theme2")); break;
            case 1: SetTheme(ResourceManager.GetAudioClip("lab_theme")); break;
            case 2: SetTheme(ResourceManager.GetAudioClip("testing_center_theme")); break;
            case 3: SetTheme(ResourceManager.GetAudioClip("command_center_theme")); break;
            case 4: SetTheme(ResourceManager.GetAudioClip("command_center_theme")); break;
            case 5: SetTheme(ResourceManager.GetAudioClip("ce_training_theme2")); break;
            case 6: SetTheme(ResourceManager.GetAudioClip("ce_meadow_music")); break;
        }
    }
    
    /// <summary>
    /// Sets the active theme to the theme used by the main menu.
    /// </summary>
    public static void SetThemeToMain()
    {
        SetTheme(ResourceManager.GetAudioClip("main_theme"));
    }

    /// <summary>
    /// Toggles the active theme's sound on and off.
    /// </summary>
    public static void ToggleMusic()
    {
        Player.MusicEnabled = !Player.MusicEnabled;
        if (ActiveTheme != null) ActiveTheme.volume = Player.MusicEnabled ? 1 : 0;
    }
    
    /// <summary>
    /// Toggles the global sound on and off.
    /// </summary>
    public static void ToggleSound()
    {
        Player.Muted = !Player.Muted;
        // AudioListener.volume is global, so muting also silences the theme regardless of
        // MusicEnabled.
        AudioListener.volume = (Player.Muted) ? 0 : 1;
    }

    /// <summary>
    /// Plays the specified audio clip.
    /// </summary>
    /// <param name="clip">The clip to be played.</param>
    /// <param name="volume">The volume of the clip.</param>
    public static void PlaySound(AudioClip clip, float volume = 1f)
    {
        if (clip == null) return;
        // Each call makes a throwaway GameObject that is destroyed after clip.length. It belongs
        // to the active scene, so a scene load before that time cuts the sound short.
        var source = new GameObject(clip.name);
        var audioSource = source.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.volume = volume;
        audioSource.spatialBlend = 0f;
        audioSource.Play();
        Destroy (source, clip.length);
    }
    
    /// <summary>
    /// Plays the specified audio clip at a specified game position.
    /// </summary>
    /// <param name="clip">The clip to be played.</param>
    /// <param name="pos">The position of the clip.</param>
    /// <param name="volume">The volume of the clip.</param>
    public static void PlaySound(AudioClip clip, Vector3 pos, float volume)
    {
        if (clip == null) return;
        // Without a camera the clip plays at pos itself.
        if (CameraController == null || CameraController.CachedTransform == null)
        {
            AudioSource.PlayClipAtPoint(clip, pos, volume);
        }
        else if (pos != CameraController.CachedTransform.position)
        {
            // The clip is placed one unit from the camera toward pos, so distance
            // rolloff is the same however far away pos is. When pos equals the camera position
            // there is no direction to normalise, which is why a separate branch handles that
            // case.
            var dir = Vector3.Normalize(pos - CameraController.CachedTransform.position);
            AudioSource.PlayClipAtPoint(clip, CameraController.CachedTransform.position + dir, volume);
        }
        else
        {
            AudioSource.PlayClipAtPoint(clip, CameraController.CachedTransform.position, volume);
        }
    }

    /// <summary>
    /// Loads a level with it's metadata ID.
    /// </summary>
    /// <param name="id">The ID of the level metadata to load.</param>
    public static void LoadLevel(int id)
    {
        // Order matters here: the theme is paused and the stats are cleared before the new level
        // id is saved. Levels[id] is indexed directly, so an unknown id throws here instead of
        // getting the fallback from GetLevelData.
        SetTheme(null);
        ResetLevelStats();
        Player.CurrentLevel = id;
        Player.Save();
        var level = Levels[Player.CurrentLevel];

        // The first level of chapters 2 and 3 plays an intro movie, and loading waits for its
        // callback; chapter 2 gives "chapter2.mp4".
        if (level.Index == 1 && (level.ChapterId == (int)ChapterIdentifiers.CHAPTER2 || level.ChapterId == (int)ChapterIdentifiers.CHAPTER3))
        {
            MoviePlayer.Play(string.Format("chapter{0}.mp4", level.ChapterId), () => { OnReadyToLoadLevel(id); }, true);
        }
        else if (level.TransitionId > 0 && (Player.CurrentChapter != (int)ChapterIdentifiers.PROLOGUE || CurrentPrologueLevel == 1))
        {
            // A transition comic shows only when TransitionId is positive, and in chapter 0 only
            // while CurrentPrologueLevel is 1.
            ComicMenu.Show(level.TransitionId, true, () => { OnReadyToLoadLevel(id); });
        }
        else
        {
            OnReadyToLoadLevel(id);
        }
    }
    
    /// <summary>
    /// Performs the actual level loading after any intro movies are completed.
    /// </summary>
    /// <param name="id">ID of the level.</param>
    private static void OnReadyToLoadLevel(int id)
    {
        // Scene names are built from SceneId, so SceneId 12 loads "Level12", and each such scene
        // must be included in the build.
        SceneManager.LoadScene(string.Format("Level{0}", Levels[id].SceneId));
    }

    /// <summary>
    /// Invoked when the level is completed.
    /// </summary>
    public static void LevelCompleted()
    {
        Debug.LogFormat("Level Completed!");
        GameplayActive = false;
        // Freezing TimeLevelEnded stops LevelRuntime, so the Speedy check and anything that reads
        // the runtime later see the finish time.
        TimeLevelEnded = Time.time;
        LevelEscaped = true;
		// The door sound plays only in chapters 1 to 4.
		if (Player.CurrentChapter > 0 && Player.CurrentChapter < 5)
			PlaySound(ResourceManager.GetAudioClip("end_level_door1"));
        if (ActiveTheme != null) ActiveTheme.volume = 0;
        if (OnLevelCompleted != null) OnLevelCompleted();

        // Update unlock progresses everytime the level is completed.
        Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.GaseousUse, EnemiesGassed);
        // These per-level counts are added on every completion, including replays of levels
        // already beaten.
        Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.FireUse, EnemiesBurned);
        Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.OozeUse, EnemiesOozed);
        Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.ZapUse, EnemiesZapped);
        
        // Update costume progresses based on the challenge completed.
        var metadata = Levels[Player.CurrentLevel];
        // Only a completed challenge of the eight listed types adds one to its costume progress;
        // Bonus, Butterflies, Training and None add nothing.
        if (ChallengeCompleted) switch ((ChallengeTypes)metadata.Challenge)
        {
            // Bully
            case ChallengeTypes.Bully: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.GladiatorComplete, 1); 
                break;
            }
            // Clever
            case ChallengeTypes.Clever: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.CleverComplete, 1); 
                break;
            }
            // Greedy
            case ChallengeTypes.Greedy: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.GreedyComplete, 1); 
                break;
            }
            // Heroic
            case ChallengeTypes.Heroic: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.HeroicComplete, 1); 
                break;
            }
            // Risky
            case ChallengeTypes.Risky: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.RiskyComplete, 1); 
                break;
            }
            // Showoff
            case ChallengeTypes.Showoff: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.ShowoffComplete, 1); 
                break;
            }
            // Sneaky
            case ChallengeTypes.Sneaky: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.SneakyComplete, 1); 
                break;
            }
            // Speedy
            case ChallengeTypes.Speedy: 
            {
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.SpeedyComplete, 1); 
                break;
            }
        }
        if (Player.CurrentChapter == (int)ChapterIdentifiers.PROLOGUE)
        {
            // The prologue reloads the same level id while CurrentPrologueLevel counts up to 3. At
            // 3, progress is saved and the chapter becomes 1 before the reload.
            if (CurrentPrologueLevel < 3)
            {
                CurrentPrologueLevel++;
            }
            else
            {
                Player.UpdateCurrentLevelProgress();
                Player.Save();
                Player.CurrentChapter = (int)ChapterIdentifiers.CHAPTER1;
            }
            LoadLevel(Player.CurrentLevel);
        }
        else if (Player.CurrentChapter == (int)ChapterIdentifiers.BONUS)
        {
            // Bonus crystals count only on the first completion of this level, and they add
            // BonusCrystalsTotal at once rather than 1. Chapter 5 then returns to level select
            // without unlocking a next level or tallying a challenge.
            if (!Player.LevelCompleted(Player.CurrentLevel) && FoundCrystal)
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.CollectCrystal, BonusCrystalsTotal);
            Player.Data.TotalLevelsCompleted++;
            Player.SetCurrentLevelProgress(1);
            Player.Save();
            ThreadedDelegate.ExecuteDelayed(1f, () => SceneManager.LoadScene("UI_LevelSelect"));
        }
        else
        {
            // The crystal adds 1 only while this level has no crystal recorded as collected.
            if (!Player.LevelCrystalCollected(Player.CurrentLevel) && FoundCrystal)
                Player.UpdateCostumeUnlockProgress((int)Player.UnlockableProps.CollectCrystal, 1);
            Player.Data.TotalLevelsCompleted++;
            // ChallengeCompleted still reads this level's counters, which stay intact until the
            // next LoadLevel resets them.
            Player.Data.TotalChallengesCompleted += ChallengeCompleted ? 1 : 0;
            Player.UpdateCurrentLevelProgress();
            Player.UnlockLevel(Player.NextLevel);
            Player.Save();
            // Level 108 plays the outro movie before the tally screen.
            if (Player.CurrentLevel == 108)
            {
                MoviePlayer.Play("outro.mp4", () =>
                {
                    ContinueToTally();
                }, true);
            }
            else
            {
                ContinueToTally();
            }
        }
    }
    
    /// <summary>
    /// Performs the actual level loading after level completion menu is dismissed.
    /// </summary>
    private static void ContinueToTally()
    {
        ThreadedDelegate.ExecuteDelayed(1f, () => SceneManager.LoadScene("UI_Tally"));
    }
    
    /// <summary>
    /// Invoked when the level is failed.
    /// </summary>
    public static void LevelFailed()
    {
        Debug.LogFormat("Level Failed!");
        GameplayActive = false;
        // TimeLevelEnded is set so the runtime stops counting during the 3 second wait. The level
        // then restarts through LoadLevel, which resets the stats.
        TimeLevelEnded = Time.time;
        PlaySound(ResourceManager.GetAudioClip("death"));
        if (ActiveTheme != null) ActiveTheme.volume = 0;
        if (OnLevelFailed != null) OnLevelFailed();

        // Restart current level with 3 second delay.
        ThreadedDelegate.ExecuteDelayed(3f, () => LoadLevel(Player.CurrentLevel));
    }

    /// <summary>
    /// Starts an in-game alarm.
    /// </summary>
    /// <param name="duration">The duration in seconds of the alarm.</param>
    public static void ActivateAlarm(float duration = 10f)
    {
        // A running alarm only has its remaining time reset. Repeated alerts therefore do not
        // start a second coroutine that would count the same duration down twice as fast.
        if (AlarmDuration > 0)
        {
            AlarmDuration = duration;
            return;
        }
        AlarmDuration = duration;
        Instance.StartCoroutine(Instance.AlarmSequence());
    }
    
    /// <summary>
    /// Disables the in-game alarm.
    /// </summary>
    public static void DisableAlarm()
    {
        // Zeroing the duration ends the coroutine at its next check and lets the next
        // ActivateAlarm start a fresh one.
        AlarmDuration = 0;
    }
    
    /// <summary>
    /// Alarm playback logic.
    /// </summary>
    public System.Collections.IEnumerator AlarmSequence()
    {
        // Counts down one second per step and plays the sound on even remaining values, so a
        // duration of 10 plays at 10, 8, 6, 4 and 2. Leaving gameplay also ends the loop, and the
        // duration is cleared on exit.
        while (GameplayActive && AlarmDuration > 0)
        {
            if (AlarmDuration % 2 == 0) PlaySound(ResourceManager.GetAudioClip("alarm_loop"), 1f);
            yield return new WaitForSeconds(1f);
            AlarmDuration--;
        }
        AlarmDuration = 0;
    }
}
