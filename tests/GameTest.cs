using System;
using System.IO;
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
		Main_menu.offerNotShowedYet = true;
		Base.qtyBannerLoaded = 0;
		BillingStore.AcceptPurchasesInTest(false);
		Console.SetOut(log);
	}

	public void Dispose () {
		Console.SetOut(stdout);
		Host.Reset();
		Directory.Delete(dir, true);
	}

	protected string Log { get { return log.ToString(); } }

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

	/// <summary>What the console's `show` prints.</summary>
	protected string Show () {
		int from = log.GetStringBuilder().Length;
		Run("show");
		return log.ToString().Substring(from);
	}
}
