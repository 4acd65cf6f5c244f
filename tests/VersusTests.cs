/*
 * Covers the start of place1 through the splash and countdown, the versus mode with three NPC
 * racers replaying recorded runs, its ranking, high-score and offer screens, the recorder that
 * writes a finish run into the Tracks folder, and the music controller. The tests start the game
 * through GameTest's Launch or StartRun and read state from the NGUI tree under the NGUIroot tag,
 * HUD.hud, Base and PlayerPrefs. Relaunch checks that saved values survive a restart.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class VersusTests : GameTest {
	/// <summary>
	/// Returns the Transform itself, or null when the path is missing.
	/// </summary>
	static Transform UI (string path) { return GameObject.FindWithTag("NGUIroot").transform.Find(path); }

	[Fact]
	public void LevelStartsThroughTheSplashAndTheCountdown () {
		Launch();
		Run("send StartLocation1");
		Assert.True(WaitFor(() => Application.loadedLevelName == "place1", 6));
		Assert.True(WaitFor(() => GameObject.Find("OldCamera") == null, 8));
		UILabel counter = UI("HUD/COUNTER").GetComponent<UILabel>();
		// The countdown starts at 4 while the rider is held.
		Assert.True(WaitFor(() => counter.gameObject.activeSelf && counter.text == "4", 2));
		Assert.False(Mover.enabled);

		// The snowfall goes ahead of a moving camera along its view, however it is turned.
		Transform cam = Camera.main.transform;
		// The camera is turned to 30, 60 degrees and moved forward. One frame later the SnowFall
		// object lies along its view within a dot product of 0.999, about 2.6 degrees.
		cam.rotation = Quaternion.Euler(30, 60, 0);
		cam.position += cam.forward;
		Run("wait 0.02");
		Assert.True(Vector3.Dot(cam.forward, (GameObject.Find("/SnowFall").transform.position - cam.position).normalized) > 0.999f);
		Assert.True(WaitFor(() => counter.text == "GO" || !counter.gameObject.activeSelf, 5));
		Assert.True(WaitFor(() => Mover.enabled && Mover.info.velocity > 30, 2));
		// Starting the run gives one attempt.
		Assert.Equal(1, Base.loadInfo.attempts);

		// The network countdown's last values, 0 and -1, leave GO on the counter.
		NetworkView net = GameObject.Find("Course").networkView;
		// ChangeStartTimer is sent to all as the network countdown would send it, ending with 0
		// and -1.
		foreach (int second in new[] { 1, 0, -1 }) net.RPC("ChangeStartTimer", RPCMode.All, second);
		Assert.Equal("GO", counter.text);
	}

	[Fact]
	public void FirstTimePlayerIsSentToTheTutorial () {
		Launch();
		Run("send StartVersusMode", "wait 6");
		// A fresh profile starting versus mode is sent to the tutorial instead.
		Assert.Equal("tutorial", Application.loadedLevelName);
		Assert.Equal(Base.GameType.Tutorial, Base.loadInfo.gameType);
	}

	[Fact]
	public void RacersReplayTheirRunsAndTheFinishRanksEveryone () {
		Launch();
		// One finished level takes the player past the tutorial into versus mode.
		Base.profile.totalLevelFinished = 1;
		Run("send StartVersusMode");
		GameObject[] racers = null;
		// The lambda stores each lookup in racers, so the array used below is the one that passed:
		// three NPCs, each with a start point assigned.
		Assert.True(WaitFor(() => (racers = GameObject.FindGameObjectsWithTag("NPC")).Length == 3 && racers.All(r => r.GetComponent<NPCtracker>().numPoint >= 0), 30));
		foreach (GameObject r in racers)
			Assert.Equal(GameObject.Find("Course").transform.Find("BeginPoint/NPC" + r.GetComponent<NPCtracker>().numPoint).position, r.transform.position);
		Assert.True(WaitFor(() => Mover.enabled, 10), "the rider never started");
		Assert.Equal(Base.GameType.MultAsync, Base.loadInfo.gameType);
		float start = racers[0].transform.position.z;
		Run("wait 5");
		foreach (GameObject r in racers) {
			// Five seconds later each racer is more than 100 ahead in z of where racer 0 started,
			// and racers 0 and 2 are not level.
			Assert.True(r.transform.position.z > start + 100, "a racer did not ride its recorded run");
			Assert.False(string.IsNullOrEmpty(r.GetComponent<NPCtracker>().NPCname));
		}
		Assert.NotEqual(racers[0].transform.position.z, racers[2].transform.position.z);

		Transform results = UI("ResultsScreen2");
		Assert.True(WaitFor(() => results.gameObject.activeSelf, 90), "the finish was not reached");
		// Substring(5) of "place1" is "1", giving the gate name Finish_gate_lv1(Clone).
		Assert.NotNull(GameObject.Find("Finish_gate_lv" + Application.loadedLevelName.Substring(5) + "(Clone)"));
		string[] places = Enumerable.Range(1, 4).Select(i => results.Find("Background/Place_" + i).GetComponent<UILabel>().text).ToArray();
		Assert.Contains("Me", places);
		// me is zero-based, so the player's place is me + 1 and its score row is Score_(me + 1).
		int me = System.Array.IndexOf(places, "Me");
		int points = HUD.hud.RankPointsByPlace(me + 1);
		Assert.Equal(points.ToString(), results.Find("Background/LabelRankPointsVal").GetComponent<UILabel>().text);
		Assert.Equal(points, Base.profile.rankBank);
		int score = int.Parse(results.Find("Background/Score_" + (me + 1)).GetComponent<UILabel>().text);
		// Row 1 shows the winner's score as GetScoreByPlace estimates it from the player's place
		// and score.
		Assert.Equal(HUD.hud.GetScoreByPlace(0, me, score).ToString(), results.Find("Background/Score_1").GetComponent<UILabel>().text);
		Assert.Equal(Base.GetRank().ToString(), results.Find("Background/rank_left/Label").GetComponent<UILabel>().text);

		// The next single run is an endless one, neither a finish run nor a recorded one.
		Run("click ResultsScreen2/Background/BtnMainMenu", "wait 2", "send StartLocation1");
		// Starting StartLocation1 from the main menu clears both the finish and the track-saving
		// flags.
		Assert.False(Base.loadInfo.finish || Base.loadInfo.saveTrack);
		Relaunch();
		// The rank points won are saved and come back after a relaunch.
		Assert.Equal(points, Base.profile.rankBank);
	}

	/// <summary>A race that ends in falls goes through the checks: a new best score first, the offer on a later turn.</summary>
	[Fact]
	public void RaceEndedByFallsShowsTheHighScoreThenTheOfferOnItsTurn () {
		// totalLevelFinished 1 keeps the run from going to the tutorial.
		StartRun("StartVersusMode", () => Base.profile.totalLevelFinished = 1);
		Run("tilt 0.3", "wait 2", "tilt 0", "wait 5", "tilt 0.3", "wait 2", "tilt 0");
		Assert.True(WaitFor(() => UI("HighScoreScreen").gameObject.activeSelf, 8), "no high-score screen");
		Assert.Equal(Base.profile.bestScore.ToString(), UI("HighScoreScreen/Background/LabelScoreVal").GetComponent<UILabel>().text);
		Assert.True(Base.profile.bestScore > 0);
		Run("click HighScoreScreen/Background/BtnNext");
		Assert.True(UI("ResultsScreen2").gameObject.activeSelf);

		Run("click ResultsScreen2/Background/BtnMainMenu", "wait 2");
		// By this point exactly one banner has been counted as loaded.
		Assert.Equal(1, Base.qtyBannerLoaded);
		Relaunch();
		Run("send StartVersusMode");
		Assert.True(WaitFor(() => Rider && Mover.enabled, 30));
		Run("tilt 0.3", "wait 2", "tilt 0", "wait 5", "tilt 0.3", "wait 2", "tilt 0");
		Assert.True(WaitFor(() => UI("OfferGoPro/Background").gameObject.activeSelf, 8), "no offer");
		// Showing the offer sets the GoPro pref to 1.
		Assert.Equal(1, PlayerPrefs.GetInt("GoPro", 0));
		Run("click OfferGoPro/Background/BtnSkip");
		Assert.True(UI("ResultsScreen2").gameObject.activeSelf);

		// On its next turn, a player who no longer takes the offer gets the results.
		Run("click ResultsScreen2/Background/BtnMainMenu", "wait 2");
		// These values are set directly: the banner count is 1 again, the GoPro pref is 2 and the
		// profile is not male, and with them no offer must appear.
		Base.qtyBannerLoaded = 1;
		PlayerPrefs.SetInt("GoPro", 2);
		Base.profile.male = false;
		Run("send StartVersusMode");
		Assert.True(WaitFor(() => Rider && Mover.enabled, 30));
		Run("tilt 0.3", "wait 2", "tilt 0", "wait 5", "tilt 0.3", "wait 2", "tilt 0");
		Assert.True(WaitFor(() => UI("ResultsScreen2").gameObject.activeSelf, 8), "no results");
		Assert.False(UI("OfferGoPro/Background").gameObject.activeSelf);
	}

	/// <summary>Rank points by place and rank, and the other rows' scores estimated from the player's.</summary>
	[Fact]
	public void RankPointsAndScoresByPlace () {
		StartRun();
		HUD hud = HUD.hud;
		Base.profile.rankBank = 0;
		// Places 1 to 4 give 30, 20, 10 and 0 with an empty bank, and each of the higher banks
		// tried (1100, then 3000) takes a further 10 from every place.
		Assert.Equal(new[] { 30, 20, 10, 0 }, Enumerable.Range(1, 4).Select(hud.RankPointsByPlace));
		Base.profile.rankBank = 1100;
		Assert.Equal(new[] { 20, 10, 0, -10 }, Enumerable.Range(1, 4).Select(hud.RankPointsByPlace));
		Base.profile.rankBank = 3000;
		Assert.Equal(new[] { 10, 0, -10, -20 }, Enumerable.Range(1, 4).Select(hud.RankPointsByPlace));
		// The estimates for a player with 1000 points: place index 0 from player row 1 gives 1315,
		// row 1 keeps 1000, index 3 from row 0 gives 463, and index 0 from row 3 gives 1715.
		Assert.Equal(1315, hud.GetScoreByPlace(0, 1, 1000));
		Assert.Equal(1000, hud.GetScoreByPlace(1, 1, 1000));
		Assert.Equal(463, hud.GetScoreByPlace(3, 0, 1000));
		Assert.Equal(1715, hud.GetScoreByPlace(0, 3, 1000));
	}

	/// <summary>A SingleFinish run records the rider with the game's recorder; the file reads back as NPCtracker reads it.</summary>
	[Fact]
	public void RecordedRunIsWrittenAndReadsBack () {
		Launch();
		Base.loadInfo.gameType = Base.GameType.SingleFinish;
		Camera.main.GetComponent<Main_menu>().LoadLocation("place1");
		// Waits up to 100 s for the run to leave exactly one file in the Tracks folder.
		Assert.True(WaitFor(() => Directory.Exists(Path.Combine(dir, "Tracks")) && Directory.GetFiles(Path.Combine(dir, "Tracks")).Length == 1, 100));
		string file = Directory.GetFiles(Path.Combine(dir, "Tracks")).Single();
		Assert.StartsWith("100-", Path.GetFileName(file));
		NPCtracker.Header run;
		using (FileStream s = File.OpenRead(file)) run = (NPCtracker.Header)new BinaryFormatter().Deserialize(s);
		Assert.Equal(Base.profile.name, run.ownerName);
		// The recorded samples end at the first entry with a null pos. There are more than 100 of
		// them, and the last lies more than 1000 ahead of the first in z.
		int last = System.Array.FindIndex(run.traffic, m => m.pos == null);
		Assert.True(last > 100);
		Assert.True(run.traffic[last - 1].pos[2] > run.traffic[0].pos[2] + 1000);
		// The entry after that end holds -1 as its first coordinate.
		Assert.Equal(-1f, run.traffic[last + 1].pos[0]);
	}

	[Fact]
	public void MusicPlaysTrackAfterTrackAndStopsWithSoundOffOrFocusLoss () {
		Launch();
		Run("wait 1");
		MusicController music = Base.music;
		// Counts the audio sources playing at the moment it is called.
		System.Func<int> playing = () => music.audioSources.Count(a => a.isPlaying);
		Assert.Equal(1, playing());
		AudioClip first = music.audioSources.First(a => a.isPlaying).clip;
		Run("wait 4");
		// Four seconds later both sources play different clips, one of them the first track.
		Assert.True(music.audioSources.All(a => a.isPlaying && a.clip != null));
		Assert.NotEqual(music.audioSources[0].clip, music.audioSources[1].clip);
		Assert.Contains(first, music.audioSources.Select(a => a.clip));

		// Losing focus stops all music and regaining it resumes one source. Turning sound off
		// stops it and saves allSound as 0.
		music.gameObject.SendMessage("OnApplicationFocus", false);
		Assert.Equal(0, playing());
		music.gameObject.SendMessage("OnApplicationFocus", true);
		Assert.Equal(1, playing());
		Run("send OnSoundChanged", "wait 3");
		Assert.Equal(0, playing());
		Assert.Equal(0, PlayerPrefs.GetInt("allSound", 1));
	}
}
