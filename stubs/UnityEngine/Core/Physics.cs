// Stand-in for the Unity engine (UnityEngine core): colliders, Rigidbody and Physics queries against the colliders that exist; trigger messages from overlapping bounds.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;
		internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}

	public class Collider : Component
	{
		bool m_enabledCol = true;

		public bool enabled
		{
			get { return m_enabledCol; }
			set { m_enabledCol = value; }
		}

		public bool isTrigger { get; set; }

		internal override bool IsEnabledForLoop { get { return m_enabledCol; } }

		internal bool Active { get { return !m_destroyed && m_enabledCol && m_gameObject != null && m_gameObject.activeInHierarchy; } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_parent)
				{
					Rigidbody rb = t.m_gameObject.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		// world-space axis-aligned bounds of the shape
		public Bounds bounds
		{
			get
			{
				// Bounds are computed even for a disabled collider or an inactive object, whereas
				// Unity returns empty bounds in those cases.
				Bounds b = new Bounds(transform.position, Vector3.zero);
				bool first = true;
				foreach (Vector3 p in Corners())
				{
					if (first) { b = new Bounds(p, Vector3.zero); first = false; }
					else b.Encapsulate(p);
				}
				return b;
			}
		}

		internal virtual IEnumerable<Vector3> Corners()
		{
			yield return transform.position;
		}

		// parameter t along the ray (direction normalized) of the first entry into the shape; false when missed or starting inside
		internal virtual bool Intersect(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			t = 0f; normal = Vector3.zero;
			return false;
		}

		// an oriented box (local center/size) seen through the transform: used by box-like shapes
		internal IEnumerable<Vector3> BoxCorners(Vector3 c, Vector3 s)
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			for (int i = 0; i < 8; i++)
				yield return m.MultiplyPoint3x4(c + new Vector3(((i & 1) == 0 ? -0.5f : 0.5f) * s.x, ((i & 2) == 0 ? -0.5f : 0.5f) * s.y, ((i & 4) == 0 ? -0.5f : 0.5f) * s.z));
		}

		internal bool BoxIntersect(Vector3 c, Vector3 s, Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			t = 0f; normal = Vector3.zero;
			Matrix4x4 w2l = transform.worldToLocalMatrix;
			Vector3 o = w2l.MultiplyPoint3x4(origin) - c;
			Vector3 d = w2l.MultiplyVector(dir);
			Vector3 h = s * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				float oi = o[i], di = d[i], hi = Mathf.Abs(h[i]);
				if (Mathf.Abs(di) < 1e-12f)
				{
					if (oi < -hi || oi > hi) return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				float s1 = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s1 = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s1; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmin < 0f || axis < 0) return false;
			t = tmin;
			Vector3 ln = Vector3.zero;
			ln[axis] = sign;
			normal = transform.rotation * ln;
			return true;
		}

		internal static bool SphereIntersect(Vector3 center, float r, Vector3 origin, Vector3 dir, out float t)
		{
			t = 0f;
			Vector3 m = origin - center;
			float b = Vector3.Dot(m, dir);
			float c = Vector3.Dot(m, m) - r * r;
			if (c <= 0f) return false;
			if (b > 0f) return false;
			float disc = b * b - c;
			if (disc < 0f) return false;
			t = -b - Mathf.Sqrt(disc);
			return t >= 0f;
		}

		// capsule from a to b with radius r
		internal static bool CapsuleIntersect(Vector3 a, Vector3 b, float r, Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			t = float.PositiveInfinity; normal = Vector3.zero;
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (DistToSegment(origin, a, b) <= r) return false;
			bool hit = false;
			if (len2 > 1e-12f)
			{
				// infinite cylinder, then keep the part between the caps
				Vector3 ao = origin - a;
				Vector3 dPerp = dir - ab * (Vector3.Dot(dir, ab) / len2);
				Vector3 oPerp = ao - ab * (Vector3.Dot(ao, ab) / len2);
				float qa = Vector3.Dot(dPerp, dPerp), qb = 2f * Vector3.Dot(dPerp, oPerp), qc = Vector3.Dot(oPerp, oPerp) - r * r;
				float disc = qb * qb - 4f * qa * qc;
				if (qa > 1e-12f && disc >= 0f)
				{
					float tc = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
					if (tc >= 0f)
					{
						Vector3 p = origin + dir * tc;
						float k = Vector3.Dot(p - a, ab) / len2;
						if (k >= 0f && k <= 1f)
						{
							t = tc; hit = true;
							normal = (p - (a + ab * k)).normalized;
						}
					}
				}
			}
			float ts;
			if (SphereIntersect(a, r, origin, dir, out ts) && ts < t) { t = ts; hit = true; normal = (origin + dir * ts - a).normalized; }
			if (SphereIntersect(b, r, origin, dir, out ts) && ts < t) { t = ts; hit = true; normal = (origin + dir * ts - b).normalized; }
			return hit;
		}

		internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 < 1e-12f) return a;
			float k = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
			return a + ab * k;
		}

		internal static float DistToSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			return (p - ClosestOnSegment(p, a, b)).magnitude;
		}

		internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override IEnumerable<Vector3> Corners() { return BoxCorners(center, size); }
		internal override bool Intersect(Vector3 origin, Vector3 dir, out float t, out Vector3 normal) { return BoxIntersect(center, size, origin, dir, out t, out normal); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal float WorldRadius { get { return Mathf.Abs(radius) * MaxAbs(transform.lossyScale); } }

		internal override IEnumerable<Vector3> Corners()
		{
			Vector3 c = WorldCenter; float r = WorldRadius;
			yield return c - new Vector3(r, r, r);
			yield return c + new Vector3(r, r, r);
		}

		internal override bool Intersect(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			normal = Vector3.zero;
			Vector3 c = WorldCenter;
			if (!SphereIntersect(c, WorldRadius, origin, dir, out t)) return false;
			normal = (origin + dir * t - c).normalized;
			return true;
		}

	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal static void Segment(Transform tr, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = tr.lossyScale;
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float axisScale = Mathf.Abs(s[direction]);
			float other = direction == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : direction == 2 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
			r = Mathf.Abs(radius) * other;
			float half = Mathf.Max(0f, Mathf.Abs(height) * axisScale * 0.5f - r);
			Vector3 c = tr.TransformPoint(center);
			Vector3 w = tr.rotation * axis;
			a = c - w * half;
			b = c + w * half;
		}

		internal virtual void Segment(out Vector3 a, out Vector3 b, out float r) { Segment(transform, center, radius, height, direction, out a, out b, out r); }

		internal override IEnumerable<Vector3> Corners()
		{
			Vector3 a, b; float r;
			Segment(out a, out b, out r);
			Vector3 e = new Vector3(r, r, r);
			yield return Vector3.Min(a, b) - e;
			yield return Vector3.Max(a, b) + e;
		}

		internal override bool Intersect(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			Vector3 a, b; float r;
			Segment(out a, out b, out r);
			return CapsuleIntersect(a, b, r, origin, dir, out t, out normal);
		}

	}

	// the mesh is taken as its bounding box
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		Bounds Local { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); } }

		internal override IEnumerable<Vector3> Corners() { Bounds b = Local; return BoxCorners(b.center, b.size); }
		internal override bool Intersect(Vector3 origin, Vector3 dir, out float t, out Vector3 normal) { Bounds b = Local; return BoxIntersect(b.center, b.size, origin, dir, out t, out normal); }
	}

	// no simulation: a body is moved by setting its place
	public class Rigidbody : Component
	{
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}
	}

	public class Physics
	{
		public const int DefaultRaycastLayers = -5;

		static readonly bool[,] s_ignore = new bool[32, 32];
		static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_touching = new Dictionary<long, KeyValuePair<Collider, Collider>>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentException("layer numbers must be between 0 and 31");
			s_ignore[layer1, layer2] = ignore;
			s_ignore[layer2, layer1] = ignore;
		}

		static bool Hits(Collider c, int layerMask, QueryTriggerInteraction q)
		{
			if (!c.Active || ((1 << c.gameObject.layer) & layerMask) == 0) return false;
			if (c.isTrigger)
			{
				if (q == QueryTriggerInteraction.Ignore) return false;
			}
			return true;
		}

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-12f) return hits;
			Vector3 dir = direction / len;
			// Each collider is tested against its transform as it stands at the moment of the
			// call, since there is no separate physics scene. Unity by default sees a moved
			// transform only after the next simulation step or a call to Physics.SyncTransforms.
			foreach (Collider c in Engine.Colliders.ToArray())
			{
				if (!Hits(c, layerMask, q)) continue;
				float t; Vector3 n;
				if (!c.Intersect(origin, dir, out t, out n) || t > maxDistance) continue;
				RaycastHit h = new RaycastHit();
				h.m_Point = origin + dir * t;
				h.m_Normal = n;
				h.m_Distance = t;
				h.m_Collider = c;
				hits.Add(h);
			}
			return hits;
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
		{
			hit = new RaycastHit();
			if (hits.Count == 0) return false;
			hit = hits[0];
			foreach (RaycastHit h in hits) if (h.m_Distance < hit.m_Distance) hit = h;
			return true;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Nearest(Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal); }
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layermask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Cast(origin, direction, maxDistance, layermask, queryTriggerInteraction).ToArray();
		}

		// --- the loop's part ---------------------------------------------------------------------
		static bool Reacts(Collider a, Collider b)
		{
			if (!a.isTrigger && !b.isTrigger) return false;
			if (s_ignore[a.gameObject.layer, b.gameObject.layer]) return false;
			if (a.gameObject == b.gameObject) return false;
			// the engine reports trigger contacts only when one side has a Rigidbody
			return a.attachedRigidbody != null || b.attachedRigidbody != null;
		}

		static long Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			if (x > y) { int t = x; x = y; y = t; }
			return ((long)x << 32) ^ (uint)y;
		}

		/// <summary>
		/// Runs once per frame after LateUpdate (see FrameLoop.Step), so trigger messages follow
		/// the frame rather than Unity's fixed physics step. Contact is judged only by axis-aligned
		/// bounds, not by shapes. For example, two unit spheres at (0,0,0) and (0.9,0.9,0) are
		/// about 1.27 apart, more than the 1 needed to touch, yet their boxes overlap. They touch
		/// here but not in Unity.
		/// </summary>
		internal static void UpdateTriggers()
		{
			List<Collider> active = new List<Collider>();
			foreach (Collider c in Engine.Colliders) if (c.Active) active.Add(c);
			List<KeyValuePair<Collider, Bounds>> boxes = new List<KeyValuePair<Collider, Bounds>>(active.Count);
			foreach (Collider c in active) boxes.Add(new KeyValuePair<Collider, Bounds>(c, c.bounds));
			boxes.Sort((p, q) => p.Value.min.x.CompareTo(q.Value.min.x));

			Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < boxes.Count; i++)
			{
				Bounds bi = boxes[i].Value;
				for (int j = i + 1; j < boxes.Count && boxes[j].Value.min.x <= bi.max.x; j++)
				{
					Collider a = boxes[i].Key, b = boxes[j].Key;
					if ((a.isTrigger || b.isTrigger) && bi.Intersects(boxes[j].Value) && Reacts(a, b))
						now[Key(a, b)] = new KeyValuePair<Collider, Collider>(a, b);
				}
			}

			List<KeyValuePair<Collider, Collider>> enter = new List<KeyValuePair<Collider, Collider>>(), stay = new List<KeyValuePair<Collider, Collider>>(), exit = new List<KeyValuePair<Collider, Collider>>();
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in now)
				(s_touching.ContainsKey(p.Key) ? stay : enter).Add(p.Value);
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in s_touching)
				if (!now.ContainsKey(p.Key) && p.Value.Key.Active && p.Value.Value.Active) exit.Add(p.Value);
			s_touching.Clear();
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in now) s_touching[p.Key] = p.Value;

			foreach (KeyValuePair<Collider, Collider> p in enter) Send("OnTriggerEnter", p.Key, p.Value);
			foreach (KeyValuePair<Collider, Collider> p in stay) Send("OnTriggerStay", p.Key, p.Value);
			foreach (KeyValuePair<Collider, Collider> p in exit) Send("OnTriggerExit", p.Key, p.Value);
		}

		static void Send(string message, Collider a, Collider b)
		{
			Deliver(message, a, b);
			Deliver(message, b, a);
		}

		// to the scripts of the collider's object and of its Rigidbody's object (disabled scripts too, as the engine does)
		static void Deliver(string message, Collider self, Collider other)
		{
			if (self.m_destroyed || other.m_destroyed) return;
			GameObject go = self.gameObject;
			Messages.SendToObject(go, message, other);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != go) Messages.SendToObject(rb.gameObject, message, other);
		}

		internal static void ResetAll()
		{
			Array.Clear(s_ignore, 0, s_ignore.Length);
			s_touching.Clear();
		}
	}
}
