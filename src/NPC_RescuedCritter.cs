/*
 * A rescued Team1 critter that follows the player. Each AI tick it copies the player's critter
 * material and speed, sets the player's position as its destination and picks run, scared run or
 * scared idle. It subscribes to FinishPadTrigger.OnFinishPadReached on initialization and
 * unsubscribes on destruction; when that event fires it gets a MoveToTarget component that pulls
 * it toward the player. Its four death paths each count one lost critter and do nothing while
 * MightyMuckActive is on.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPC_RescuedCritter : CECharacter
{
	public GameObject CachedModel;
	public Renderer CachedCritterRenderer;
	public AudioClip sSink, sDeath, sBurned, sSliced;
	public GameObject MeltingCritterPrefab, SlicedCritterPrefab;
	public GameObject pZap;
	public Transform ZapBone;
	
	public NPC_RescuedCritter()
	{
		
	}


	public override void OnInitialized()
	{
		base.OnInitialized();
		
		// This subscription must be matched by the removal in OnDestroyed.
		FinishPadTrigger.OnFinishPadReached += OnFinishPadTrigger;
		
		ObeysAnimationStates = false;
		
		SetFaction("Team1");
		ActivateAI(0.2f);
		
		CachedModel.GetComponent<Animation>().Play("idle");
		float randScale = Random.Range(0.0f, 0.1f);
		CachedModel.transform.localScale = new Vector3(1.0f-randScale, 1.0f-randScale, 1.0f-randScale);
		
		CritterEscape.RescuedCritters++;
		
		// The counter is raised first, so each new follower stops farther from the player and the
		// group spreads out: the third critter (RescuedCritters 3) gets (3+1)*1.2 = 4.8.
		WaypointLeeway = (CritterEscape.RescuedCritters + 1) * 1.2f;
		CompletionLeeway = (CritterEscape.RescuedCritters + 1) * 1.2f;
	}
	
	void OnFinishPadTrigger()
	{
		// With no player there is nothing to move toward, so no mover is added.
		if(Player.Object == null)
		{
			return;
		}
		
		// MoveToTarget pulls the critter to the player's transform at a fixed speed of 15,
		// whatever RunSpeed is.
		MoveToTarget mover = gameObject.AddComponent<MoveToTarget>();
		mover.Target = Player.Object.CachedTransform;
		mover.Speed = 15.0f;
	}
	
	
	public override void OnWaypointReached()
	{
		base.OnWaypointReached();
	}

	public override void OnDestinationReached()
	{
		base.OnDestinationReached();
	}
	
	
	public override void OnAITick()
	{
		base.OnAITick();
		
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
		
		if(!HasDied)
		{
			// The material is copied only while alive, so the grey tint that Burn sets on a dead
			// critter is not overwritten.
			CachedCritterRenderer.material = Player.Object.CachedCritterRenderers[0].material;
		}
		
		// RunSpeed tracks the player's current speed plus bonus, so the follower keeps pace when
		// the player speeds up.
		RunSpeed = Player.Object.Speed + Player.Object.BonusSpeed;
		if(!Encumbered() && CritterEscape.GameplayActive)
		{
			// The destination is refreshed every tick because the player keeps moving.
			SetDestination(Player.Object.CachedTransform.position);
			if(!AtDestination)
			{
				Speed = RunSpeed;
				
				float animSpeed = Speed/RunSpeed;
				CachedModel.GetComponent<Animation>()["run"].speed = animSpeed;
				CachedModel.GetComponent<Animation>()["scared_run"].speed = animSpeed;
				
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
				// Within leeway of the player the critter stands still in a frightened pose.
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
		
		FinishPadTrigger.OnFinishPadReached -= OnFinishPadTrigger;
	}
	
	
	public override void OnEnterFrame()
	{
		base.OnEnterFrame();
	}
	
	
	public override void Die()
	{
		// HasDied makes LostCritters count each loss once; while MightyMuckActive is on, the death
		// call is ignored completely.
		if(!HasDied && !Player.Object.MightyMuckActive)
		{
			CritterEscape.PlaySound(sDeath, 1);
			HasDied = true;
			CritterEscape.LostCritters++;
			Speed = 0;
			CachedModel.GetComponent<Animation>().Play("death");
			Destroy(gameObject, 2);
		}
	}
	
	
	public override void Burn()
	{
		base.Burn();
		if(!HasDied && !Player.Object.MightyMuckActive)
		{
			CritterEscape.LostCritters++;
			HasDied = true;
			Speed = 0;
			
			CachedCritterRenderer.material.color = new Color(0.2f,0.2f,0.2f,1);
			CachedModel.GetComponent<Animation>().Play("burned");
			
			CritterEscape.PlaySound(sBurned, 1);
			
			Destroy(gameObject, 2);
		}
	}
	
	
	public override void Melt()
	{
		base.Melt();
		if(!HasDied && !Player.Object.MightyMuckActive)
		{
			CritterEscape.LostCritters++;
			HasDied = true;
			Speed = 0;
			// Melt plays a sink animation with a positional sound and spawns no melting model.
			CachedModel.GetComponent<Animation>().Play("sink");
			CritterEscape.PlaySound(sSink, CachedTransform.position, 0.7f);
			
			Destroy(gameObject, 2);
		}
	}
	
	
	public override void Slice()
	{
		base.Slice();
		
		if(!HasDied && !Player.Object.MightyMuckActive)
		{
			CritterEscape.LostCritters++;
			HasDied = true;
			Speed = 0;
			
			// The zap effect is parented to ZapBone, so it follows the animated bone during the
			// zapped clip.
			GameObject zap = Instantiate(pZap) as GameObject;
			zap.transform.position = ZapBone.position;
			zap.transform.rotation = ZapBone.rotation;
			zap.transform.parent = ZapBone;
			
			CachedModel.GetComponent<Animation>().Play("zapped");
			
			CritterEscape.PlaySound(sSliced, 1);
			
			Destroy(gameObject, 2);
		}
	}
}
