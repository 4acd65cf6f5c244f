// Stand-in for the Unity engine's physics: box colliders as axis-aligned boxes, raycasts, rigidbodies that
// fall and move by their velocity, rest on top of solid boxes (the only contact response), and trigger
// enter/exit messages.
using System.Collections.Generic;

namespace UnityEngine {

	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parentT) {
					Rigidbody r = (Rigidbody)t.go.Strict(typeof(Rigidbody));
					if (r != null) return r;
				}
				return null;
			}
		}
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		/// <summary>The axis-aligned box around the collider's box as placed, rotated and scaled.</summary>
		public override Bounds bounds {
			get {
				Transform t = transform;
				Vector3 p = t.position, s = t.lossyScale;
				Quaternion r = t.rotation;
				Vector3 c = p + r * Vector3.Scale(s, center);
				Vector3 e = Vector3.Scale(s, size) * 0.5f;
				Vector3 ax = r * new Vector3(e.x, 0, 0), ay = r * new Vector3(0, e.y, 0), az = r * new Vector3(0, 0, e.z);
				Vector3 ext = new Vector3(
					System.Math.Abs(ax.x) + System.Math.Abs(ay.x) + System.Math.Abs(az.x),
					System.Math.Abs(ax.y) + System.Math.Abs(ay.y) + System.Math.Abs(az.y),
					System.Math.Abs(ax.z) + System.Math.Abs(ay.z) + System.Math.Abs(az.z));
				return new Bounds(c, ext * 2f);
			}
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity, centerOfMass;
		public float mass = 1f;
		public bool useGravity = true, isKinematic, freezeRotation;
		internal Vector3? movePos;
		internal Quaternion? moveRot;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void MovePosition (Vector3 p) { movePos = p; }
		public void MoveRotation (Quaternion q) { moveRot = q; }
	}

	public class ConstantForce : Behaviour {
		public Vector3 force, relativeForce;
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		internal static readonly HashSet<KeyValuePair<Collider, Collider>> pairs = new HashSet<KeyValuePair<Collider, Collider>>();

		static bool Live (Collider c) { return !c.destroyed && c.enabled && c.go.activeInHierarchy; }

		/// <summary>
		/// Hits are tested against each collider's axis-aligned bounds, so a rotated box is hit
		/// wherever its enclosing box is, unlike Unity, which tests the box's own rotated shape.
		/// </summary>
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask) {
			hit = new RaycastHit();
			Ray ray = new Ray(origin, direction);
			float best = distance;
			bool found = false;
			foreach (Collider c in Colliders()) {
				if (((1 << c.go.layer) & layerMask) == 0) continue;
				Bounds b = c.bounds;
				float d = b.IntersectRay(ray);
				if (d < 0 || d > best) continue;
				best = d;
				found = true;
				Vector3 p = ray.GetPoint(d);
				hit = new RaycastHit { point = p, distance = d, collider = c, normal = Normal(b, p) };
			}
			return found;
		}
		public static bool Raycast (Vector3 origin, Vector3 direction, float distance, int layerMask) {
			RaycastHit h;
			return Raycast(origin, direction, out h, distance, layerMask);
		}

		static Vector3 Normal (Bounds b, Vector3 p) {
			Vector3 lo = p - b.min, hi = b.max - p;
			float m = float.MaxValue; Vector3 n = Vector3.up;
			for (int i = 0; i < 3; i++) {
				if (lo[i] < m) { m = lo[i]; n = Vector3.zero; n[i] = -1; }
				if (hi[i] < m) { m = hi[i]; n = Vector3.zero; n[i] = 1; }
			}
			return n;
		}

		internal static List<Collider> colliders = new List<Collider>();
		static IEnumerable<Collider> Colliders () {
			foreach (Collider c in colliders) if (Live(c)) yield return c;
		}

		/// <summary>One fixed step: rigidbodies move, then triggers that start or stop overlapping send their messages.</summary>
		internal static void Step (float dt, List<Component> components) {
			colliders.RemoveAll(c => c.destroyed);
			foreach (Component c in components) {
				Rigidbody r = c as Rigidbody;
				if (r == null || r.destroyed || !r.go.activeInHierarchy) continue;
				if (!r.isKinematic) {
					ConstantForce f = (ConstantForce)r.go.Strict(typeof(ConstantForce));
					if (f != null && f.enabled) r.velocity += (r.rotation * f.relativeForce + f.force) / r.mass * dt;
					if (r.useGravity) r.velocity += gravity * dt;
					r.position = (r.movePos ?? r.position) + r.velocity * dt;
				} else if (r.movePos.HasValue) {
					r.position = r.movePos.Value;
				}
				if (r.moveRot.HasValue) r.rotation = r.moveRot.Value;
				r.movePos = null; r.moveRot = null;
				if (!r.isKinematic) Rest(r, dt);
			}
			List<Collider> all = new List<Collider>(Colliders());
			Dictionary<Collider, Bounds> bounds = new Dictionary<Collider, Bounds>();
			Dictionary<Collider, Rigidbody> bodies = new Dictionary<Collider, Rigidbody>();
			foreach (Collider c in all) { bounds[c] = c.bounds; bodies[c] = c.attachedRigidbody; }
			HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (Collider a in all) {
				if (bodies[a] == null) continue;
				foreach (Collider b in all) {
					if (a == (object)b || !(a.isTrigger || b.isTrigger) || bodies[b] == (object)bodies[a]) continue;
					if (bodies[b] != null && b.id < a.id) continue;
					// Overlap is judged on the enclosing axis-aligned boxes rather than the
					// colliders' real shapes as in Unity.
					if (bounds[a].Intersects(bounds[b])) now.Add(new KeyValuePair<Collider, Collider>(a, b));
				}
			}
			// Only enter and exit messages are sent; Unity also sends OnTriggerStay on every step
			// while a pair keeps overlapping, which this stub never does.
			foreach (var p in now) if (!pairs.Contains(p)) Message(p, "OnTriggerEnter");
			foreach (var p in pairs) if (!now.Contains(p) && Live(p.Key) && Live(p.Value)) Message(p, "OnTriggerExit");
			pairs.Clear();
			pairs.UnionWith(now);
		}
		/// <summary>A body's solid boxes that sank a little into a solid box without a body are lifted onto its top.</summary>
		static void Rest (Rigidbody r, float dt) {
			float lift = 0, reach = 0.5f + System.Math.Abs(r.velocity.y) * dt;
			foreach (Collider own in Colliders()) {
				if (own.isTrigger || own.attachedRigidbody != (object)r) continue;
				Bounds b = own.bounds;
				foreach (Collider s in Colliders()) {
					if (s.isTrigger || s.attachedRigidbody != null) continue;
					Bounds g = s.bounds;
					float depth = g.max.y - b.min.y;
					if (depth > 0 && depth <= reach && b.Intersects(g)) lift = System.Math.Max(lift, depth);
				}
			}
			if (lift <= 0) return;
			r.position += Vector3.up * lift;
			if (r.velocity.y < 0) r.velocity = new Vector3(r.velocity.x, 0, r.velocity.z);
		}
		static void Message (KeyValuePair<Collider, Collider> p, string method) {
			if (!p.Key.destroyed && !p.Value.destroyed) Host.Send(p.Key.go, method, p.Value);
			if (!p.Key.destroyed && !p.Value.destroyed) Host.Send(p.Value.go, method, p.Key);
		}
	}
}
