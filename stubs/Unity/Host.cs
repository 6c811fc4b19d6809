// Stand-in for the Unity engine (UnityEngine): Host, the frame loop that a console host or a test drives. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Purchasing;

namespace UnityEngine
{
	/// <summary>
	/// Drives the stand-in engine (not Unity API): resets it, runs frames, loads scenes through
	/// BuildScene and makes prefab assets.
	/// </summary>
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		internal static string pendingScene;
		internal static string activeScene = "";
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Set by the host: puts the named scene's objects in.</summary>
		public static Action<string> BuildScene;

		/// <summary>URLs passed to Application.OpenURL.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		/// <summary>Destroys every object and clears time, input, scene, prefs cache and URLs.</summary>
		public static void Reset(string dataPath)
		{
			foreach (GameObject go in objects.ToList())
			{
				if (go.transform.parentTransform is null)
				{
					DestroyNow(go);
				}
			}
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			touching.Clear();
			pendingScene = null;
			activeScene = "";
			OpenedUrls.Clear();
			Time.Reset();
			Input.Reset();
			Screen.width = 1280;
			Screen.height = 720;
			AudioListener.volume = 1;
			Store.Current = new Store();
			Resources.ClearCache();
			PlayerPrefs.Discard();
			Directory.CreateDirectory(dataPath);
			Application.persistentDataPath = dataPath;
		}

		/// <summary>Runs frames of step seconds until that much unscaled time has passed.</summary>
		public static void Run(float seconds, float step = 1f / 30f)
		{
			int frames = (int)Math.Ceiling(seconds / step - 1e-4);
			for (int i = 0; i < frames; i++)
			{
				Frame(step);
			}
		}

		/// <summary>One frame: scene load, time, Start, Update, coroutines, LateUpdate, triggers, destroys.</summary>
		public static void Frame(float seconds = 1f / 30f)
		{
			Input.BeginFrame();
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				foreach (GameObject go in objects.ToList())
				{
					if (go.transform.parentTransform is null && !go.keepOnLoad)
					{
						DestroyNow(go);
					}
				}
				activeScene = name;
				BuildScene?.Invoke(name);
			}
			Time.Advance(seconds);

			foreach (MonoBehaviour b in behaviours.Where(b => !b.started).ToList())
			{
				if (!b.started && Runs(b))
				{
					b.started = true;
					if (Send(b, "Start") is IEnumerator routine)
					{
						b.StartCoroutine(routine);
					}
				}
			}
			foreach (MonoBehaviour b in behaviours.ToList())
			{
				if (b.started && Runs(b))
				{
					Send(b, "Update");
				}
			}
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done)
				{
					continue;
				}
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
				{
					c.Stop();
				}
				else if (c.Ready)
				{
					c.Step();
				}
			}
			foreach (MonoBehaviour b in behaviours.ToList())
			{
				if (b.started && Runs(b))
				{
					Send(b, "LateUpdate");
				}
			}
			// Trigger messages come after LateUpdate here; in Unity they come from the physics
			// step, which runs before Update.
			Triggers();
			for (int pass = 0; pass < 10; pass++)
			{
				var due = destroyQueue.Where(e => Time.timeD + 1e-5 >= e.Value).ToList();
				if (due.Count == 0)
				{
					break;
				}
				destroyQueue.RemoveAll(due.Contains);
				foreach (var e in due)
				{
					DestroyNow(e.Key);
				}
			}
		}

		static bool Runs(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		/// <summary>A GameObject asset (not in the scene) with those components, to copy with Instantiate.</summary>
		public static GameObject Prefab(string name, params Type[] components)
		{
			var go = new GameObject(name, true);
			foreach (Type t in components)
			{
				go.AddComponent(t);
			}
			return go;
		}

		/// <summary>Wakes the not yet woken behaviours of an active object and its active children.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.isAsset || go.destroyed || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components.ToList())
			{
				if (c is MonoBehaviour b && !b.awoken && !b.destroyed && ReferenceEquals(b.gameObject, go))
				{
					Awaken(b);
				}
			}
			foreach (Transform child in go.transform.children.ToList())
			{
				Activate(child.gameObject);
			}
		}

		internal static void Awaken(MonoBehaviour b)
		{
			b.awoken = true;
			behaviours.Add(b);
			// Only Awake is sent; Unity would follow it with OnEnable, which this stub never
			// calls.
			Send(b, "Awake");
		}

		/// <summary>Calls the most derived method of that name (private and inherited too).</summary>
		internal static object Send(MonoBehaviour b, string message, object arg = null)
		{
			Type type = b.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method))
			{
				int count = arg == null ? 0 : 1;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == count);
				}
				messages[(type, message)] = method;
			}
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(b, arg == null ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.Report(e.InnerException ?? e);
				return null;
			}
		}

		/// <summary>Destroys at once: OnDestroy to the woken behaviours, then everything is gone.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed || obj.destroying || obj is Transform)
			{
				return;
			}
			var gone = new List<Object>();
			if (obj is GameObject root)
			{
				Mark(root, gone);
			}
			else
			{
				obj.destroying = true;
				gone.Add(obj);
			}
			foreach (Object o in gone)
			{
				if (o is MonoBehaviour b && b.awoken)
				{
					Send(b, "OnDestroy");
				}
			}
			foreach (Object o in gone)
			{
				o.destroyed = true;
				if (o is MonoBehaviour b)
				{
					behaviours.Remove(b);
					foreach (Coroutine running in coroutines.Where(r => ReferenceEquals(r.owner, b)).ToList())
					{
						running.Stop();
					}
				}
				if (o is Component c && !(c is Transform))
				{
					c.gameObject.components.Remove(c);
				}
				if (o is GameObject g)
				{
					objects.Remove(g);
				}
			}
			if (obj is GameObject top)
			{
				top.transform.parentTransform?.children.Remove(top.transform);
				top.transform.parentTransform = null;
			}
		}

		static void Mark(GameObject go, List<Object> gone)
		{
			go.destroying = true;
			gone.Add(go);
			foreach (Component c in go.components)
			{
				c.destroying = true;
				gone.Add(c);
			}
			foreach (Transform child in go.transform.children)
			{
				Mark(child.gameObject, gone);
			}
		}

		// Trigger enter/exit from overlapping bounds; at least one of the pair is a trigger.
		static void Triggers()
		{
			var colliders = new List<Collider>();
			foreach (GameObject go in objects)
			{
				if (!go.destroyed && go.activeInHierarchy)
				{
					colliders.AddRange(go.components.OfType<Collider>().Where(c => c.enabled));
				}
			}
			Bounds[] box = colliders.Select(c => c.bounds).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			var entered = new List<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					// Pairs are tested by axis-aligned bounds alone, with no Rigidbody needed;
					// Unity tests the colliders' real shapes and sends trigger messages only when
					// one of the pair has a Rigidbody.
					if ((a.isTrigger || b.isTrigger) && !ReferenceEquals(a.gameObject, b.gameObject) && box[i].Intersects(box[j]))
					{
						var pair = a.id < b.id ? (a, b) : (b, a);
						now.Add(pair);
						if (!touching.Contains(pair))
						{
							entered.Add(pair);
						}
					}
				}
			}
			var exited = touching.Where(p => !now.Contains(p)).ToList();
			touching = now;
			foreach (var (a, b) in exited)
			{
				Tell(a, "OnTriggerExit", b);
				Tell(b, "OnTriggerExit", a);
			}
			foreach (var (a, b) in entered)
			{
				Tell(a, "OnTriggerEnter", b);
				Tell(b, "OnTriggerEnter", a);
			}
		}

		static void Tell(Collider target, string message, Collider other)
		{
			GameObject go = target.gameObject;
			if (target.destroyed || go.destroyed || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components.ToList())
			{
				if (c is MonoBehaviour b && b.awoken && !b.destroyed)
				{
					Send(b, message, other);
				}
			}
		}
	}
}
