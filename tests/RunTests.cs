/*
 * Plays place1 and the tutorial through the GameTest harness. StartRun or Launch loads a level,
 * Run feeds player commands such as tap, tilt, swipe, hold, click and wait, and WaitFor polls a
 * condition up to a time limit. The tests then read live state from Mover, Rider, Base.profile,
 * Base.loadInfo and the NGUI tree under the NGUIroot tag. RideInto, RideThrough and HitTree put
 * the rider just before a named object ahead, so each check meets its object whatever random order
 * the parts come in. The rules tests at the end call PartController and Base directly on fresh
 * objects, without a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays runs on place1 and the tutorial as a player does (tilt, swipe, tap, hold, the HUD's buttons)
/// and checks the course, the riding, the pickups and obstacles, the score, the falls, the pause menu
/// and the bonus charges; then the rules behind them.
/// </summary>
public class RunTests : GameTest {

	// ---------------------------------------------------------------- course

	[Fact]
	public void CourseIsChainedRecyclesLeftPartsAndEndsAtTheFinishGate () {
		Launch();
		// The game type is set before LoadLocation so that place1 loads as a finish run, which the
		// finish-gate check at the end relies on.
		Base.loadInfo.gameType = Base.GameType.SingleFinish;
		Camera.main.GetComponent<Main_menu>().LoadLocation("place1");
		Assert.True(WaitFor(() => Rider && Mover.enabled, 30), "the rider never started");
		AssertChained();

		// Waits until the rider stands on a regular part, not the start part, so the part left
		// behind next has blocks and is recycled.
		Assert.True(WaitFor(() => Mover.hitCurrent.transform && !Mover.hitCurrent.transform.root.CompareTag("StartPart"), 5));
		Transform left = Mover.hitCurrent.transform.root;
		PartController blocks = left.GetComponent<PartController>();
		float z = left.position.z;
		// Leaving the part recycles it: its block index goes from 0 to 1, and it moves ahead by
		// the seven-part chain, so a part at z 0 reappears at 7 * PartLength.
		Assert.True(WaitFor(() => blocks.currentNumIndex == 1, 5), "the part left behind was not recycled");
		Assert.Equal(z + 7 * Scenes.PartLength, left.position.z, 3);
		AssertChained();

		Assert.True(WaitFor(() => GameObject.Find("Finish_gate_lv1(Clone)") != null, 90), "no finish gate");
		// The foremost part by z carries the finish gate exactly on its Out marker.
		Transform end = Parts().OrderBy(p => p.position.z).Last();
		Assert.Equal(end.Find("Out").position, GameObject.Find("Finish_gate_lv1(Clone)").transform.position);
	}

	// ---------------------------------------------------------------- riding

	[Fact]
	public void TapJumpsAndTiltSteers () {
		StartRun();
		Run("tap");
		Assert.True(Mover.info.smallJump);
		// After a second of riding, a tilt of 0.3 held for 0.3 s carries the rider past x 1.
		Run("wait 1", "tilt 0.3", "wait 0.3");
		Assert.True(Rider.transform.position.x > 1, "x " + Rider.transform.position.x);

		// On a board pitched nose down the rider leans back.
		Rider.transform.rotation = Quaternion.Euler(20, 0, 0);
		Run("wait 0.02");
		Assert.True(Rider.animation["add_cor_lean_B"].normalizedTime > 0);
	}

	[Fact]
	public void SwipeSteersWhenTheControlsAreSwipe () {
		// A controls pref of 1 selects swipe, so the tilt that steered in TapJumpsAndTiltSteers
		// leaves x at 0 and only the swipe moves the rider.
		StartRun(profile: () => PlayerPrefs.SetInt("controls", 1));
		Run("wait 1", "tilt 0.3", "wait 0.3");
		Assert.Equal(0f, Rider.transform.position.x, 3);
		Run("swipe right 800 300", "wait 0.3");
		Assert.True(Rider.transform.position.x > 0.2f, "x " + Rider.transform.position.x);
	}

	[Theory]
	[InlineData(0, 750)]
	[InlineData(1, 2500)]
	public void HoldOnASpringboardSpinsForTheScoreOfTheLevel (sbyte level, int points) {
		StartRun(profile: () => Base.profile.spinLevel = level);
		Run("wait 1");
		RideInto("Springboard");
		Run("wait 0.1", "hold");
		Assert.True(Mover.info.trickOn);
		Assert.Equal((uint)points, Mover.score.tricksQty);
	}

	// ---------------------------------------------------------------- pickups and obstacles

	[Fact]
	public void CoinsConesAndSpeedBonusesChangeCoinsAndSpeed () {
		StartRun();
		Run("wait 1");
		// One coin is counted after the first second, and the HUD label shows it.
		Assert.Equal(1u, Mover.score.coinsQty);
		Assert.Equal("1", Label("HUD/val_coins/Label"));
		RideThrough(name => {
			uint coins = Mover.score.coinsQty;
			float speed = Mover.maxSpeed;
			Run("wait 0.3");
			// A cone takes a coin but never goes below zero. Starting from 1 coin, the two cones
			// leave 0, the label checked after the loop. A speed bonus raises maxSpeed by 20 and a
			// slow bonus lowers it by 15.
			if (name == "Cone_1") Assert.Equal(coins == 0 ? 0 : coins - 1, Mover.score.coinsQty);
			else Assert.Equal(speed + (name == "Speed_bonus" ? 20 : -15), Mover.maxSpeed);
		}, "Cone_1", "Cone_1", "Speed_bonus", "Slow_bonus");
		Assert.Equal("0", Label("HUD/val_coins/Label"));
	}

	[Fact]
	public void BallRollsAtTheFirstTouchAndStopsForGoodFourSecondsLater () {
		StartRun();
		Run("wait 1");
		GameObject trigger = Ahead("BallTrigger");
		Rigidbody ball = trigger.transform.parent.rigidbody;
		Vector3 start = ball.transform.position;
		PlaceRiderBefore(trigger);
		// The first touch of the trigger turns the ball's rigidbody non-kinematic, so it rolls.
		Assert.True(WaitFor(() => !ball.isKinematic, 1), "the ball never rolled");
		// The rider stays on the ball's part, short of it, until the ball stops; then touches it again.
		for (int i = 0; i < 10; i++) { PlaceRiderBefore(trigger, 25); Run("wait 0.4"); }
		Assert.True(ball.isKinematic);
		// The ball is put back at its start and touched again, yet stays kinematic: it rolls only
		// once.
		ball.transform.position = start;
		PlaceRiderBefore(trigger);
		Run("wait 0.5");
		Assert.True(ball.isKinematic);
	}

	[Fact]
	public void KitePipeFlagsGatesAndTricksAddUpToTheScoreTimesTheBoard () {
		// With board 1, each pipe, kite, gate and flag counts at twice its base value, as the
		// PipeScore 2500 and ParachuteScore 700 log lines show, while tricksQty already holds
		// plain points.
		StartRun(profile: () => Base.profile.currentBoard = Base.boards[1]);
		Run("wait 1");
		RideThrough(name => {
			MoveController.Score before = Mover.score;
			switch (name) {
				case "Flyer":
					Assert.True(WaitFor(() => Mover.info.parachuteOn, 1), "no kite");
					Run("wait 1");
					// The kite holds the rider between heights 3.98 and 4 for at least three
					// seconds before letting go.
					Assert.InRange(Rider.transform.position.y, 3.98f, 4f);
					Run("wait 2");
					Assert.InRange(Rider.transform.position.y, 3.98f, 4f);
					Assert.True(WaitFor(() => !Mover.info.parachuteOn, 3), "the kite never let go");
					Assert.Contains("ParachuteScore: 700", Log);
					break;
				case "PipeCollision":
					Assert.True(WaitFor(() => Mover.info.railOn, 1), "no pipe");
					Assert.True(WaitFor(() => !Mover.info.railOn, 2), "the pipe never ended");
					Assert.Equal(before.pipesQty + 1, Mover.score.pipesQty);
					Assert.Contains("PipeScore: 2500", Log);
					break;
				case "Flag0":
					Assert.True(WaitFor(() => Mover.score.flagsRightQty > before.flagsRightQty, 1), "flags not passed");
					// Both flags of the pair passed, the HUD attention line reads 2/2; gates below
					// do the same.
					Assert.Contains("HUD/HUD_attention: 2/2", Show());
					break;
				case "Gate0":
					Assert.True(WaitFor(() => Mover.score.gatesRightQty > before.gatesRightQty, 1), "gates not passed");
					Assert.Contains("HUD/HUD_attention: 2/2", Show());
					break;
				case "Springboard":
					Run("wait 0.1", "hold");
					Assert.Equal(before.tricksQty + 750, Mover.score.tricksQty);
					break;
			}
			// Half a second between objects lets this one's effects settle before WaitFree and the
			// next placement.
			Run("wait 0.5");
		}, "Flyer", "PipeCollision", "Flag0", "Gate0", "Springboard");

		// The score is tallied once a second: take the distance of the frame before it changes,
		// at a tally whose frame passes nothing (the parts come in a random order).
		Func<MoveController.Score, ulong> bonus = x => x.tricksQty + x.pipesQty * 1250u * 2 + x.parachuteQty * 350u * 2
			+ x.gatesRightQty * 650u * 2 + x.flagsRightQty * 1000u * 2;
		MoveController.Score s;
		// Samples the score every 0.02 s until the result changes while the bonus stays the same,
		// so the tally came from distance alone.
		do { s = Mover.score; Run("wait 0.02"); } while (Mover.score.result == s.result || bonus(Mover.score) != bonus(s));
		// The tally is ten times the distance of the frame before it plus the bonus: a distance of
		// 123.45 and a bonus of 5400 give 1234 + 5400 = 6634.
		ulong expected = (ulong)(s.moveDistanse * 10) + bonus(s);
		Assert.Equal(expected, Mover.score.result);
		Assert.Equal(expected.ToString("N0"), Label("HUD/val_stars/Label"));
	}

	[Fact]
	public void TutorialHelpersShowTheirTipsAndLeadToTheResults () {
		// The tutorial starts through the StartLocationTutor message, as the "send" commands do.
		StartRun("StartLocationTutor");
		Assert.True(WaitFor(() => Ui("TutTip_Tap").activeSelf, 5), "no tap tip");

		Assert.True(WaitFor(() => Ui("ControlsSelect").activeSelf, 5), "no controls screen");
		// The controls screen stops time at 0 until BtnStart sets it back to 1.
		Assert.Equal(0f, Time.timeScale);
		Run("click ControlsSelect/BtnStart");
		Assert.Equal(1f, Time.timeScale);
		Assert.False(Ui("ControlsSelect").activeSelf);

		// The rider is then held (Mover disabled) and stays so after two seconds, until a tap
		// releases it.
		Assert.True(WaitFor(() => !Mover.enabled, 5), "the camera never stopped the rider");
		Run("wait 2");
		Assert.False(Mover.enabled);
		Run("tap", "wait 0.1");
		Assert.True(Mover.enabled);

		int attempts = Base.loadInfo.attempts;
		// A fall without a trick is counted against attempts, which must drop below their value
		// before it.
		Assert.True(WaitFor(() => Mover.info.fallingOn, 5), "no fall without a trick");
		Assert.True(Base.loadInfo.attempts < attempts);
		Assert.True(WaitFor(() => !Mover.info.fallingOn, 5));

		RideInto("FinishTutorial");
		// The tutorial results offer only the next-tutorial button, with no main menu or restart.
		Assert.True(WaitFor(() => Ui("ResultsScreen").activeSelf, 1), "no results");
		Assert.True(Ui("ResultsScreen/Background/BtnTutNext").activeSelf);
		Assert.False(Ui("ResultsScreen/Background/BtnMainMenu").activeSelf);
		Assert.False(Ui("ResultsScreen/Background/BtnRestart").activeSelf);
	}

	// ---------------------------------------------------------------- falls

	[Fact]
	public void BoardOffTheGroundFallsOnceAndRespawnsOnTheLastPart () {
		StartRun();
		Run("wait 1");
		// Moving the rider 5000 units sideways takes it off the ground, which must cause a fall.
		Rider.transform.position += new Vector3(5000, 0, 0);
		Assert.True(WaitFor(() => Mover.info.fallingOn, 1), "no fall off the ground");
		Run("wait 1");
		// Attempts go from the single one given at the start to 0 and stay there a second later,
		// so the fall is counted once.
		Assert.Equal(0, Base.loadInfo.attempts);
		Assert.True(WaitFor(() => !Mover.info.fallingOn, 3), "no respawn");
		// The respawn lands exactly on a spawn point of a current block.
		Assert.Contains(Rider.transform.position, SpawnPoints());
	}

	[Fact]
	public void TreeFallRespawnsThenContinuesFreeAfterAVideoOrForThePriceShownUntilTheStoreRefuses () {
		// Two gold allow one paid continue at price 1, and then leave too little for the price of
		// 2 that follows.
		StartRun(profile: () => Base.profile.gold = 2);
		Assert.True(Ui("HUD/heart_0").activeSelf);
		Assert.False(Ui("HUD/heart_1").activeSelf);
		// The first tree fall spends the only heart instead of opening Continue, and the rider
		// respawns at x 0.
		HitTree();
		Assert.Equal(0, Base.loadInfo.attempts);
		Assert.False(Ui("HUD/heart_0").activeSelf);
		Assert.True(WaitFor(() => !Mover.info.fallingOn, 3), "no respawn");
		Assert.Equal(0f, Rider.transform.position.x);
		Assert.Contains(Rider.transform.position, SpawnPoints());
		// After the respawn bar_1 shows, and it must be gone within four seconds.
		Assert.True(Ui("HUD/bar_1").activeSelf);
		Assert.True(WaitFor(() => !Ui("HUD/bar_1").activeSelf, 4), "the bar never ended");

		HitTree();
		Assert.True(Ui("Continue").activeSelf);
		// The reward video ran to the end: the countdown then continues the run, free.
		HUD.hud.OnMBEResultReceived("CLOSE_FINISHED");
		Assert.True(WaitFor(() => !Ui("Continue").activeSelf, 5), "no continue after the video");
		Assert.True(WaitFor(() => !Mover.info.fallingOn, 3), "no respawn after the video");
		Assert.Equal(2u, Base.profile.gold);
		Assert.Equal(1, Base.loadInfo.attemptPrice);

		HitTree();
		Assert.True(Ui("Continue").activeSelf);
		Assert.Equal("1", Label("Continue/back/gold_price"));
		Run("wait 1");
		// One second into the countdown its ring is between 0.7 and 0.8 full.
		Assert.InRange(Ui("Continue/timer_front").GetComponent<UISprite>().fillAmount, 0.7f, 0.8f);
		Run("click Continue/back/play");
		// Paying takes the price of 1 from the gold (2 to 1) and raises the next price to 2.
		Assert.Equal(1u, Base.profile.gold);
		Assert.Equal(2, Base.loadInfo.attemptPrice);
		Assert.False(Ui("Continue").activeSelf);

		HitTree();
		UILabel gold = Ui("Continue/back/gold_value").GetComponent<UILabel>();
		// With 1 gold against a price of 2, the click goes to the store, which refuses. The gold
		// label shows the failure, the start menu loads and the gold is unchanged.
		Run("click Continue/back/play", "wait 0.1");
		Assert.Equal("Purchase failed: payment not completed", gold.text);
		Assert.Equal("0_start_menu", Application.loadedLevelName);
		Assert.Equal(1u, Base.profile.gold);
	}

	/// <summary>A fullscreen ad is asked for at a continue, again four minutes later and on every other exit;
	/// each answer reaches the HUD of the level played once, and not those of the levels restarted before.</summary>
	[Fact]
	public void FullscreenAdAnswersReachThePlayedLevelOnce () {
		// A network: a proxy on this machine that answers every request.
		TcpListener proxy = Serve(request => "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
		// The default web proxy is saved here and restored in finally, so later tests do not keep
		// the local proxy.
		IWebProxy before = WebRequest.DefaultWebProxy;
		WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
		// Counts ad answers as occurrences of the no-ad log line: Split gives one piece more than
		// there are occurrences.
		Func<int> answers = () => Log.Split("MoneyTap__ OnBannerNoAd").Length - 1;
		try {
			StartRun(profile: () => Base.profile.totalRun = 2);
			// The first fall spends the heart and the second opens Continue, where the first ad is
			// asked for.
			HitTree();
			HitTree();
			Assert.True(WaitFor(() => answers() == 1, 1), "no ad asked for");
			// Waiting 250 s passes four minutes (240 s), so the next fall asks again.
			Run("click Continue/back/play", "wait 250");
			HitTree();
			Assert.True(WaitFor(() => answers() == 2, 1), "no ad asked for four minutes later");
			// Each of the two rounds ends a level, restarts it and falls twice. Across both the
			// count may rise only by one, to 3, since an answer that also reached a HUD of a
			// restarted level would be counted again.
			for (int i = 0; i < 2; i++) {
				Assert.True(WaitFor(() => Ui("ResultsScreen").activeSelf, 6), "no results");
				MoveController played = Mover;
				Run("click ResultsScreen/Background/BtnRestart");
				// !played turns true once the old MoveController is destroyed, because Unity's
				// destroyed objects compare false.
				Assert.True(WaitFor(() => !played && Rider && Mover.enabled, 30), "no restart");
				HitTree();
				HitTree();
			}
			Run("wait 0.1");
			Assert.Equal(3, answers());
		} finally {
			WebRequest.DefaultWebProxy = before;
			proxy.Stop();
		}
	}

	[Fact]
	public void UnansweredContinueEndsInTheResultsScreen () {
		StartRun();
		HitTree();
		// Two falls with no answer at Continue end the run on the results screen.
		HitTree();
		Assert.True(WaitFor(() => Ui("ResultsScreen").activeSelf, 5), "no results");
		Assert.False(Ui("Continue").activeSelf);
		MoveController.Score s = Mover.score;
		Assert.Equal(s.result.ToString("N0"), Label("ResultsScreen/Background/LabelScoreVal"));
		Assert.Equal(s.coinsQty.ToString(), Label("ResultsScreen/Background/LabelMoneyVal"));
		Assert.Equal(s.moveDistanse.ToString("N0"), Label("ResultsScreen/Background/LabelDistanceVal"));
		// Time is shown as minutes and seconds with two digits each: a moveTime of 75.9 gives
		// "01:15".
		Assert.Equal(string.Format("{0:00}:{1:00}", (int)s.moveTime / 60, (int)s.moveTime % 60), Label("ResultsScreen/Background/LabelTimeVal"));
	}

	// ---------------------------------------------------------------- pause menu

	[Fact]
	public void PauseMenuStopsTimeSetsSoundAndControlsRestartsAndQuitsWithTheRewards () {
		StartRun();
		Run("click HUD/PauseBtn");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Ui("PauseMenu").activeSelf);
		// The sound button sets allSound to 0 and the swipe button sets controls to 1, both saved
		// in PlayerPrefs.
		Run("click PauseMenu/BtnSound", "click PauseMenu/BtnSwipeControl");
		Assert.Equal(0, PlayerPrefs.GetInt("allSound", 1));
		Assert.Equal(1, PlayerPrefs.GetInt("controls", 0));
		Run("click PauseMenu/BtnPlay");
		Assert.Equal(1f, Time.timeScale);
		Assert.False(Ui("PauseMenu").activeSelf);

		MoveController first = Mover;
		Run("click HUD/PauseBtn", "click PauseMenu/BtnRestart");
		// The restart reloads place1 with a new MoveController; the old one must be destroyed
		// first.
		Assert.True(WaitFor(() => !first && Rider && Mover.enabled, 30), "no restart");
		Assert.Equal("place1", Application.loadedLevelName);

		Run("wait 8", "click HUD/PauseBtn");
		MoveController.Score s = Mover.score;
		// Eight seconds give coins and a result of at least 2500, so the result adds at least one
		// unit of money.
		Assert.True(s.coinsQty > 0 && s.result >= 2500);
		Run("click PauseMenu/BtnQuit", "wait 0.1");
		Assert.Equal("0_start_menu", Application.loadedLevelName);
		Base.MainData saved = SavedProfile();
		// Saved money is the starting 3000 plus the coins plus result / 2500 in integer division:
		// 12 coins and a result of 7600 give 3015.
		Assert.Equal(3000 + s.coinsQty + (uint)(s.result / 2500), saved.money);
		Assert.Equal(s.coinsQty, saved.totalCoins);
	}

	// ---------------------------------------------------------------- bonus charges

	[Fact]
	public void BonusChargesAreTakenShownUsedAndTheUnusedReturned () {
		StartRun(profile: () => { Base.profile.immortal = 1; Base.profile.plus1coins = 1; });
		// The charges are moved from the profile into loadInfo when the run starts, and each has
		// its HUD button.
		Assert.Equal(1u, Base.loadInfo.unbreakable);
		Assert.Equal(1u, Base.loadInfo.duplicateCoins);
		Assert.True(Ui("HUD/btn_bonus_super").activeSelf);
		Assert.True(Ui("HUD/btn_bonus_coins").activeSelf);

		// Using the coin bonus sets duplicate and hides only its own button.
		Run("click HUD/btn_bonus_coins");
		Assert.True(Rider.GetComponent<MainCollision>().duplicate);
		Assert.False(Ui("HUD/btn_bonus_coins").activeSelf);
		Assert.True(Ui("HUD/btn_bonus_super").activeSelf);

		Run("click HUD/PauseBtn", "click PauseMenu/BtnQuit", "wait 0.1");
		Base.MainData saved = SavedProfile();
		// Quitting returns the unused unbreakable charge to the saved profile, while the used coin
		// charge is gone.
		Assert.Equal(1u, saved.immortal);
		Assert.Equal(0u, saved.plus1coins);
	}

	// ---------------------------------------------------------------- rules

	[Fact]
	public void CoinCountsTwoWithPremiumAndThreeWithPremiumAndDouble () {
		// With premium coins each coin counts 2, so the first second gives 2 instead of 1.
		StartRun(profile: () => Base.profile.premiumCoin = true);
		Run("wait 1");
		Assert.Equal(2u, Mover.score.coinsQty);
		Rider.GetComponent<MainCollision>().PlusOneCoin();
		RideInto("Coin");
		// After PlusOneCoin each coin counts 3: the 2 already held plus three coins ridden into
		// make 2 + 3 * 3 = 11.
		Assert.True(WaitFor(() => Mover.score.coinsQty == 2 + 3 * 3, 1), "coins " + Mover.score.coinsQty);
	}

	[Fact]
	public void PartsCycleThroughTheirLastThreeBlocks () {
		PartController part = new GameObject("Part").AddComponent<PartController>();
		part.nums = Enumerable.Range(0, 6).Select(i => new GameObject("Num" + i)).ToArray();
		List<int> order = new List<int> { part.currentNumIndex };
		// Nine UpNum calls on six blocks walk 0 to 5 once, then cycle 3, 4, 5, 3.
		for (int i = 0; i < 9; i++) { part.UpNum(); order.Add(part.currentNumIndex); }
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 3, 4, 5, 3 }, order);
		// Only the current block, index 3, is left active.
		Assert.Equal(new[] { 3 }, Enumerable.Range(0, 6).Where(i => part.nums[i].activeSelf));
	}

	[Fact]
	public void RespawnPointIsTheNearestSpawnPointOfTheCurrentBlock () {
		PartController part = new GameObject("Part").AddComponent<PartController>();
		part.nums = new GameObject[2];
		for (int b = 0; b < 2; b++) {
			part.nums[b] = new GameObject("Num" + b);
			Transform spawns = new GameObject("SpawnPoints").transform;
			spawns.parent = part.nums[b].transform;
			foreach (float z in new[] { 5f, 30f, 47f }) {
				Transform p = new GameObject("Spawn").transform;
				p.parent = spawns;
				p.position = new Vector3(b * 100, 0.1f, z);
			}
		}
		part.currentNumIndex = 1;
		// Only block 1's points count, though block 0's lie nearer in x. At z 36 the point at 30
		// is 6 away against 11 for 47; at z 41 the point at 47 is 6 away against 11 for 30.
		Assert.Equal(new Vector3(100, 0.1f, 30), part.GetRespawnPoint(new Vector3(3, 0, 36)));
		Assert.Equal(new Vector3(100, 0.1f, 47), part.GetRespawnPoint(new Vector3(3, 0, 41)));
	}

	[Fact]
	public void RunTakesAtMostTwoChargesOfEachBonus () {
		Base.profile = new Base.MainData("Rider", 0, 0, new Base.Board());
		Base.profile.plus1coins = 5;
		Base.profile.immortal = 1;
		// SetLoadingParameters takes at most two charges of each: 5 coin charges leave 3 in the
		// profile, and the single unbreakable one is taken whole.
		Base.SetLoadingParameters();
		Assert.Equal(2u, Base.loadInfo.duplicateCoins);
		Assert.Equal(3u, Base.profile.plus1coins);
		Assert.Equal(1u, Base.loadInfo.unbreakable);
		Assert.Equal(0u, Base.profile.immortal);
	}

	// ---------------------------------------------------------------- helpers

	static GameObject Ui (string path) {
		// Transform.Find returns null for a missing path, so .gameObject throws and the test fails
		// there.
		return GameObject.FindWithTag("NGUIroot").transform.Find(path).gameObject;
	}

	static string Label (string path) {
		return Ui(path).GetComponent<UILabel>().text;
	}

	/// <summary>Puts the rider just before the nearest object of that name ahead, to ride into it.</summary>
	void RideInto (string name) {
		GameObject target = Ahead(name);
		Assert.True(target != null, "no " + name + " ahead");
		PlaceRiderBefore(target);
	}

	/// <summary>Waits until the rider rides on the ground again: not falling, on a pipe or under a kite (nor
	/// unbreakable, if it is to fall).</summary>
	void WaitFree (bool breakable = false) {
		MainCollision main = Rider.GetComponent<MainCollision>();
		// With breakable set, the wait also lasts until unbrekable is off, so the next tree hit
		// ends in a fall.
		Assert.True(WaitFor(() => !main.falling && !Mover.info.fallingOn && !Mover.info.railOn && !Mover.info.parachuteOn
			&& !(breakable && main.unbrekable), 15), "never free");
	}

	void HitTree () {
		WaitFree(true);
		RideInto("Tree");
		Assert.True(WaitFor(() => Mover.info.fallingOn, 1), "no fall at the tree");
	}

	/// <summary>Rides into each named thing, always the nearest ahead first so that no part holding one is
	/// skipped (a part jumped over is never recycled), and calls <paramref name="check"/> before the next.
	/// Things ridden by on the way count too, so checks compare with the state before.</summary>
	void RideThrough (Action<string> check, params string[] names) {
		// Each entry stands for one object to ride into, so a repeated name is ridden into as many
		// times as it is listed.
		List<string> left = names.ToList();
		while (left.Count > 0) {
			WaitFree();
			// A thing just ridden past stays behind until its part is recycled ahead.
			Assert.True(WaitFor(() => left.Any(n => Ahead(n) != null), 5), "none ahead of " + string.Join(", ", left));
			// Distinct avoids looking up the same name twice. Remove takes out one entry only, so
			// a duplicate stays for a later pass.
			GameObject next = left.Distinct().Select(n => Ahead(n)).Where(g => g != null).OrderBy(g => g.transform.position.z).First();
			left.Remove(next.name);
			PlaceRiderBefore(next);
			check(next.name);
		}
	}

	/// <summary>The start part while it lasts and the seven parts of place1.</summary>
	static IEnumerable<Transform> Parts () {
		// GameObject.Find returns null for parts not present, such as the start part once it is
		// gone, and those are dropped.
		return new[] { "StartPart(Clone)" }.Concat(Enumerable.Range(0, 7).Select(i => "Part" + i + "(Clone)"))
			.Select(GameObject.Find).Where(g => g != null).Select(g => g.transform);
	}

	/// <summary>Every part's In marker sits on the Out marker of the part before it.</summary>
	static void AssertChained () {
		List<Transform> chain = Parts().OrderBy(p => p.position.z).ToList();
		// A full course shows at least the seven parts of place1.
		Assert.True(chain.Count >= 7);
		for (int i = 1; i < chain.Count; i++)
			Assert.Equal(chain[i - 1].Find("Out").position, chain[i].Find("In").position);
	}

	static List<Vector3> SpawnPoints () {
		List<Vector3> points = new List<Vector3>();
		foreach (Transform part in Parts()) {
			PartController pc = part.GetComponent<PartController>();
			// Only the spawn points of each part's current block are collected, the ones a respawn
			// can choose.
			foreach (Transform p in pc.nums[pc.currentNumIndex].transform.Find("SpawnPoints")) points.Add(p.position);
		}
		return points;
	}

	static Base.MainData SavedProfile () {
		// Reads the saved file into Base.profile, so the in-memory profile is replaced by what was
		// written.
		Saver.DecryptProfileFile();
		return Base.profile;
	}
}
