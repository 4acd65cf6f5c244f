// Stand-in for the Unity engine's player loop: life cycle, simulated time, coroutines, Invoke, Destroy,
// Instantiate, level loading, prefab registry and the console that plays the host's screen and touch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	/// <summary>The host program: the start registers levels and prefabs here, then hands over to <see cref="Run"/>.</summary>
	public static class Host {
		/// <summary>
		/// Every frame advances real time by exactly this much, where Unity's frame length varies
		/// from frame to frame.
		/// </summary>
		public const float FrameTime = 0.02f;
		internal static int buildingAsset;
		static List<GameObject> objects = new List<GameObject>();
		static List<Component> components = new List<Component>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static readonly List<string> levelOrder = new List<string>();
		static readonly Dictionary<string, Func<Object>> prefabs = new Dictionary<string, Func<Object>>();
		static readonly Dictionary<string, Type> resourceTypes = new Dictionary<string, Type>();
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static string levelToLoad;

		internal static double time, fixedTime, realtime, levelStart;
		internal static float timeScale = 1f, deltaTime;
		internal static int frameCount;
		internal static bool quit, inFixed;
		internal static string loadedLevelName = string.Empty;
		internal static int loadedLevel;
		internal static Touch[] touches = new Touch[0];
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static Vector3 acceleration;

		class InvokeEntry { public MonoBehaviour owner; public string method; public double at; public float rate; }

		// ---------------------------------------------------------------- registry

		/// <summary>Registers the setup that plays the scene file of a level.</summary>
		public static void RegisterLevel (string name, Action setup) {
			if (!levels.ContainsKey(name)) levelOrder.Add(name);
			levels[name] = setup;
		}
		/// <summary>Registers what <c>Resources.Load(path)</c> returns; the factory runs once, its objects are assets.</summary>
		public static void RegisterPrefab (string path, Func<Object> make) { prefabs[path] = make; loaded.Remove(path); }
		/// <summary>Says which kind of blank placeholder an unregistered path under this folder stands for.</summary>
		public static void RegisterResourceType (string folder, Type type) { resourceTypes[folder] = type; }
		/// <summary>Makes objects that are assets (prefabs): they stay out of the scene until instantiated.</summary>
		public static T Asset<T> (Func<T> make) {
			buildingAsset++;
			try { return make(); } finally { buildingAsset--; }
		}
		/// <summary>Adds a console command.</summary>
		public static void AddCommand (string name, Action<string[]> action) { commands[name] = action; }
		internal static int LevelIndex (string name) { return levelOrder.IndexOf(name); }
		internal static int LevelCount { get { return levelOrder.Count; } }

		/// <summary>Destroys every object and resets time, for a fresh start in the same process.</summary>
		public static void Reset () {
			foreach (GameObject g in objects.ToList()) if (g.tr.parentT == null) DestroyNow(g);
			objects = new List<GameObject>(); components = new List<Component>(); coroutines = new List<Coroutine>();
			invokes = new List<InvokeEntry>(); destroyQueue = new List<KeyValuePair<Object, double>>();
			loaded = new Dictionary<string, Object>();
			Physics.pairs.Clear();
			Physics.colliders.Clear();
			time = fixedTime = realtime = levelStart = 0; timeScale = 1; frameCount = 0; quit = false;
			levelToLoad = null; loadedLevelName = string.Empty;
			touches = new Touch[0]; keysDown.Clear(); acceleration = Vector3.zero;
			PlayerPrefs.Unload();
		}

		internal static bool IsStandIn (Type t) {
			return t.Assembly == typeof(Host).Assembly || t.Assembly.GetName().Name == "Plugins";
		}

		internal static Object Load (string path, Type type) {
			Object o;
			if (loaded.TryGetValue(path, out o) && o) return type.IsInstanceOfType(o) ? o : null;
			Func<Object> make;
			if (prefabs.TryGetValue(path, out make)) {
				o = Asset(make);
			} else {
				// Unity's Resources.Load gives null for a path with no resource. This stub instead
				// makes a blank placeholder named after the last part of the path: a GameObject
				// asset, the type registered for the path's folder, or the requested type, with
				// Texture made as Texture2D.
				if (type == typeof(Object)) {
					type = typeof(GameObject);
					foreach (var kv in resourceTypes) if (path == kv.Key || path.StartsWith(kv.Key + "/")) type = kv.Value;
				}
				string last = path.Substring(path.LastIndexOf('/') + 1);
				o = type == typeof(GameObject) ? Asset(() => new GameObject(last)) : (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
				o.name = last;
			}
			loaded[path] = o;
			return type.IsInstanceOfType(o) ? o : null;
		}

		// ---------------------------------------------------------------- objects and life cycle

		internal static IEnumerable<GameObject> Objects () { return objects.ToList(); }
		internal static IEnumerable<GameObject> Tree (GameObject g) {
			yield return g;
			foreach (Transform c in g.tr.children.ToList()) foreach (GameObject d in Tree(c.go)) yield return d;
		}
		internal static void AddObject (GameObject g) { objects.Add(g); }
		internal static void AddComponent (Component c, bool wake) {
			components.Add(c);
			if (c is Collider) Physics.colliders.Add((Collider)c);
			if (wake) Wake(c);
		}
		static void Wake (Component c) {
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			Call(c, "Awake");
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !c.destroyed && c.go.activeInHierarchy) Call(c, "OnEnable");
		}
		internal static void ActivationChanged (GameObject g, bool active) {
			foreach (GameObject d in Tree(g)) {
				if (d.activeInHierarchy != active) continue;
				foreach (Component c in d.components.ToList()) {
					if (active) {
						if (!c.awoken) Wake(c);
						else if (c is Behaviour && ((Behaviour)c).enabled) Call(c, "OnEnable");
					} else if (c.awoken) {
						if (c is Behaviour && ((Behaviour)c).enabled) Call(c, "OnDisable");
						if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
					}
				}
			}
		}

		static MethodInfo Method (Type t, string name) {
			Dictionary<string, MethodInfo> cache;
			if (!methodCache.TryGetValue(t, out cache)) methodCache[t] = cache = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (cache.TryGetValue(name, out m)) return m;
			for (Type b = t; b != null && m == null; b = b.BaseType)
				m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
			return cache[name] = m;
		}
		/// <summary>Calls a method by name, as the engine calls messages; an exception is logged, not thrown.</summary>
		internal static object Call (Component c, string name, params object[] args) {
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return null;
			object[] pass = m.GetParameters().Length == 0 ? null : (args.Length > 0 ? args : new object[m.GetParameters().Length]);
			try { return m.Invoke(c, pass); }
			catch (TargetInvocationException e) { LogException(e.InnerException); }
			catch (ArgumentException e) { LogException(e); }
			return null;
		}
		internal static void LogException (Exception e) {
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}
		internal static bool Send (GameObject g, string method, object value) {
			bool any = false;
			foreach (Component c in g.components.ToList()) {
				if (c.destroyed || !(c is MonoBehaviour) || Method(c.GetType(), method) == null) continue;
				any = true;
				if (value == null) Call(c, method); else Call(c, method, value);
			}
			return any;
		}

		// ---------------------------------------------------------------- Instantiate and Destroy

		internal static Object Clone (Object original, Vector3? pos, Quaternion? rot) {
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) {
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				// Unity gives every copy its own instance id. Here each copy of an object that is
				// not a GameObject or component gets id 0, so GetInstanceID and GetHashCode give 0
				// for it.
				typeof(Object).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, 0);
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject root = CopyTree(src, map);
			root.name = src.name + "(Clone)";
			if (pos.HasValue) { root.tr.localPos = pos.Value; root.tr.localRot = rot.Value; }
			foreach (var kv in map) if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
			foreach (GameObject g in Tree(root)) if (g.activeInHierarchy) foreach (Component c in g.components.ToList()) Wake(c);
			return (Object)map[original];
		}
		static GameObject CopyTree (GameObject src, Dictionary<object, object> map) {
			GameObject g = new GameObject(src.name);
			map[src] = g; map[src.tr] = g.tr;
			g.tag = src.tag; g.layer = src.layer; g.selfActive = src.selfActive;
			g.tr.localPos = src.tr.localPos; g.tr.localRot = src.tr.localRot; g.tr.localScl = src.tr.localScl;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				components.Add(n);
				if (n is Collider) Physics.colliders.Add((Collider)n);
				map[c] = n;
			}
			foreach (Transform ch in src.tr.children) {
				GameObject cg = CopyTree(ch.go, map);
				cg.tr.parentT = g.tr;
				g.tr.children.Add(cg.tr);
			}
			return g;
		}
		/// <summary>Copies what Unity serializes: the game's public and [SerializeField] fields, all of a stand-in's fields.</summary>
		static void CopyFields (Component src, Component dst, Dictionary<object, object> map) {
			bool standIn = IsStandIn(src.GetType());
			if (src is Behaviour) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
			for (Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!standIn && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					// Unity copies fields holding its serializable plain classes by value and
					// leaves types it cannot serialize, such as a Dictionary, out. Remap passes
					// such references through as they are, so the original and the clone share
					// those instances.
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			}
		}
		static object Remap (object v, Dictionary<object, object> map) {
			object m;
			if (v == null) return null;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			Array a = v as Array;
			if (a != null) {
				Array n = (Array)a.Clone();
				for (int i = 0; i < n.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
				return n;
			}
			if (v is IList && v.GetType().IsGenericType) {
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) n.Add(Remap(e, map));
				return n;
			}
			return v;
		}

		internal static void Destroy (Object o, float t) {
			destroyQueue.Add(new KeyValuePair<Object, double>(o, t > 0 ? time + t : -1));
		}
		internal static void DestroyNow (Object o) {
			if (o.destroyed) return;
			GameObject g = o as GameObject;
			Component comp = o as Component;
			if (g != null) {
				foreach (GameObject d in Tree(g).ToList()) {
					foreach (Component c in d.components.ToList()) {
						// Unity calls OnDisable on an enabled behaviour of an active object before
						// OnDestroy, but this stub calls only OnDestroy.
						if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
						c.destroyed = true;
					}
					d.destroyed = true;
				}
				if (g.tr.parentT != null) g.tr.parentT.children.Remove(g.tr);
			} else if (comp != null) {
				// Unity also keeps the Transform but logs an error, whereas this stub returns
				// without a word.
				if (comp is Transform) return;
				// Here too OnDisable is not called first, unlike Unity.
				if (comp.awoken && comp is MonoBehaviour) Call(comp, "OnDestroy");
				comp.destroyed = true;
				comp.go.components.Remove(comp);
			} else {
				o.destroyed = true;
			}
		}

		// ---------------------------------------------------------------- coroutines and Invoke

		internal static Coroutine StartCoroutine (MonoBehaviour owner, IEnumerator routine) {
			Coroutine co = new Coroutine { owner = owner };
			if (routine == null) { co.done = true; return co; }
			co.stack.Push(routine);
			Step(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}
		static void Step (Coroutine co) {
			while (!co.done) {
				if (co.stack.Count == 0) { co.done = true; return; }
				IEnumerator e = co.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { LogException(ex); co.done = true; return; }
				if (!more) { co.stack.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.wait = y;
				co.frame = frameCount;
				if (y is WaitForSeconds) co.until = (float)(time + ((WaitForSeconds)y).seconds);
				return;
			}
		}
		static bool Ready (Coroutine co) {
			object w = co.wait;
			if (w is WaitForFixedUpdate) return false;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WWW) return ((WWW)w).WaitDone();
			if (w is WaitForSeconds) return frameCount > co.frame && time >= co.until - 1e-6;
			// WaitForEndOfFrame falls through to here, so it resumes on the next frame, where
			// Unity resumes it at the end of the same frame.
			return frameCount > co.frame;
		}
		internal static void StopCoroutines (MonoBehaviour owner) {
			foreach (Coroutine co in coroutines) if (co.owner == (object)owner) co.done = true;
		}
		static void RunCoroutines (bool fixedStep) {
			foreach (Coroutine co in coroutines.ToList()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				if (fixedStep ? co.wait is WaitForFixedUpdate : Ready(co)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}
		internal static void AddInvoke (MonoBehaviour owner, string method, float t, float rate) {
			invokes.Add(new InvokeEntry { owner = owner, method = method, at = time + t, rate = rate });
		}
		internal static void CancelInvoke (MonoBehaviour owner, string method) {
			invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}
		internal static bool IsInvoking (MonoBehaviour owner, string method) {
			return invokes.Exists(i => i.owner == (object)owner && i.method == method);
		}
		static void RunInvokes () {
			foreach (InvokeEntry i in invokes.ToList()) {
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (time < i.at - 1e-6 || !invokes.Contains(i)) continue;
				if (i.rate < 0) invokes.Remove(i); else i.at += i.rate;
				Call(i.owner, i.method);
			}
		}

		// ---------------------------------------------------------------- frames

		internal static void LoadLevel (string name) { levelToLoad = name; }

		static void ForEachBehaviour (string method) {
			foreach (Component c in components.ToList()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.destroyed || !b.started || !b.enabled || !b.go.activeInHierarchy) continue;
				if (Method(b.GetType(), method) != null) Call(b, method);
			}
		}

		/// <summary>Runs one frame of 0.02 s.</summary>
		public static void Frame () {
			frameCount++;
			realtime += FrameTime;
			deltaTime = FrameTime * timeScale;
			time += deltaTime;
			foreach (Component c in components.Where(c => c is MonoBehaviour && c.awoken && !c.started).OrderBy(c => c.go.id).ToList()) {
				MonoBehaviour b = (MonoBehaviour)c;
				if (b.destroyed || !b.enabled || !b.go.activeInHierarchy) continue;
				b.started = true;
				object r = Call(b, "Start");
				if (r is IEnumerator) StartCoroutine(b, (IEnumerator)r);
			}
			while (fixedTime + FrameTime <= time + 1e-6) {
				fixedTime += FrameTime;
				inFixed = true;
				deltaTime = FrameTime;
				ForEachBehaviour("FixedUpdate");
				Physics.Step(FrameTime, components.ToList());
				RunCoroutines(true);
				inFixed = false;
			}
			deltaTime = FrameTime * timeScale;
			foreach (var d in destroyQueue.ToList()) if (d.Value >= 0 && time >= d.Value) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			// Coroutines waiting on yield null or WaitForSeconds resume here, before Update,
			// whereas Unity resumes them after Update.
			RunCoroutines(false);
			RunInvokes();
			ForEachBehaviour("Update");
			foreach (Component c in components.ToList()) if (c is Animation && !c.destroyed && c.go.activeInHierarchy) ((Animation)c).Tick(deltaTime);
			ForEachBehaviour("LateUpdate");
			// This runs once a frame, while Unity can call OnGUI several times a frame, once for
			// each GUI event.
			ForEachBehaviour("OnGUI");
			foreach (var d in destroyQueue.ToList()) if (d.Value < 0) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			if (levelToLoad != null) DoLoadLevel();
			objects.RemoveAll(g => g.destroyed);
			components.RemoveAll(c => c.destroyed);
		}

		static void DoLoadLevel () {
			string name = levelToLoad;
			levelToLoad = null;
			Action setup;
			if (!levels.TryGetValue(name, out setup)) { Debug.LogError("Level '" + name + "' is not registered"); return; }
			foreach (GameObject g in objects.ToList()) if (g.tr.parentT == null && !g.keep && !g.destroyed) DestroyNow(g);
			coroutines.RemoveAll(c => c.owner.destroyed);
			invokes.RemoveAll(i => i.owner.destroyed);
			destroyQueue.RemoveAll(d => d.Key.destroyed);
			levelStart = time;
			loadedLevelName = name;
			loadedLevel = LevelIndex(name);
			setup();
			foreach (Component c in components.ToList())
				if (c is MonoBehaviour && c.awoken && !c.destroyed) Call(c, "OnLevelWasLoaded", loadedLevel);
		}

		/// <summary>Loads the first level now, as the player does at launch.</summary>
		public static void Start (string level) {
			levelToLoad = level;
			DoLoadLevel();
		}

		internal static void Quit () {
			if (quit) return;
			quit = true;
			foreach (Component c in components.ToList()) if (c is MonoBehaviour && c.awoken && !c.destroyed) Call(c, "OnApplicationQuit");
		}
		public static bool HasQuit { get { return quit; } }

		/// <summary>Runs the frames of the given seconds, stopping early on Application.Quit.</summary>
		public static void Wait (float seconds) {
			int n = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < n && !quit; i++) Frame();
		}

		// ---------------------------------------------------------------- console

		/// <summary>Reads one command a line and runs it; ends at the end of input or on Application.Quit.</summary>
		public static void Run (TextReader input) {
			string line;
			while (!quit && (line = input.ReadLine()) != null) Execute(line);
		}

		public static void Execute (string line) {
			string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#")) return;
			Action<string[]> cmd;
			try {
				if (commands.TryGetValue(a[0], out cmd)) cmd(a);
				else if (!BuiltIn(a)) Console.WriteLine("Unknown command: " + line);
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
				Console.WriteLine("Bad command: " + line);
			}
		}

		static Vector2 Point (string[] a, int at) {
			return a.Length > at + 1 ? new Vector2(float.Parse(a[at]), float.Parse(a[at + 1])) : new Vector2(Screen.width / 2, Screen.height / 2);
		}
		static void Touching (TouchPhase phase, Vector2 p, Vector2 delta) {
			touches = new[] { new Touch { fingerId = 0, phase = phase, position = p, deltaPosition = delta } };
			Frame();
			touches = new Touch[0];
			keysDown.Clear();
		}

		static bool BuiltIn (string[] a) {
			switch (a[0]) {
				case "wait": Wait(float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture)); return true;
				case "send":
					bool any = false;
					foreach (GameObject g in Objects()) if (g.activeInHierarchy && !g.destroyed) any |= Send(g, a[1], null);
					if (!any) Console.WriteLine("No receiver for " + a[1]);
					return true;
				case "tap":
					Vector2 p = Point(a, 1);
					Touching(TouchPhase.Began, p, Vector2.zero);
					Touching(TouchPhase.Ended, p, Vector2.zero);
					return true;
				case "hold": Touching(TouchPhase.Stationary, Point(a, 1), Vector2.zero); return true;
				case "swipe":
					Vector2 s = Point(a, 2);
					Vector2 d = a[1] == "up" ? new Vector2(0, 20) : a[1] == "down" ? new Vector2(0, -20) : a[1] == "left" ? new Vector2(-20, 0) : a[1] == "right" ? new Vector2(20, 0) : throw new FormatException();
					Touching(TouchPhase.Began, s, Vector2.zero);
					Touching(TouchPhase.Moved, s + d, d);
					Touching(TouchPhase.Ended, s + d, Vector2.zero);
					return true;
				case "tilt": acceleration = new Vector3(float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture), 0, -1); return true;
				case "key":
					if (a[1] != "escape") throw new FormatException();
					keysDown.Add(KeyCode.Escape);
					Frame();
					keysDown.Clear();
					return true;
			}
			return false;
		}
	}
}
