/*
 * Handles the about screen's buttons. Most of them open external web pages, Back returns to the
 * main menu scene, and the support button shows a modal. A shared isReady flag blocks repeated
 * taps while a scene load or the modal is pending.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AboutMenu : BaseMenu
{
    /// <summary>
    /// Cleared by Back and by the support button; only the support modal's close callback sets it
    /// back to true.
    /// </summary>
    bool isReady = true;

    public void OnButtonTapped_Back()
    {
        if (!this.isReady)
        {
            return;
        }
        this.isReady = false;

        SceneManager.LoadScene("UI_Main");
    }

    public void OnButtonTapped_Twitter()
    {
        Application.OpenURL("http://www.game-site.example/twitter.php");
    }

    public void OnButtonTapped_Facebook()
    {
        Application.OpenURL("http://www.game-site.example/facebook.php");
    }

    public void OnButtonTapped_Youtube()
    {
        Application.OpenURL("http://www.game-site.example/youtube.php");
    }

    public void OnButtonTapped_PrivacyPolicy()
    {
        Application.OpenURL("http://www.studio-site.example/privacypolicy.html");
    }

    public void OnButtonTapped_SupportRequest()
    {
        if (!this.isReady)
        {
            return;
        }
        this.isReady = false;

        Modal_Support.Show(() => {
            this.isReady = true;
        });
    }

    public void OnButtonTapped_Selrolin()
    {
        Application.OpenURL("http://www.studio-site.example/");
    }
}
