// Stand-in for the Unity engine (UnityEngine): GameObject (components, activity, tags, Find). Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>A node of the scene: a Transform plus components.</summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool isAsset;
		internal bool keepOnLoad;
		readonly Transform ownTransform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			ownTransform = new Transform();
			ownTransform.go = this;
			components.Add(ownTransform);
			if (!asset)
			{
				Host.objects.Add(this);
			}
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get { return active && (ownTransform.parentTransform is null || ownTransform.parentTransform.gameObject.activeInHierarchy); }
		}

		/// <summary>Activates or deactivates; first activation wakes the behaviours below.</summary>
		public void SetActive(bool value)
		{
			// Only a first activation wakes behaviours; unlike Unity, this stub never sends
			// OnEnable or OnDisable when the object is switched on or off.
			if (active == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy)
			{
				Host.Activate(this);
			}
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds a component; a behaviour wakes at once when the object is active.</summary>
		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour b && !isAsset && activeInHierarchy)
			{
				Host.Awaken(b);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(type.IsInstanceOfType);
		}

		public T[] GetComponents<T>()
		{
			return components.OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		/// <summary>This object's and its descendants' T components, depth first.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			found.AddRange(go.components.OfType<T>());
			foreach (Transform child in go.transform.children)
			{
				Collect(child.gameObject, includeInactive, found);
			}
		}

		/// <summary>The first active scene object of that name.</summary>
		public static GameObject Find(string name)
		{
			// Unlike Unity, a name with slashes is not read as a path through the hierarchy; it
			// must equal one object's whole name.
			return Host.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// Any tag string is accepted: a tag that is not defined gives an empty array here,
			// unlike Unity, which throws.
			return Host.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
		}
	}
}
