/*
 * A Team2 robot that spins about its up axis at 80 degrees per second and looks for the nearest
 * Team1 unit within view range every 0.2-second AI tick. A unit is attacked when the line-of-sight
 * check returns false, it is within view range (1000 further during an alarm) and it lies within
 * 30 degrees of the robot's facing. The attack fires a laser aimed at the unit, catches the player
 * or kills a critter, and hides the scanner for two seconds. Without a target the robot moves
 * between waypoints, and a radar that starts disabled is switched on at the first destination
 * reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NPC_TCB3 : CEEnemy
{
	[HideInInspector]public CECharacter Target;
	public bool RotatesClockwise = true;
	public bool RadarDisabled = false;
	
	public GameObject LaserBlastPrefab;
	
	public GameObject Scanner;
	public Transform ScannerAxis;
	public Renderer ScannerRenderer;
	
	
	public NPC_TCB3()
	{
		
	}


	public override void OnInitialized()
	{
		base.OnInitialized();
		
		PathingEnabled = false;
		
		SetFaction("Team2");
		ActivateAI(0.2f);
		
		AlwaysPathfind = true;
		// The robot's facing comes only from the spin in OnEnterFrame, not from its movement.
		RotatesTowardDestination = false;
		
		if(RadarDisabled)
		{
			ScannerRenderer.enabled = false;
		}
		
		IgnoreSleepTimer = true;
		
		RoamToCurrentWaypoint();
	}
	
	
	public override void OnWaypointReached()
	{
		base.OnWaypointReached();
	}

	public override void OnDestinationReached()
	{
		base.OnDestinationReached();
		
		// A disabled radar stays hidden only until the first destination is reached.
		if(RadarDisabled)
		{
			RadarDisabled = false;
			ScannerRenderer.enabled = true;
			
		}
		
		RoamToNextWaypoint();
	}
	
	
	public override void OnAITick()
	{
		base.OnAITick();
		
		
		if(!Encumbered() && CritterEscape.GameplayActive)
		{
			float viewDistance = ViewDistance;
			if(CritterEscape.AlarmDuration > 0)
			{
				viewDistance += 1000;
			}
			
			// Disguise blinds this robot too, not only stealth.
			if(Player.Object.StealthMode || Player.Object.DisguiseMode)
			{
				viewDistance = 0;
			}
			
			REUnit theUnit = GetNearestUnit("Team1", viewDistance);
			CECharacter theTarget = null;
			if(theUnit != null)
			{
				theTarget = theUnit.gameObject.GetComponent<CECharacter>();
			}
			
			if(theTarget != null)
			{
				Vector3 rayOrigin = theTarget.CachedTransform.position;
				// Raises the test point by half the target collider's height; a 2-unit-tall
				// collider is tested 1 unit above its transform position.
				rayOrigin.y += theTarget.CachedTransform.GetComponent<Collider>().bounds.size.y * 0.5f;
				
				bool sightBlocked = CheckLineOfSightFromRegistration(rayOrigin);
				if(!sightBlocked)
				{
					float dist = (CachedTransform.position - theTarget.CachedTransform.position).sqrMagnitude;
					if(dist <= viewDistance*viewDistance)
					{
						// targetDir points from the target to the robot, so Angle is 180 when the
						// target is straight ahead; subtracting 180 gives 0 there, and the test
						// accepts raw angles above 150, that is, within 30 degrees of forward.
						Vector3 targetDir = CachedTransform.position - theTarget.CachedTransform.position;
						float angle = Vector3.Angle(CachedTransform.forward, targetDir) - 180.0f;
						if(Mathf.Abs(angle) < 30.0f)
						{
							if(!HasSeenPlayer)
							{
								HasSeenPlayer = true;
								CritterEscape.TimesSeenByEnemies++;
							}
							PerformAttack(theTarget);
						}
					}
				}
			}
			else
			{
				if(AtDestination)
				{
					RoamToNextWaypoint();
				}
				else
				{
					RoamToCurrentWaypoint();
				}
			}
		}
	}
	
	
	public void PerformAttack(CECharacter target)
	{
		if(!target.HasDied)
		{
			StartCoroutine(AttackRoutine(target));
		}
	}
	
	
	IEnumerator AttackRoutine(CECharacter target)
	{
		if(target != null)
		{
			// ActionDelay holds the robot for the same 2 s that the scanner is hidden.
			ActionDelay(2.0f);
			CritterEscape.PlaySound(sAlerted, 1);
			GameObject smoke = Instantiate(pAlerted, CachedTransform.position + (Vector3.up * (CC.center.y*2)), Quaternion.identity) as GameObject;
			smoke.transform.parent = CachedTransform;
			
			GameObject pBlast = Instantiate(LaserBlastPrefab) as GameObject;
			pBlast.transform.position = CachedTransform.position + new Vector3(0, 3.8f, 0);
			LaserBlast blasty = pBlast.GetComponent<LaserBlast>();
			blasty.Target = target.CachedTransform;
			
			ScannerRenderer.enabled = false;
			
			if(target.gameObject == Player.Object.gameObject)
			{
				// A player with MightyMuckActive is not caught, though the laser still fires at
				// them.
				if(!Player.Object.MightyMuckActive)
				{
					Player.Object.SetCaught(CachedTransform);
				}
			}
			else
			{
				target.Die();
			}
		}
		
		// The scanner is shown again after 2 s whether or not an attack happened.
		yield return new WaitForSeconds(2.0f);
		ScannerRenderer.enabled = true;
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
		
		if(RotatesClockwise)
		{
			// 80 degrees per second regardless of frame rate, so one full turn takes 4.5 s.
			CachedTransform.Rotate(Vector3.up * Time.deltaTime * 80.0f);
		}
		else
		{
			CachedTransform.Rotate(Vector3.up * Time.deltaTime * -80.0f);
		}
	}
}
