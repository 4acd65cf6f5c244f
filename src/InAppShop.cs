/*
 * Sends purchases to BillingStore and, when the store calls back, either applies the bought
 * product or records the refusal. A continue screen first calls StartWaitingResponceToContinue,
 * then polls ResponceToContinueReceived and reads GetResponceToContinue. While that wait is open,
 * the answer goes to responceState instead of refreshing the menu. A successful purchase rewrites
 * the profile file.
 */
using UnityEngine;

/// <summary>
/// The one shop object, kept across levels: buys products through the billing store and applies what
/// a bought product gives. A continue that waits for a gold pack reads the answer through the
/// ResponceToContinue handshake.
/// </summary>
public class InAppShop : MonoBehaviour {

	public enum ResponceToContinue {
		IDLE,
		WAITING,
		ACCEPTED,
		REFUSED
	}

	public static InAppShop instance;
	public static bool sponsorPaySDKloaded;

	[System.NonSerialized]
	public Main_menu mainMenu;
	[System.NonSerialized]
	public string publicError = string.Empty;
	[System.NonSerialized]
	public ResponceToContinue responceState = ResponceToContinue.IDLE;

	void Awake () {
		// A later copy destroys itself, so the static instance stays the first object across scene
		// loads.
		if (instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Update () {
		// Refreshed every frame, so the flag follows the plug-in object whenever it appears.
		sponsorPaySDKloaded = SponsorPayPluginMonoBehaviour.PluginInstance != null;
	}

	public bool Ready () {
		return BillingStore.IsReachable();
	}

	/// <summary>The store's price text, or an empty text while the price is unknown.</summary>
	public string ProductPrice (string id) {
		return BillingStore.GetPrice(id) ?? string.Empty;
	}

	public void Purchase (string id) {
		BillingStore.Purchase(id, (bought, error) => {
			if (bought) { Bought(id); }
			else { Refused(error); }
		});
	}

	void Bought (string id) {
		// Only the text after the last dot is matched: "shop.buy__gold_2" gives "buy__gold_2",
		// adding 55 gold. An id with no dot gives index -1 + 1 = 0, so the whole id is matched. An
		// unknown suffix applies nothing, but the profile is still saved.
		switch (id.Substring(id.LastIndexOf('.') + 1)) {
			case "plus_heart": mainMenu.BuyDoubleHeart_Confirm(); break;
			case "double_coins": mainMenu.BuyDoubleCoin_Confirm(); break;
			case "buy__coins_1": mainMenu.BuyCoins01_Confirm(); break;
			case "buy__coins_2": mainMenu.BuyCoins02_Confirm(); break;
			case "buy__coins_3": mainMenu.BuyCoins03_Confirm(); break;
			case "buy__coins_4": mainMenu.BuyCoins04_Confirm(); break;
			case "buy__gold_1": Base.AddGold(10); break;
			case "buy__gold_2": Base.AddGold(55); break;
			case "buy__gold_3": Base.AddGold(250); break;
			case "buy__gold_4": Base.AddGold(500); break;
			case "offer": Base.SetPRO_gold(); break;
		}
		if (responceState == ResponceToContinue.WAITING) { responceState = ResponceToContinue.ACCEPTED; }
		else if (mainMenu) { mainMenu.UpdateAllControls(); }
		Saver.EncryptProfileFile();
	}

	void Refused (string error) {
		publicError = error;
		Debug.LogWarning("Purchase refused: " + error);
		// A refusal outside a wait leaves the state as it was.
		if (responceState == ResponceToContinue.WAITING) { responceState = ResponceToContinue.REFUSED; }
	}

	public void StartWaitingResponceToContinue () {
		responceState = ResponceToContinue.WAITING;
	}

	public bool ResponceToContinueReceived () {
		// Nothing here returns the state to IDLE, so a received answer stays readable until the
		// next wait starts.
		return responceState == ResponceToContinue.ACCEPTED || responceState == ResponceToContinue.REFUSED;
	}

	public bool GetResponceToContinue () {
		return responceState == ResponceToContinue.ACCEPTED;
	}
}
