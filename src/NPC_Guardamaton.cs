/*
 * A Team2 patrol guard whose 0.25-second AI tick either walks its waypoints or, once it has a
 * Target, chases it, salutes it or strikes it. Acquisition looks for the nearest Team1 unit within
 * view range and field of view; an alarm widens that range and stealth shrinks it to zero. Taking
 * a target adds the guard to that target's Assailants list, and DropTarget removes it. Attacks and
 * salutes run as coroutines that call ActionDelay before acting. A separate coroutine plays
 * distance-scaled footsteps while the guard lives, and ooze, zap or a powered-up player kill it
 * and update CritterEscape counters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NPC_Guardamaton : CEEnemy
{
	[HideInInspector]public CECharacter Target, LastTarget;
	/// <summary>
	/// True until the alert sound plays for a new target; initialization and DropTarget set it
	/// again.
	/// </summary>
	bool AlertReady;
	
	public AudioClip sSalute = null;
	public GameObject pDeath = null;
	public AudioClip sFootstep1, sFootstep2, sFootstep3, sFootstep4;
	
	
	/// <summary>
	/// Counts AI ticks spent on the current Target; chasing runs only while it is below 5, so every
	/// fifth tick forces a fresh acquisition pass that resets it.
	/// </summary>
	int ResetTargetTimer;
	/// <summary>
	/// Consecutive idle ticks during patrol; more than 5 sets DestinationInLineOfSight.
	/// </summary>
	int IdleCounter;
	/// <summary>
	/// Sighting counter for the case where ActiveCostume is 9 and no alarm runs.
	/// </summary>
	int Suspecting;
	
	/// <summary>
	/// This guard's CECharacter, used for Assailants bookkeeping.
	/// </summary>
	CECharacter me;
	
	public NPC_Guardamaton()
	{
		
	}
	
	
	public override void OnInitialized()
	{
		base.OnInitialized();
		
		ObeysAnimationStates = true;
		
		SetFaction("Team2");
		ActivateAI(0.25f);
		RoamToCurrentWaypoint();
		me = GetComponent<CECharacter>();
		
		AlertReady = true;
		
		GetComponent<Animation>().Play("combat_idle");
		
		ResetTargetTimer = 0;
		
		// Counts toward the level's enemy total, alongside EnemiesDefeated, which rises on each
		// kill.
		CritterEscape.TotalEnemies++;
		
		StartCoroutine(FootstepsRoutine());
	}
	
	
	public override void OnWaypointReached()
	{
		base.OnWaypointReached();
	}

	public override void OnDestinationReached()
	{
		base.OnDestinationReached();
		// Reaching a destination advances the patrol only when no target is held; while chasing,
		// the next tick sets a new destination.
		if(Target == null)
		{
			RoamToNextWaypoint();
		}
	}
	
	
	public override void OnAITick()
	{
		base.OnAITick();
		
		if(CritterEscape.GameplayActive && !HasDied)
		{
			// dist is a squared distance and is compared with AttackRange directly, so AttackRange
			// acts as a squared range in that check.
			float dist = (CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude;
			if(Player.Object.HulkMode || Player.Object.MightyMuckActive)
			{
				if(dist <= Player.Object.AttackRange && !HasDied)
				{
					CurrentAnimationState = AnimationStates.ACTION;
					GameObject smoke = Instantiate(pDeath, CachedTransform.position + (Vector3.up * (CC.center.y*2)), Quaternion.identity) as GameObject;
					smoke.transform.parent = CachedTransform;
					CritterEscape.PlaySound(sDeath, 1f);
					CritterEscape.EnemiesDefeated++;
					Player.Object.HulkAttack(CachedTransform);
					HasDied = true;
					GetComponent<Animation>().Play("death");
					Destroy(gameObject, 2);
					// Once the guard is killed by the powered-up player, the return skips all
					// targeting for this tick.
					return;
				}
			}
			
			if(Target != null && ResetTargetTimer < 5)
			{
				ResetTargetTimer++;
				if(!Player.Object.StealthMode)
				{
					dist = (CachedTransform.position - Target.CachedTransform.position).sqrMagnitude;
					// Chasing continues while the target is inside 1.4 times the squared view
					// distance scaled by EnemyViewMod, or while an alarm runs; ViewDistance 10 and
					// EnemyViewMod 1 give a limit of 140, about 11.8 units.
					if(dist < ViewDistance*ViewDistance * 1.4f * CritterEscape.EnemyViewMod || CritterEscape.AlarmDuration > 0)
					{
						if(Player.Object.DisguiseMode)
						{
							PerformSalute(Target);
							Speed = WalkSpeed;
						}
						else
						{
							// 25 is a squared distance, so within 5 units the guard strikes
							// instead of running after the target; the player is not struck while
							// HulkMode is on.
							if(dist <= 25)
							{
								if(!Target.HasDied)
								{
									if(Target.gameObject != Player.Object.gameObject || !Player.Object.HulkMode)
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
					else
					{
						// Out of range, the target is kept while the counter is 1 or 2 and dropped
						// from 3, which gives a short grace period.
						if(ResetTargetTimer >= 3)
						{
							DropTarget();
						}
					}
				}
				else
				{
					// Stealth switched on mid-chase makes the guard show the confused effect,
					// pause and give up the target.
					GameObject smoke = Instantiate(pConfused, CachedTransform.position + (Vector3.up * (CC.center.y*2)), Quaternion.identity) as GameObject;
					smoke.transform.parent = CachedTransform;
					ActionDelay(1.5f);
					GetComponent<Animation>().Play("confused");
					DropTarget();
				}
			}
			else
			{
				ResetTargetTimer = 0;
				// Acquisition pass: an alarm adds 1000 to the search radius, and StealthMode
				// overrides that by setting it to 0.
				float viewDistance = ViewDistance;
				if(CritterEscape.AlarmDuration > 0)
				{
					viewDistance += 1000;
				}
				
				if(Player.Object.StealthMode)
				{
					viewDistance = 0;
				}
						
				REUnit theUnit = GetNearestUnit("Team1", viewDistance);
				CECharacter theTarget = null;
				if(theUnit != null)
				{
					theTarget = theUnit.gameObject.GetComponent<CECharacter>();
				}
				
				bool wasTarget = false;
				if(theTarget != null)
				{
					// A unit counts as seen if it is in the field of view or an alarm runs; a
					// Hulk-mode player is also spotted from any direction within ViewDistance when
					// no wall is in between.
					if(ObjectInFieldOfView(theTarget.CachedTransform) || CritterEscape.AlarmDuration > 0)
					{
						wasTarget = true;
					}
					else if(theTarget.gameObject == Player.Object.gameObject && Player.Object.HulkMode)
					{
						if(!BlockedByWall(theTarget.CachedTransform))
						{
							dist = (CachedTransform.position - theTarget.CachedTransform.position).sqrMagnitude;
							if(dist < ViewDistance*ViewDistance)
							{
								wasTarget = true;
							}
						}
					}
					
					if(wasTarget)
					{
						// With no alarm and ActiveCostume 9, the first three sightings are
						// absorbed, and only the first plays the confused reaction; the fourth
						// falls through to targeting and resets the counter.
						if(CritterEscape.AlarmDuration <= 0 && Player.ActiveCostume == 9 && Suspecting < 3)
						{
							if(Suspecting == 0)
							{
								ActionDelay(0.5f);
								GetComponent<Animation>().Play("confused");
								GameObject smoke = Instantiate(pAlerted, CachedTransform.position + (Vector3.up * (CC.center.y*2)), Quaternion.identity) as GameObject;
								smoke.transform.parent = CachedTransform;
							}
							Suspecting++;
						}
						else
						{
							Suspecting = 0;
							// A new target makes the guard leave the previous target's Assailants
							// list and, unless the player is disguised, show the alert effect; the
							// sound plays once per target and never during an alarm.
							if(theTarget != LastTarget && !theTarget.HasDied)
							{
								if(LastTarget != null)
								{
									if(LastTarget.Assailants.Contains(me))
									{
										LastTarget.Assailants.Remove(me);
									}
								}
								
								if(!Player.Object.DisguiseMode)
								{
									if(CritterEscape.AlarmDuration <= 0 && AlertReady)
									{
										CritterEscape.PlaySound(sAlerted, 1);
										AlertReady = false;
									}
									GameObject smoke = Instantiate(pAlerted, CachedTransform.position + (Vector3.up * (CC.center.y*2)), Quaternion.identity) as GameObject;
									smoke.transform.parent = CachedTransform;
								}
							}
							
							// TimesSeenByEnemies rises at most once per guard, and not while the
							// player is disguised.
							if(!HasSeenPlayer && !Player.Object.DisguiseMode)
							{
								HasSeenPlayer = true;
								CritterEscape.TimesSeenByEnemies++;
							}
							
							Target = theTarget;
							if(!Target.Assailants.Contains(me))
							{
								Target.Assailants.Add(me);
							}
							LastTarget = theTarget;
							// Pathfinding is forced off while chasing and back on while
							// patrolling.
							AlwaysPathfind = false;
						}
					}
					else if(Target != null)
					{
						// Nothing seen this pass but a target is still held, so the guard keeps
						// chasing; the periodic counter reset lands here.
						wasTarget = true;
					}
				}
				
				// Patrol fallback at walking speed: head to the current waypoint, or to the next
				// one once the current one is reached.
				if(!wasTarget)
				{
					if(IsIdle)
					{
						IdleCounter++;
						if(IdleCounter > 5)
						{
							DestinationInLineOfSight = true;
						}
					}
					else
					{
						IdleCounter = 0;
					}
					AlwaysPathfind = true;
					Speed = WalkSpeed;
					if(!AtDestination)
					{
						RoamToCurrentWaypoint();
					}
					else
					{
						RoamToNextWaypoint();
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Clearing LastTarget as well makes the next sighting count as a new target, which replays the
	/// alert effect.
	/// </summary>
	public void DropTarget()
	{
		CECharacter me = GetComponent<CECharacter>();
		if(Target != null)
		{
			if(Target.Assailants.Contains(me))
			{
				Target.Assailants.Remove(me);
			}
		}
		Target = null;
		LastTarget = null;
		AlertReady = true;
	}
	
	
	public void PerformAttack(CECharacter target)
	{
		if(!target.HasDied)
		{
			StartCoroutine(AttackRoutine(target));
		}
	}
	
	
	/// <summary>
	/// A 0.3 s wind-up precedes the hit, which is cancelled if the guard was stunned or killed
	/// meanwhile or the target was destroyed; the player is splattered, anyone else gets Die.
	/// </summary>
	IEnumerator AttackRoutine(CECharacter target)
	{
		if(!Stunned && !HasDied)
		{
			ActionDelay(3);
			GetComponent<Animation>().Play("melee_attack1");
			yield return new WaitForSeconds(0.3f);
			if(!Stunned && !HasDied)
			{
				if(target != null)
				{
					if(target.gameObject == Player.Object.gameObject)
					{
						Player.Object.SetSplattered();
					}
					else
					{
						target.Die();
					}
					GameObject smoke = Instantiate(pAttack, target.CachedTransform.position + (Vector3.up * target.CC.center.y), Quaternion.identity) as GameObject;
					smoke.transform.parent = target.CachedTransform;
				}
			}
		}
	}
	
	
	public void PerformSalute(CECharacter target)
	{
		if(!HasDied && !target.HasDied && !Encumbered())
		{
			StartCoroutine(SaluteRoutine(target));
		}
	}
	
	
	/// <summary>
	/// Turns toward the target, salutes 0.2 s later, and after 1.7 s more drops the target, so the
	/// guard must reacquire before saluting again.
	/// </summary>
	IEnumerator SaluteRoutine(CECharacter target)
	{
		ActionDelay(2.5f);
		FacePoint(target.CachedTransform.position);
		yield return new WaitForSeconds(0.2f);
		GetComponent<Animation>().Play("salute");
		CritterEscape.PlaySound(sSalute, 1f);
		yield return new WaitForSeconds(1.7f);
		DropTarget();
	}
	
	
	public override void OnStatModified (string theStat, float byAmount)
	{
		base.OnStatModified (theStat, byAmount);
	}
	
	
	public override void OnDestroyed()
	{
		base.OnDestroyed();
	}
	
	
	public override void OnEnterFrame()
	{
		base.OnEnterFrame();
	}
	
	
	public override void Melt()
	{
		base.Melt();
		// HasDied makes the counters rise only once; ooze adds to both the defeat total and
		// EnemiesOozed.
		if(!HasDied)
		{
			CurrentAnimationState = AnimationStates.ACTION;
			CritterEscape.EnemiesDefeated++;
			CritterEscape.EnemiesOozed++;
			HasDied = true;
			Speed = 0;
			GetComponent<Animation>().Play("death");
			
			GameObject smoke = Instantiate(pDeath, CachedTransform.position + (Vector3.up * (CC.center.y*2)), Quaternion.identity) as GameObject;
			smoke.transform.parent = CachedTransform;
			CritterEscape.PlaySound(sDeath, 1f);
			Destroy(gameObject, 1.5f);
		}
	}
	
	
	public override void Slice()
	{
		base.Slice();
		// A zap counts as a defeat plus EnemiesZapped.
		if(!HasDied)
		{
			CurrentAnimationState = AnimationStates.ACTION;
			CritterEscape.EnemiesDefeated++;
			CritterEscape.EnemiesZapped++;
			HasDied = true;
			Speed = 0;
			GetComponent<Animation>().Play("death");
			
			GameObject smoke = Instantiate(pDeath, CachedTransform.position + (Vector3.up * (CC.center.y*2)), Quaternion.identity) as GameObject;
			smoke.transform.parent = CachedTransform;
			CritterEscape.PlaySound(sDeath, 1f);
			Destroy(gameObject, 1.5f);
		}
	}
	
	
	/// <summary>
	/// Loops until death. Within 40 units of the player (1600 squared), a random footstep plays
	/// when the guard is not idle, and the wait between steps is scaled by RunSpeed/Speed, so
	/// walking steps are spaced further apart than running ones.
	/// </summary>
	IEnumerator FootstepsRoutine()
	{
		while(!HasDied)
		{
			if(Player.Object != null)
			{
				
				float dist = (CachedTransform.position - Player.Object.CachedTransform.position).sqrMagnitude;
				
				if(dist < 1600)
				{
					float thisAnimSpeed = RunSpeed/Speed;
					
					if(!IsIdle && CritterEscape.GameplayActive)
					{
						// Volume falls linearly with squared distance: 0.5 at the guard, 0.25 at
						// 20 units (400 squared), and clamped to 0 from about 28.3 units (800
						// squared).
						float thisVol = 1-(dist*0.000625f)-0.5f;
						if(thisVol < 0)
						{
							thisVol = 0;
						}
						CritterEscape.PlaySound(GetRandomFootStep(), CachedTransform.position, thisVol);
					}
					yield return new WaitForSeconds(0.4f * thisAnimSpeed);
				}
			}
			
			yield return null;
		}
		
		yield break;
	}
	
	
	AudioClip GetRandomFootStep()
	{
		// The integer Random.Range excludes its upper bound, so rand is 1 to 4 and each clip has
		// equal odds; default serves 4.
		int rand = Random.Range(1, 5);
		switch(rand)
		{
			case(1):
				return sFootstep1;
			case(2):
				return sFootstep2;
			case(3):
				return sFootstep3;
			default:
				return sFootstep4;
		}
	}
}
