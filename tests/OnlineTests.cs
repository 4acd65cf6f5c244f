using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The online parts, played as a player runs the game: the Game program in its own process, reaching the
/// track server stand-in (or a test's own server) through http_proxy.
/// </summary>
public class OnlineTests : IDisposable {
	readonly string dir = Path.Combine(Path.GetTempPath(), "online-test-" + Guid.NewGuid().ToString("N"));
	Process server;

	public OnlineTests () { Directory.CreateDirectory(Path.Combine(dir, "profile")); }

	public void Dispose () {
		if (server != null && !server.HasExited) server.Kill();
		Directory.Delete(dir, true);
	}

	/// <summary>The build output of another project of the solution, beside this one's.</summary>
	static string Built (string project, string dll) {
		string bin = AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine(project, "bin"));
		return Path.Combine(bin, dll);
	}

	static int FreePort () {
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>Starts the track server stand-in on a folder of track folders; returns the proxy address.</summary>
	string StartServer (params string[] tracks) {
		string folder = Path.Combine(dir, "server");
		foreach (string t in tracks) {
			Directory.CreateDirectory(Path.Combine(folder, Path.GetDirectoryName(t)));
			File.WriteAllText(Path.Combine(folder, t), "track " + t);
		}
		Directory.CreateDirectory(folder);
		int port = FreePort();
		server = Process.Start(new ProcessStartInfo("dotnet", Built("stubs/TracksServer", "TracksServer.dll") + " " + port + " " + folder) {
			RedirectStandardOutput = true, UseShellExecute = false
		});
		Assert.Contains("listening", server.StandardOutput.ReadLine());
		return "http://127.0.0.1:" + port;
	}

	/// <summary>Starts the game, types the commands, and returns what it printed.</summary>
	string Play (string proxy, params string[] commands) {
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", Built("Game", "Game.dll")) {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		psi.Environment["PERSISTENT_DATA_PATH"] = Path.Combine(dir, "profile");
		psi.Environment.Remove("http_proxy");
		psi.Environment.Remove("HTTP_PROXY");
		if (proxy != null) psi.Environment["http_proxy"] = proxy;
		using (Process game = Process.Start(psi)) {
			Task<string> output = game.StandardOutput.ReadToEndAsync();
			foreach (string c in commands) game.StandardInput.WriteLine(c);
			game.StandardInput.Close();
			Assert.True(game.WaitForExit(120000), "the game did not end");
			return output.Result;
		}
	}

	[Fact]
	public void StartDownloadsOneTrackIntoAFolderWithTheFewest () {
		string[] tracks = new string[30];
		for (int i = 0; i < 30; i++) tracks[i] = (100 + i / 15 * 100 + i % 15 / 3 * 10 + i % 3) + "/t" + i + ".txt";
		string proxy = StartServer(tracks);
		string log = Play(proxy, "wait 8");
		string file = Assert.Single(Directory.GetFiles(Path.Combine(dir, "profile"), "*.txt", SearchOption.AllDirectories));
		Assert.Contains("Track file saved to: " + file, log);
		Assert.True(File.Exists(Path.Combine(dir, "server", Path.GetFileName(Path.GetDirectoryName(file)), Path.GetFileName(file))));

		// The player has every track the server offers: nothing more is saved, and the log says the list is empty.
		foreach (string t in tracks) File.WriteAllText(Path.Combine(dir, "profile", t), "track");
		log = Play(proxy, "wait 8");
		Assert.Contains("Server file list is empty for this directory", log);
		Assert.Equal(30, Directory.GetFiles(Path.Combine(dir, "profile"), "*.txt", SearchOption.AllDirectories).Length);
	}

	[Fact]
	public void WithoutANetworkTheGameRunsOffline () {
		string log = Play(null, "wait 8", "send OnBtnLeaderboards");
		Assert.Contains("No connection to server.", log);
		Assert.Contains("PlayGameServices: sign-in failed", log);
	}

	/// <summary>A track name that would leave the track folder is not written (the folder check in DownloadTrack),
	/// nor is a track whose download fails.</summary>
	[Fact]
	public void ATrackNameOutsideTheTrackFolderOrAFailedDownloadIsRefused () {
		string listed = "../../escape.txt";
		TcpListener fake = GameTest.Serve(request => {
			string body = request.Contains("get_list.php?filter=") ? listed : "";
			return "HTTP/1.1 " + (request.Contains("/files/") ? "404 Not Found" : "200 OK") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
		});
		string proxy = "http://127.0.0.1:" + ((IPEndPoint)fake.LocalEndpoint).Port;
		string log = Play(proxy, "wait 8");
		Assert.Contains("Track file name is outside of the track directory: ../../escape.txt", log);
		Assert.False(File.Exists(Path.Combine(dir, "escape.txt")));
		Assert.DoesNotContain("Track file saved", log);

		listed = "gone.txt";
		log = Play(proxy, "wait 8");
		fake.Stop();
		Assert.Contains("Track file download failed: gone.txt", log);
		Assert.DoesNotContain("Track file saved", log);
		Assert.Empty(Directory.GetFiles(Path.Combine(dir, "profile"), "*.txt", SearchOption.AllDirectories));
	}

	/// <summary>Ads, rewarded video, sign-in, billing and analytics each reach their stand-in, and the game takes the "no" branch.</summary>
	[Fact]
	public void AdsVideoSignInStoreAndAnalyticsAnswerNo () {
		string proxy = StartServer();
		Play(proxy, "wait 6", "send OnBackBtn");
		// Four turns into the trees for two falls: the parts come in a random order, and a turn on the kite or the pipe ends in none.
		string log = Play(proxy, "wait 6", "send OnBtnAchievements", "send StartLocation1", "wait 14",
			"tilt 0.3", "wait 2", "tilt 0", "wait 3", "tilt 0.3", "wait 2", "tilt 0", "wait 3",
			"tilt 0.3", "wait 2", "tilt 0", "wait 3", "tilt 0.3", "wait 2", "tilt 0", "wait 3",
			"click Continue/back/play_film", "wait 5", "click ResultsScreen/Background/BtnMainMenu", "wait 3");
		Assert.Contains("Ads: no ad for the bottom banner", log);
		Assert.Contains("SPlog__ No offers", log);
		Assert.Contains("No active button at Continue/back/play_film", log);
		Assert.Contains("MoneyTap__ OnBannerNoAd", log);
		Assert.Contains("MoneyTap__ OnBannerClose", log);
		Assert.Contains("Main Menu START", log.Substring(log.IndexOf("OnQuitPressed")));
		Assert.Contains("PlayGameServices: sign-in failed", log);
		Assert.Contains("Analytics: Load location {location=place1, game type=SingleInfinite", log);
		Assert.Contains("Analytics: Exit location {finish=1", log);

		// The fifth start without premium lives opens the offer screen; the store refuses the purchase.
		Play(proxy, "wait 1", "send OnBackBtn");
		Play(proxy, "wait 1", "send OnBackBtn");
		log = Play(proxy, "wait 1", "show", "send OnBuyDoubleHeart", "wait 0.1");
		Assert.Contains("checking for offer: totalRun = 5", log);
		Assert.DoesNotContain("screenMain/Rank", log);
		Assert.Contains("Purchase refused", log);
	}
}
