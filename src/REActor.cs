using UnityEngine;

/// <summary>
/// Base for triggerable scene objects. Subclasses override OnActivate and call base to keep the
/// activation sound.
/// </summary>
public class REActor : REObject
{
    // Declare data members
    public bool IsActive;

    // Audio clips
    public AudioClip sActivate;


    // Event: Executed to trigger behavior on the actor
    public void Activate (GameObject source)
    {
        // Notify actor
        OnActivate(source);
    }


    // Event: Executed when the actor is activated
    public virtual void OnActivate (GameObject source)
    {
        // The clip is optional; with none set, activation plays nothing.
        if (sActivate != null)
        {
            CritterEscape.PlaySound(sActivate);
        }
    }


    // Event: Executed when the actor is initialized
    public override void OnInitialized ()
    {
        // Call default behavior
        base.OnInitialized();
    }


    // Event: Executed when the actor is destroyed
    public override void OnDestroyed ()
    {
        // Call default behavior
        base.OnDestroyed();
    }


    // Event: Executed each frame
    public override void OnEnterFrame ()
    {
        // Call default behavior
        base.OnEnterFrame();
    }
}
