using UnityEngine;
using System.Collections;

/// <summary>
/// Patrolling guard in faction Team2. Each AI tick it dies to hulk form, is gassed, keeps chasing
/// its current target, or scans for a Team1 unit and otherwise roams its waypoints.
/// </summary>
public class NPC_WelkGuard : CEEnemy
{
    // Declare data members

    // Variables
    [HideInInspector]
    public CECharacter Target;
    [HideInInspector]
    public CECharacter LastTarget;

    // Audio clips
    public AudioClip sSink;
    public AudioClip sBurned;
    public AudioClip sSalute;
    public AudioClip sGassed;
    public AudioClip sFootstep1;
    public AudioClip sFootstep2;
    public AudioClip sFootstep3;
    public AudioClip sFootstep4;
    public AudioClip sFlavor1;
    public AudioClip sFlavor2;
    public AudioClip sFlavor3;
    public AudioClip sFlavor4;
    public AudioClip sFlavor5;
    public AudioClip sFlavor6;
    public AudioClip sFlavor7;
    public AudioClip sDeaggro1;
    public AudioClip sDeaggro2;
    public AudioClip sDeaggro3;

    // Objects
    public MeshRenderer Shadow;

    // Misc
    private bool AlertReady; // Used to control when announcements are played
    /// <summary>
    /// Counts ticks spent on the current target. While it is below 5, the tick stays in the chase
    /// block and returns early. On the sixth tick the block is skipped, the timer goes back to 0
    /// and the normal scan below re-acquires a target.
    /// </summary>
    private int ResetTargetTimer; // Used to prevent the camera from cutting off
    private int IdleCounter; // Used to break NPCs out of their idle state
    private bool hasBeenGassed;
    private CECharacter me;
    /// <summary>
    /// Counts sighting ticks while costume 9 is active. It is reset when a target is acquired.
    /// </summary>
    private int Suspecting;
    private bool CanPlayFlavorClip;


    // Executed when an NPC is initialized
    public override void OnInitialized ()
    {
        // Call default behavior
        base.OnInitialized ();

        // Animation settings
        ObeysAnimationStates = true;

        // AI settings
        PathSeeker.removeFirst = true;
        WalkSpeed = 4.5f;

        // Set faction
        SetFaction("Team2");

        // Activate AI loop
        ActivateAI(0.25f);

        // Start roaming
        RoamToCurrentWaypoint();

        // Play animation
        GetComponent<Animation>().Play("combat_idle");

        // Get reference to character component
        me = GetComponent<CECharacter>();

        // Reset alert flag
        AlertReady = true;
        ResetTargetTimer = 0;

        // Increment enemy count
        CritterEscape.TotalEnemies += 1;

        // Start footstep loop
        StartCoroutine(FootstepsRoutine());

        // Start flavor clip delay
        StartCoroutine(FlavorClipDelay());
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
        if (Target == null)
        {
            RoamToNextWaypoint();
        }
    }


    // Executed each AI tick
    public override void OnAITick ()
    {
        // Call default behavior
        base.OnAITick();

        // Make sure gameplay is active
        if (!CritterEscape.GameplayActive) return;

        // Make sure I'm not dead
        if (HasDied) return;

        // Cache distance to player
        float playerDist = (CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude;

        // If Critter is in Super Hulk Mode...
        if (Player.Object.HulkMode || Player.Object.MightyMuckActive)
        {
            // ...and he's close enough to us...
            if (playerDist <= Player.Object.AttackRange && !HasDied)
            {
                // ...die!
                CurrentAnimationState = AnimationStates.ACTION;
                // AttackRange is compared against the squared distance. HasDied is set before
                // returning, so later ticks and the footstep loop stop. The 2-second delayed
                // Destroy leaves time for the knockdown.
                CritterEscape.PlaySound(sDeath, 1.0f);
                CritterEscape.EnemiesDefeated += 1;
                Player.Object.HulkAttack(CachedTransform);
                HasDied = true;
                GetComponent<Animation>().Play("knockdown");
                Destroy(gameObject, 2.0f);
                return;
            }
        }

        // Check Player's gaseous mode
        if (Player.Object.GaseousMode == true && playerDist <= 30 && !Stunned)
        {
            // playerDist is a squared distance, so 30 here is about 5.5 units. Stunning only
            // happens when not already stunned, so while stunned the tick falls through to
            // targeting. EnemiesGassed rises once per guard, however often it is gassed.
            Stun(3.0f);
            CritterEscape.PlaySound(sGassed);
            GetComponent<Animation>().Play("dazed");
            if (!hasBeenGassed)
            {
                hasBeenGassed = true;
                CritterEscape.EnemiesGassed += 1;
            }

            return;
        }

        // If we're stuck in a target loop...
        if (Target != null && ResetTargetTimer < 5)
        {
            // ...increment C/W timer to break out
            ResetTargetTimer += 1;

            // Check stealth
            if (Player.Object.StealthMode == false)
            {
                // Check to see if we can still see Target
                playerDist = (CachedTransform.position - Target.CachedTransform.position).sqrMagnitude;

                // Make sure we have target in view
                if (playerDist < (ViewDistance * ViewDistance * 1.4f * CritterEscape.EnemyViewMod) || CritterEscape.AlarmDuration > 0)
                {
                    // This branch is reached within ViewDistance squared × 1.4 × EnemyViewMod, or
                    // at any distance during an alarm. With ViewDistance 10 and mod 1 the limit is
                    // 140 squared, about 11.8 units. In disguise the guard salutes instead of
                    // attacking, and SaluteRoutine drops the target about 1.9 seconds later.
                    if (Player.Object.DisguiseMode)
                    {
                        // The target is not Critter, stop following the target
                        PerformSalute(Target);
                        Speed = WalkSpeed;
                    }
                    else
                    {
                        // Squared distance: 20 is about 4.5 units.
                        if (playerDist <= 20)
                        {
                            if (!Target.HasDied)
                            {
                                // The player in hulk form is never attacked, even within reach.
                                if (!(Target.gameObject == Player.Object.gameObject && Player.Object.HulkMode))
                                {
                                    PerformAttack(Target);
                                }
                            }
                            else
                            {
                                DropTarget();
                            }
                        }
                        else
                        {
                            SetDestination(Target.CachedTransform.position);
                            Speed = RunSpeed;
                        }
                    }
                }
                else if (ResetTargetTimer >= 3)
                {
                    // Losing sight only ends the chase once the timer has reached 3, counting this
                    // tick's increment. A short break in view on the first ticks keeps the target.
                    ActionDelay(1.5f);
                    GetComponent<Animation>().Play("confused");
                    DropTarget();
                    PlayDeaggroClip();
                }
            }
            else
            {
                // Stealth drops the target at once, whatever the timer, and parents the confused
                // marker to the guard.
                GameObject newQuestion = Instantiate(pConfused, CachedTransform.position + Vector3.up * CC.center.y * 2.0f, Quaternion.identity) as GameObject;
                newQuestion.transform.parent = CachedTransform;
                ActionDelay(1.5f);
                GetComponent<Animation>().Play("confused");
                DropTarget();
                PlayDeaggroClip();
            }

            // Returning here skips the fresh scan below until the timer reaches 5.
            return;
        }

        // Reset continous targeting timer
        ResetTargetTimer = 0;

        // Find a target, if it exists
        float targetRange = ViewDistance;

        // Are we alerted?
        if (CritterEscape.AlarmDuration > 0)
        {
            // An alarm widens the search by 1000, so Team1 units far outside normal view are
            // found.
            targetRange += 1000;
        }

        // Check stealth
        if (Player.Object.StealthMode == true)
        {
            // This is applied after the alarm bonus, so stealth overrides an alarm.
            targetRange = 0;
        }

        // Find my target!
        REUnit nearestTarget = GetNearestUnit("Team1", targetRange);
        CECharacter nearestChar = null;
        if (nearestTarget != null)
        {
            nearestChar = nearestTarget.gameObject.GetComponent<CECharacter>();
        }

        // Process target
        bool hasTarget = false;
        if (nearestChar != null)
        {
            // Are they in my line of sight?
            // Ignore walls if Critter turns into Hulk
            if (ObjectInFieldOfView(nearestChar.CachedTransform) || CritterEscape.AlarmDuration > 0)
            {
                // During an alarm the field-of-view test is skipped.
                hasTarget = true;
            }
            else if (nearestChar.gameObject == Player.Object.gameObject && Player.Object.HulkMode)
            {
                // See through walls if we're in Hulk Mode
                if (!BlockedByWall(nearestChar.CachedTransform))
                {
                    // Make sure he's in my target range
                    playerDist = (CachedTransform.position - nearestChar.CachedTransform.position).sqrMagnitude;
                    // The see-through-walls check uses plain ViewDistance squared, without the 1.4
                    // factor or EnemyViewMod used while chasing.
                    if (playerDist < ViewDistance * ViewDistance)
                    {
                        hasTarget = true;
                    }
                }
            }

            if (hasTarget)
            {
                // Check to see if we're not alarmed and Critter has the disguise enhancer active
                if (CritterEscape.AlarmDuration <= 0 && Player.ActiveCostume == 9 && Suspecting < 3)
                {
                    // With costume 9 and no alarm, the first sighting tick shows confusion and the
                    // next two only count up. On the fourth tick Suspecting is 3, so the guard
                    // acquires the target, which resets the count.
                    if (Suspecting == 0)
                    {
                        ActionDelay(0.5f);
                        GetComponent<Animation>().Play("confused");
                        PlayDeaggroClip();
                        GameObject newExclamation = Instantiate(pAlerted, CachedTransform.position + Vector3.up * CC.center.y * 2.0f, Quaternion.identity) as GameObject;
                        newExclamation.transform.parent = CachedTransform;
                    }
                    Suspecting += 1;
                }
                else
                {
                    // Reset
                    Suspecting = 0;

                    // If this target is different from our last...
                    if (nearestChar != LastTarget && !nearestChar.HasDied)
                    {
                        // Comparing with LastTarget makes the alert sound and exclamation mark
                        // play only when the target changes. The old target's Assailants entry is
                        // removed first, so it is no longer listed under a guard that has moved
                        // on.
                        if (LastTarget != null && LastTarget.Assailants.Contains(me))
                        {
                            LastTarget.Assailants.Remove(me);
                        }

                        if (!Player.Object.DisguiseMode)
                        {
                            // Play alert sound if we aren't alarmed
                            if (CritterEscape.AlarmDuration <= 0 && AlertReady)
                            {
                                // AlertReady limits the alert sound to once per acquisition.
                                // DropTarget re-arms it.
                                CritterEscape.PlaySound(sAlerted);
                                AlertReady = false;
                            }

                            // Show exclamation point
                            GameObject newExclamation = Instantiate(pAlerted, CachedTransform.position + Vector3.up * CC.center.y * 2.0f, Quaternion.identity) as GameObject;
                            newExclamation.transform.parent = CachedTransform;
                        }
                    }

                    // Track sights
                    if (!HasSeenPlayer && !Player.Object.DisguiseMode)
                    {
                        HasSeenPlayer = true;
                        CritterEscape.TimesSeenByEnemies += 1;
                    }

                    // Store target
                    Target = nearestChar;
                    // Assailants is kept free of duplicates. DropTarget and target switching
                    // remove this entry again.
                    if (!Target.Assailants.Contains(me))
                    {
                        Target.Assailants.Add(me);
                    }
                    LastTarget = nearestChar;
                    // Chasing runs with AlwaysPathfind off. The roaming branch turns it back on.
                    AlwaysPathfind = false;
                }
            }
            else if (Target != null)
            {
                // Use to stay aggro'd
                hasTarget = true;
            }
        }

        // If we don't have a target, then roam
        if (!hasTarget)
        {
            // Check for idle state
            if (IsIdle)
            {
                IdleCounter += 1;
                // After more than 5 consecutive idle ticks the destination is treated as in line
                // of sight.
                if (IdleCounter > 5)
                {
                    DestinationInLineOfSight = true;
                }
            }
            else
            {
                IdleCounter = 0;
            }

            // Play random flavor sound now and again
            int flavorRoll = Random.Range(1, 80);
            // The int overload excludes the upper bound, so the roll is 1 to 79. That gives about
            // a 1-in-79 chance per roaming tick, and PlayFlavorClip still needs its cooldown to
            // have ended.
            if (flavorRoll == 50)
            {
                PlayFlavorClip();
            }

            // Used to deny the stealth barrier
            AlwaysPathfind = true;

            // Make sure I'm walking
            Speed = WalkSpeed;

            // At the destination the guard advances to the next waypoint; otherwise the current
            // one is re-issued each tick.
            if (AtDestination)
            {
                RoamToNextWaypoint();
            }
            else
            {
                RoamToCurrentWaypoint();
            }
        }
    }


    // Executed when we lose track of our target
    public void DropTarget ()
    {
        // Get reference to character component
        CECharacter me = GetComponent<CECharacter>();

        // Remove self from target list
        if (Target != null && Target.Assailants.Contains(me))
        {
            Target.Assailants.Remove(me);
        }
        // LastTarget is cleared too, so the next sighting counts as new and replays the alert.
        Target = null;
        LastTarget = null;
        AlertReady = true;
    }


    // Executed when attacking a player
    public void PerformAttack (CECharacter target)
    {
        // Only attack non-dead targets
        if (!target.HasDied)
        {
            StartCoroutine(AttackRoutine(target));
        }
    }


    // Emits an attack effect after a short delay
    IEnumerator AttackRoutine (CECharacter target)
    {
        // Play animation
        if (!Stunned && !HasDied)
        {
            ActionDelay(3.0f);
            GetComponent<Animation>().Play("melee_attack1");

            // Attack target, if it exists
            if (target != null)
            {
                // The player is only caught and loses control briefly, while other Team1
                // characters die outright. Damage lands at once; the hit effect follows 0.3
                // seconds later.
                if (target.gameObject == Player.Object.gameObject)
                {
                    // Cause Critter to lose control for a moment
                    Player.Object.SetCaught(CachedTransform);
                }
                else
                {
                    // Someone else, just die already
                    target.Die();
                }
            }

            // Delay
            yield return new WaitForSeconds(0.3f);

            // Parent effect
            GameObject fx = Instantiate(pAttack, target.CachedTransform.position + Vector3.up * target.CC.center.y, Quaternion.identity) as GameObject;
            fx.transform.parent = target.CachedTransform;
        }
    }


    // Executed when saluting the Player
    public void PerformSalute (CECharacter target)
    {
        // Check I'm alive, the bogey is alive, and he's in front of me
        if (!HasDied && !target.HasDied && !Encumbered())
        {
            StartCoroutine(SaluteRoutine(target));
        }
    }


    // Salute for a moment before resuming patrol
    private IEnumerator SaluteRoutine (CECharacter target)
    {
        // Delay
        ActionDelay(2.5f);

        // Face target
        FacePoint(target.CachedTransform.position);

        // Delay
        yield return new WaitForSeconds(0.2f);

        // Salute
        GetComponent<Animation>().Play("salute");
        // The salute starts 0.2 seconds into the 2.5-second ActionDelay. The target is dropped 1.7
        // seconds later, at 1.9 seconds.
        CritterEscape.PlaySound(sSalute);

        // Delay
        yield return new WaitForSeconds(1.7f);

        // Drop
        DropTarget();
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
        // Call default behavior
        base.OnEnterFrame();
    }


    // Executed when we die
    public override void Die ()
    {
        // Unlike Burn, Melt and the hulk kill, this path does not increment EnemiesDefeated.
        Shadow.enabled = false;
        CurrentAnimationState = AnimationStates.ACTION;
        HasDied = true;
        GetComponent<Animation>().Play("knockdown");
        Destroy(gameObject, 2.0f);
    }


    // Executed when burned
    public override void Burn ()
    {
        base.Burn();
        // base.Burn runs either way. The HasDied check keeps the same guard from being counted
        // twice.
        if (!HasDied)
        {
            CurrentAnimationState = AnimationStates.ACTION;
            CritterEscape.EnemiesDefeated += 1;
            CritterEscape.EnemiesBurned += 1;
            HasDied = true;
            Speed = 0;
            GetComponent<Animation>().Play("burned");
            CritterEscape.PlaySound(sBurned, CachedTransform.position, 0.7f);
            Destroy(gameObject, 1.5f);
        }
    }


    // Executed when melted
    public override void Melt ()
    {
        base.Melt();
        // The same double-count check as Burn.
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
        // The loop ends once HasDied is set. Beyond 40 units it only yields a frame, so it polls
        // every frame until the player comes near.
        while (!HasDied)
        {
            if (Player.Object != null)
            {
                float playerDist = (CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude;
                if (playerDist < 40 * 40)
                {
                    // Slower movement lengthens the step interval. If RunSpeed is twice Speed, a
                    // step plays every 0.45 seconds.
                    float speedMod = RunSpeed / Speed;
                    if (!IsIdle && CritterEscape.GameplayActive)
                    {
                        // 0.000625 is 1/1600, so volume falls linearly with squared distance, from
                        // 0.35 at the guard to 0 at 40 units. At 20 units it is 0.75 × 0.35, about
                        // 0.26.
                        float volume = (1.0f - (playerDist * 0.000625f)) * 0.35f;
                        if (volume > 0)
                        {
                            CritterEscape.PlaySound(GetRandomFootStep(), CachedTransform.position, volume);
                        }
                    }
                    yield return new WaitForSeconds(0.225f * speedMod);
                }
            }
            yield return null;
        }
    }


    // Returns a random footstep for computer use
    AudioClip GetRandomFootStep ()
    {
        // The upper bound is excluded, so the roll is 1 to 4, one clip each.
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


    // Play a random flavor clip
    void PlayFlavorClip ()
    {
        if(CanPlayFlavorClip)
        {
            // Rolls 1 to 7, one clip each.
            int flavorRoll = Random.Range(1, 8);
            switch (flavorRoll)
            {
                case 1:
                    {
                        // Full volume at the player, falling to 0 at 40 units. Unlike footsteps
                        // there is no 0.35 scale, and the value is not clamped.
                        CritterEscape.PlaySound(sFlavor1, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                case 2:
                    {
                        CritterEscape.PlaySound(sFlavor2, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                case 3:
                    {
                        CritterEscape.PlaySound(sFlavor3, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                case 4:
                    {
                        CritterEscape.PlaySound(sFlavor4, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                case 5:
                    {
                        CritterEscape.PlaySound(sFlavor5, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                case 6:
                    {
                        CritterEscape.PlaySound(sFlavor6, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                default:
                    {
                        CritterEscape.PlaySound(sFlavor7, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
            }

            // Every voice clip restarts this cooldown, which the de-aggro clips share. Its int
            // arguments make the wait a whole number of seconds from 3 to 7. The same cooldown is
            // started on initialization, so guards stay quiet at first.
            StartCoroutine(FlavorClipDelay());
        }
    }


    // Play a random de-aggro flavor clip
    void PlayDeaggroClip ()
    {
        if(CanPlayFlavorClip)
        {
            // Rolls 1 to 3, one clip each.
            int flavorRoll = Random.Range(1, 4);
            switch (flavorRoll)
            {
                case 1:
                    {
                        CritterEscape.PlaySound(sDeaggro1, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                case 2:
                    {
                        CritterEscape.PlaySound(sDeaggro2, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
                default:
                    {
                        CritterEscape.PlaySound(sDeaggro3, CachedTransform.position, 1.0f - ((CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude * 0.000625f));
                    }
                    break;
            }

            StartCoroutine(FlavorClipDelay());
        }
    }


    // Executed on flavor clip delay
    IEnumerator FlavorClipDelay ()
    {
        // No flavor clips
        CanPlayFlavorClip = false;

        // Wait
        yield return new WaitForSeconds(Random.Range(3, 8));

        // Enable flavor clips
        CanPlayFlavorClip = true;
    }
}
