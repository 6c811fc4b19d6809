/*
 * A character that hunts the player's side. It sees what lies within its view distance (scaled by
 * CritterEscape.EnemyViewMod), inside its field of view and not behind a wall. Walls are colliders
 * on the collision and static layers; lines are cast from one unit above the registration point.
 */
using UnityEngine;


public class CEEnemy : CECharacter
{
	public float ViewDistance = 10f;
	public float FieldOfView = 90f;
	[HideInInspector]
	public bool HasSeenPlayer;
	
	public AudioClip sAlerted, sDeath;
	public GameObject pAlerted, pConfused, pAttack;
	
	
	public bool ObjectInFieldOfView(Transform obj)
	{
		Vector3 diff = obj.position - CachedTransform.position;
		diff.y = 0;
		float range = ViewDistance * CritterEscape.EnemyViewMod;
		if(diff.sqrMagnitude > range * range)
		{
			return false;
		}
		if(diff != Vector3.zero && Vector3.Angle(CachedTransform.forward, diff) > FieldOfView * 0.5f)
		{
			return false;
		}
		return !BlockedByWall(obj);
	}
	
	
	public bool BlockedByWall(Transform obj)
	{
		return CheckLineOfSightFromRegistration(obj.position + Vector3.up);
	}
	
	
	/// <summary>
	/// Whether a wall stands between this enemy and the point.
	/// </summary>
	public bool CheckLineOfSightFromRegistration(Vector3 point)
	{
		Vector3 origin = CachedTransform.position + Vector3.up;
		Vector3 dir = point - origin;
		RaycastHit hit;
		int mask = (1 << REGame.CollisionLayer) | (1 << REGame.StaticObjectsLayer);
		return dir.sqrMagnitude > 0f && Physics.Raycast(origin, dir.normalized, out hit, dir.magnitude, mask);
	}
}
