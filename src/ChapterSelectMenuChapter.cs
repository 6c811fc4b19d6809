/*
 * Controls one chapter tile on the chapter select screen. Awake picks the locked or unlocked panel
 * from the player's unlock state and shows the chapter's star count. A completed store purchase
 * pauses the chapter menu's input and plays a timed unlock animation. Afterwards the chapter is
 * marked unlocked and saved, the star panel pops in, and the completion callback restores input.
 * Failed purchases are only logged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ChapterSelectMenuChapter : MonoBehaviour
{
    /// <summary>
    /// The chapter number passed to every Player query and to UnlockChapter.
    /// </summary>
    public int ChapterId;
    public Text Text_Stars;
    public Image Chain_Left;
    public Image Chain_Right;
    public Image Lock;
    public Image Locked_Overlay;
    public GameObject PurchaseButton;
    public GameObject UnlockedPanel;
    public GameObject LockedPanel;

    /// <summary>
    /// Lets a second Unlock call skip the animation and invoke its callback immediately.
    /// </summary>
    bool animed = false;

    void Awake()
    {
        if (Player.ChapterUnlocked(this.ChapterId))
        {
            // LockedPanel may be left unassigned, so both branches null-check it.
            if (this.LockedPanel != null)
            {
                this.LockedPanel.SetActive(false);
            }
            this.UnlockedPanel.SetActive(true);
            this.Text_Stars.text = string.Format("{0} / {1}", Player.StarsCollectedForChapter(this.ChapterId), Player.StarsAvailableForChapter(this.ChapterId));
        }
        else
        {
            if (this.LockedPanel != null)
            {
                this.LockedPanel.SetActive(true);
            }
            this.UnlockedPanel.SetActive(false);
        }
    }

    #region Purchasing Methods

    public void OnPurchaseCompleted(Product product)
    {
        if (ChapterSelectMenu.instance != null)
        {
            ChapterSelectMenu.instance.isReady = false;
        }

        Debug.LogFormat("Purchase completed for product [{0}]!", product.metadata.localizedTitle);

        // Input on the chapter menu stays disabled for the whole animation and is restored by this
        // callback.
        this.Unlock(() => {
            ChapterSelectMenu.instance.isReady = true;
        });
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.LogFormat("Purchase failed for product [{0}] with reason [{1}]", product.metadata.localizedTitle, reason.ToString());
    }

    #endregion // Purchase Methods

    // Unlock
    public void Unlock(System.Action completionHandler)
    {
        // Only animate once
        if (!this.animed)
        {
            this.StartCoroutine(this.Unlock_routine(completionHandler));
        }
        else if (completionHandler != null)
        {
            completionHandler.Invoke();
        }
    }

    private System.Collections.IEnumerator Unlock_routine(System.Action completionHandler)
    {
        // Set before the first yield, so a call arriving mid-animation already sees it.
        this.animed = true;

        // Shake
        LeanTween.shakePosition(this.gameObject, 3f, 1f, false);
        // Each wait lets the next step start while the previous tween is still running; the waits
        // sum to 0.5+0.2+0.3+0.3+0.5+0.3 = 2.1 seconds before the callback.
        yield return new WaitForSeconds(0.5f);

        // Zoom away purchase button
        LeanTween.scale(this.PurchaseButton, Vector3.zero, 0.3f).setEase(LeanTweenType.easeOutQuad);
        yield return new WaitForSeconds(0.2f);

        // Pop away the chains
        LeanTween.scaleX(this.Chain_Left.gameObject, 0, 1f).setEase(LeanTweenType.easeOutElastic);
        LeanTween.scaleX(this.Chain_Right.gameObject, 0, 1f).setEase(LeanTweenType.easeOutElastic);
        yield return new WaitForSeconds(0.3f);

        // Shake again
        LeanTween.shakePosition(this.Lock.gameObject, 5, 0.3f, false);
        yield return new WaitForSeconds(0.3f);

        // Pop away the lock for that sweet unlock
        LeanTween.alpha(this.Locked_Overlay.gameObject, 0, 0.3f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.alpha(this.Lock.gameObject, 0f, 0.5f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.scale(this.Locked_Overlay.gameObject, Vector3.one * 3,0.3f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.scale(this.Lock.gameObject, Vector3.one * 3,0.5f).setEase(LeanTweenType.easeOutQuad);
        yield return new WaitForSeconds(0.5f);

        // Unlock Chapter State
        Player.UnlockChapter(this.ChapterId);
        Player.Save();

        // Show Unlocked panel
        this.LockedPanel.SetActive(false);
        this.UnlockedPanel.SetActive(true);

        // Update Stars text
        this.Text_Stars.text = string.Format("{0} / {1}", Player.StarsCollectedForChapter(this.ChapterId), Player.StarsAvailableForChapter(this.ChapterId));

        // Zoom in stars with a bounce for that pop sound
        LeanTween.scale(this.UnlockedPanel, Vector3.one, 0.3f).setFrom(Vector3.zero).setEase(LeanTweenType.easeOutBack);
        yield return new WaitForSeconds(0.3f);

        if (completionHandler != null)
        {
            completionHandler.Invoke();
        }
    }
}
