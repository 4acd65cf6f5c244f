/*
 * Drives the game's menus through the console: it sends button messages to the launched menu
 * scene, then checks which NGUI objects are active, what their labels read and how the profile's
 * money, gold, levels and purchases change. Several tests relaunch on the same persistent folder
 * to show that a value was saved and read back. A few skip the launch and call the rank and
 * spending math on Base directly, with tables of inputs and expected results.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest {
	/// <summary>
	/// The offer screen is listed though no test button opens it, so each check also proves it
	/// stayed closed.
	/// </summary>
	static readonly string[] screens = { "screenChar", "screenMain", "screenNetwork", "screenSettings", "screenShop", "screenOffer" };

	static GameObject UI (string path) {
		return GameObject.FindWithTag("NGUIroot").transform.Find(path).gameObject;
	}

	static string Text (string path) {
		return UI(path).GetComponent<UILabel>().text;
	}

	[Fact]
	public void EachMenuScreenOpensAlone () {
		Launch();
		foreach (string[] s in new[] {
			new[] { "ShowShopScreen", "screenShop" }, new[] { "ShowCharScreen", "screenChar" },
			new[] { "ShowSettingsScreen", "screenSettings" }, new[] { "ShowNetworkScreen", "screenNetwork" },
			new[] { "ShowMainScreen", "screenMain" } }) {
			Run("send " + s[0]);
			// The whole list of active screens must equal the one expected name, so a screen left
			// open from the previous step fails the test.
			Assert.Equal(new[] { s[1] }, screens.Where(n => UI(n).activeSelf).ToArray());
		}
	}

	[Fact]
	public void BackOnCharacterScreenRollsBackUnboughtSkinAndSaves () {
		Launch();
		Run("send ShowCharScreen", "send OnBtnBoardNext");
		Assert.Equal(1, Base.profile.currentBoardSkin);
		Run("send OnBackBtn");
		Assert.Equal(0, Base.profile.currentBoardSkin);
		Assert.True(UI("screenMain").activeSelf);

		Relaunch();
		// Each start counts one run: 1 for the first launch, 2 after the relaunch.
		Assert.Equal(2, Base.profile.totalRun);
		Assert.Equal(0, Base.profile.currentBoardSkin);
	}

	[Fact]
	public void EscapeOnMainScreenSavesAndQuits () {
		Launch();
		Base.profile.money = 1234;
		Run("key escape");
		// Escape does not quit at once; the quit only happens within the following three seconds
		// of frames.
		Assert.False(Host.HasQuit);
		Run("wait 3");
		Assert.True(Host.HasQuit);

		Relaunch();
		// The money was set directly and never saved by the test, so finding it again shows the
		// escape path wrote the profile.
		Assert.Equal(1234u, Base.profile.money);
	}

	[Fact]
	public void TrickUpgradesSpendTheirPriceOrOpenTheMoneyTab () {
		Launch();
		// Getters rather than values, so each assert reads the profile as it is at that moment.
		Func<sbyte>[] level = { () => Base.profile.spinLevel, () => Base.profile.frontFlipLevel, () => Base.profile.backFlipLevel };
		string[] buy = { "OnTrixSpinBuy", "OnTrixFrontFlip", "OnTrixBackFlip" };
		uint[] price = { 1500, 1700, 1800 };
		for (int i = 0; i < 3; i++) {
			Base.profile.money = 3000;
			Run("send ShowShopScreen", "send " + buy[i]);
			// For example spin: 3000 - 1500 leaves 1500 and raises the level to 1.
			Assert.Equal(3000 - price[i], Base.profile.money);
			Assert.Equal(1, level[i]());
			Assert.False(UI("screenShop/tab_4_money").activeSelf);

			Base.profile.money = price[i];
			// With exactly the first price in hand, a second press charges nothing, keeps level 1
			// and opens the money tab instead.
			Run("send " + buy[i]);
			Assert.Equal(price[i], Base.profile.money);
			Assert.Equal(1, level[i]());
			Assert.True(UI("screenShop/tab_4_money").activeSelf);
		}
	}

	[Fact]
	public void BoostUpgradesSpendTheLevelsPriceUpToLevelFour () {
		Launch();
		Func<sbyte>[] level = { () => Base.profile.currentParachute, () => Base.profile.currentCoins,
			() => Base.profile.currentUnbreakable, () => Base.profile.currentSpeedUp, () => Base.profile.currentSpeedDown };
		uint[][] prices = { Base.bonusPrices.parachute, Base.bonusPrices.coins, Base.bonusPrices.unbreakable,
			Base.bonusPrices.speedUp, Base.bonusPrices.speedDown };
		// The final zero balance means the twenty prices of five boosts times four levels add up
		// to exactly 101000.
		Base.profile.money = 101000;
		Run("send ShowShopScreen", "send OnBtnShopBoost");
		for (int i = 0; i < 5; i++) {
			string label = "screenShop/tab_1_boost/section_" + i + "_price";
			for (int l = 0; l < 4; l++) {
				Assert.Equal(prices[i][l].ToString(), Text(label));
				uint before = Base.profile.money;
				// Buttons are numbered from 1 while the price labels are numbered from 0.
				Run("send OnBoostSection" + (i + 1));
				Assert.Equal(before - prices[i][l], Base.profile.money);
				Assert.Equal(l + 1, level[i]());
			}
			// After the fourth level the price label is emptied and hidden.
			Assert.Equal(string.Empty, Text(label));
			Assert.False(UI(label).activeSelf);
		}
		Assert.Equal(0u, Base.profile.money);
	}

	[Fact]
	public void BoardUpgradeBuysTheNextBoard () {
		Launch();
		Run("send ShowShopScreen", "send OnBtnShopBoard", "send OnBoardUpgrade");
		// The start balance is 3000, so the next board cost 1000.
		Assert.Equal(2000u, Base.profile.money);
		Assert.Equal(1, Base.profile.currentBoard.number);
		Assert.Equal("2x", Text("screenShop/tab_2_boards/stick_left/cap_xp_val"));
		Assert.Equal("41 km/h", Text("screenShop/tab_2_boards/stick_left/cap_speed_val"));
	}

	[Fact]
	public void UnbreakableAndPlusOneCoinChargesAreBoughtWithMoney () {
		Launch();
		Run("send ShowShopScreen", "send OnBtnShopBoost2", "send OnBuyImmortal", "send OnBuyPlus1Coin");
		// 3000 start money, less 500 for the unbreakable charge and 125 for the plus-one coin,
		// leaves 2375.
		Assert.Equal(3000u - 500 - 125, Base.profile.money);
		Assert.Equal(1u, Base.profile.immortal);
		Assert.Equal(1u, Base.profile.plus1coins);
		Assert.Equal("1", Text("screenShop/tab_3_boost2/item_01/amount"));
		Assert.Equal("1", Text("screenShop/tab_3_boost2/item_03/amount"));
	}

	[Fact]
	public void StoreProductsAreGrantedOnlyWhenTheStoreAccepts () {
		Launch();
		// The store refuses by default, as set in GameTest's constructor; the short wait lets its
		// answer arrive.
		Run("send ShowShopScreen", "send OnBtnShopBoost2", "send OnBuyDoubleHeart", "wait 0.1");
		Assert.False(Base.profile.premiumLive);
		Assert.Contains("Purchase refused: Purchase failed: payment not completed", Log);

		BillingStore.AcceptPurchasesInTest(true);
		Run("send OnBuyDoubleHeart", "send OnBuyGold02", "send OnBuyCoins01", "wait 0.1");
		Assert.True(Base.profile.premiumLive);
		Assert.Equal(65u, Base.profile.gold);
		// Money goes from the start's 3000 to 13000, so the coin pack grants 10000.
		Assert.Equal(13000u, Base.profile.money);

		Relaunch();
		Assert.True(Base.profile.premiumLive);
		Assert.Equal(65u, Base.profile.gold);
	}

	[Fact]
	public void CharacterScreenSellsSkinsForMoneyOrGoldAndCharactersForGold () {
		Launch();
		Base.profile.gold = 40;
		Run("send ShowCharScreen", "send OnBtnBoardNext", "send OnBuyBoardSkin");
		Assert.True(Base.profile.ownedSkins[1]);
		// Skin 1 is paid in money: 3000 down to 2000.
		Assert.Equal(2000u, Base.profile.money);

		// Five more presses move from skin 1 to skin 6, which is paid in gold: 40 down to 15 while
		// money stays 2000.
		for (int i = 0; i < 5; i++) Run("send OnBtnBoardNext");
		Run("send OnBuyBoardSkin");
		Assert.True(Base.profile.ownedSkins[6]);
		Assert.Equal(15u, Base.profile.gold);
		Assert.Equal(2000u, Base.profile.money);

		Run("send OnBtnBoarderNext", "send OnBuyChar");
		Assert.True(Base.profile.boughtModel[1]);
		// The second character costs 10 gold: 15 down to 5.
		Assert.Equal(5u, Base.profile.gold);

		Run("send OnBackBtn");
		// Unlike an unbought skin, bought choices are kept when leaving with the back button.
		Assert.Equal(6, Base.profile.currentBoardSkin);
		Assert.Equal("Sarah", Base.profile.model);
	}

	[Fact]
	public void SettingsAreStoredAndReadOnTheNextStart () {
		Launch();
		Run("send ShowSettingsScreen");
		Assert.False(UI("screenSettings/BtnSound/soundCross").activeSelf);
		Assert.False(UI("screenSettings/BtnSwipeControl/high").activeSelf);
		Run("send OnSoundChanged", "send OnSwipeControlChanged");
		// The fallback values are the opposites of the expected ones, so a key that was never
		// written fails the check.
		Assert.Equal(0, PlayerPrefs.GetInt("allSound", 1));
		Assert.Equal(1, PlayerPrefs.GetInt("controls", 0));

		Relaunch();
		Run("send ShowSettingsScreen");
		Assert.True(UI("screenSettings/BtnSound/soundCross").activeSelf);
		Assert.True(UI("screenSettings/BtnSwipeControl/high").activeSelf);
		Assert.False(UI("screenSettings/BtnTiltControl/high").activeSelf);
		Assert.False(Base.music.soundState);
	}

	[Fact]
	public void RankLabelProgressAndRankBankFollowTheProfile () {
		Launch();
		Assert.Equal("15", Text("screenMain/Rank"));
		Assert.False(UI("screenMain/progress").activeSelf);
		Run("send ToggleRankProgress");
		Assert.True(UI("screenMain/progress").activeSelf);

		// UpdateRankBank reads the bank from this label's text, so writing 5000 here sets the
		// profile's bank.
		UI("screenMain/RankBank").GetComponent<UILabel>().text = "5000";
		Run("send UpdateRankBank");
		Assert.Equal(5000, Base.profile.rankBank);
		Assert.Equal("1", Text("screenMain/Rank"));
		Assert.False(UI("screenMain/progress").activeSelf);
	}

	[Fact]
	public void RankMathAtTheThresholds () {
		// bank, rank, score to next rank, progress
		foreach (float[] c in new[] {
			new[] { 0f, 15, 30, 0 }, new[] { 29f, 15, 1, 29 / 30f }, new[] { 30f, 14, 60, 0 },
			new[] { 60f, 14, 30, 0.5f }, new[] { 4999f, 2, 1, 0.999f } }) {
			Base.profile.rankBank = (int)c[0];
			Assert.Equal((int)c[1], Base.GetRank());
			Assert.Equal((int)c[2], Base.GetScoreToNextRank());
			// Compared to three decimal places.
			Assert.Equal(c[3], Base.GetRankProgress(), 3);
		}
		Base.profile.rankBank = 5000;
		Assert.Equal(1, Base.GetRank());
		// Rank 1 is the top, so nothing remains to the next rank.
		Assert.Equal(0, Base.GetScoreToNextRank());
	}

	[Fact]
	public void SpendingPastTheBalanceClearsItAndCountsOnlyWhatWasHeld () {
		// Built directly without a launch, holding 100 money and 20 gold.
		Base.profile = new Base.MainData("test", 100, 20, Base.boards[0]);
		Base.SpendMoney(250);
		Base.SpendGold(30);
		Assert.Equal(0u, Base.profile.money);
		// Spending 250 from 100 empties the balance and adds only the 100 held to the spent total.
		Assert.Equal(100u, Base.profile.totalSpendMoney);
		Assert.Equal(0u, Base.profile.gold);
		Assert.Equal(20u, Base.profile.totalSpendGold);
	}

	[Fact]
	public void ValidatorCutsMoneyAndGoldOnlyOnEveryThirdRunAfterTen () {
		Launch();
		// run number after the start, whether the start validates
		foreach (var c in new[] { (9, false), (12, true), (13, false) }) {
			// One less than the wanted count, since the relaunch adds the run.
			Base.profile.totalRun = (ushort)(c.Item1 - 1);
			Base.profile.money = 99999;
			Base.profile.gold = 999;
			// Writes the edited profile to disk so the relaunch reads it.
			Saver.EncryptProfileFile();
			Relaunch();
			// The wait gives the validation time to run after the start.
			Run("wait 6");
			Assert.Equal(c.Item1, Base.profile.totalRun);
			// A validated start resets money to 3000 and gold to 10; runs 9 and 13 keep the
			// values.
			Assert.Equal(c.Item2 ? 3000u : 99999u, Base.profile.money);
			Assert.Equal(c.Item2 ? 10u : 999u, Base.profile.gold);
		}
	}

	[Fact]
	public void StartLocationSendsNewPlayersToTheTutorialAndBalancesPlaces () {
		Launch();
		Run("send StartLocation");
		// A profile that has finished no level is sent to the tutorial.
		Assert.Equal("tutorial", Base.loadInfo.location);
		Assert.Equal(Base.GameType.Tutorial, Base.loadInfo.gameType);

		Base.profile.totalLevelFinished = 1;
		for (int i = 0; i < 4; i++) Run("send StartLocation1");
		Run("send StartLocation");
		// After location 1 was started four times, the plain start picks place2.
		Assert.Equal("place2", Base.loadInfo.location);
		// Across all six sends exactly one log line reports loading a location.
		Assert.Single(Log.Split('\n'), l => l.Contains("Analytics: Load location"));
	}
}
