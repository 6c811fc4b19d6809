/*
 * A unit that can be hurt and held up: it keeps the characters targeting it (Assailants), can be
 * stunned or held in an action for a time, and dies, burns, melts or is sliced through overridable
 * hooks. A character that obeys animation states plays its movement clip (idle, walk or run) on
 * its Animation whenever it is free to move, unless its state is ACTION, which belongs to a clip
 * that the character plays itself (a death, say).
 */
using UnityEngine;
using System.Collections.Generic;


public class CECharacter : CEUnit
{
	public enum AnimationStates
	{
		IDLE,
		WALK,
		RUN,
		ACTION
	}
	
	[HideInInspector]
	public List<CECharacter> Assailants = new List<CECharacter>();
	[HideInInspector]
	public bool HasDied;
	[HideInInspector]
	public bool Stunned;
	[HideInInspector]
	public bool ObeysAnimationStates = true;
	[HideInInspector]
	public AnimationStates CurrentAnimationState = AnimationStates.IDLE;
	
	float StunEnds;
	float ActionEnds;
	bool AnimationShown;
	
	
	public void Stun(float seconds)
	{
		Stunned = true;
		StunEnds = Time.time + seconds;
	}
	
	
	public void ActionDelay(float seconds)
	{
		ActionEnds = Mathf.Max(ActionEnds, Time.time + seconds);
	}
	
	
	public override bool Encumbered()
	{
		return Stunned || Time.time < ActionEnds || HasDied;
	}
	
	
	protected override bool Alive()
	{
		return !HasDied;
	}
	
	
	public override void OnEnterFrame()
	{
		// A timed stun ends here; a stun set by hand (StunEnds 0) is cleared by whoever set it.
		if(StunEnds > 0 && Time.time >= StunEnds)
		{
			Stunned = false;
			StunEnds = 0;
		}
		
		base.OnEnterFrame();
		
		Animation anim = GetComponent<Animation>();
		if(ObeysAnimationStates && CurrentAnimationState != AnimationStates.ACTION && anim != null)
		{
			if(Encumbered())
			{
				AnimationShown = false;
			}
			else
			{
				AnimationStates state = IsIdle ? AnimationStates.IDLE : (Speed * SpeedMod > WalkSpeed ? AnimationStates.RUN : AnimationStates.WALK);
				if(!AnimationShown || state != CurrentAnimationState)
				{
					CurrentAnimationState = state;
					AnimationShown = true;
					anim.CrossFade(state == AnimationStates.IDLE ? "combat_idle" : (state == AnimationStates.RUN ? "run" : "walk"), 0.15f);
				}
			}
		}
	}
	
	
	public virtual void Die()
	{
		HasDied = true;
	}
	
	
	public virtual void Burn()
	{
	}
	
	
	public virtual void Melt()
	{
	}
	
	
	public virtual void Slice()
	{
	}
	
	
	public void DisableRenderers(Renderer[] renderers)
	{
		SetRenderers(renderers, false);
	}
	
	
	public void EnableRenderers(Renderer[] renderers)
	{
		SetRenderers(renderers, true);
	}
	
	
	void SetRenderers(Renderer[] renderers, bool enabled)
	{
		if(renderers != null)
		{
			foreach(Renderer r in renderers)
			{
				if(r != null)
				{
					r.enabled = enabled;
				}
			}
		}
	}
}
