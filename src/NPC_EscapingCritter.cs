/*
 * A Team1 critter that runs on its own toward the object tagged FinishPoint and removes itself
 * when it arrives. Each AI tick prunes its assailant list, then plays run, scared run or scared
 * idle depending on whether it is still travelling and whether anyone is targeting it. Die, Burn,
 * Melt and Slice are each guarded by HasDied, so only the first applies; it stops movement, plays
 * its effect and destroys the object two seconds later.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPC_EscapingCritter : CECharacter
{
	public GameObject CachedModel;
	public Renderer CachedCritterRenderer;
	public AudioClip sDeath, sBurned, sSliced;
	public GameObject MeltingCritterPrefab, SlicedCritterPrefab;
	
	public NPC_EscapingCritter()
	{
		
	}


	public override void OnInitialized()
	{
		base.OnInitialized();
		
		ObeysAnimationStates = false;
		
		SetFaction("Team1");
		ActivateAI(0.2f);
		
		CachedModel.GetComponent<Animation>().Play("idle");
		// Random shrink of up to 10%: for example, randScale 0.04 gives a uniform scale of 0.96,
		// so critters in a group look slightly different.
		float randScale = Random.Range(0.0f, 0.1f);
		CachedModel.transform.localScale = new Vector3(1.0f-randScale, 1.0f-randScale, 1.0f-randScale);
		
		// Needs an object tagged FinishPoint in the scene; its position is read once here, so
		// moving that object later does not redirect the critter.
		Vector3 finishPos = GameObject.FindGameObjectWithTag("FinishPoint").transform.position;
		SetDestination(finishPos);
	}
	
	
	public override void OnWaypointReached()
	{
		base.OnWaypointReached();
	}

	public override void OnDestinationReached()
	{
		base.OnDestinationReached();
		Destroy(gameObject);
	}
	
	
	public override void OnAITick()
	{
		base.OnAITick();
		
		// While the player is hidden or disguised, nobody counts as attacking; otherwise only
		// destroyed attackers are pruned, collected first because removing from a List inside its
		// own foreach throws.
		if(Player.Object.StealthMode || Player.Object.DisguiseMode)
		{
			Assailants.Clear();
		}
		else
		{
			List<CECharacter> nullAssassins = new List<CECharacter>();
			foreach(CECharacter assailant in Assailants)
			{
				if(assailant == null)
				{
					nullAssassins.Add(assailant);
				}
			}
			
			foreach(CECharacter assassin in nullAssassins)
			{
				Assailants.Remove(assassin);
			}
		}
		
		if(!Encumbered() && CritterEscape.GameplayActive)
		{
			if(!AtDestination)
			{
				Speed = RunSpeed;
				
				// Speed equals RunSpeed here, so animSpeed comes out as 1 and both run clips play
				// at normal rate.
				float animSpeed = Speed/RunSpeed;
				CachedModel.GetComponent<Animation>()["run"].speed = animSpeed;
				CachedModel.GetComponent<Animation>()["scared_run"].speed = animSpeed;
				
				// Any remaining assailant switches the critter to the frightened run.
				if(Assailants.Count > 0)
				{
					CachedModel.GetComponent<Animation>().Play("scared_run");
				}
				else
				{
					CachedModel.GetComponent<Animation>().Play("run");
				}
			}
			else
			{
				Speed = 0;
				CachedModel.GetComponent<Animation>().Play("scared_idle");
			}
		}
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
	
	
	/// <summary>
	/// Plays the generic death clip and sound; the two-second Destroy delay lets the clip show
	/// before removal.
	/// </summary>
	public override void Die()
	{
		if(!HasDied)
		{
			CritterEscape.PlaySound(sDeath, 1);
			HasDied = true;
			Speed = 0;
			CachedModel.GetComponent<Animation>().Play("death");
			Destroy(gameObject, 2);
		}
	}
	
	
	public override void Burn()
	{
		base.Burn();
		if(!HasDied)
		{
			HasDied = true;
			Speed = 0;
			
			// A dark grey tint on the critter material marks the burned body for its last two
			// seconds.
			CachedCritterRenderer.material.color = new Color(0.2f,0.2f,0.2f,1);
			CachedModel.GetComponent<Animation>().Play("burned");
			
			CritterEscape.PlaySound(sBurned, 1);
			
			Destroy(gameObject, 2);
		}
	}
	
	
	public override void Melt()
	{
		base.Melt();
		if(!HasDied)
		{
			HasDied = true;
			Speed = 0;
			
			CachedCritterRenderer.enabled = false;
			// Hides the critter's own renderer and parents a melting model to it, so that model is
			// destroyed along with the critter two seconds later.
			GameObject pMelt = Instantiate(MeltingCritterPrefab) as GameObject;
			pMelt.transform.position = CachedTransform.position;
			pMelt.transform.localScale = CachedTransform.localScale;
			pMelt.transform.parent = CachedTransform;
			
			
			// Any child named helmet in the spawned model has its renderer turned off.
			Transform[] objects = pMelt.GetComponentsInChildren<Transform>();
			foreach(Transform obj in objects)
			{
				if(obj.name == "helmet")
				{
					obj.GetComponent<Renderer>().enabled = false;
				}
			}
			
			CritterEscape.PlaySound(sDeath, 1);
			
			Destroy(gameObject, 2);
		}
	}
	
	
	public override void Slice()
	{
		base.Slice();
		
		if(!HasDied)
		{
			HasDied = true;
			Speed = 0;
			
			CachedCritterRenderer.enabled = false;
			// Same approach as Melt, using the sliced model and slice sound.
			GameObject pSliced = Instantiate(SlicedCritterPrefab) as GameObject;
			pSliced.transform.position = CachedTransform.position;
			pSliced.transform.localScale = CachedTransform.localScale;
			pSliced.transform.parent = CachedTransform;
			
			
			Transform[] objects = pSliced.GetComponentsInChildren<Transform>();
			foreach(Transform obj in objects)
			{
				if(obj.name == "helmet")
				{
					obj.GetComponent<Renderer>().enabled = false;
				}
			}
			
			CritterEscape.PlaySound(sSliced, 1);
			
			Destroy(gameObject, 2);
		}
	}
}
