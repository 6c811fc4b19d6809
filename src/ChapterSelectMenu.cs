/*
 * Drives the chapter select screen. On Awake it publishes itself as a static instance and fills in
 * the star total. For the hill chapter it shows either the item pieces owned or the butterfly
 * count. Start restores the scroll page saved in PlayerPrefs and enables input, and OnDestroy
 * saves the page again. Each button handler checks isReady and clears it before loading a scene or
 * level, so only one navigation runs per screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ChapterSelectMenu : BaseMenu
{
    /// <summary>
    /// Set in OnAwake; ChapterSelectMenuChapter uses it to pause and resume input around a purchase
    /// unlock animation.
    /// </summary>
    public static ChapterSelectMenu instance;

    public HorizontalScrollSnap controller;
    public GameObject GrassyHill_Locked;
    public GameObject GrassyHill_Item1_Owned;
    public GameObject GrassyHill_Item2_Owned;
    public GameObject GrassyHill_Item3_Owned;
    public Text GrassyHill_Butterflies;
    public Text TotalStarsCollected;

    /// <summary>
    /// False until Start has initialized the scroller; public because purchase handling on chapter
    /// tiles toggles it.
    /// </summary>
    public bool isReady = false;

    protected override void OnAwake()
    {
        ChapterSelectMenu.instance = this;
        TotalStarsCollected.text = string.Format("{0} / {1}", Player.StarsCollected, Player.StarsAvailable);
        // The lock shows unless all three items are owned; e.g. owning items 1 and 3 keeps it
        // active and marks two of the three slots as owned.
        this.GrassyHill_Locked.SetActive(!Player.HasItem(1) || !Player.HasItem(2) || !Player.HasItem(3));
        if (this.GrassyHill_Locked.activeInHierarchy)
        {
            this.GrassyHill_Item1_Owned.SetActive(Player.HasItem(1));
            this.GrassyHill_Item2_Owned.SetActive(Player.HasItem(2));
            this.GrassyHill_Item3_Owned.SetActive(Player.HasItem(3));
        }
        else
        {
            this.GrassyHill_Butterflies.text = Player.Data.TotalButterfliesCollected.ToString();
        }
    }

    void Start()
    {
        CritterEscape.SetThemeToMain();
        // The csmp key holds the last page viewed; 1 is used when nothing was saved yet.
        this.controller.StartPage = PlayerPrefs.GetInt("csmp", 1);
        this.controller.Initialize();

        this.isReady = true;
    }

    void OnDestroy()
    {
        // TargetPage is stored so that returning to this scene reopens the same chapter page.
        PlayerPrefs.SetInt("csmp", this.controller.TargetPage);
        PlayerPrefs.Save();
    }

    public void OnButtonTapped_Back()
    {
        if (!this.isReady)
        {
            return;
        }
        this.isReady = false;

        SceneManager.LoadScene("UI_Main");
    }
    
    public void OnButtonTapped_Facebook()
    {
        Application.OpenURL("http://www.game-site.example/facebook.php");
    }

    public void OnButtonTapped_Prologue()
    {
        if (!this.isReady)
        {
            return;
        }
        this.isReady = false;

        // Resets the prologue level counter to 1, then loads whatever Player.CurrentLevel reports
        // for the newly set chapter.
        Player.CurrentChapter = (int)ChapterIdentifiers.PROLOGUE;
        CritterEscape.CurrentPrologueLevel = 1;
        CritterEscape.LoadLevel(Player.CurrentLevel);
        // Destroying the menu runs OnDestroy, which saves the current page before the level takes
        // over.
        Destroy(this.gameObject);
    }

    public void OnButtonTapped_Chapter1()
    {
        if (!this.isReady)
        {
            return;
        }

        // A locked chapter 1 returns without clearing isReady, so the other buttons stay usable.
        if (!Player.ChapterUnlocked((int)ChapterIdentifiers.CHAPTER1))
        {
            return;
        }
        
        this.isReady = false;
        Player.CurrentChapter = (int)ChapterIdentifiers.CHAPTER1;
        SceneManager.LoadScene("UI_LevelSelect");
    }

    public void OnButtonTapped_Chapter2()
    {
        if (!this.isReady)
        {
            return;
        }
        
        this.isReady = false;
        Player.CurrentChapter = (int)ChapterIdentifiers.CHAPTER2;
        SceneManager.LoadScene("UI_LevelSelect");
    }

    public void OnButtonTapped_Chapter3()
    {
        if (!this.isReady)
        {
            return;
        }
        
        this.isReady = false;
        Player.CurrentChapter = (int)ChapterIdentifiers.CHAPTER3;
        SceneManager.LoadScene("UI_LevelSelect");
    }

    public void OnButtonTapped_Bonus()
    {
        if (!this.isReady)
        {
            return;
        }
        this.isReady = false;

        Player.CurrentChapter = (int)ChapterIdentifiers.BONUS;
        SceneManager.LoadScene("UI_LevelSelect");
    }

    public void OnButtonTapped_GrassyHill()
    {
        if (!this.isReady)
        {
            return;
        }

        // If the game has items, and not all levels are playable, check if they have the items
        if (!CritterEscape.AllLevelsArePlayable)
        {
            // Skipped when AllLevelsArePlayable is set; otherwise the same three-item rule as the
            // lock display applies.
            if (!Player.HasItem(1) || !Player.HasItem(2) || !Player.HasItem(3))
            {
                return;
            }
        }
        
        this.isReady = false;
        Player.CurrentChapter = (int)ChapterIdentifiers.HILL;
        CritterEscape.LoadLevel(Player.CurrentLevel);
        Destroy(this.gameObject);
    }
}
