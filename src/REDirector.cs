/*
 * An actor that directs others: activating it plays its own activation clip and then activates
 * every actor in Actors, e.g. the doors that a switch opens.
 */
using UnityEngine;


public class REDirector : REActor
{
	public REActor[] Actors;
	
	
	public override void OnActivate(GameObject source)
	{
		base.OnActivate(source);
		if(Actors != null)
		{
			foreach(REActor actor in Actors)
			{
				if(actor != null)
				{
					actor.Activate(source);
				}
			}
		}
	}
}
