using UnityEngine;
using System.Collections;

/// <summary>
/// A scientist never chases. On seeing the undisguised player it stops, shows a remote and, after
/// 1.5 seconds, raises the global alarm, unless it is gassed or killed or gameplay stops in
/// between.
/// </summary>
public class NPC_WelkScientist : CEEnemy
{
    // Declare data members

    // Objects
    public GameObject remote;
    /// <summary>
    /// Set when this scientist raised the alarm. While set it ignores the player, and it is cleared
    /// once AlarmDuration runs out.
    /// </summary>
    public bool Alarmed;

    // Audio clips
    public AudioClip sSink;
    public AudioClip sGassed;
    public AudioClip sFootstep1;
    public AudioClip sFootstep2;
    public AudioClip sFootstep3;
    public AudioClip sFootstep4;

    // Misc
    private bool HasBeenAlerted;
    private int IdleCounter; // Used to break NPCs out of their idle state
    private int Suspecting;
    /// <summary>
    /// The costume 8 reaction plays only once per scientist. After it, costume 8 leaves the player
    /// unnoticed by this scientist.
    /// </summary>
    private bool HasEMCd;
    private bool hasBeenGassed;


    // Executed when an NPC is initialized
    public override void OnInitialized ()
    {
        // Call default behavior
        base.OnInitialized ();

        // Animation settings
        PathingEnabled = false; // The path seeker was hugging the desks...
        ObeysAnimationStates = true;

        // Set faction
        SetFaction("Team2");

        // Activate AI loop
        ActivateAI(0.25f);

        // Start roaming
        RoamToCurrentWaypoint();

        // Play animation
        GetComponent<Animation>().Play("walk");

        // Increment enemy count
        CritterEscape.TotalEnemies += 1;

        // Start footsteps
        StartCoroutine(FootstepsRoutine());
    }


    // Executed when a waypoint is reached
    public override void OnWaypointReached ()
    {
        // Call default behavior
        base.OnWaypointReached();
    }


    // Executed when we reach our destination
    public override void OnDestinationReached ()
    {
        // Call default behavior
        base.OnDestinationReached();

        // Move to next waypoint
        RoamToNextWaypoint();
    }


    // Executed each AI tick
    public override void OnAITick ()
    {
        // Call default behavior
        base.OnAITick();

        // Make sure gameplay is active
        if (CritterEscape.GameplayActive)
        {
            // Get the distance to Player
            float playerDist = (CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude;

            // Hulk Mode vs Mighty Mucker
            if (Player.Object.HulkMode || Player.Object.MightyMuckActive)
            {
                // Turn Critter into Hulk?
                if (playerDist <= Player.Object.AttackRange && !HasDied)
                {
                    // Counts as defeated. Hiding the remote and cancelling the routine means a
                    // killed scientist cannot raise the alarm.
                    CurrentAnimationState = AnimationStates.ACTION;
                    CritterEscape.PlaySound(sDeath, 1.0f);
                    CritterEscape.EnemiesDefeated += 1;
                    Player.Object.HulkAttack(CachedTransform);
                    remote.GetComponent<Renderer>().enabled = false;
                    // AttackRoutine is started by name, so it can be stopped by name here. That
                    // cancels a pending alarm, and the remote is hidden by hand.
                    StopCoroutine("AttackRoutine");
                    HasDied = true;
                    GetComponent<Animation>().Play("death");
                    Destroy(gameObject, 2.0f);
                    return;
                }
            }

            // Gaseous Mode
            if (Player.Object.GaseousMode == true && playerDist <= 30)
            {
                // Unlike the guard, the tick returns on every tick while the player is within gas
                // range (squared 30, about 5.5 units), stunned or not. So the scientist spots
                // nothing while in the gas.
                if (!Stunned)
                {
                    remote.GetComponent<Renderer>().enabled = false;
                    StopCoroutine("AttackRoutine");
                    Stun(4.0f);
                    CritterEscape.PlaySound(sGassed);
                    GetComponent<Animation>().Play("dazed");
                    if (!hasBeenGassed)
                    {
                        hasBeenGassed = true;
                        CritterEscape.EnemiesGassed += 1;
                    }
                }

                return;
            }

            // Are we encumbered?
            if (!Encumbered())
            {
                // Check for idle state
                if (IsIdle)
                {
                    IdleCounter += 1;
                    if (IdleCounter > 5)
                    {
                        // After more than 5 idle ticks, clearing AtDestination and skipping this
                        // tick gets the scientist moving again.
                        AtDestination = false;
                        IdleCounter = 0;
                        return;
                    }
                }
                else
                {
                    IdleCounter = 0;
                }

                // Check for alarm state
                if (CritterEscape.AlarmDuration <= 0 && !Alarmed)
                {
                    // Determine our target
                    if (!Player.Object.DisguiseMode && !Player.Object.StealthMode && ObjectInFieldOfView(Player.Object.CachedTransform))
                    {
                        if (Player.ActiveCostume == 8)
                        {
                            // EMC2 Armor
                            if (!HasEMCd)
                            {
                                HasEMCd = true;
                                ActionDelay(2.0f);
                                GetComponent<Animation>().Play("confused");
                                CritterEscape.PlaySound(ResourceManager.GetAudioClip("emc2"), CachedTransform.position,
                                    1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                            }
                        }
                        else if (Player.ActiveCostume == 9 && Suspecting < 3)
                        {
                            // Disguise Enhancer
                            if (Suspecting == 0)
                            {
                                // With costume 9, three sighting ticks only raise suspicion and
                                // the fourth attacks. Suspecting is reset only then.
                                ActionDelay(0.5f);
                                GetComponent<Animation>().Play("confused");
                                // Show exclamation point
                                GameObject newExclamation = Instantiate(pAlerted, CachedTransform.position + Vector3.up * CC.center.y * 2.0f, Quaternion.identity) as GameObject;
                                newExclamation.transform.parent = CachedTransform;
                            }
                            Suspecting += 1;
                        }
                        else
                        {
                            // Normal armor
                            Suspecting = 0;

                            // Show exclamation point
                            GameObject newExclamation = Instantiate(pAlerted, CachedTransform.position + Vector3.up * CC.center.y * 2.0f, Quaternion.identity) as GameObject;
                            newExclamation.transform.parent = CachedTransform;

                            // Restarts AttackRoutine from the beginning, so the 1.5-second warning
                            // starts over.
                            PerformAttack();
                        }
                    }
                    else
                    {
                        Speed = WalkSpeed;
                        RoamToCurrentWaypoint();
                    }
                }
                else if (Alarmed && CritterEscape.AlarmDuration <= 0)
                {
                    // Our alarm time is up, resume normal activity
                    Alarmed = false;
                    // The global alarm has ended, so the remote is hidden and any pending routine
                    // cancelled before patrol resumes.
                    remote.GetComponent<Renderer>().enabled = false;
                    StopCoroutine("AttackRoutine");
                    Speed = WalkSpeed;
                    RoamToNextWaypoint();
                }
            }
        }
    }


    // Executed when attacking a player
    public void PerformAttack ()
    {
        // Refresh routine
        StopCoroutine("AttackRoutine");

        // Call routine
        StartCoroutine("AttackRoutine");
    }


    // Executed when attacking the player
    IEnumerator AttackRoutine ()
    {
        // Set lock-out timer
        ActionDelay(6.0f);

        // Play sound effect (we're not doing icons for these guys)
        CritterEscape.PlaySound(sAlerted);

        // Track sights
        if (!HasSeenPlayer)
        {
            HasSeenPlayer = true;
            CritterEscape.TimesSeenByEnemies += 1;
        }

        // Stop moving
        SetDestination(CachedTransform.position);
        Speed = 0;

        // Play animation
        GetComponent<Animation>().Play("attack");

        // Show remote
        remote.GetComponent<Renderer>().enabled = true;

        // Delay
        yield return new WaitForSeconds(1.5f);

        // Make sure we're not stunned
        if (CritterEscape.GameplayActive && !Stunned && !HasDied)
        {
            // Set alarm state
            Alarmed = true;
            // Only reached if the scientist is not stunned or dead after the 1.5-second wind-up.
            // The remote then hides 2 seconds later and patrol resumes 2 seconds after that, 5.5
            // seconds in total, inside the 6-second ActionDelay.
            CritterEscape.ActivateAlarm(10.0f);
            if (!HasBeenAlerted)
            {
                HasBeenAlerted = true;
            }

            // Delay
            yield return new WaitForSeconds(2.0f);

            // Hide remote
            remote.GetComponent<Renderer>().enabled = false;

            // Play animation
            GetComponent<Animation>().Play("combat_idle");

            // Delay
            yield return new WaitForSeconds(2.0f);

            // Return to normal patrol behavior
            RoamToCurrentWaypoint();
            Speed = WalkSpeed;
        }
        else
        {
            // Hide remote
            remote.GetComponent<Renderer>().enabled = false;
        }
    }


    // Executed when a stat is modified
    public override void OnStatModified (string theStat, float byAmount)
    {
        // Call default behavior
        base.OnStatModified(theStat, byAmount);
    }


    // Executed when destroyed
    public override void OnDestroyed ()
    {
        // Call default behavior
        base.OnDestroyed();
    }


    // Executed each frame
    public override void OnEnterFrame ()
    {
       base.OnEnterFrame();
    }


    // Executed when melted
    public override void Melt ()
    {
        base.Melt();
        // Keeps the same scientist from being counted twice.
        if (!HasDied)
        {
            CurrentAnimationState = AnimationStates.ACTION;
            CritterEscape.EnemiesDefeated += 1;
            CritterEscape.EnemiesOozed += 1;
            HasDied = true;
            Speed = 0;
            GetComponent<Animation>().Play("sink");
            CritterEscape.PlaySound(sSink, CachedTransform.position, 0.7f);
            Destroy(gameObject, 1.5f);
        }
    }


    // Timing routine for footsteps
    IEnumerator FootstepsRoutine ()
    {
        // Ends when HasDied is set. Beyond 40 units, or while standing still (Speed 0), it polls
        // every frame.
        while (!HasDied)
        {
            if (Player.Object != null)
            {
                float playerDist = (CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude;
                if (playerDist < 40 * 40 && Speed > 0)
                {
                    float speedMod = RunSpeed / Speed;
                    if (!IsIdle && CritterEscape.GameplayActive)
                    {
                        // Half a unit quieter than the 1/1600 falloff and clamped at 0, so steps
                        // are silent beyond about 28.3 units (squared 800). At 20 units: 1 − 0.25
                        // − 0.5 = 0.25.
                        float volume = 1.0f - (playerDist * 0.000625f) - 0.5f;
                        if (volume < 0)
                        {
                            volume = 0;
                        }
                        CritterEscape.PlaySound(GetRandomFootStep(), CachedTransform.position, volume);
                    }
                    // A 0.3-second base interval, scaled by RunSpeed / Speed.
                    yield return new WaitForSeconds(0.3f * speedMod);
                }
            }
            yield return null;
        }
    }


    // Returns a random footstep for computer use
    AudioClip GetRandomFootStep ()
    {
        // The upper bound is excluded, so the roll is 1 to 4.
        int footstepRoll = Random.Range(1, 5);
        switch (footstepRoll)
        {
            case 1:
                {
                    return sFootstep1;
                }
            case 2:
                {
                    return sFootstep2;
                }
            case 3:
                {
                    return sFootstep3;
                }
            default:
                {
                    return sFootstep4;
                }
        }
    }
}
