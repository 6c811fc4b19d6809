/*
 * A trigger zone that passes colliders touching it to the overridable OnTriggerCharacter while it
 * is active. While it is inactive it records colliders that enter and forgets those that leave,
 * and the first active frame handles them all at once. ResidingColliders is only created in
 * OnInitialized. The activation timer calls Activate with no source every ActivationDelay seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CETrap : REActor
{
	public bool AffectsPlayer = false;
	public bool AffectsEnemies = false;
	public Collider CurrentObject = null;
	public float ActivationDelay = 0.0f;
	public List<Collider> ResidingColliders;
	
	public CETrap()
	{
		
	}
	
	
	public virtual void OnTriggerCharacter(Collider obj)
	{
	}
	
	
	public void StartActivationTimer()
	{
		LoopActivationTimer();
	}
	
	
	public void StartActivationTimer(float delay)
	{
		ActivationDelay = delay;
		LoopActivationTimer();
	}
	
	
	void LoopActivationTimer()
	{
		StartCoroutine(ActivationTimer());
	}
	
	
	/// <summary>
	/// Waits ActivationDelay seconds, activates with a null source, then starts a fresh coroutine,
	/// so once started the timer repeats for the object's lifetime; each StartActivationTimer call
	/// adds another independent loop.
	/// </summary>
	IEnumerator ActivationTimer()
	{
		yield return new WaitForSeconds(ActivationDelay);
		Activate(null);
		LoopActivationTimer();
	}

	
	void OnTriggerEnter(Collider obj)
	{
		if(IsActive)
		{
			OnTriggerCharacter(obj);
		}
		else
		{
			if(!ResidingColliders.Contains(obj))
			{
				ResidingColliders.Add(obj);
			}
		}
	}
	
	
	void OnTriggerExit(Collider obj)
	{
		if(ResidingColliders.Contains(obj))
		{
			ResidingColliders.Remove(obj);
		}
	}
	
	
	public override void OnActivate(GameObject source)
	{
	}
	
	
	public override void OnInitialized()
	{
		base.OnInitialized();
		ResidingColliders = new List<Collider>();
	}
	
	
	public override void OnDestroyed()
	{
		base.OnDestroyed();
	}
	
	
	/// <summary>
	/// Colliders that entered while the trap was inactive and are still inside each get
	/// OnTriggerCharacter once on the first active frame; the list is then emptied so they are not
	/// handled again.
	/// </summary>
	public override void OnEnterFrame()
	{
		base.OnEnterFrame();
		if(IsActive && ResidingColliders.Count > 0)
		{
			Debug.Log("Clearing colliders");
			foreach(Collider obj in ResidingColliders)
			{
				OnTriggerCharacter(obj);
			}
			ResidingColliders.Clear();
		}
	}
}
