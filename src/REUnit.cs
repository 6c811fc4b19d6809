/*
 * Movement and AI base of every character. A unit belongs to a faction, gets OnAITick every
 * ActivateAI interval (not while it sleeps, farther from the player than the squared
 * CritterEscape.SleepDistance, unless IgnoreSleepTimer is set), and walks toward its destination
 * each frame while gameplay is active and it is not encumbered. With pathing enabled, the way around
 * walls comes from PathSeeker when AlwaysPathfind is set or the straight line is blocked, unless
 * DestinationInLineOfSight says to go straight. Waypoints set in the scene are roamed in order,
 * wrapping at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class REUnit : REObject
{
	static Dictionary<string, List<REUnit>> Factions = new Dictionary<string, List<REUnit>>();
	
	public float Speed = 10f;
	public float RunSpeed = 10f;
	public float WalkSpeed = 5f;
	[HideInInspector]
	public float SpeedMod = 1f;
	public float WaypointLeeway = 1f;
	public float CompletionLeeway = 1f;
	public bool RotatesTowardDestination = true;
	public bool PathingEnabled = true;
	public bool AlwaysPathfind = false;
	public bool IgnoreSleepTimer = false;
	public Transform[] Waypoints;
	public PathSeeker PathSeeker = new PathSeeker();
	[HideInInspector]
	public bool DestinationInLineOfSight;
	[HideInInspector]
	public bool AtDestination = true;
	[HideInInspector]
	public bool IsIdle = true;
	[HideInInspector]
	public CharacterController CC;
	
	string Faction;
	int CurrentWaypoint;
	Vector3 Destination;
	List<Vector3> Route = new List<Vector3>();
	
	
	public override void OnInitialized()
	{
		base.OnInitialized();
		CC = GetComponent<CharacterController>();
	}
	
	
	public override void OnDestroyed()
	{
		base.OnDestroyed();
		SetFaction(null);
	}
	
	
	public void SetFaction(string faction)
	{
		if(Faction != null)
		{
			Factions[Faction].Remove(this);
		}
		Faction = faction;
		if(faction != null)
		{
			if(!Factions.ContainsKey(faction))
			{
				Factions[faction] = new List<REUnit>();
			}
			Factions[faction].Add(this);
		}
	}
	
	
	/// <summary>
	/// The nearest live unit of the faction within range, or null.
	/// </summary>
	public REUnit GetNearestUnit(string faction, float range)
	{
		REUnit nearest = null;
		float best = range * range;
		if(!Factions.ContainsKey(faction))
		{
			return null;
		}
		foreach(REUnit unit in Factions[faction])
		{
			if(unit == null || unit == this || !unit.Alive())
			{
				continue;
			}
			float dist = (unit.CachedTransform.position - CachedTransform.position).sqrMagnitude;
			if(dist <= best)
			{
				best = dist;
				nearest = unit;
			}
		}
		return nearest;
	}
	
	
	protected virtual bool Alive()
	{
		return true;
	}
	
	
	public virtual bool Encumbered()
	{
		return false;
	}
	
	
	public void ActivateAI(float seconds)
	{
		StartCoroutine(AIRoutine(seconds));
	}
	
	
	IEnumerator AIRoutine(float seconds)
	{
		while(true)
		{
			yield return new WaitForSeconds(seconds);
			if(IgnoreSleepTimer || Player.Object == null || (Player.Object.CachedTransform.position - CachedTransform.position).sqrMagnitude <= CritterEscape.SleepDistance)
			{
				OnAITick();
			}
		}
	}
	
	
	public virtual void OnAITick()
	{
	}
	
	
	public virtual void OnStatModified(string theStat, float byAmount)
	{
	}
	
	
	public virtual void OnWaypointReached()
	{
	}
	
	
	public virtual void OnDestinationReached()
	{
	}
	
	
	public void SetDestination(Vector3 point)
	{
		// A point still within reach of a unit at its destination leaves it there.
		Vector3 gap = point - CachedTransform.position;
		gap.y = 0;
		if(AtDestination && gap.sqrMagnitude <= CompletionLeeway * CompletionLeeway)
		{
			Destination = point;
			return;
		}
		bool moved = AtDestination || (point - Destination).sqrMagnitude > 0.01f;
		Destination = point;
		AtDestination = false;
		if(!moved)
		{
			return;
		}
		Route.Clear();
		Vector3 from = CachedTransform.position;
		if(PathingEnabled && !DestinationInLineOfSight && (AlwaysPathfind || PathSeeker.Blocked(from, point)))
		{
			Route.AddRange(PathSeeker.FindPath(from, point));
		}
		if(Route.Count == 0)
		{
			Route.Add(point);
		}
	}
	
	
	public void RoamToCurrentWaypoint()
	{
		if(Waypoints != null && Waypoints.Length > 0)
		{
			SetDestination(Waypoints[CurrentWaypoint % Waypoints.Length].position);
		}
	}
	
	
	public void RoamToNextWaypoint()
	{
		if(Waypoints != null && Waypoints.Length > 0)
		{
			CurrentWaypoint = (CurrentWaypoint + 1) % Waypoints.Length;
			RoamToCurrentWaypoint();
		}
	}
	
	
	public override void OnEnterFrame()
	{
		base.OnEnterFrame();
		Vector3 before = CachedTransform.position;
		if(CritterEscape.GameplayActive && !AtDestination && !Encumbered())
		{
			Vector3 next = Route.Count > 0 ? Route[0] : Destination;
			Vector3 diff = next - before;
			diff.y = 0;
			if(Route.Count > 1 && diff.sqrMagnitude <= WaypointLeeway * WaypointLeeway)
			{
				Route.RemoveAt(0);
				OnWaypointReached();
			}
			else if(Route.Count <= 1 && diff.sqrMagnitude <= CompletionLeeway * CompletionLeeway)
			{
				Route.Clear();
				AtDestination = true;
				DestinationInLineOfSight = false;
				OnDestinationReached();
			}
			else
			{
				AdvanceTowardPoint(next);
			}
		}
		IsIdle = (CachedTransform.position - before).sqrMagnitude < 0.000001f;
	}
	
	
	public virtual void AdvanceTowardPoint(Vector3 thePosition)
	{
		Vector3 direction = thePosition - CachedTransform.position;
		direction.y = 0;
		direction.Normalize();
		if(RotatesTowardDestination)
		{
			TurnTowardPoint(thePosition);
		}
		Vector3 step = direction * Speed * SpeedMod * Time.deltaTime;
		if(CC)
		{
			CC.Move(step);
		}
		else
		{
			CachedTransform.position += step;
		}
	}
	
	
	public void TurnTowardPoint(Vector3 thePosition)
	{
		Vector3 diff = thePosition - CachedTransform.position;
		diff.y = 0;
		if(diff != Vector3.zero)
		{
			CachedTransform.rotation = Quaternion.Slerp(CachedTransform.rotation, Quaternion.LookRotation(diff), 10f * Time.deltaTime);
		}
	}
	
	
	public void FacePoint(Vector3 thePosition)
	{
		Vector3 diff = thePosition - CachedTransform.position;
		diff.y = 0;
		if(diff != Vector3.zero)
		{
			CachedTransform.rotation = Quaternion.LookRotation(diff);
		}
	}
}
