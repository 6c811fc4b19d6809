using UnityEngine;
using UnityEngine.SceneManagement;
using You42.Core.Client.Utilities;
using System;

public class FinishPadTrigger : MonoBehaviour
{
	/// <summary>
	/// Event for finish pad reached.
	/// </summary>
    public static event Action OnFinishPadReached;
    
    private bool HasEnteredTrigger = false;

	/// <summary>
	/// Triggers the player object's completion.
	/// </summary>
	/// <param name="obj">The collider that triggered the completion.</param>
    void OnTriggerEnter(Collider obj)
    {
        // The flag lets this pad complete the level only once, even if the player's collider
        // enters again; colliders without CEPlayer are ignored.
        if (!HasEnteredTrigger && obj.gameObject.GetComponent<CEPlayer>() != null)
        {
            HasEnteredTrigger = true;
			Player.Object.gameObject.AddComponent<MoveObjectForward>();
            if (OnFinishPadReached != null) OnFinishPadReached();
            CritterEscape.LevelCompleted();
        }
    }
}
