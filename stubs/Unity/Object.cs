// Stand-in for the Unity engine (UnityEngine): Object (null-when-destroyed, Destroy, Instantiate, Find). Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Base of every engine object. A destroyed object compares equal to null.</summary>
	public class Object
	{
		static int lastId;

		internal int id = ++lastId;
		internal bool destroyed;
		internal bool destroying;
		string objectName = "";

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>Destroys obj at the end of the frame, or after t seconds of game time.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj))
			{
				return;
			}
			Host.destroyQueue.Add(new KeyValuePair<Object, double>(obj, t > 0 ? Time.timeD + t : double.NegativeInfinity));
		}

		public static void DestroyImmediate(Object obj)
		{
			Host.DestroyNow(obj);
		}

		/// <summary>Keeps obj's root GameObject through scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			// Unity applies DontDestroyOnLoad only to root GameObjects and components on them, and
			// warns otherwise; this stub instead marks the root of whatever tree the target sits
			// in.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (!IsNull(go))
			{
				go.transform.Root.gameObject.keepOnLoad = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			return Copy(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Copy(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		// Copies a GameObject tree (or a component's tree) into the scene; Awake runs on the copies.
		static Object Copy(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				Object clone = original.CloneObject();
				clone.name = original.name + "(Clone)";
				return clone;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(source, null, map);
			root.name = source.name + "(Clone)";
			root.transform.localPosition = place ? position : source.transform.position;
			root.transform.localRotation = place ? rotation : source.transform.rotation;
			foreach (Object o in map.Values.ToList())
			{
				if (o is Component c && !(c is Transform))
				{
					Remap(c, map);
				}
			}
			Host.Activate(root);
			return map[original];
		}

		/// <summary>A copy of this non-GameObject object (memberwise).</summary>
		internal virtual Object CloneObject()
		{
			var copy = (Object)MemberwiseClone();
			copy.ResetClone();
			return copy;
		}

		/// <summary>Clears the engine state that a memberwise copy must not share.</summary>
		internal virtual void ResetClone()
		{
			id = ++lastId;
			destroyed = false;
			destroying = false;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name);
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.active = src.activeSelf;
			map[src] = dst;
			map[src.transform] = dst.transform;
			Transform t = dst.transform;
			t.localPosition = src.transform.localPosition;
			t.localRotation = src.transform.localRotation;
			t.localScale = src.transform.localScale;
			if (parent is not null)
			{
				t.parentTransform = parent;
				parent.children.Add(t);
			}
			foreach (Component c in src.components)
			{
				if (c is Transform)
				{
					continue;
				}
				// MemberwiseClone copies every field, private and non-serialized ones included,
				// and Remap then points the references at the copies; Unity's Instantiate carries
				// over only serialized fields and builds the rest fresh.
				var copy = (Component)c.MemberwiseClone();
				copy.ResetClone();
				copy.go = dst;
				dst.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.children.ToList())
			{
				CopyTree(child.gameObject, t, map);
			}
			return dst;
		}

		// Points the copy's own fields (arrays and lists too) at the copies of objects in the copied tree.
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					if (v == null)
					{
						continue;
					}
					if (v is Object o)
					{
						if (map.TryGetValue(o, out Object m))
						{
							f.SetValue(c, m);
						}
					}
					else if (v is Array a)
					{
						var copy = (Array)a.Clone();
						for (int i = 0; i < copy.Length; i++)
						{
							if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m))
							{
								copy.SetValue(m, i);
							}
						}
						f.SetValue(c, copy);
					}
					else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
					{
						var copy = (IList)Activator.CreateInstance(v.GetType());
						foreach (object e in list)
						{
							copy.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
						}
						f.SetValue(c, copy);
					}
					else if (v is Delegate d)
					{
						// Plain delegate fields are kept and retargeted onto the copies here;
						// Unity does not serialize plain delegates, so its clones do not keep
						// them.
						Delegate result = null;
						foreach (Delegate part in d.GetInvocationList())
						{
							Delegate p = part;
							if (part.Target is Object target && map.TryGetValue(target, out Object m))
							{
								p = Delegate.CreateDelegate(part.GetType(), m, part.Method);
							}
							result = Delegate.Combine(result, p);
						}
						f.SetValue(c, result);
					}
				}
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		/// <summary>Every T on active GameObjects in the scene.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Host.objects)
			{
				if (go.destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (go is T g)
				{
					found.Add(g);
				}
				foreach (Component c in go.components)
				{
					if (c is T t && !c.destroyed)
					{
						found.Add(t);
					}
				}
			}
			return found.ToArray();
		}
	}

	/// <summary>Hides a public field in the editor; no effect here.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class HideInInspector : Attribute
	{
	}
}
