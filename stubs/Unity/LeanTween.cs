// Stand-in for LeanTween (tweening library): scale, scaleX, alpha and shakePosition on scaled time. Not LeanTween's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Easing curves.</summary>
public enum LeanTweenType
{
	/// <summary>
	/// Only four curves exist in this stub; LeanTween's own LeanTweenType has many more, such as
	/// easeInQuad and easeInOutSine, which are missing here.
	/// </summary>
	linear,
	easeOutQuad,
	easeOutElastic,
	easeOutBack,
}

/// <summary>Starts tweens; a hidden object kept through scene loads runs them each frame.</summary>
public static class LeanTween
{
	internal static readonly List<LTDescr> tweens = new List<LTDescr>();
	internal static LeanTweenRunner runner;

	/// <summary>Jiggles localPosition by up to magnitude for time seconds (fading out when decay), then puts it back.</summary>
	public static LTDescr shakePosition(GameObject gameObject, float magnitude, float time, bool decay)
	{
		var d = Add(gameObject, LTDescr.Kind.Shake, Vector3.zero, new Vector3(magnitude, 0, 0), time);
		d.origin = gameObject is null ? Vector3.zero : gameObject.transform.localPosition;
		d.decay = decay;
		return d;
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Scale, gameObject is null ? Vector3.one : gameObject.transform.localScale, to, time);
	}

	public static LTDescr scaleX(GameObject gameObject, float to, float time)
	{
		float from = gameObject is null ? 1 : gameObject.transform.localScale.x;
		return Add(gameObject, LTDescr.Kind.ScaleX, new Vector3(from, 0, 0), new Vector3(to, 0, 0), time);
	}

	/// <summary>Fades the Image colour and Renderer material alpha of that object.</summary>
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		float from = 1;
		if (!(gameObject is null))
		{
			Image image = gameObject.GetComponent<Image>();
			Renderer renderer = gameObject.GetComponent<Renderer>();
			from = image != null ? image.color.a : (renderer != null ? renderer.material.color.a : 1);
		}
		return Add(gameObject, LTDescr.Kind.Alpha, new Vector3(from, 0, 0), new Vector3(to, 0, 0), time);
	}

	static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, Vector3 from, Vector3 to, float time)
	{
		if (runner == null)
		{
			var go = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<LeanTweenRunner>();
		}
		var d = new LTDescr { target = gameObject, kind = kind, from = from, to = to, time = time };
		tweens.Add(d);
		return d;
	}
}

/// <summary>One running tween.</summary>
public class LTDescr
{
	internal enum Kind { Scale, ScaleX, Alpha, Shake }

	internal GameObject target;
	internal Kind kind;
	internal Vector3 from;
	internal Vector3 to;
	internal Vector3 origin;
	internal bool decay;
	internal float time;
	internal float elapsed;
	internal LeanTweenType ease = LeanTweenType.linear;

	/// <summary>
	/// setEase and setFrom are the only setters in this stub; LeanTween's LTDescr also has setters
	/// such as setDelay, setOnComplete and setIgnoreTimeScale, so delays, completion callbacks and
	/// unscaled time cannot be asked for here.
	/// </summary>
	public LTDescr setEase(LeanTweenType easeType)
	{
		ease = easeType;
		return this;
	}

	public LTDescr setFrom(Vector3 from)
	{
		this.from = from;
		return this;
	}

	/// <summary>Advances by dt; false when finished (or its object is gone).</summary>
	internal bool Step(float dt)
	{
		if (target == null)
		{
			return false;
		}
		elapsed += dt;
		float t = time <= 0 ? 1 : Math.Min(elapsed / time, 1);
		Apply(t >= 1 ? to : from + (to - from) * Ease(t), t);
		return t < 1;
	}

	float Ease(float t)
	{
		switch (ease)
		{
			case LeanTweenType.easeOutQuad:
				return 1 - (1 - t) * (1 - t);
			case LeanTweenType.easeOutElastic:
				return MathF.Pow(2, -10 * t) * MathF.Sin((t * 10 - 0.75f) * (2 * MathF.PI / 3)) + 1;
			case LeanTweenType.easeOutBack:
				const float c1 = 1.70158f;
				return 1 + (c1 + 1) * MathF.Pow(t - 1, 3) + c1 * MathF.Pow(t - 1, 2);
			default:
				return t;
		}
	}

	void Apply(Vector3 v, float t)
	{
		Transform tr = target.transform;
		switch (kind)
		{
			case Kind.Scale:
				tr.localScale = v;
				break;
			case Kind.ScaleX:
				tr.localScale = new Vector3(v.x, tr.localScale.y, tr.localScale.z);
				break;
			case Kind.Alpha:
				foreach (Image image in target.GetComponents<Image>())
				{
					Color c = image.color;
					c.a = v.x;
					image.color = c;
				}
				foreach (Renderer r in target.GetComponents<Renderer>())
				{
					Color c = r.material.color;
					c.a = v.x;
					r.material.color = c;
				}
				break;
			case Kind.Shake:
				if (t >= 1)
				{
					tr.localPosition = origin;
					break;
				}
				float m = to.x * (decay ? 1 - t : 1);
				float w = elapsed * 2 * MathF.PI;
				tr.localPosition = origin + new Vector3(MathF.Sin(w * 11) * m, MathF.Sin(w * 13 + 1.3f) * m, 0);
				break;
		}
	}
}

/// <summary>The hidden updater of the running tweens.</summary>
internal sealed class LeanTweenRunner : MonoBehaviour
{
	void Update()
	{
		foreach (LTDescr d in LeanTween.tweens.ToArray())
		{
			if (!d.Step(Time.deltaTime))
			{
				LeanTween.tweens.Remove(d);
			}
		}
	}

	void OnDestroy()
	{
		LeanTween.tweens.Clear();
		LeanTween.runner = null;
	}
}
