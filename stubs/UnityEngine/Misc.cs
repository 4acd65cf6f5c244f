// Stand-in for the rest of the Unity engine that the scripts call: time, input, application, prefs,
// resources, WWW, plain holders (renderers, materials, meshes, camera, audio, particles, GUI), legacy
// animation, legacy networking with one local peer, and the Android bridge.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {

	public static class Time {
		public static float time { get { return (float)Host.time; } }
		public static float deltaTime { get { return Host.deltaTime; } }
		public static float timeSinceLevelLoad { get { return (float)(Host.time - Host.levelStart); } }
		public static float realtimeSinceStartup { get { return (float)Host.realtime; } }
		public static float timeScale { get { return Host.timeScale; } set { Host.timeScale = value; } }
	}

	public static class Debug {
		public static void Log (object message) { Console.WriteLine(message); }
		public static void LogWarning (object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError (object message) { Console.WriteLine("Error: " + message); }
		public static void DrawRay (Vector3 start, Vector3 dir, Color color) { }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None, Escape }
	public struct Touch {
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public static class Input {
		public static Touch[] touches { get { return Host.touches; } }
		public static Vector3 acceleration { get { return Host.acceleration; } }
		public static bool GetKeyDown (KeyCode key) { return Host.keysDown.Contains(key); }
		public static bool anyKey { get { return Host.touches.Length > 0 || Host.keysDown.Count > 0; } }
		public static bool anyKeyDown { get { return Host.touches.Any(t => t.phase == TouchPhase.Began) || Host.keysDown.Count > 0; } }
	}

	public static class Screen {
		/// <summary>
		/// Unity reports the real screen or window size, but this stub always reports 1024 by 768.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static bool lockCursor { get; set; }
	}

	public static class SystemInfo {
		public static string deviceModel { get { return "Stand-in host"; } }
	}

	public static class QualitySettings {
		public static void SetQualityLevel (int index, bool applyExpensiveChanges) { }
	}

	public static class StaticBatchingUtility {
		public static void Combine (GameObject root) { }
	}

	public static class Application {
		public static string persistentDataPath {
			get {
				string p = Path.GetFullPath(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "PersistentData");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string loadedLevelName { get { return Host.loadedLevelName; } }
		public static int loadedLevel { get { return Host.loadedLevel; } }
		public static int levelCount { get { return Host.LevelCount; } }
		public static void LoadLevel (string name) { Host.LoadLevel(name); }
		/// <summary>This host cannot check the build's integrity.</summary>
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return false; } }
		public static void Quit () { Host.Quit(); }
	}

	/// <summary>Keeps its values in a file in the persistent folder.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string file;
		static Dictionary<string, string> Values () {
			string f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
			if (values == null || f != file) {
				file = f;
				values = new Dictionary<string, string>();
				if (File.Exists(f))
					foreach (string line in File.ReadAllLines(f)) {
						int i = line.IndexOf('=');
						if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
					}
			}
			return values;
		}
		internal static void Unload () { values = null; }
		static void Set (string key, string value) {
			Values()[key] = value;
			// Unity keeps changes in memory until PlayerPrefs.Save or quit, but this stub rewrites
			// the whole file on every set.
			File.WriteAllLines(file, values.Select(kv => kv.Key + "=" + kv.Value));
		}
		public static int GetInt (string key, int def = 0) { string v; return Values().TryGetValue(key, out v) ? int.Parse(v, CultureInfo.InvariantCulture) : def; }
		public static float GetFloat (string key, float def = 0) { string v; return Values().TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : def; }
		public static void SetInt (string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
	}

	public static class Resources {
		public static Object Load (string path) { return Host.Load(path, typeof(Object)); }
		public static Object Load (string path, Type type) { return Host.Load(path, type); }
		public static T Load<T> (string path) where T : Object { return (T)Host.Load(path, typeof(T)); }
		public static void UnloadUnusedAssets () { }
	}

	/// <summary>Fetches with HttpClient (which honours http_proxy) or reads a file:// path.</summary>
	public sealed class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task<byte[]> task;
		public WWW (string url) {
			task = url.StartsWith("file://") ? Task.Run(() => File.ReadAllBytes(url.Substring(7))) : client.GetByteArrayAsync(url);
		}
		internal bool WaitDone () {
			try { task.Wait(TimeSpan.FromSeconds(30)); } catch (AggregateException) { }
			return true;
		}
		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { WaitDone(); return task.IsFaulted ? task.Exception.InnerException.Message : null; } }
		public byte[] bytes { get { WaitDone(); return task.Status == TaskStatus.RanToCompletion ? task.Result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public void Dispose () { }
	}

	// ---------------------------------------------------------------- plain holders

	public class Texture : Object {
		public int width = 1, height = 1;
	}
	public class Texture2D : Texture { }

	public class Material : Object {
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		public Texture mainTexture;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public void SetColor (string name, Color c) { colors[name] = c; }
		public Color GetColor (string name) { Color c; return colors.TryGetValue(name, out c) ? c : Color.white; }
		public void SetTextureOffset (string name, Vector2 v) { offsets[name] = v; }
		public Vector2 GetTextureOffset (string name) { Vector2 v; return offsets.TryGetValue(name, out v) ? v : Vector2.zero; }
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		public void RecalculateBounds () {
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 lo = vertices[0], hi = vertices[0];
			foreach (Vector3 v in vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		/// <summary>Visible while enabled on an active object: nothing is drawn here.</summary>
		public bool isVisible { get { return enabled && go.activeInHierarchy; } }
		public Material material {
			get { return sharedMaterial ?? (sharedMaterial = new Material()); }
			set { sharedMaterial = value; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh = new Mesh();
	}
	public class LineRenderer : Renderer { }

	public class Camera : Behaviour {
		public float depth, fieldOfView = 60f;
		public static Camera main {
			get {
				foreach (GameObject g in Host.Objects())
					if (g.activeInHierarchy && g.tag == "MainCamera") {
						Camera c = (Camera)g.Strict(typeof(Camera));
						if (c != null && c.enabled) return c;
					}
				return null;
			}
		}
		public Matrix4x4 worldToCameraMatrix {
			get {
				Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(transform.rotation), Vector3.one);
				Vector3 t = -(m.MultiplyVector(transform.position));
				m.m03 = t.x; m.m13 = t.y; m.m23 = t.z;
				m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
				return m;
			}
		}
	}
	public class AudioListener : Behaviour { }
	public class GUILayer : Behaviour { }

	public class AudioClip : Object {
		public float length;
	}
	public static class AudioSettings {
		public static double dspTime { get { return Host.realtime; } }
	}
	/// <summary>Plays from Play until Stop (a clip that is not looped ends after its length); no sound.</summary>
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute;
		double playedAt = -1;
		public bool isPlaying {
			get { return playedAt >= 0 && (loop || clip == null || clip.length <= 0 || Host.realtime < playedAt + clip.length); }
		}
		public void Play () { playedAt = Host.realtime; }
		public void PlayScheduled (double at) { playedAt = at; }
		public void Stop () { playedAt = -1; }
		public void PlayOneShot (AudioClip c, float volumeScale) { }
	}

	public class ParticleSystem : Component {
		public Color startColor;
		public float emissionRate;
		public bool isPlaying;
		public void Play () { isPlaying = true; }
		public void Stop () { isPlaying = false; }
	}
	public class ParticleEmitter : Component {
		public Vector3 localVelocity;
	}

	public static class GUI {
		public static Color color = Color.white;
		public static int depth;
		public static void DrawTexture (Rect position, Texture image) { }
	}
	public static class Gizmos {
		public static Color color;
		public static void DrawCube (Vector3 center, Vector3 size) { }
	}
	public static class Graphics {
		public static void DrawMesh (Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
	}

	// ---------------------------------------------------------------- legacy animation

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend, Additive }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public sealed class AnimationEvent {
		public float time;
		public string functionName;
	}
	public class AnimationClip : Object {
		public float length = 1f;
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
		public void AddEvent (AnimationEvent e) { events.Add(e); }
	}
	public sealed class AnimationState {
		internal Animation owner;
		internal bool playing;
		public string name;
		public AnimationClip clip;
		public float speed = 1f, weight = 1f, time;
		public int layer;
		public bool enabled;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return time / length; } set { time = value * length; } }
	}
	/// <summary>The indexer makes a state on first use; a state plays until its clip's length passes at its speed.</summary>
	public class Animation : Behaviour {
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		[NonSerialized] Dictionary<string, AnimationState> states;

		public AnimationState this[string name] {
			get {
				if (states == null) states = new Dictionary<string, AnimationState>();
				AnimationState s;
				if (!states.TryGetValue(name, out s)) {
					AnimationClip c = clips.FirstOrDefault(x => x != null && x.name == name);
					// Unity's indexer gives null for a name with no clip, but here an empty clip
					// of length 1 with no events is made under that name.
					if (c == null) { c = new AnimationClip(); c.name = name; }
					states[name] = s = new AnimationState { owner = this, name = name, clip = c };
				}
				return s;
			}
		}
		public bool isPlaying { get { return states != null && states.Values.Any(s => s.playing); } }
		public bool IsPlaying (string name) { return states != null && states.ContainsKey(name) && states[name].playing; }
		public bool Play () {
			AnimationClip c = clip ?? clips.FirstOrDefault();
			return c != null && Play(c.name, PlayMode.StopSameLayer);
		}
		public bool Play (string name) { return Play(name, PlayMode.StopSameLayer); }
		/// <summary>
		/// Unity's Play returns false when no clip has this name, but here a missing name still
		/// gets a state from the indexer and returns true.
		/// </summary>
		public bool Play (string name, PlayMode mode) {
			AnimationState s = this[name];
			StopOthers(s, mode);
			s.time = 0; s.playing = true; s.enabled = true;
			return true;
		}
		public void CrossFade (string name) { CrossFade(name, 0.3f, PlayMode.StopSameLayer); }
		public void CrossFade (string name, float fade) { CrossFade(name, fade, PlayMode.StopSameLayer); }
		/// <summary>
		/// The fade length is ignored: other states stop at once and this one plays at full weight,
		/// unlike Unity, which blends over the fade time.
		/// </summary>
		public void CrossFade (string name, float fade, PlayMode mode) {
			AnimationState s = this[name];
			StopOthers(s, mode);
			if (!s.playing) { s.time = 0; s.playing = true; }
			s.enabled = true;
		}
		/// <summary>
		/// Unity moves the weight toward the target over the fade time; here the weight is set at
		/// once and the fade is ignored.
		/// </summary>
		public void Blend (string name, float target, float fade) {
			AnimationState s = this[name];
			s.weight = target;
			if (target <= 0) s.playing = false;
			else if (!s.playing) { s.time = 0; s.playing = true; }
		}
		public void Stop () { if (states != null) foreach (AnimationState s in states.Values) { s.playing = false; s.time = 0; } }
		public void Stop (string name) { AnimationState s = this[name]; s.playing = false; s.time = 0; }
		void StopOthers (AnimationState keep, PlayMode mode) {
			foreach (AnimationState s in states.Values)
				if (s != keep && (mode == PlayMode.StopAll || s.layer == keep.layer)) s.playing = false;
		}
		internal void Tick (float dt) {
			if (states == null || !enabled) return;
			foreach (AnimationState s in states.Values.ToList()) {
				if (!s.playing) continue;
				float before = s.time;
				s.time += dt * s.speed;
				foreach (AnimationEvent e in s.clip.events.ToList())
					if (e.time > before && e.time <= s.time) go.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
				bool loops = s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever;
				if (!loops && s.time >= s.length) s.playing = false;
			}
		}
	}

	// ---------------------------------------------------------------- legacy networking: one local peer, the server

	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 21 }
	public struct NetworkPlayer {
		internal int index;
		public static bool operator == (NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
		public static bool operator != (NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
		public override bool Equals (object o) { return o is NetworkPlayer && ((NetworkPlayer)o).index == index; }
		public override int GetHashCode () { return index; }
		public override string ToString () { return index.ToString(); }
	}
	public struct NetworkViewID {
		internal int id;
	}
	public struct NetworkMessageInfo {
		public double timestamp;
	}
	public class BitStream {
		public bool isWriting;
		/// <summary>
		/// These calls read and write nothing, so the value passed in stays as it is; Unity
		/// serializes it to or from the stream.
		/// </summary>
		public void Serialize (ref Vector3 v) { }
		public void Serialize (ref Quaternion q) { }
	}
	public static class Network {
		static int viewIds;
		public static NetworkPeerType peerType { get { return NetworkPeerType.Server; } }
		public static bool isServer { get { return true; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
		public static double time { get { return Host.realtime; } }
		public static bool isMessageQueueRunning { get; set; }
		public static void SetSendingEnabled (int group, bool enabled) { }
		public static NetworkViewID AllocateViewID () { return new NetworkViewID { id = ++viewIds }; }
		public static void RemoveRPCs (NetworkPlayer player) { }
		public static void DestroyPlayerObjects (NetworkPlayer player) { }
	}
	/// <summary>Calls the [RPC] method by name on this object when the mode includes the local peer.</summary>
	public class NetworkView : Behaviour {
		public NetworkViewID viewID;
		public int group;
		public void RPC (string name, RPCMode mode, params object[] args) {
			if (mode == RPCMode.Others || mode == RPCMode.OthersBuffered) return;
			foreach (Component c in go.components.ToList())
				if (c is MonoBehaviour && c.GetType().GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null)
					Host.Call(c, name, args);
		}
	}

	// ---------------------------------------------------------------- Android bridge

	public delegate void AndroidJavaRunnable ();
	/// <summary>The Java side of a class, played by the stand-in registered for its name.</summary>
	public interface IJavaObject {
		object Call (string method, object[] args);
	}
	public class AndroidJavaException : Exception {
		public AndroidJavaException (string message) : base(message) { }
	}
	public class AndroidJavaObject : IDisposable {
		static readonly Dictionary<string, Func<object[], IJavaObject>> classes = new Dictionary<string, Func<object[], IJavaObject>>();
		/// <summary>Registers the stand-in that plays a Java class.</summary>
		public static void RegisterJavaClass (string className, Func<object[], IJavaObject> make) { classes[className] = make; }
		readonly IJavaObject java;
		internal AndroidJavaObject () { }
		public AndroidJavaObject (string className, params object[] args) {
			Func<object[], IJavaObject> make;
			if (!classes.TryGetValue(className, out make)) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			java = make(args);
		}
		/// <summary>
		/// The activity placeholder from GetStatic has no Java side, so Call does nothing on it and
		/// Call&lt;T&gt; gives default(T); Unity would invoke the Java method.
		/// </summary>
		public void Call (string method, params object[] args) { if (java != null) java.Call(method, args); }
		public T Call<T> (string method, params object[] args) { return java != null ? (T)java.Call(method, args) : default(T); }
		public void Dispose () { }
	}
	public class AndroidJavaClass : AndroidJavaObject {
		readonly string className;
		public AndroidJavaClass (string className) { this.className = className; }
		/// <summary>UnityPlayer.currentActivity is an activity placeholder; other statics are not here.</summary>
		public T GetStatic<T> (string field) {
			if (className == "com.unity3d.player.UnityPlayer" && field == "currentActivity") return (T)(object)new AndroidJavaObject();
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + className + "." + field);
		}
	}
}
