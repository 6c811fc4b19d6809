/*
 * A subclass of REUnit that adds nothing beyond an empty constructor.
 */
using UnityEngine;


public class CEUnit : REUnit
{
	public CEUnit()
	{
		
	}
}
