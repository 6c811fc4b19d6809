// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (coroutine calls). Not Unity's code.
using System.Collections;

namespace UnityEngine
{
	/// <summary>A part attached to a GameObject.</summary>
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public string tag
		{
			get { return go.tag; }
			set { go.tag = value; }
		}

		public bool CompareTag(string tag) { return go.CompareTag(tag); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(System.Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
	}

	/// <summary>A component that can be switched on and off.</summary>
	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	/// <summary>A script: gets its messages (Awake, Start, Update, ...) by reflection.</summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		internal override void ResetClone()
		{
			base.ResetClone();
			awoken = false;
			started = false;
		}

		/// <summary>Runs routine to its first yield now, then on from frame to frame.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutine.Start(this, routine, null);
		}

		/// <summary>Starts this object's coroutine method of that name (private ones too).</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			return Coroutine.StartByName(this, methodName, null, false);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			return Coroutine.StartByName(this, methodName, value, true);
		}

		/// <summary>Stops the coroutines that were started by that name.</summary>
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Host.coroutines.ToArray())
			{
				if (ReferenceEquals(c.owner, this) && c.methodName == methodName)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in Host.coroutines.ToArray())
			{
				if (ReferenceEquals(c.owner, this) && c.root == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine is not null && ReferenceEquals(routine.owner, this))
			{
				routine.Stop();
			}
		}
	}
}
