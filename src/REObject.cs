/*
 * Base of every scripted scene object. Unity's messages are turned into the overridable hooks
 * OnInitialized (at start), OnEnterFrame (each frame) and OnDestroyed (on destroy); subclasses
 * override them and call base.
 */
using UnityEngine;


public class REObject : MonoBehaviour
{
	[HideInInspector]
	public Transform CachedTransform;
	
	
	void Awake()
	{
		CachedTransform = transform;
	}
	
	
	void Start()
	{
		OnInitialized();
	}
	
	
	void Update()
	{
		OnEnterFrame();
	}
	
	
	void OnDestroy()
	{
		OnDestroyed();
	}
	
	
	public virtual void OnInitialized()
	{
	}
	
	
	public virtual void OnEnterFrame()
	{
	}
	
	
	public virtual void OnDestroyed()
	{
	}
}
