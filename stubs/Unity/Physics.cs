// Stand-in for the Unity engine (UnityEngine): axis-aligned physics (Bounds, colliders, CharacterController, Raycast, Ray, Plane). Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>An axis-aligned box.</summary>
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 extents { get { return size * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		/// <summary>True when the boxes overlap or touch.</summary>
		public bool Intersects(Bounds other)
		{
			Vector3 a = min, b = max, c = other.min, d = other.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 a = min, b = max;
			return point.x >= a.x && point.x <= b.x && point.y >= a.y && point.y <= b.y && point.z >= a.z && point.z <= b.z;
		}

		internal bool Overlaps(Bounds other)
		{
			Vector3 a = min, b = max, c = other.min, d = other.max;
			return a.x < d.x && b.x > c.x && a.y < d.y && b.y > c.y && a.z < d.z && b.z > c.z;
		}

		internal static Bounds FromMinMax(Vector3 lo, Vector3 hi)
		{
			return new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	/// <summary>A collider: its world bounds take part in triggers, blocking and raycasts.</summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>World-space box; a bare Collider is a point at the transform.</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal bool Solid
		{
			get { return enabled && !isTrigger && !destroyed && !gameObject.destroyed && gameObject.activeInHierarchy; }
		}
	}

	/// <summary>A box (center and size in local space).</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 hi = -lo;
				Vector3 e = size * 0.5f;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					Vector3 p = transform.LocalToWorld(corner);
					lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
					hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
				}
				return Bounds.FromMinMax(lo, hi);
			}
		}
	}

	/// <summary>An upright capsule, seen as its box; Move slides it axis by axis.</summary>
	public class CharacterController : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
				float h = Math.Max(height * Math.Abs(s.y), 2 * r);
				// The capsule is treated as this axis-aligned box, so its rounded ends and corners
				// block like square ones, unlike Unity's true capsule.
				return new Bounds(transform.LocalToWorld(center), new Vector3(2 * r, h, 2 * r));
			}
		}

		/// <summary>Moves by motion; an axis is dropped when it would run into a solid collider of another object.</summary>
		public void Move(Vector3 motion)
		{
			Bounds start = bounds;
			// Colliders already overlapping the start box never block, so a controller that begins
			// inside a wall can move freely through it.
			var walls = Physics.Solids().Where(c => !IsMine(c) && !c.bounds.Overlaps(start)).Select(c => c.bounds).ToList();
			Vector3 done = Vector3.zero;
			for (int axis = 0; axis < 3; axis++)
			{
				Vector3 step = done;
				if (axis == 0) step.x += motion.x;
				if (axis == 1) step.y += motion.y;
				if (axis == 2) step.z += motion.z;
				var moved = new Bounds(start.center + step, start.size);
				if (!walls.Any(w => moved.Overlaps(w)))
				{
					done = step;
				}
			}
			transform.position += done;
		}

		bool IsMine(Collider c)
		{
			for (Transform t = c.transform; t is not null; t = t.parent)
			{
				if (ReferenceEquals(t, transform))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>What a raycast hit.</summary>
	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider is null ? null : collider.transform; } }
	}

	/// <summary>A ray: origin and unit direction.</summary>
	public struct Ray
	{
		Vector3 dir;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			dir = direction.normalized;
		}

		public Vector3 origin { get; set; }

		public Vector3 direction
		{
			get { return dir; }
			set { dir = value.normalized; }
		}

		public Vector3 GetPoint(float distance) { return origin + dir * distance; }
	}

	/// <summary>An infinite plane.</summary>
	public struct Plane
	{
		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal = inNormal.normalized;
			distance = -Vector3.Dot(normal, inPoint);
		}

		/// <summary>Distance along the ray to the plane; false when parallel or behind.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
			if (Math.Abs(along) < 1e-6f)
			{
				enter = 0;
				return false;
			}
			enter = toPlane / along;
			return enter > 0;
		}
	}

	/// <summary>Ray casts against the colliders' bounds.</summary>
	public static class Physics
	{
		internal static IEnumerable<Collider> Solids()
		{
			foreach (GameObject go in Host.objects.ToList())
			{
				if (!go.destroyed && go.activeInHierarchy)
				{
					foreach (Collider c in go.components.OfType<Collider>())
					{
						if (c.Solid)
						{
							yield return c;
						}
					}
				}
			}
		}

		/// <summary>
		/// Nearest non-trigger collider on a layer in layerMask along the ray (colliders holding
		/// the origin are skipped).
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~(1 << 2))
		{
			hitInfo = default(RaycastHit);
			Vector3 d = direction.normalized;
			if (d.sqrMagnitude == 0)
			{
				return false;
			}
			bool found = false;
			// Solids leaves out triggers, so triggers are never hit here, whereas Unity's Raycast
			// hits them by default through Physics.queriesHitTriggers.
			foreach (Collider c in Solids())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				// Each collider is tested as its axis-aligned world box, not its real shape, so a
				// rotated box reports hits in the empty corners of its bounds, unlike Unity.
				if (Slab(c.bounds, origin, d, out float t, out Vector3 normal) && t <= maxDistance && (!found || t < hitInfo.distance))
				{
					found = true;
					hitInfo = new RaycastHit { point = origin + d * t, normal = normal, distance = t, collider = c };
				}
			}
			return found;
		}

		static bool Slab(Bounds b, Vector3 o, Vector3 d, out float tEnter, out Vector3 normal)
		{
			float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
			float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z };
			tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			int axis = -1;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dd[i]) < 1e-9f)
				{
					if (oo[i] < lo[i] || oo[i] > hi[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - oo[i]) / dd[i], t2 = (hi[i] - oo[i]) / dd[i];
				if (t1 > t2)
				{
					(t1, t2) = (t2, t1);
				}
				if (t1 > tEnter)
				{
					tEnter = t1;
					axis = i;
				}
				tExit = Math.Min(tExit, t2);
			}
			if (axis < 0 || tEnter > tExit || tEnter < 0)
			{
				return false;
			}
			float s = dd[axis] > 0 ? -1 : 1;
			normal = axis == 0 ? new Vector3(s, 0, 0) : (axis == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s));
			return true;
		}
	}
}
