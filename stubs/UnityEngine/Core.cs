// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour
// and Transform, with Unity's meaning for null checks, lookups, messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object {
		static int nextId;
		internal readonly int id = ++nextId;
		internal bool destroyed;
		string objectName = string.Empty;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public int GetInstanceID () { return id; }

		static bool IsNull (Object o) { return (object)o == null || o.destroyed; }
		public static implicit operator bool (Object o) { return !IsNull(o); }
		public static bool operator == (Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator != (Object a, Object b) { return !(a == b); }
		public override bool Equals (object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode () { return id; }
		public override string ToString () { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate (Object original) { return Host.Clone(original, null, null); }
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) { return Host.Clone(original, position, rotation); }
		public static void Destroy (Object obj) { Destroy(obj, 0f); }
		public static void Destroy (Object obj, float t) { if (obj) Host.Destroy(obj, t); }
		public static void DontDestroyOnLoad (Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keep = true;
		}
	}

	public sealed class GameObject : Object {
		internal Transform tr;
		internal readonly List<Component> components = new List<Component>();
		internal bool selfActive = true, keep, isAsset;
		public string tag = "Untagged";
		public int layer;

		public GameObject (string name, params Type[] types) {
			this.name = name;
			isAsset = Host.buildingAsset > 0;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			if (!isAsset) Host.AddObject(this);
			foreach (Type t in types) AddComponent(t);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { return selfActive && !destroyed && (tr.parentT == null || tr.parentT.go.activeInHierarchy); } }
		public void SetActive (bool value) {
			if (value == selfActive) return;
			bool was = activeInHierarchy;
			selfActive = value;
			if (!isAsset && was != activeInHierarchy) Host.ActivationChanged(this, !was);
		}
		public bool CompareTag (string t) { return tag == t; }

		public Component AddComponent (Type t) {
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			components.Add(c);
			if (!isAsset) Host.AddComponent(c, activeInHierarchy);
			return c;
		}
		public T AddComponent<T> () where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component Strict (Type t) {
			foreach (Component c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent (Type t) {
			Component c = Strict(t);
			if (c == null && Host.IsStandIn(t) && !t.IsAbstract && !destroyed) c = AddComponent(t);
			return c;
		}
		public T GetComponent<T> () where T : Component { return (T)GetComponent(typeof(T)); }
		public T GetComponentInChildren<T> () where T : Component {
			// Unity searches only active objects here. This stub also returns a component from an
			// inactive child, and when none is found it falls back to GetComponent, which may add
			// one.
			return FindInChildren<T>(this) ?? GetComponent<T>();
		}
		static T FindInChildren<T> (GameObject g) where T : Component {
			T c = (T)g.Strict(typeof(T));
			if (c != null) return c;
			foreach (Transform ch in g.tr.children) { c = FindInChildren<T>(ch.go); if (c != null) return c; }
			return null;
		}
		public T[] GetComponents<T> () where T : Component {
			List<T> l = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T) l.Add((T)c);
			return l.ToArray();
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		/// <summary>
		/// Unity returns null when no collider is attached, but this stub adds a BoxCollider then.
		/// </summary>
		public Collider collider { get { return (Collider)Strict(typeof(Collider)) ?? GetComponent<BoxCollider>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }

		public void SendMessage (string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void SendMessage (string method, object value, SendMessageOptions options) {
			if (!Host.Send(this, method, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		public void BroadcastMessage (string method) { BroadcastMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage (string method, SendMessageOptions options) { BroadcastMessage(method, null, options); }
		public void BroadcastMessage (string method, object value, SendMessageOptions options) {
			bool any = false;
			foreach (GameObject g in Host.Tree(this)) if (g.activeInHierarchy) any |= Host.Send(g, method, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + method + " has no receiver!");
		}

		/// <summary>A name finds an active object anywhere; a path with '/' walks down from a root object.</summary>
		public static GameObject Find (string name) {
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject g in Host.Objects()) {
				if (!g.activeInHierarchy || g.name != parts[0]) continue;
				if (name.StartsWith("/") && g.tr.parentT != null) continue;
				if (parts.Length == 1) return g;
				Transform t = g.tr.FindStrict(string.Join("/", parts, 1, parts.Length - 1));
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws, because
		/// any string is taken as a tag here.
		/// </summary>
		public static GameObject FindWithTag (string tag) {
			foreach (GameObject g in Host.Objects()) if (g.activeInHierarchy && g.tag == tag) return g;
			return null;
		}
		/// <summary>
		/// Likewise, an undefined tag gives an empty array here, where Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag (string tag) {
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject g in Host.Objects()) if (g.activeInHierarchy && g.tag == tag) l.Add(g);
			return l.ToArray();
		}
	}

	public class Component : Object {
		internal GameObject go;
		internal bool awoken, started;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.tr; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T> () where T : Component { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T> () where T : Component { return go.GetComponentInChildren<T>(); }
		public T[] GetComponents<T> () where T : Component { return go.GetComponents<T>(); }
		public bool CompareTag (string t) { return go.tag == t; }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Renderer renderer { get { return go.renderer; } }
		public AudioSource audio { get { return go.audio; } }
		public Animation animation { get { return go.animation; } }
		public Camera camera { get { return go.camera; } }
		public Collider collider { get { return go.collider; } }
		public NetworkView networkView { get { return go.networkView; } }
		public ParticleSystem particleSystem { get { return go.particleSystem; } }
		public ParticleEmitter particleEmitter { get { return go.particleEmitter; } }
		public ConstantForce constantForce { get { return go.constantForce; } }
		public void SendMessage (string method) { go.SendMessage(method); }
		public void SendMessage (string method, object value, SendMessageOptions options) { go.SendMessage(method, value, options); }
		public void BroadcastMessage (string method, SendMessageOptions options) { go.BroadcastMessage(method, options); }
		public void BroadcastMessage (string method, object value, SendMessageOptions options) { go.BroadcastMessage(method, value, options); }
	}

	public class Behaviour : Component {
		bool isEnabled = true;
		public bool enabled {
			get { return isEnabled; }
			set {
				if (value == isEnabled) return;
				isEnabled = value;
				if (awoken && go.activeInHierarchy) Host.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine (IEnumerator routine) { return Host.StartCoroutine(this, routine); }
		public void StopAllCoroutines () { Host.StopCoroutines(this); }
		public void Invoke (string method, float time) { Host.AddInvoke(this, method, time, -1); }
		public void InvokeRepeating (string method, float time, float rate) { Host.AddInvoke(this, method, time, rate); }
		public void CancelInvoke () { Host.CancelInvoke(this, null); }
		public void CancelInvoke (string method) { Host.CancelInvoke(this, method); }
		public bool IsInvoking (string method) { return Host.IsInvoking(this, method); }
	}

	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPos, localScl = Vector3.one;
		internal Quaternion localRot = Quaternion.identity;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl); } }

		public Vector3 position {
			get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
			set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? localRot : parentT.rotation * localRot; }
			set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint (Vector3 p) {
			Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
			return parentT == null ? v : parentT.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint (Vector3 p) {
			Vector3 v = parentT == null ? p : parentT.InverseTransformPoint(p);
			v = Quaternion.Inverse(localRot) * (v - localPos);
			return new Vector3(v.x / localScl.x, v.y / localScl.y, v.z / localScl.z);
		}
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }

		public void LookAt (Vector3 target) {
			Vector3 d = target - position;
			if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public void SetParent (Transform p, bool worldPositionStays = true) {
			Vector3 pos = position; Quaternion rot = rotation;
			bool was = go.activeInHierarchy;
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) { position = pos; rotation = rot; }
			if (!go.isAsset && was != go.activeInHierarchy) Host.ActivationChanged(go, !was);
		}
		public Transform root { get { return parentT == null ? this : parentT.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild (int i) { return children[i]; }
		public IEnumerator GetEnumerator () { return new List<Transform>(children).GetEnumerator(); }

		internal Transform FindStrict (string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.go.name == part && !c.go.destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		/// <summary>Stands in for the missing scene files: a path that is not there is made, blank.</summary>
		public Transform Find (string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = t.FindStrict(part);
				if (next == null) {
					Host.buildingAsset += go.isAsset ? 1 : 0;
					try { next = new GameObject(part).transform; } finally { Host.buildingAsset -= go.isAsset ? 1 : 0; }
					next.go.layer = t.go.layer;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t;
		}
		public Transform FindChild (string path) { return Find(path); }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
