/*
 * Holds the game's global state in static fields and sets it up when the scene starts: the player
 * profile, the board catalogue, the trick and bonus tables, the rank thresholds, the loading
 * parameters and an index of downloaded track files. Awake sets the UI scale, the profile path and
 * the board table. Start then takes one of two paths: if a Music object already exists it only
 * restores music volume; otherwise it loads or creates the profile in OnGameLoad and spawns the
 * music prefab. After that, Start fills the trick and bonus tables and the default load settings.
 * OnGameLoad ends by starting DownloadTrack, which adds at most one server track to the 30 local
 * track directories that StuffMirrorByTracksInfo indexes. Other code reads and changes these
 * statics directly, so the profile and boards must be set before the money, rank and loading
 * helpers run.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Generic;

public class Base : MonoBehaviour
{
    [System.NonSerialized]
    public static float interfaceRatio;
	[System.NonSerialized]
	public static string fileProfile;
	[System.NonSerialized]
	public static MusicController music;
		
		
	
	 
	
	#region Properties
	
	[Serializable]
	public struct MainData {
		public string name;
		public bool male;
		public string model;
		public bool[] boughtModel;
		public int rankBank;
		public uint money;
		public uint gold;
		public uint totalMoney;
		public uint totalGold;
		public ushort totalRun;
		public ushort totalLevelFinished;
		public uint totalMoneyRepair;
		public uint totalSpendMoney;
		public uint totalSpendGold;
		public sbyte spinLevel;
		public sbyte frontFlipLevel;
		public sbyte backFlipLevel;
		public sbyte currentParachute;
		public sbyte currentCoins;
		public sbyte currentUnbreakable;
		public sbyte currentSpeedUp;
		public sbyte currentSpeedDown;
		public Board currentBoard;
		public sbyte currentBoardSkin;
		public bool[] ownedSkins;
		public bool premiumLive;
		public bool premiumCoin;
		public uint immortal;
		public uint plus1coins;
		
		public ulong bestScore;
		public float bestDistance;
		public uint totalCoins;
		public ushort totalParachutes;
		public ushort totalPipes;
		
		/// <summary>
		/// The starting balances also seed totalMoney and totalGold, so Validator's
		/// earned-minus-spent check starts consistent. boughtModel has five entries, like
		/// modelPrices. ownedSkins has eleven, like boards. Only the first entry of each is owned.
		/// </summary>
		public MainData (string _name, uint _money, uint _gold, Board _currentBoard) {
			name = _name;
			male = true;
			model = "Jackson";
			boughtModel = new bool[] { true, false, false, false, false };
			rankBank = 0;
			money = _money;
			gold = _gold;
			totalMoney = _money;
			totalGold = _gold;
			totalRun = 0;
			totalLevelFinished = 0;
			totalMoneyRepair = 0;
			totalSpendMoney = 0;
			totalSpendGold = 0;
			spinLevel = 0;
			frontFlipLevel = 0;
			backFlipLevel = 0;
			currentParachute = 0;
			currentCoins = 0;
			currentUnbreakable = 0;
			currentSpeedUp = 0;
			currentSpeedDown = 0;
			currentBoard = _currentBoard;
			currentBoardSkin = 0;
			ownedSkins = new bool[] {true, false, false, false, false, false, false, false, false, false, false};
			premiumLive = false;
			premiumCoin = false;
			immortal = 0;
			plus1coins = 0;
			bestScore = 0;
			bestDistance = 0;
			totalCoins = 0;
			totalParachutes = 0;
			totalPipes = 0;
		}
	}
	[Serializable]
	public struct Board {
		public int price;
		public int skinPrice;
		public bool skinPriceInGold;
		public float maxSpeed;
		public ushort multiplicator;
		public string text;
		public int number;
	}
	/// <summary>
	/// Per-level trick tables set by SetTricks. Each array has four entries, and each price array
	/// pairs with its score array at the same index.
	/// </summary>
	public struct Trix {
		public ushort[] Spin_Score;
		public ushort[] Spin_Price;
		public ushort[] FrontFlip_Score;
		public ushort[] FrontFlip_Price;
		public ushort[] BackFlip_Score;
		public ushort[] BackFlip_Price;
	}
	public struct Tricks {
		public ushort[] Spin;
		public ushort[] SpinGrab;
		
		public ushort[] Switch;
		public ushort[] SwitchGrab;
		
		public ushort[] FrontFlip;
		public ushort[] FrontFlipGrab;
		
		public ushort[] MistyFlip180;
		public ushort[] MistyFlip360;
		
		public ushort[] BackFlip;
		public ushort[] BackFlipGrab;
		
		public ushort[] FakieFlair;
		public ushort[] Moebius;
	}
	/// <summary>
	/// Five durations per bonus, set by SetBonuses; BonusPrices holds four prices per bonus.
	/// </summary>
	public struct BonusesTimer {
		public float[] parachute;
		public float[] coins;
		public float[] unbreakable;
		public float[] speedUp;
		public float[] speedDown;
	}
	public struct BonusPrices {
		public uint[] parachute;
		public uint[] coins;
		public uint[] unbreakable;
		public uint[] speedUp;
		public uint[] speedDown;
	}
	
	public enum GameType: sbyte {
		SingleInfinite,
		SingleFinish,
		MultAsync,
		MultSync,
		Tutorial
	}

	/// <summary>
	/// Settings for the next location load. Start sets the defaults; SetLoadingParameters fills the
	/// rest from gameType and the profile.
	/// </summary>
	public struct LoadInfo {
		public bool net;
		public string location;
		public bool finish;
		public bool saveTrack;
		public GameType gameType;
		public int attempts;
		public uint unbreakable;
		public uint duplicateCoins;
		public ushort attemptPrice;
		public int startPoint;
		public int variantParts;
		public bool male;
	}
	#endregion
	
	/// <summary>
	/// Set in OnGameLoad. The money, rank and loading helpers below read or change it, so they
	/// expect it to be loaded first.
	/// </summary>
	public static MainData profile;
	public static float[] modelPrices;
	public static Trix trix;
	public static BonusesTimer bonusesTimer;
	public static BonusPrices bonusPrices;
	/// <summary>
	/// Eleven boards, matching the eleven ownedSkins flags of a new profile.
	/// </summary>
	public static Board[] boards = new Board[11];
	public static LoadInfo loadInfo;
	/// <summary>
	/// One slot per track directory, 30 in all; each slot holds the .txt file paths found there.
	/// tracksHeading at the same index holds the directory name as a number, e.g. directory "120"
	/// becomes 120.
	/// </summary>
	public static string[][] tracks = new string[30][];
	public static ushort[] tracksHeading = new ushort[30];
	public static sbyte qtyBannerLoaded = 0;
    /// <summary>
    /// Set in OnGameLoad when the device model contains "Nexus" or "nexus".
    /// </summary>
    [System.NonSerialized]
    public static bool isNexus = false;
	
	//  * * *    R A N K S    * * *
	
	public static int[] rankScore = {0, 30, 90, 180, 300, 450, 650, 850, 1100, 1350, 1850, 2500, 3000, 4000, 5000};
	
	void Awake () {
		// A 768-pixel-high screen gives 768 / 1536 = 0.5.
		interfaceRatio = Screen.height / 1536f;
		fileProfile = Application.persistentDataPath+"/valnoza.bin";
		// Boards are filled here, before any Start, so board data exists even on the Start path
		// that skips OnGameLoad.
		FirstBoardsSettings();
	}
	
	// Use this for initialization
	void Start () {
        // A Music-tagged object already in the scene sends control to OnGameFromLocation, which
        // only reapplies volume. Without one, the profile is loaded and the music prefab created.
        GameObject musicSwitch = GameObject.FindWithTag("Music");
        if (musicSwitch != null)
        {
            OnGameFromLocation();
        }
        else
        {
            // Runs as a coroutine because it waits for the profile name and pauses before the
            // genuine check and the track download.
            StartCoroutine(OnGameLoad());
            // * * *    M U S I C    C O N T R O L L E R   * * *

            GameObject objMusic = (GameObject)Instantiate(Resources.Load("Prefabs/Music"));
            music = objMusic.GetComponent<MusicController>();
        }
		
		// model prices
		modelPrices = new float[] {0f, 10f, 20f, 30f, 40f};

		// These tables are rebuilt on every Start, on both branches.
		SetTricks();
		SetBonuses();
		
		loadInfo.net = false;
		loadInfo.location = "place1";
		loadInfo.gameType = GameType.SingleInfinite;
		loadInfo.startPoint = 0;
		loadInfo.variantParts = 0;
	}
	
	/// <summary>
	/// Fills loadInfo for the chosen gameType, takes bonus charges out of the profile and logs the
	/// settings. MultSync matches no branch, so for it attempts, startPoint and variantParts keep
	/// their earlier values.
	/// </summary>
	public static void SetLoadingParameters() {
		// The attempt price is reset first because every game mode below relies on a price of 1;
		// finish and saveTrack are set again only by the modes that use them.
		loadInfo.attemptPrice = 1;
		loadInfo.finish = false;
		loadInfo.saveTrack = false;
		// single infinite
		if (loadInfo.gameType == GameType.SingleInfinite) {
			// Premium life gives a second attempt.
			if (profile.premiumLive) {loadInfo.attempts = 2;} else {loadInfo.attempts = 1;}
		}
		// single finish
		else if (loadInfo.gameType == GameType.SingleFinish) {
			loadInfo.finish = true;
			loadInfo.saveTrack = true;
			loadInfo.attempts = 0;
		}
		// mult async
		else if (loadInfo.gameType == GameType.MultAsync) {
			loadInfo.finish = true;
			// Picks layout variant 0 to 4; the integer Range excludes its upper bound.
			loadInfo.variantParts = UnityEngine.Random.Range(0, 5);

			if (profile.premiumLive) {loadInfo.attempts = 2;} else {loadInfo.attempts = 1;}
		}
		// tutorial
		else if (loadInfo.gameType == GameType.Tutorial) {
			loadInfo.finish = true;
			loadInfo.attempts = 20;
			loadInfo.startPoint = 0;
			loadInfo.variantParts = 0;
		}
		// At most two charges of each bonus go into one load and the rest stay in the profile. For
		// example, plus1coins 5 gives duplicateCoins 2 and leaves 3, while plus1coins 1 gives 1
		// and leaves 0.
		if (profile.plus1coins > 2) { loadInfo.duplicateCoins = 2;  profile.plus1coins -= 2; } else { loadInfo.duplicateCoins = profile.plus1coins; profile.plus1coins = 0; }
		if (profile.immortal > 2) {loadInfo.unbreakable = 2; profile.immortal -= 2; } else { loadInfo.unbreakable = profile.immortal; profile.immortal = 0; }
		
		Dictionary<string, string> options = new Dictionary<string, string>();
		options.Add("location", loadInfo.location);
		options.Add("game type", loadInfo.gameType.ToString());
		options.Add("attempts", loadInfo.attempts.ToString());
		options.Add("start point", loadInfo.startPoint.ToString());
		options.Add("variant parts", loadInfo.variantParts.ToString());
		options.Add("duplicate coins", loadInfo.duplicateCoins.ToString());
		options.Add("unbreakable", loadInfo.unbreakable.ToString());
		
		// Sends the chosen settings as one analytics event.
		FlurryAndroid.logEvent("Load location", options);
	}
	//  * * *    GAME LOADING    * * *
	
	IEnumerator OnGameLoad () {
		// An existing profile file is handed to Saver.DecryptProfileFile. Otherwise a new profile
		// is built with a name from Snowboarder1000 to Snowboarder9999, 3000 money, 10 gold and
		// the first board.
		if (File.Exists(fileProfile)) 
		{
			Saver.DecryptProfileFile();
			
			StuffMirrorByTracksInfo();
		}
		else 
		{
			FirstBoardsSettings();
			profile = new MainData ("Snowboarder"+UnityEngine.Random.Range(1000, 10000), 3000, 10, boards[0]);
			
			// Directories are created before indexing because Directory.GetFiles throws for a
			// missing directory.
			CreateTracksDirectory();
			StuffMirrorByTracksInfo();
		}
		
		while (profile.name == null) yield return new WaitForEndOfFrame();

		// The frame-by-frame wait above holds until profile.name is set, so the run counter is
		// increased on the loaded profile.
		profile.totalRun ++;
		
		// Only the "Sarah" model loads as female.
		if (profile.model == "Sarah") {loadInfo.male = false;} else {loadInfo.male = true;}
		
		Debug.Log("Game loading: " + profile.currentBoard.text);
		
		Screen.lockCursor = false;
		QualitySettings.SetQualityLevel(1, false);
		
		string device;
		// If reading the device model throws, "none" is used so the Nexus check below still runs.
		try	{
			device = SystemInfo.deviceModel;
		}
		catch (Exception e) {
			device = "none";
			Debug.LogError("Check device exeption: " + e.Data);
		}

		Debug.Log("Device model: "+device);
        if (device.IndexOf("Nexus") > -1 || device.IndexOf("nexus") > -1) {
            isNexus = true; 
        } 
		
		yield return new WaitForSeconds(3.0f);
		
		// Only where the platform offers the check does a failed genuine check quit the
		// application.
		if (Application.genuineCheckAvailable && !Application.genuine) {
			Debug.LogWarning("Error Unity genuine check. Quit game.");
			Application.Quit();
		}
		
		yield return new WaitForSeconds(2.0f);
		
		// Validator runs on runs 12, 15, 18 and so on: more than ten runs and a multiple of three.
		if (profile.totalRun > 10 && profile.totalRun % 3 == 0) Validator();
		StartCoroutine(DownloadTrack());
	}
	
	private void OnGameFromLocation () {
        // Relies on the static music set by an earlier Start and copies its volume to both audio
        // sources.
        float volume = music.volume;
        music.audioSources[0].volume = volume;
        music.audioSources[1].volume = volume;
	}	
	
	private void FirstBoardsSettings () {
		boards[0].price = 100;
		boards[0].skinPrice = 100;
		boards[0].skinPriceInGold = true;
		boards[0].maxSpeed = 40.0f;
		boards[0].multiplicator = 1;
		boards[0].text = "King size";
		boards[0].number = 0;
		
		boards[1].price = 1000;
		boards[1].skinPrice = 1000;
		boards[1].skinPriceInGold = false;
		boards[1].maxSpeed = 41;
		boards[1].multiplicator = 2;
		boards[1].text = "Freeze";
		boards[1].number = 1;
		
		boards[2].price = 2000;
		boards[2].skinPrice = 1200;
		boards[2].skinPriceInGold = false;
		boards[2].maxSpeed = 42;
		boards[2].multiplicator = 3;
		boards[2].text = "T34";
		boards[2].number = 2;
		
		boards[3].price = 3000;
		boards[3].skinPrice = 1400;
		boards[3].skinPriceInGold = false;
		boards[3].maxSpeed = 43;
		boards[3].multiplicator = 4;
		boards[3].text = "Leo";
		boards[3].number = 3;
		
		boards[4].price = 6000;
		boards[4].skinPrice = 1600;
		boards[4].skinPriceInGold = false;
		boards[4].maxSpeed = 44;
		boards[4].multiplicator = 5;
		boards[4].text = "Sakura";
		boards[4].number = 4;
		
		boards[5].price = 9000;
		boards[5].skinPrice = 2000;
		boards[5].skinPriceInGold = false;
		boards[5].maxSpeed = 45;
		boards[5].multiplicator = 6;
		boards[5].text = "Beauty";
		boards[5].number = 5;
		
		boards[6].price = 14500;
		boards[6].skinPrice = 25;
		boards[6].skinPriceInGold = true;
		boards[6].maxSpeed = 46;
		boards[6].multiplicator = 7;
		boards[6].text = "Flower";
		boards[6].number = 6;
		
		boards[7].price = 20000;
		boards[7].skinPrice = 20;
		boards[7].skinPriceInGold = true;
		boards[7].maxSpeed = 47;
		boards[7].multiplicator = 8;
		boards[7].text = "Forward";
		boards[7].number = 7;
		
		boards[8].price = 30000;
		boards[8].skinPrice = 15;
		boards[8].skinPriceInGold = true;
		boards[8].maxSpeed = 48;
		boards[8].multiplicator = 9;
		boards[8].text = "New Yorker";
		boards[8].number = 8;
		
		boards[9].price = 40000;
		boards[9].skinPrice = 30;
		boards[9].skinPriceInGold = true;
		boards[9].maxSpeed = 49;
		boards[9].multiplicator = 10;
		boards[9].text = "Moctezuma";
		boards[9].number = 9;
		
		boards[10].price = 50000;
		boards[10].skinPrice = 25;
		boards[10].skinPriceInGold = true;
		boards[10].maxSpeed = 50;
		boards[10].multiplicator = 11;
		boards[10].text = "Pink";
		boards[10].number = 10;
		
		
	}
	
	private void SetTricks () {
		trix.Spin_Price		= new ushort[] { 0,  1500,  4500, 10000 };
		trix.Spin_Score		= new ushort[] { 750, 2500,  5000,  7500 };
		
		trix.FrontFlip_Price	 = new ushort[] { 0,  1700,  5000, 11000 };
		trix.FrontFlip_Score	 = new ushort[] { 850, 2800,  5500,  8000 };
		
		trix.BackFlip_Price	 = new ushort[] { 0,  1800, 5500, 11000 };
		trix.BackFlip_Score	 = new ushort[] { 950, 3000,  6000,  9000 };
	}
	
	private void SetBonuses () {
		bonusesTimer.parachute = new float[] {5, 5.5f, 6, 6.5f, 7 };
		bonusesTimer.coins = new float[] {10, 15, 20, 25, 30 };
		bonusesTimer.unbreakable = new float[] {10, 15, 20, 25, 30 };
		bonusesTimer.speedUp = new float[] {3, 3.5f, 4, 4.5f, 5};
		bonusesTimer.speedDown = new float[] {3, 3.5f, 4, 4.5f, 5};
		
		bonusPrices.parachute = new uint[] {2000, 4000, 6000, 8000};
		bonusPrices.coins = new uint[] {2000, 4000, 6000, 9000};
		bonusPrices.unbreakable = new uint[] {3000, 5000, 10000, 20000};
		bonusPrices.speedUp = new uint[] {1000, 2000, 3000, 5000};
		bonusPrices.speedDown = new uint[] {1000, 2000, 3000, 5000};
	}
	
	/// <summary>
	/// Adds to both the balance and the lifetime total, keeping the bound that Validator checks.
	/// </summary>
	public static void AddMoney (uint add) {
		profile.money += add;
		profile.totalMoney += add;
	}
	
	/// <summary>
	/// Money never goes below zero. When spend exceeds the balance, only what was there counts as
	/// spent and the balance becomes 0; e.g. money 300 and spend 500 adds 300 to totalSpendMoney.
	/// </summary>
	public static void SpendMoney (uint spend) {
		if (profile.money >= spend) {
			profile.money -= spend;
			profile.totalSpendMoney += spend;
		}
		else {
			profile.totalSpendMoney += profile.money;
			profile.money = 0;
		}
	}
	
	public static void AddGold (uint add) {
		profile.gold += add;
		profile.totalGold += add;
	}
	
	/// <summary>
	/// Same rule as SpendMoney, applied to gold and totalSpendGold.
	/// </summary>
	public static void SpendGold (uint spend) {
		if (profile.gold >= spend) {
			profile.gold -= spend;
			profile.totalSpendGold += spend;
		}
		else {
			profile.totalSpendGold += profile.gold;
			profile.gold = 0;
		}
	}
	
	/// <summary>
	/// Returns the rankBank points still needed for the next rank, or 0 at rank 1. rankScore[16 -
	/// rank] is the first threshold above rankBank: rankBank 100 gives rank 13 and threshold
	/// rankScore[3] = 180, so 80 is returned.
	/// </summary>
	public static int GetScoreToNextRank () {
		int r = GetRank();
		if (r == 1) return 0;
		
		return rankScore[16-GetRank()] - profile.rankBank;
	}
	
	/// <summary>
	/// Returns that threshold itself, 180 in the same example, or 0 at rank 1.
	/// </summary>
	public static int GetScoreOfNextRank () {
		int r = GetRank();
		if (r == 1) return 0;
		
		return rankScore[16-GetRank()];
	}
	
	public static float GetRankProgress (float diff = 0) {
		// At rank 1 there is no next rank, so the progress is full.
		if (GetRank() == 1) return 1f;
		float current = GetScoreOfNextRank();
		// rankScore[15 - rank] is the threshold already reached. With rankBank 100 the result is
		// (100 - 90) / (180 - 90), about 0.11.
		float previous = rankScore[15-GetRank()];
		float start = profile.rankBank;
		
		return (start - previous)/(current - previous);
	}
	
	/// <summary>
	/// Ranks count down as rankBank grows. If the first threshold above rankBank is at index i, the
	/// rank is 16 - i, so below 30 is rank 15. At 5000 or more no threshold matches and the rank
	/// stays 1.
	/// </summary>
	public static sbyte GetRank () {
		sbyte r = 1;
		for (int i = 1; i < rankScore.Length; i++)
		{
			if (profile.rankBank < rankScore[i])
			{
				r = (sbyte)(16 - i);
				break;
			}
		}
		return r;
	}
	
	/// <summary>
	/// Clears male, turns on premium life and marks every skin owned.
	/// </summary>
	public static void SetPRO() {
		profile.male = false;
		profile.premiumLive = true;
		for (int i = 0; i < profile.ownedSkins.Length; i ++) {
			profile.ownedSkins[i] = true;
		}
	}
	public static void SetPRO_gold() {
		SetPRO();
		AddGold(200);
	}
	
	/// <summary>
	/// Clamps money and gold to lifetime earned minus lifetime spent, cutting back any balance
	/// larger than that difference.
	/// </summary>
	private void Validator () {
		Debug.Log("Validete. Total run is "+profile.totalRun);
		
		uint check;
		
		check = profile.totalMoney - profile.totalSpendMoney;
		if (profile.money > check) {
			Debug.LogWarning("Clear the money: "+profile.money+" > "+check);
			profile.money = check;
		}
		
		check = profile.totalGold - profile.totalSpendGold;
		if (profile.gold > check) {
			Debug.LogWarning("Clear the gold: "+profile.gold+" > "+check);
			profile.gold = check;
		}
			
	}
	
	/// <summary>
	/// Adds at most one new track file from the track server to a local slot, choosing the slot
	/// with the fewest files. When every slot already has ten or more, it picks a random slot and
	/// later deletes one old file there, so the count stays the same.
	/// </summary>
	IEnumerator DownloadTrack() {
		Debug.Log("------------- DownloadTrack -------------");
		// Blocking check against the track server before any request is made.
		if (CheckForInternetConnection(true)) {
			int randomDirectory = SelectDirectory();
			bool missingInventary = false;
			Debug.Log("Selected directory: "+randomDirectory);
			if (randomDirectory == -1) {
				//загрузить случайную заново
				randomDirectory = tracksHeading[UnityEngine.Random.Range(0, 30)];
				missingInventary = true;
				Debug.Log("Reselected new directory: "+randomDirectory);
			}
			
			//Запрашиваем список имен файлов в выбранной директории
			WWW www = new WWW("http://tracks-server.example/get_list.php?filter=" + randomDirectory);
			yield return www;
			//в качестве результата ответа мы получаем список файлов, разделенных запятыми
			string[] lines = www.text.Trim().Split(',');
			
			string[] deletedFiles;
			// Maps the numeric directory name back to its slot index in tracks.
			int index = Array.IndexOf(tracksHeading, (ushort)randomDirectory);
			deletedFiles = tracks[index];
			//удаляем из серверного списка уже имеющиеся файлы
			for (int i=0;i<deletedFiles.Length;i++) {
				string s1 = deletedFiles[i];
				// Drops each server name that occurs inside a local file path of this slot,
				// leaving only tracks not yet stored.
				lines = lines.Where(src => s1.IndexOf(src) == -1).ToArray();
			}
			Debug.Log("serverList.Count: " + lines.Length);

			if (lines.Length > 0) {
				string trackName = lines[UnityEngine.Random.Range(0, lines.Length)];
				string filePath = Application.persistentDataPath + '/' + randomDirectory + '/' + trackName;
				// Rejects a server name whose resolved path leaves the slot directory, such as one
				// containing "../".
				if (!IsInsideDirectory(Application.persistentDataPath + '/' + randomDirectory, filePath)) {
					Debug.LogWarning("Track file name is outside of the track directory: " + trackName);
					yield break;
				}
				//Дарим выбранный файл игроку
				www = new WWW("http://tracks-server.example/files/" + trackName);
				yield return www;
				byte[] bytes = www.bytes;
				// A failed or empty download saves nothing and deletes no old track.
				if (www.error != null || bytes.Length == 0) {
					Debug.LogWarning("Track file download failed: " + trackName + " " + www.error);
					yield break;
				}
				if (missingInventary) {
					//необходимо удалить файл, так как пополняем инвертарь
					string name = tracks[index][UnityEngine.Random.Range(0, tracks[index].Length)];
					File.Delete(name);
					FlurryAndroid.logEvent("Deleted old track file: " + name);
					Debug.Log("Deleted file: " + name);
				}
				Saver.BinarySave(bytes, filePath);
				
				FlurryAndroid.logEvent("Track file saved to: " + filePath);
				Debug.Log("Track file saved to: " + filePath);
				//Добавляем файл в массив файлов
				yield return new WaitForSeconds(2f);
				// Rescans only this slot so that tracks includes the new file.
				StuffMirrorByTracksInfo_OneSlot(index, randomDirectory.ToString());
			} else {
				FlurryAndroid.logEvent("Server file list is empty for this directory: " + randomDirectory.ToString());
				Debug.LogWarning("Server file list is empty for this directory: " + randomDirectory.ToString());
			}
		} else {
			FlurryAndroid.logEvent("No connection to server with tracks.");
			Debug.LogWarning("No connection to server.");
		}	
	}
	/// <summary>
	/// Creates 30 directories named from three digits (tambour 1-2, location 0-4, track 0-2), from
	/// "100" to "242". Existing directories are left as they are.
	/// </summary>
	private void CreateTracksDirectory () {
		string path = Application.persistentDataPath;
		for (sbyte tambour = 1; tambour < 3; tambour++) {
			for (sbyte location = 0; location < 5; location++) {
				for (int track = 0; track < 3; track++) {
					Directory.CreateDirectory(path+"/"+tambour+location+track);
				}
			}
		}
	}
	
	/// <summary>
	/// Fills tracks and tracksHeading in the same loop order as CreateTracksDirectory, so slot 0 is
	/// directory 100 and slot 29 is 242.
	/// </summary>
	private void StuffMirrorByTracksInfo () {
		string path = Application.persistentDataPath;
		ushort index = 0;
		for (sbyte tambour = 1; tambour < 3; tambour++) {
			for (sbyte location = 0; location < 5; location++) {
				for (int track = 0; track < 3; track++) {
					string dir = tambour.ToString() + location.ToString() + track.ToString();
					tracks[index] = Directory.GetFiles(path+"/"+dir, "*.txt");
					tracksHeading[index] = Convert.ToUInt16(dir);
					index ++;
				}
			}
		}
	}
	
	/// <summary>
	/// Resolves both paths and requires the file to lie strictly below the directory. The separator
	/// appended to baseDir keeps a sibling such as "1201" from passing for "120".
	/// </summary>
	private static bool IsInsideDirectory (string directory, string filePath) {
		string baseDir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(filePath);
		return fullPath.StartsWith(baseDir, StringComparison.Ordinal) && fullPath.Length > baseDir.Length;
	}
	
	private void StuffMirrorByTracksInfo_OneSlot (int indx, string dir) {
		string path = Application.persistentDataPath;
		tracks[indx] = Directory.GetFiles(path+"/"+dir, "*.txt");
	}
	
	/// <summary>
	/// Returns true when a stream to the track server (ownServer) or to google.com opens, and false
	/// on any exception. Both objects are disposed in finally whatever the result.
	/// </summary>
	public static bool CheckForInternetConnection (bool ownServer) {
		WebClient client = null;
		Stream stream = null;
		string connectionSrc = "http://google.com";
		if (ownServer) connectionSrc = "http://tracks-server.example/get_list.php";
		try {
			client = new WebClient();
			stream = client.OpenRead(connectionSrc);
			return true;
		} catch {
			return false;
		} finally {
			if (client != null) client.Dispose();
			if (stream != null) stream.Dispose();
		}
	}
	
	/// <summary>
	/// Returns the directory number, not the slot index, of a random slot among those with the
	/// fewest files, or -1 when even the emptiest slot holds ten or more. For example, if slots 4
	/// and 17 each hold 3 files and all others hold more, tracksHeading[4] or tracksHeading[17] is
	/// returned.
	/// </summary>
	int SelectDirectory () {
		int min = tracks.Min(s => s.Length);
		if (min > 9) return -1;
		List<int> indxmin = new List<int>(30);
		for (int i=0; i<30; i++) {
			if (tracks[i].Length == min)
				indxmin.Add(i);
		}
		return tracksHeading[indxmin[UnityEngine.Random.Range(0, indxmin.Count)]];
	}
}
