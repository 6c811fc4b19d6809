// Stand-in for the Unity engine (UnityEngine): rendering placeholders that keep state (Renderer, Material, Shader, Camera, Screen, Animation). Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A shader, known by name only.</summary>
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

		/// <summary>The same instance for the same name.</summary>
		public static Shader Find(string name)
		{
			if (!known.TryGetValue(name, out Shader s))
			{
				s = new Shader { name = name };
				known[name] = s;
			}
			return s;
		}
	}

	/// <summary>A material: a shader and named colours ("_Color" is color).</summary>
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Shader shader)
		{
			this.shader = shader;
			colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.clear; }

		internal override Object CloneObject()
		{
			return new Material(this);
		}
	}

	/// <summary>Draws nothing; keeps enabled and its material.</summary>
	public class Renderer : Component
	{
		bool ownMaterial;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }

		/// <summary>This renderer's own copy of its material (made on first use).</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial)
				{
					Material m = sharedMaterial is null ? new Material(Shader.Find("Standard")) { name = "Default-Material" } : new Material(sharedMaterial);
					m.name += " (Instance)";
					sharedMaterial = m;
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		internal override void ResetClone()
		{
			base.ResetClone();
			ownMaterial = false;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float time { get; set; } = 5f;
	}

	/// <summary>Screen size in pixels (settable by the host).</summary>
	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}

	/// <summary>A perspective camera (nothing is drawn).</summary>
	public class Camera : Behaviour
	{
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float farClipPlane { get; set; } = 1000f;
		public float fieldOfView { get; set; } = 60f;

		/// <summary>The enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Host.objects)
				{
					if (!go.destroyed && go.activeInHierarchy && go.tag == "MainCamera")
					{
						foreach (Component c in go.components)
						{
							if (c is Camera cam && cam.enabled)
							{
								return cam;
							}
						}
					}
				}
				return null;
			}
		}

		/// <summary>The ray from the camera through a screen pixel (vertical field of view).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float aspect = (float)Screen.width / Screen.height;
			float nx = 2f * position.x / Screen.width - 1f;
			float ny = 2f * position.y / Screen.height - 1f;
			Vector3 local = new Vector3(nx * tan * aspect, ny * tan, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}
	}

	/// <summary>One clip's playback settings.</summary>
	public class AnimationState
	{
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
	}

	/// <summary>Plays named clips (any name is a blank clip); remembers the last one.</summary>
	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string playing;

		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s))
				{
					s = new AnimationState { name = name };
					states[name] = s;
				}
				return s;
			}
		}

		public bool Play(string animation)
		{
			playing = animation;
			return true;
		}

		public void CrossFade(string animation, float fadeLength = 0.3f)
		{
			playing = animation;
		}

		public bool IsPlaying(string name)
		{
			return playing == name;
		}

		internal override void ResetClone()
		{
			base.ResetClone();
			var copy = new Dictionary<string, AnimationState>();
			foreach (var kv in states)
			{
				copy[kv.Key] = new AnimationState { name = kv.Key, speed = kv.Value.speed };
			}
			states = copy;
		}
	}
}
