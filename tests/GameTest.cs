using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game in the test's process: a fresh persistent folder, the start's scenes, and the
/// console's commands; what the game logs is kept in <see cref="Log"/>.
/// </summary>
public abstract class GameTest : IDisposable {
	static bool registered;
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter log = new StringWriter();
	readonly TextWriter stdout = Console.Out;

	protected GameTest () {
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
		Host.Reset();
		if (!registered) { Scenes.Register(); registered = true; }
		// The game's static state starts as in a new process.
		Base.loadInfo = new Base.LoadInfo();
		Main_menu.offerNotShowedYet = true;
		Base.qtyBannerLoaded = 0;
		BillingStore.AcceptPurchasesInTest(false);
		UnityEngine.Random.seed = 7;
		Console.SetOut(log);
	}

	public void Dispose () {
		Console.SetOut(stdout);
		Host.Reset();
		Directory.Delete(dir, true);
	}

	protected string Log { get { return log.ToString(); } }

	/// <summary>A server on this machine that answers each request with what <paramref name="answer"/> makes of its first line.</summary>
	public static TcpListener Serve (Func<string, string> answer) {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Task.Run(() => {
			while (true) {
				TcpClient c;
				try { c = listener.AcceptTcpClient(); } catch (SocketException) { return; }
				using (c) using (NetworkStream s = c.GetStream()) {
					byte[] response = Encoding.ASCII.GetBytes(answer(new StreamReader(s).ReadLine() ?? string.Empty));
					s.Write(response, 0, response.Length);
				}
			}
		});
		return listener;
	}

	/// <summary>Starts the game at the menu, as the player does, and waits for the profile to load.</summary>
	protected void Launch () {
		Host.Start("0_start_menu");
		Run("wait 1");
	}

	/// <summary>Leaves the game and starts it again on the same folder.</summary>
	protected void Relaunch () {
		Host.Reset();
		Launch();
	}

	protected void Run (params string[] commands) {
		foreach (string c in commands) Host.Execute(c);
	}

	/// <summary>Runs frames until <paramref name="done"/> holds or the seconds pass; says whether it holds.</summary>
	protected bool WaitFor (Func<bool> done, float seconds) {
		for (float t = 0; t < seconds && !done(); t += Host.FrameTime) Run("wait 0.02");
		return done();
	}

	protected GameObject Rider { get { return GameObject.Find(Base.profile.model); } }
	protected MoveController Mover { get { return Rider.GetComponent<MoveController>(); } }

	/// <summary>Starts a level with a menu button (after setting up the profile) and waits until the rider rides.</summary>
	protected void StartRun (string menuMethod = "StartLocation1", Action profile = null) {
		Launch();
		if (profile != null) profile();
		Run("send " + menuMethod);
		Assert.True(WaitFor(() => Rider && Mover.enabled, 30), "the rider never started");
	}

	/// <summary>The nearest active object of that name ahead of the rider.</summary>
	protected GameObject Ahead (string name) {
		GameObject best = null;
		float z = Rider.transform.position.z;
		foreach (string part in new[] { "StartPart", "Part", "Tutorial" })
			for (int i = 0; i < 7; i++) {
				GameObject root = GameObject.Find(part == "StartPart" ? "StartPart(Clone)" : part + i + "(Clone)");
				if (root != null) best = Nearest(root.transform, name, z, best);
			}
		return best;
	}
	static GameObject Nearest (Transform t, string name, float z, GameObject best) {
		foreach (Transform c in t) {
			if (!c.gameObject.activeSelf) continue;
			float cz = c.position.z;
			if (c.name == name && cz > z + 1 && (best == null || cz < best.transform.position.z)) best = c.gameObject;
			best = Nearest(c, name, z, best);
		}
		return best;
	}

	/// <summary>Puts the rider on the ground a little before the object, in line with it.</summary>
	protected void PlaceRiderBefore (GameObject target, float distance = 4) {
		Vector3 p = target.transform.position;
		Rider.transform.position = new Vector3(p.x, 0.05f, p.z - distance);
	}

	/// <summary>What the console's `show` prints.</summary>
	protected string Show () {
		int from = log.GetStringBuilder().Length;
		Run("show");
		return log.ToString().Substring(from);
	}
}
