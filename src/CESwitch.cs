/*
 * A trigger volume that, while IsActive is true, calls Activate with the entering object only when
 * that object has a CEPlayer component, and ignores every other collider.
 */
using UnityEngine;


public class CESwitch : REDirector
{
	public CESwitch()
	{
		
	}
	
	
	void OnTriggerEnter(Collider obj)
	{
		if(IsActive)
		{
			if(obj.gameObject.GetComponent<CEPlayer>() != null)
			{
				Activate(obj.gameObject);
			}
		}
	}
	
	
	public override void OnActivate(GameObject source)
	{
		base.OnActivate(source);
	}
	
	
	public override void OnInitialized()
	{
		base.OnInitialized();
	}
	
	
	public override void OnDestroyed()
	{
		base.OnDestroyed();
	}
	
	
	public override void OnEnterFrame()
	{
		base.OnEnterFrame();
	}
}
