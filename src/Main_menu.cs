/*
 * Runs the game's main menu. Start walks the tagged NGUI root by child path, caches every panel,
 * tab, label and button, and then picks either the offer screen or the main screen. It then waits
 * for the InAppShop singleton, registers itself on it and redraws everything. Button handlers read
 * prices from Base tables, spend through Base.SpendMoney or Base.SpendGold, change Base.profile
 * and call the matching Update method to redraw. Real-money items are requested through InAppShop
 * and take effect in the *_Confirm methods. ShowScreen switches between panels, and the Start*
 * methods end in LoadLocation, which hands a scene to SplashScreen.
 */
using UnityEngine;
using System.Collections;

public class Main_menu : MonoBehaviour {
	
	/// <summary>
	/// Set by LoadLocation, so any later load request made through this menu instance returns at
	/// once.
	/// </summary>
	private bool loaded;
	/// <summary>
	/// LoadLocation stops all coroutines running on this object before a level is loaded.
	/// </summary>
	public Base connect;
	
	/// <summary>
	/// Static, so it keeps its value when the menu scene is loaded again. Once Start shows the
	/// offer and clears it, the offer is not shown again while the process runs.
	/// </summary>
	public static bool offerNotShowedYet = true;

	/// <summary>
	/// Counts of starts of place1 (index 0) and place2 (index 1). StartLocation compares the two
	/// counts. They are static, so they keep counting across menu reloads.
	/// </summary>
	private static sbyte[] locationLoaded = new sbyte[2];
    
	private GameObject root;
	
	/// <summary>
	/// Exactly one of these panels is active after each ShowScreen call.
	/// </summary>
	private UIPanel screenChar;
	private UIPanel screenMain;
	private UIPanel screenNetwork;
	private UIPanel screenSettings;
	private UIPanel screenShop;
    private UIPanel screenOffer;

    /// <summary>
    /// ShowScreen activates back1 only for the main screen and back2 for every other screen.
    /// </summary>
    private GameObject back1;
    private GameObject back2;

    /// <summary>
    /// Both arrays are indexed by shop tab: 0 trix, 1 boost, 2 boards, 3 boost2, 4 money.
    /// SelectShopTab uses that order.
    /// </summary>
    private TweenAlpha[] btnShopHighlight;
    private UIPanel[] shopScreen;
    /// <summary>
    /// Row 0 holds the four coin-pack price labels and row 1 the four gold-pack labels. UpdateMoney
    /// fills them with store prices.
    /// </summary>
    private UILabel[][] prices;

    //CHARACTER SCREEN
    private int _boarderIdx;
    /// <summary>
    /// Four boarder visuals are cached, but the next and prev handlers only cycle between 0 and 1.
    /// </summary>
    private TweenAlpha[] boarders;

    private GameObject[] boardersDots;
    /// <summary>
    /// One entry per board skin (0..10), indexed by Base.profile.currentBoardSkin. boardsDots has
    /// the same indexing.
    /// </summary>
    private TweenAlpha[] boards;
    private GameObject[] boardsDots;

    private GameObject btn_buy_board_gold;
    private GameObject btn_buy_board_coins;
    private UILabel board_skin_price_gold;
    private UILabel board_skin_price_coins;

    private GameObject btn_buy_char;
    private UILabel btn_buy_char_price_gold;
    //END CHARACTER SCREEN

    //BOOSTS
    private UILabel[][] boost_box_text;
    private GameObject[][] boost_box_bought;
    private UILabel[] boost_price;
    private GameObject[] boost_confirm;
    //TRIX
    private UILabel[][] trix_box_text;
    private GameObject[][] trix_box_bought;
    private UILabel[] trix_price;
    private GameObject[] trix_confirm;

    /// <summary>
    /// One "bought" marker per board upgrade level. UpdateBoardUpgrades shows the markers below the
    /// current board number.
    /// </summary>
    private GameObject[] board_box_bought;
	private GameObject board_confirm;
	private GameObject board_right_stick;
	private UILabel board_curr_mult;
	private UILabel board_curr_speed;
	private UILabel board_next_mult;
	private UILabel board_next_speed;
	private UILabel board_price;

    //shop screen
    private UILabel money;
    private UILabel gold;

    /// <summary>
    /// Coin prices for the two consumables on shop tab 3. Start also writes them into the price
    /// labels on that tab.
    /// </summary>
    private uint price_plus1coin = 125;
    private uint price_immortal = 500;


    /// <summary>
    /// Index 0 is the button on shop tab 3. Index 1 is the copy on the offer screen. UpdateBoosts2
    /// dims or enables both together.
    /// </summary>
    private UIButton[] premiumLife_btn;
    private UIWidget[] premiumLife_w;
    private UILabel[] premiumLife_price;
    private UIButton premiumDbCoin_btn;
    private UIWidget premiumDBCoin_w;
    private UILabel premiumDBCoin_price;
    private UILabel unbreakableAmount;
    private UILabel plus1coinAmount;

	//settings
	private GameObject tiltControl_h;
	private GameObject swipeControl_h;
	private GameObject sound_off;
	
	//Character Screen
	private UILabel charScreenGold;
	private UILabel charScreenCoins;
    private GameObject charScreenAddMoney;
    private GameObject moneyScreenAddMoney;

    //UI
    private UILabel rank;
    private UILabel rankBankEdit;

    private UISprite progress;
    private UILabel nextRankValue;

    /// <summary>
    /// The rank progress bar is shown only when this is true and the rank is above 1.
    /// </summary>
    public bool progressVisibility = false;

    /// <summary>
    /// Snapshot of the skin and character taken on entering the character screen. OnBackBtn and
    /// GoToMoneyShop restore the profile from it.
    /// </summary>
    private int initBoard;
    private string initChar;

    /// <summary>
    /// Pads a one-character result with a leading zero when two is true: 3 becomes "03" and 12
    /// stays "12". With two false, 3 stays "3". -1 already has two characters, so it is not padded.
    /// </summary>
    private string NumToStr(int num, bool two = true)
    {
        string str = num.ToString();
        if (str.Length == 1 && two) { str = "0" + str; }
        return str;
    }

    /// <summary>
    /// A coroutine, so it can wait for InAppShop. Every cached field used by the handlers is
    /// assigned before the first yield.
    /// </summary>
    private IEnumerator Start()
    {
        Debug.Log("Main Menu START");

        // Every lookup goes through .gameObject on the FindChild result. If a path no longer
        // matches the hierarchy, the result is null and a NullReferenceException stops Start at
        // that point.
        root = GameObject.FindWithTag("NGUIroot");
        back1 = root.transform.FindChild("back1").gameObject;
        back2 = root.transform.FindChild("back2").gameObject;
        screenChar = root.transform.FindChild("screenChar").gameObject.GetComponent<UIPanel>();
        screenMain = root.transform.FindChild("screenMain").gameObject.GetComponent<UIPanel>();
        screenNetwork = root.transform.FindChild("screenNetwork").gameObject.GetComponent<UIPanel>();
        screenSettings = root.transform.FindChild("screenSettings").gameObject.GetComponent<UIPanel>();
        screenShop = root.transform.FindChild("screenShop").gameObject.GetComponent<UIPanel>();
        screenOffer = root.transform.FindChild("screenOffer").gameObject.GetComponent<UIPanel>();

        // The tab order here must match the indices used by the OnBtnShop* handlers and
        // SelectShopTab.
        btnShopHighlight = new TweenAlpha[5];
        shopScreen = new UIPanel[5];

        btnShopHighlight[0] = screenShop.transform.FindChild("btnShop_0_Trix/selected").gameObject.GetComponent<TweenAlpha>();
        btnShopHighlight[1] = screenShop.transform.FindChild("btnShop_1_boost/selected").gameObject.GetComponent<TweenAlpha>();
        btnShopHighlight[2] = screenShop.transform.FindChild("btnShop_2_boards/selected").gameObject.GetComponent<TweenAlpha>();
        btnShopHighlight[3] = screenShop.transform.FindChild("btnShop_3_boost/selected").gameObject.GetComponent<TweenAlpha>();
        btnShopHighlight[4] = screenShop.transform.FindChild("btnShop_4_money/selected").gameObject.GetComponent<TweenAlpha>();

        money = screenShop.transform.Find("cap_money").gameObject.GetComponent<UILabel>();
        gold = screenShop.transform.Find("cap_gold").gameObject.GetComponent<UILabel>();
        moneyScreenAddMoney = screenShop.transform.FindChild("btn_add_money").gameObject;

        shopScreen[0] = screenShop.transform.FindChild("tab_0_trix2").gameObject.GetComponent<UIPanel>();
        shopScreen[1] = screenShop.transform.FindChild("tab_1_boost").gameObject.GetComponent<UIPanel>();
        shopScreen[2] = screenShop.transform.FindChild("tab_2_boards").gameObject.GetComponent<UIPanel>();
        shopScreen[3] = screenShop.transform.FindChild("tab_3_boost2").gameObject.GetComponent<UIPanel>();
        shopScreen[4] = screenShop.transform.FindChild("tab_4_money").gameObject.GetComponent<UIPanel>();
        prices = new UILabel[2][];
        prices[0] = new UILabel[4];
        prices[1] = new UILabel[4];
        // With two false the index is not padded, so for i = 2 the coin row reads
        // "item_02/price_real" and the gold row reads "item_06/price_real". Items 00..03 are coins
        // and 04..07 are gold.
        for (int i = 0; i < 4; ++i)
        {
            prices[0][i] = shopScreen[4].transform.FindChild("item_0" + NumToStr(i, false) + "/price_real").gameObject.GetComponent<UILabel>();
            prices[1][i] = shopScreen[4].transform.FindChild("item_0" + NumToStr(i + 4, false) + "/price_real").gameObject.GetComponent<UILabel>();
        }


        boost_box_text = new UILabel[5][];
        boost_box_bought = new GameObject[5][];
        boost_price = new UILabel[5];
        boost_confirm = new GameObject[5];
        // The inner loop fills columns 0..3 of each row. The fifth slot stays null.
        for (int i = 0; i < 5; ++i) { boost_box_text[i] = new UILabel[5]; boost_box_bought[i] = new GameObject[5]; }
        for (int i = 0; i < 5; ++i)
        {
            for (int j = 0; j < 4; ++j)
            {
                // For example, i = 2 and j = 1 give "section_2_1", whose caption and bought marker
                // go into [2][1].
                string section_main = "section_" + i.ToString() + "_" + j.ToString();
                boost_box_text[i][j] = shopScreen[1].transform.FindChild(section_main + "/caption").gameObject.GetComponent<UILabel>();
                boost_box_bought[i][j] = shopScreen[1].transform.FindChild(section_main + "/bought").gameObject;
            }
            boost_price[i] = shopScreen[1].transform.FindChild("section_" + i.ToString() + "_price").gameObject.GetComponent<UILabel>();
            boost_confirm[i] = shopScreen[1].transform.FindChild("section_" + i.ToString() + "_price/confirm").gameObject;
            // Confirm popups start hidden. A confirm purchase or a touch on ZERO_ACTION hides them
            // again.
            NGUITools.SetActive(boost_confirm[i], false);
        }

        trix_box_text = new UILabel[3][];
        trix_box_bought = new GameObject[3][];
        trix_price = new UILabel[3];
        trix_confirm = new GameObject[3];
        for (int i = 0; i < 3; ++i) 
        { trix_box_text[i] = new UILabel[4]; trix_box_bought[i] = new GameObject[4]; }
        for (int i = 0; i < 3; ++i)
        {
            for (int j = 0; j < 3; ++j)
            {
                string section_main = "section_" + i.ToString() + "_" + j.ToString();
                trix_box_text[i][j] = shopScreen[0].transform.FindChild(section_main + "/caption").gameObject.GetComponent<UILabel>();
                trix_box_bought[i][j] = shopScreen[0].transform.FindChild(section_main + "/bought").gameObject;
            }
            trix_price[i] = shopScreen[0].transform.FindChild("section_" + i.ToString() + "_price").gameObject.GetComponent<UILabel>();
            trix_confirm[i] = shopScreen[0].transform.FindChild("section_" + i.ToString() + "_price/confirm").gameObject;
            NGUITools.SetActive(trix_confirm[i], false);
        }
        // Any touch on the ZERO_ACTION button closes every open confirm popup through HideConfirm.
        EventDelegate.Add(screenShop.transform.FindChild("ZERO_ACTION").gameObject.GetComponent<UIButton>().onTouch, HideConfirm);

        premiumLife_btn = new UIButton[2];
        premiumLife_w = new UIWidget[2];
        premiumLife_price = new UILabel[2];
        premiumLife_btn[0] = shopScreen[3].transform.FindChild("buy_00").gameObject.GetComponent<UIButton>();
        premiumLife_w[0] = premiumLife_btn[0].gameObject.GetComponent<UIWidget>();
        premiumLife_price[0] = premiumLife_btn[0].transform.FindChild("item_00/price_real").gameObject.GetComponent<UILabel>();

        // The same premium-life product also appears on the offer screen, so its button, widget
        // and price label are cached as the second entries.
        premiumLife_btn[1] = screenOffer.transform.FindChild("Content/buy_00").gameObject.GetComponent<UIButton>();
        premiumLife_w[1] = premiumLife_btn[1].gameObject.GetComponent<UIWidget>();
        premiumLife_price[1] = premiumLife_btn[1].transform.FindChild("item_00/price_real").gameObject.GetComponent<UILabel>();

        premiumDbCoin_btn = shopScreen[3].transform.FindChild("buy_02").gameObject.GetComponent<UIButton>();
        premiumDBCoin_w = premiumDbCoin_btn.gameObject.GetComponent<UIWidget>();
        premiumDBCoin_price = premiumDbCoin_btn.transform.FindChild("item_02/price_real").gameObject.GetComponent<UILabel>();

        unbreakableAmount = shopScreen[3].transform.FindChild("item_01/amount").gameObject.GetComponent<UILabel>();
        plus1coinAmount = shopScreen[3].transform.FindChild("item_03/amount").gameObject.GetComponent<UILabel>();

        // The coin prices for the two consumables are shown from the fields, not from the store.
        UILabel tmpLbl = shopScreen[3].transform.FindChild("item_01/price").gameObject.GetComponent<UILabel>();
        tmpLbl.text = price_immortal.ToString();
        tmpLbl = shopScreen[3].transform.FindChild("item_03/price").gameObject.GetComponent<UILabel>();
        tmpLbl.text = price_plus1coin.ToString();


        //BOARDS!
        board_price = shopScreen[2].transform.FindChild("btn_board_upgrade/cap_price").gameObject.GetComponent<UILabel>();
        NGUITools.SetActive(board_confirm, false);

        // Caches ten upgrade markers, "section_0/bought" to "section_9/bought".
        board_box_bought = new GameObject[10];
        for (int i = 0; i < 10; ++i) { board_box_bought[i] = shopScreen[2].transform.FindChild("section_" + i.ToString() + "/bought").gameObject; }
        board_curr_mult = shopScreen[2].transform.FindChild("stick_left/cap_xp_val").gameObject.GetComponent<UILabel>();
        board_curr_speed = shopScreen[2].transform.FindChild("stick_left/cap_speed_val").gameObject.GetComponent<UILabel>();
        board_right_stick = shopScreen[2].transform.FindChild("stick_right").gameObject;
        board_next_mult = board_right_stick.transform.FindChild("cap_xp_val").gameObject.GetComponent<UILabel>();
        board_next_speed = board_right_stick.transform.FindChild("cap_speed_val").gameObject.GetComponent<UILabel>();

        //CHARACTER SCREEN
        boarders = new TweenAlpha[4];
        boards = new TweenAlpha[11];
        boardsDots = new GameObject[11];
        btn_buy_board_gold = screenChar.transform.FindChild("btn_buy_board/icon_gold").gameObject;
        btn_buy_board_coins = screenChar.transform.FindChild("btn_buy_board/icon_coin").gameObject;
        board_skin_price_gold = screenChar.transform.FindChild("btn_buy_board/price_gold").gameObject.GetComponent<UILabel>();
        board_skin_price_coins = screenChar.transform.FindChild("btn_buy_board/price_coins").gameObject.GetComponent<UILabel>();
        btn_buy_char = screenChar.transform.FindChild("btn_buy_char").gameObject;
        btn_buy_char_price_gold = screenChar.transform.FindChild("btn_buy_char/price_gold").gameObject.GetComponent<UILabel>();


        // NumToStr pads these paths to two digits, so the names are "boarder_00".."boarder_03"
        // and, below, "board_00".."board_10" with matching "board_dot_" entries.
        for (int i = 0; i < 4; ++i)
            boarders[i] = screenChar.transform.FindChild("boarder_" + NumToStr(i)).gameObject.GetComponent<TweenAlpha>();

        for (int i = 0; i < 11; ++i)
        {
            boards[i] = screenChar.transform.FindChild("board_" + NumToStr(i)).gameObject.GetComponent<TweenAlpha>();
            boardsDots[i] = screenChar.transform.FindChild("board_dot_" + NumToStr(i)).gameObject;
        }

        charScreenGold = screenChar.transform.FindChild("gold/cap_gold").gameObject.GetComponent<UILabel>();
        charScreenCoins = screenChar.transform.FindChild("coins/cap_coins").gameObject.GetComponent<UILabel>();
        charScreenAddMoney = screenChar.transform.FindChild("btn_add_money").gameObject;

        // Shows the player's current skin without playing the fade tween.
        OnBoardSelect(Base.profile.currentBoardSkin, false);


        //settings:
        tiltControl_h = screenSettings.transform.FindChild("BtnTiltControl/high").gameObject;
        swipeControl_h = screenSettings.transform.FindChild("BtnSwipeControl/high").gameObject;
        sound_off = screenSettings.transform.FindChild("BtnSound/soundCross").gameObject;

        rank = screenMain.transform.FindChild("Rank").gameObject.GetComponent<UILabel>();
        rankBankEdit = screenMain.transform.FindChild("RankBank").gameObject.GetComponent<UILabel>();
        progress = screenMain.transform.FindChild("progress").gameObject.GetComponent<UISprite>();
        nextRankValue = screenMain.transform.FindChild("progress/NextRankValue").gameObject.GetComponent<UILabel>();

        Debug.Log("checking for offer: totalRun = " + Base.profile.totalRun + " offer not showed yet = " + offerNotShowedYet);

        // The offer appears only if it has not been shown this run, premium life is not owned,
        // totalRun is a multiple of 5, and the connection check passes. With totalRun 10 it shows;
        // with 11 the main screen opens. Because && short-circuits, the connection check runs only
        // when the first three conditions hold.
        if (offerNotShowedYet && !Base.profile.premiumLive && (Base.profile.totalRun%5==0) && Base.CheckForInternetConnection(false))
        {
            ShowScreen("screenOffer");
            // Cleared immediately, so returning to the menu later in the same run goes to the main
            // screen.
            offerNotShowedYet = false;
        }
        else
        {
            ShowMainScreen();
        }

		// Polls once per frame until the shop singleton exists. UpdateAllControls runs only after
		// that, so the store price labels can be filled on the first redraw.
		while (InAppShop.instance == null) { yield return new WaitForEndOfFrame(); }
			
		InAppShop.instance.mainMenu = this;
        
		UpdateAllControls();
	}
	
	/// <summary>
	/// Flips the flag that, together with the rank, decides whether the progress bar is shown, then
	/// redraws.
	/// </summary>
	public void ToggleRankProgress()
	{
		this.progressVisibility = !this.progressVisibility;
		UpdateAllControls();
	}
	
	/// <summary>
	/// Convert.ToInt32 throws FormatException for non-numeric text, so the redraw does not run for
	/// such input.
	/// </summary>
	public void UpdateRankBank()
	{
		Base.profile.rankBank = System.Convert.ToInt32(this.rankBankEdit.text);
		UpdateAllControls();
		Debug.Log("UpdateRankBank");
	}
	
	/// <summary>
	/// Redraws every tab, the settings and the balances from the profile, then reselects the
	/// character and updates the rank widgets.
	/// </summary>
	public void UpdateAllControls()
	{
        ShopBoostUpdateValues();
		ShopTrixUpdateValues();
        UpdateBoardUpgrades();
        UpdateBoosts2();
		UpdateSettings();
        UpdateMoney();

        this.money.text = Base.profile.money.ToString();
        this.gold.text = Base.profile.gold.ToString();

        // The character index comes from the stored model name: "Sarah" gives 1 and any other name
        // gives 0.
        this._boarderIdx = (Base.profile.model == "Sarah") ? 1 : 0;
		this.OnBoarderSelect(this._boarderIdx, false);
		
		this.rank.text = Base.GetRank().ToString();
		// Color.Lerp clamps t to 0..1. Rank 0 is pure green, rank 6 is 40% of the way to red, and
		// rank 15 or above is pure red.
		this.rank.color = Color.Lerp(Color.green, Color.red, Base.GetRank()/15f);
		
		this.progress.fillAmount = Base.GetRankProgress(0f);
		this.nextRankValue.text = Base.GetScoreToNextRank().ToString() + " to next Rank";
		NGUITools.SetActive(progress.gameObject, this.progressVisibility && (Base.GetRank() > 1));
		
	}

    /// <summary>
    /// For each trick row, captions show the score table. Markers are shown for the columns below
    /// the level, so spinLevel 2 shows markers 0 and 1. The price label shows the entry at level+1
    /// while the level is below 3: level 0 shows Spin_Price[1]. At level 3 the label is hidden and
    /// emptied.
    /// </summary>
    void ShopTrixUpdateValues()
    {
        for (int i = 0; i < 3; ++i)
        {
            this.trix_box_text[0][i].text = Base.trix.Spin_Score[i].ToString();
            this.trix_box_text[1][i].text = Base.trix.FrontFlip_Score[i].ToString();
            this.trix_box_text[2][i].text = Base.trix.BackFlip_Score[i].ToString();
            NGUITools.SetActive(this.trix_box_bought[0][i], (Base.profile.spinLevel > i));
            NGUITools.SetActive(this.trix_box_bought[1][i], (Base.profile.frontFlipLevel > i));
            NGUITools.SetActive(this.trix_box_bought[2][i], (Base.profile.backFlipLevel > i));
            UpdateTrixSection(0, i, Base.profile.spinLevel);
            UpdateTrixSection(1, i, Base.profile.frontFlipLevel);
            UpdateTrixSection(2, i, Base.profile.backFlipLevel);
        }
        NGUITools.SetActive(this.trix_price[0].gameObject, Base.profile.spinLevel < 3);
        NGUITools.SetActive(this.trix_price[1].gameObject, Base.profile.frontFlipLevel < 3);
        NGUITools.SetActive(this.trix_price[2].gameObject, Base.profile.backFlipLevel < 3);
        this.trix_price[0].text = (Base.profile.spinLevel < 3) ? Base.trix.Spin_Price[Base.profile.spinLevel+1].ToString() : string.Empty;
        this.trix_price[1].text = (Base.profile.frontFlipLevel < 3) ? Base.trix.FrontFlip_Price[Base.profile.frontFlipLevel+1].ToString() : string.Empty;
        this.trix_price[2].text = (Base.profile.backFlipLevel < 3) ? Base.trix.BackFlip_Price[Base.profile.backFlipLevel+1].ToString() : string.Empty;
        
        this.money.text = Base.profile.money.ToString();
		this.gold.text = Base.profile.gold.ToString();
    }
    
    /// <summary>
    /// field is a copy of the caller's level, so the increment stays local. The column equal to
    /// level+1 is drawn at full alpha with a shadow and every other column at 0.15. Level 1
    /// highlights column 2. Level 2 gives 3, which matches none of columns 0..2, so all of them are
    /// dimmed.
    /// </summary>
    void UpdateTrixSection(int i, int j, sbyte field)
    {
        field += 1;
        this.trix_box_text[i][j].alpha = (field == j) ? 1f : 0.15f;
        this.trix_box_text[i][j].effectStyle = (field == j) ? UILabel.Effect.Shadow : UILabel.Effect.None;
    }
    
    /// <summary>
    /// If the next level is affordable, the purchase goes straight to the confirm step. Otherwise
    /// the money tab opens. The price read is the same level+1 entry the label shows.
    /// </summary>
    public void OnTrixSpinBuy()
    {
        if (Base.trix.Spin_Price[Base.profile.spinLevel+1] <= Base.profile.money) { OnTrixSpinConfirm(); }
        else { OnBtnShopMoney(); };
    }
    
    /// <summary>
    /// Checks the price again, because this handler is public and a button can call it directly. It
    /// spends, hides the popup, raises the level (capped at 3), redraws the tab and logs an
    /// analytics event.
    /// </summary>
    public void OnTrixSpinConfirm()
    {
        if (Base.trix.Spin_Price[Base.profile.spinLevel+1] <= Base.profile.money)
        {
            Base.SpendMoney(Base.trix.Spin_Price[Base.profile.spinLevel+1]);
            NGUITools.SetActive(trix_confirm[0], false);
            if (Base.profile.spinLevel < 3) { Base.profile.spinLevel++; }
            ShopTrixUpdateValues();
			FlurryAndroid.logEvent("TrixSpinConfirm");
        }
    }
    
    /// <summary>
    /// Same flow as the spin handler, using the front-flip level and price table.
    /// </summary>
    public void OnTrixFrontFlip()
    {
        if (Base.trix.FrontFlip_Price[Base.profile.frontFlipLevel+1] <= Base.profile.money) { OnTrixFrontFlipConfirm(); }
        else { OnBtnShopMoney(); };
    }
    
    /// <summary>
    /// Same steps as the spin confirm, for the front flip, using popup index 1.
    /// </summary>
    public void OnTrixFrontFlipConfirm()
    {
        if (Base.trix.FrontFlip_Price[Base.profile.frontFlipLevel+1] <= Base.profile.money)
        {
            Base.SpendMoney(Base.trix.FrontFlip_Price[Base.profile.frontFlipLevel+1]);
            NGUITools.SetActive(trix_confirm[1], false);
            if (Base.profile.frontFlipLevel < 3) { Base.profile.frontFlipLevel++; }
            ShopTrixUpdateValues();
			FlurryAndroid.logEvent("TrixFrontFlipConfirm");
        }
    }
    
    /// <summary>
    /// Same flow as the spin handler, using the back-flip level and price table.
    /// </summary>
    public void OnTrixBackFlip()
    {
        if (Base.trix.BackFlip_Price[Base.profile.backFlipLevel+1] <= Base.profile.money) { OnTrixBackFlipConfirm(); }
        else { OnBtnShopMoney(); };
    }
    
    /// <summary>
    /// Same steps as the spin confirm, for the back flip, using popup index 2.
    /// </summary>
    public void OnTrixBackFlipConfirm()
    {
        if (Base.trix.BackFlip_Price[Base.profile.backFlipLevel+1] <= Base.profile.money)
        {
            Base.SpendMoney(Base.trix.BackFlip_Price[Base.profile.backFlipLevel+1]);
            NGUITools.SetActive(trix_confirm[2], false);
            if (Base.profile.backFlipLevel < 3) { Base.profile.backFlipLevel++; }
            ShopTrixUpdateValues();
			FlurryAndroid.logEvent("TrixBackFlipConfirm");
        }
    }
    
    /// <summary>
    /// Hides all three trick popups, all five boost popups and the board popup.
    /// </summary>
    public void HideConfirm()
    {
        for (int i = 0; i < 3; ++i) { NGUITools.SetActive(trix_confirm[i], false); }
        for (int i = 0; i < 5; ++i) { NGUITools.SetActive(boost_confirm[i], false); }
        NGUITools.SetActive(board_confirm, false);
    }
    
    /// <summary>
    /// Captions show each boost tier's duration in seconds. Unlike the tricks, the price comes from
    /// the tier equal to the current level, so currentParachute 0 shows parachute[0]. The price is
    /// hidden and emptied once a level reaches 4.
    /// </summary>
    void ShopBoostUpdateValues()
    {
        for (int i = 0; i < 4; ++i)
        {
            this.boost_box_text[0][i].text = Base.bonusesTimer.parachute[i] + "s";
            this.boost_box_text[1][i].text = Base.bonusesTimer.coins[i] + "s";
            this.boost_box_text[2][i].text = Base.bonusesTimer.unbreakable[i] + "s";
            this.boost_box_text[3][i].text = Base.bonusesTimer.speedUp[i] + "s";
            this.boost_box_text[4][i].text = Base.bonusesTimer.speedDown[i] + "s";

            NGUITools.SetActive(this.boost_box_bought[0][i], (Base.profile.currentParachute > i));
            NGUITools.SetActive(this.boost_box_bought[1][i], (Base.profile.currentCoins > i));
            NGUITools.SetActive(this.boost_box_bought[2][i], (Base.profile.currentUnbreakable > i));
            NGUITools.SetActive(this.boost_box_bought[3][i], (Base.profile.currentSpeedUp > i));
            NGUITools.SetActive(this.boost_box_bought[4][i], (Base.profile.currentSpeedDown > i));
            UpdateBoostSection(0, i, Base.profile.currentParachute);
            UpdateBoostSection(1, i, Base.profile.currentCoins);
            UpdateBoostSection(2, i, Base.profile.currentUnbreakable);
            UpdateBoostSection(3, i, Base.profile.currentSpeedUp);
            UpdateBoostSection(4, i, Base.profile.currentSpeedDown);
        }
        NGUITools.SetActive(this.boost_price[0].gameObject, Base.profile.currentParachute < 4);
        NGUITools.SetActive(this.boost_price[1].gameObject, Base.profile.currentCoins < 4);
        NGUITools.SetActive(this.boost_price[2].gameObject, Base.profile.currentUnbreakable < 4);
        NGUITools.SetActive(this.boost_price[3].gameObject, Base.profile.currentSpeedUp < 4);
        NGUITools.SetActive(this.boost_price[4].gameObject, Base.profile.currentSpeedDown < 4);
        this.boost_price[0].text = (Base.profile.currentParachute < 4) ? Base.bonusPrices.parachute[Base.profile.currentParachute].ToString() : string.Empty; 
        this.boost_price[1].text = (Base.profile.currentCoins < 4) ? Base.bonusPrices.coins[Base.profile.currentCoins].ToString() : string.Empty; 
        this.boost_price[2].text = (Base.profile.currentUnbreakable < 4) ? Base.bonusPrices.unbreakable[Base.profile.currentUnbreakable].ToString() : string.Empty;
        this.boost_price[3].text = (Base.profile.currentSpeedUp < 4) ? Base.bonusPrices.speedUp[Base.profile.currentSpeedUp].ToString() : string.Empty;
        this.boost_price[4].text = (Base.profile.currentSpeedDown < 4) ? Base.bonusPrices.speedDown[Base.profile.currentSpeedDown].ToString() : string.Empty;


        this.money.text = Base.profile.money.ToString();
        this.gold.text = Base.profile.gold.ToString();
    }
    
    /// <summary>
    /// Same highlight rule as UpdateTrixSection: the column equal to level+1 is emphasised, so
    /// level 0 highlights column 1.
    /// </summary>
    void UpdateBoostSection(int i, int j, sbyte field)
    {
        field += 1;
        this.boost_box_text[i][j].alpha = (field == j) ? 1f : 0.15f;
        this.boost_box_text[i][j].effectStyle = (field == j) ? UILabel.Effect.Shadow : UILabel.Effect.None;
    }
	
	/// <summary>
	/// Activates only the panel whose name matches exactly. An unknown name hides every panel and
	/// selects back2. Each known screen then runs its entry animation and its own setup.
	/// </summary>
	void ShowScreen(string screen)
	{

		NGUITools.SetActive(screenChar.gameObject, (screen == "screenChar"));
		NGUITools.SetActive(screenMain.gameObject, (screen == "screenMain"));
		NGUITools.SetActive(screenNetwork.gameObject, (screen == "screenNetwork"));
		NGUITools.SetActive(screenSettings.gameObject, (screen == "screenSettings"));
		NGUITools.SetActive(screenShop.gameObject, (screen == "screenShop"));
        NGUITools.SetActive(screenOffer.gameObject, (screen == "screenOffer"));
        switch (screen)
        {
            case "screenChar":
                // UpdateCharScreen runs before the snapshot, and the snapshot is taken from the
                // profile as it is on entry. Back and money-shop navigation restore to that
                // snapshot.
                screenChar.ShowCongoStyle();
                UpdateCharScreen();
                OnBoarderSelect(_boarderIdx, false);
                initBoard = Base.profile.currentBoardSkin;
                initChar = Base.profile.model;
				FlurryAndroid.logEvent("Enter characters");
                break;
            case "screenMain":
                screenMain.ShowCongoStyle();
                break;
            case "screenShop":
                screenShop.ShowCongoStyle();
                // The shop always opens on the trix tab.
                OnBtnShopTrix();
				FlurryAndroid.logEvent("Enter shop");
                break;
            case "screenSettings":
                screenSettings.ShowCongoStyle();
                UpdateSettings();
				FlurryAndroid.logEvent("Enter settings");
                break;
            case "screenNetwork":
                screenNetwork.ShowCongoStyle();
				FlurryAndroid.logEvent("Enter single&tutorial");
                break;
            case "screenOffer":
                screenOffer.ShowCongoStyle();
                break;
        }

        // back1 appears only behind the main screen. back2 appears behind every other screen.
        NGUITools.SetActive(back1, (screen == "screenMain"));
        NGUITools.SetActive(back2, (screen != "screenMain"));
	}

    /// <summary>
    /// Buys parachute tier currentParachute if affordable. Otherwise it opens the money tab.
    /// </summary>
    public void OnBoostSection1()
    {
        if (Base.bonusPrices.parachute[Base.profile.currentParachute] <= Base.profile.money) { OnBoostSection1Confirm(); }
        else { OnBtnShopMoney(); };
    }
    
    /// <summary>
    /// Checks again, spends the price for the current tier, hides popup 0, raises the tier (capped
    /// at 4), redraws and logs the event.
    /// </summary>
    public void OnBoostSection1Confirm()
    {
    	if (Base.bonusPrices.parachute[Base.profile.currentParachute] <= Base.profile.money)
		{
        	Base.SpendMoney(Base.bonusPrices.parachute[Base.profile.currentParachute]);
        	NGUITools.SetActive(boost_confirm[0], false);
			if (Base.profile.currentParachute < 4) { Base.profile.currentParachute++; }
        	ShopBoostUpdateValues();
			FlurryAndroid.logEvent("BoostSection1Confirm");
		}
    }
    
    
    /// <summary>
    /// Coin-boost version of the affordability check.
    /// </summary>
    public void OnBoostSection2()
    {
        if (Base.bonusPrices.coins[Base.profile.currentCoins] <= Base.profile.money) { OnBoostSection2Confirm(); }
        else { OnBtnShopMoney();};
    }
    
    /// <summary>
    /// Like the parachute confirm, except that a failed check here also switches to the money tab.
    /// </summary>
    public void OnBoostSection2Confirm()
    {
        if (Base.bonusPrices.coins[Base.profile.currentCoins] <= Base.profile.money)
		{
        	Base.SpendMoney(Base.bonusPrices.coins[Base.profile.currentCoins]);
        	NGUITools.SetActive(boost_confirm[1], false);
        	if (Base.profile.currentCoins < 4) { Base.profile.currentCoins++; }
        	ShopBoostUpdateValues();
			FlurryAndroid.logEvent("BoostSection2Confirm");
		}
		else
		{
			OnBtnShopMoney();
		}
    }
    
    
    /// <summary>
    /// Unbreakable-boost version of the affordability check.
    /// </summary>
    public void OnBoostSection3()
    {
        if (Base.bonusPrices.unbreakable[Base.profile.currentUnbreakable] <= Base.profile.money) { OnBoostSection3Confirm(); }
        else { OnBtnShopMoney();};
    }
    
    /// <summary>
    /// Same as the coin-boost confirm for the unbreakable boost, using popup 2, including the
    /// switch to the money tab when the boost is unaffordable.
    /// </summary>
    public void OnBoostSection3Confirm()
    {
        if (Base.bonusPrices.unbreakable[Base.profile.currentUnbreakable] <= Base.profile.money)
		{
        	Base.SpendMoney(Base.bonusPrices.unbreakable[Base.profile.currentUnbreakable]);
        	NGUITools.SetActive(boost_confirm[2], false);
        	if (Base.profile.currentUnbreakable < 4) { Base.profile.currentUnbreakable++; }
        	ShopBoostUpdateValues();
			FlurryAndroid.logEvent("BoostSection3Confirm");
		}
		else
		{
			OnBtnShopMoney();
		}
    }
    
    /// <summary>
    /// Speed-up version of the affordability check.
    /// </summary>
    public void OnBoostSection4()
    {
    	if (Base.bonusPrices.speedUp[Base.profile.currentSpeedUp] <= Base.profile.money) { OnBoostSection4Confirm(); }
        else { OnBtnShopMoney(); };
    }
    
    /// <summary>
    /// Same steps as the parachute confirm for speed-up, using popup 3. Nothing happens when the
    /// boost is unaffordable.
    /// </summary>
    public void OnBoostSection4Confirm()
    {
        if (Base.bonusPrices.speedUp[Base.profile.currentSpeedUp] <= Base.profile.money)
		{
        	Base.SpendMoney(Base.bonusPrices.speedUp[Base.profile.currentSpeedUp]);
        	NGUITools.SetActive(boost_confirm[3], false);
        	if (Base.profile.currentSpeedUp < 4) { Base.profile.currentSpeedUp++; }
        	ShopBoostUpdateValues();
			FlurryAndroid.logEvent("BoostSection4Confirm");
		}
    }
    
    /// <summary>
    /// Speed-down version of the affordability check.
    /// </summary>
    public void OnBoostSection5()
    {
    	if (Base.bonusPrices.speedDown[Base.profile.currentSpeedDown] <= Base.profile.money) { OnBoostSection5Confirm(); }
        else { OnBtnShopMoney(); };
    }
    
    /// <summary>
    /// Same steps as the parachute confirm for speed-down, using popup 4.
    /// </summary>
    public void OnBoostSection5Confirm()
    {
        if (Base.bonusPrices.speedDown[Base.profile.currentSpeedDown] <= Base.profile.money)
		{
        	Base.SpendMoney(Base.bonusPrices.speedDown[Base.profile.currentSpeedDown]);
        	NGUITools.SetActive(boost_confirm[4], false);
        	if (Base.profile.currentSpeedDown < 4) { Base.profile.currentSpeedDown++; }
        	ShopBoostUpdateValues();
			FlurryAndroid.logEvent("BoostSection5Confirm");
		}
    }

    /// <summary>
    /// Shows a marker for every index below the current board number, so number 3 lights markers
    /// 0..2. The next-board column reads Base.boards[number+1] only when that index exists;
    /// otherwise those labels keep their previous text. The price button and the right column are
    /// hidden once the number reaches 10.
    /// </summary>
    void UpdateBoardUpgrades()
    {
        for (int i = 0; i < 10; ++i) { NGUITools.SetActive(board_box_bought[i], (Base.profile.currentBoard.number > i)); }
		board_curr_mult.text = Base.profile.currentBoard.multiplicator.ToString() + "x";
        board_curr_speed.text = Base.profile.currentBoard.maxSpeed.ToString() + " km/h";
        
        if (Base.profile.currentBoard.number + 1 < Base.boards.Length)
        {
		    board_next_mult.text = Base.boards[Base.profile.currentBoard.number+1].multiplicator.ToString() + "x";
		    board_next_speed.text = Base.boards[Base.profile.currentBoard.number+1].maxSpeed.ToString() + " km/h";
	        board_price.text = Base.boards[Base.profile.currentBoard.number+1].price.ToString();
        }
		
		this.money.text = Base.profile.money.ToString();
		this.gold.text = Base.profile.gold.ToString();
		NGUITools.SetActive(this.board_price.transform.parent.gameObject, Base.profile.currentBoard.number < 10);
		NGUITools.SetActive(board_right_stick, Base.profile.currentBoard.number < 10);
    }
    
    /// <summary>
    /// Opens the upgrade confirm if the next board's price is affordable. Otherwise it opens the
    /// money tab.
    /// </summary>
    public void OnBoardUpgrade()
    {
        if (Base.boards[Base.profile.currentBoard.number+1].price <= Base.profile.money) { OnBoardUpgradeConfirm(); }
        else { OnBtnShopMoney(); };        
    }
    
    /// <summary>
    /// The profile's board is replaced with the next entry in Base.boards, so its number,
    /// multiplier and speed all change together. Reaching board number 5 or 10 unlocks the matching
    /// achievement.
    /// </summary>
    public void OnBoardUpgradeConfirm()
    {
        if (Base.boards[Base.profile.currentBoard.number+1].price <= Base.profile.money)
        {
            Base.SpendMoney((uint)Base.boards[Base.profile.currentBoard.number+1].price);
            Base.profile.currentBoard = Base.boards[Base.profile.currentBoard.number+1];
            UpdateBoardUpgrades();
			FlurryAndroid.logEvent("BoardUpgradeConfirm");

            if (Base.profile.currentBoard.number == 5)
                PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_BOARD_5", true);
            else if (Base.profile.currentBoard.number == 10)
                PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_BOARD_10", true);
        }
    }



	
	/// <summary>
	/// On the character screen, a visible buy button means the previewed skin or character is not
	/// owned. In that case the profile is set back to the snapshot from entry. initChar "Jackson"
	/// maps back to index 0, and any other name to 1. The profile is then saved encrypted.
	/// </summary>
	public void OnBackBtn()
	{
        if (screenChar.gameObject.activeSelf)
        {
            if (btn_buy_board_gold.transform.parent.gameObject.activeSelf)
            {
                Base.profile.currentBoardSkin = (sbyte)initBoard;
                OnBoardSelect(Base.profile.currentBoardSkin, true);
            }
            if (btn_buy_char.gameObject.activeSelf)
            {
                Base.profile.model = initChar;
                _boarderIdx = (initChar == "Jackson") ? 0 : 1;
            }
        }
		this.ShowMainScreen();
		Saver.EncryptProfileFile();
	}
	
	/// <summary>
	/// Public wrappers so that UI buttons can open each screen through ShowScreen.
	/// </summary>
	public void ShowMainScreen()
	{
        ShowScreen("screenMain");
    }

    public void ShowCharScreen()
    {
        ShowScreen("screenChar");
    }

    public void ShowShopScreen()
    {
        ShowScreen("screenShop");
    }

    public void ShowSettingsScreen()
    {
        ShowScreen("screenSettings");

    }

    public void ShowNetworkScreen()
    {
        ShowScreen("screenNetwork");
    }

    /// <summary>
    /// Indices outside 0..4 are ignored. Only the chosen tab and its highlight stay active, and the
    /// highlight tween replays from its start. The add-money button is hidden while the money tab
    /// (4) is open and shown on every other tab.
    /// </summary>
    private void SelectShopTab(int idx)
    {
        if (idx < 0 || idx >= 5) { return; }

        for (int i = 0; i < 5; ++i)
        {
            NGUITools.SetActive(btnShopHighlight[i].gameObject, i == idx);
            NGUITools.SetActive(shopScreen[i].gameObject, i == idx);
        }
        shopScreen[idx].ShowCongoStyle();
        btnShopHighlight[idx].ResetToBeginning();
        btnShopHighlight[idx].PlayForward();
        NGUITools.SetActive(moneyScreenAddMoney, !shopScreen[4].gameObject.activeSelf);
    }

    public void OnBtnShopTrix() { SelectShopTab(0); }
    public void OnBtnShopBoost() { SelectShopTab(1); }
    public void OnBtnShopBoard() { SelectShopTab( 2); }
    /// <summary>
    /// These two tabs show store prices or premium state, so they are refreshed each time they
    /// open.
    /// </summary>
    public void OnBtnShopBoost2() { SelectShopTab(3); UpdateBoosts2(); }
    public void OnBtnShopMoney() { SelectShopTab(4); UpdateMoney(); }

    /// <summary>
    /// Accepts 0..3. Only the selected boarder stays active, and the fade plays only when animate
    /// is true.
    /// </summary>
    private void OnBoarderSelect(int idx, bool animate)
    {
        if (idx < 0 || idx > 3) { return; }
        for (int i = 0; i < 4; ++i)
        {
            NGUITools.SetActive(boarders[i].gameObject, i == idx);
        }
        if (animate)
        {
            boarders[idx].ResetToBeginning();
            boarders[idx].PlayForward();
        }
    }

    /// <summary>
    /// Cycles 0, 1, 0 with %2. UpdateCharScreen reads the new index for the price and ownership
    /// checks, then UpdateChar writes the model name to the profile.
    /// </summary>
    public void OnBtnBoarderNext()
    {
        _boarderIdx++;
        _boarderIdx %= 2;
        OnBoarderSelect(_boarderIdx, true);

        UpdateCharScreen();
        UpdateChar();
    }

    void UpdateChar()
    {
        if (_boarderIdx == 1)
            Base.profile.model = "Sarah";
        else
            Base.profile.model = "Jackson";
    }

    /// <summary>
    /// Steps back through the same two indices: 0 goes to 1 and 1 goes to 0.
    /// </summary>
    public void OnBtnBoarderPrev()
    {
        _boarderIdx = (_boarderIdx <= 0) ? 1 : _boarderIdx - 1;
        OnBoarderSelect(_boarderIdx, true);
		
		UpdateCharScreen();
        UpdateChar();
    }

    /// <summary>
    /// Accepts 0..10. The board and its page dot are the only ones left active.
    /// </summary>
    private void OnBoardSelect(int idx, bool animate)
    {
        if (idx < 0 || idx > 10) { return; }
        for (int i = 0; i < 11; ++i)
        {
            NGUITools.SetActive(boards[i].gameObject, i == idx);
            NGUITools.SetActive(boardsDots[i], i == idx);
        }
        if (animate)
        {
            boards[idx].ResetToBeginning();
            boards[idx].PlayForward();
        }
    }

    /// <summary>
    /// Writes the preview into the profile right away. It wraps with %11, so skin 10 becomes 11 and
    /// then 0. OnBackBtn and GoToMoneyShop restore the snapshot if the skin is not bought.
    /// </summary>
    public void OnBtnBoardNext()
    {
        Base.profile.currentBoardSkin++;
        Base.profile.currentBoardSkin %= 11;
        OnBoardSelect(Base.profile.currentBoardSkin, true);
		
		UpdateCharScreen();
    }

    /// <summary>
    /// Wraps from 0 to 10. Any other value steps down by one.
    /// </summary>
    public void OnBtnBoardPrev()
    {
        Base.profile.currentBoardSkin = (Base.profile.currentBoardSkin <= 0) ? (sbyte)10 : (sbyte)(Base.profile.currentBoardSkin - 1);
        OnBoardSelect(Base.profile.currentBoardSkin, true);
        UpdateCharScreen();
    }

    /// <summary>
    /// Only asks the store for the premium-life product. The profile changes in
    /// BuyDoubleHeart_Confirm.
    /// </summary>
    public void OnBuyDoubleHeart()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.plus_heart");
    }

    /// <summary>
    /// Sets premium life, and the redraw then dims and disables both premium-life buttons.
    /// </summary>
    public void BuyDoubleHeart_Confirm()
    {
        Base.profile.premiumLive = true;
        UpdateAllControls();
    }
    
    /// <summary>
    /// Asks the store for the double-coins product. BuyDoubleCoin_Confirm applies it.
    /// </summary>
    public void OnBuyDoubleCoin()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.double_coins");
    }

    public void BuyDoubleCoin_Confirm()
    {
        Base.profile.premiumCoin = true;
        UpdateAllControls();
    }
    
    /// <summary>
    /// Coin packs 1..4 credit 10000, 75000, 150000 and 750000 coins in their confirm methods. The
    /// event is logged in the confirm for packs 1 and 2, and when the purchase is requested for
    /// packs 3 and 4.
    /// </summary>
    public void OnBuyCoins01 ()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__coins_1");
    }
    public void BuyCoins01_Confirm()
    {
		
        Base.AddMoney(10000);
        UpdateAllControls();
		FlurryAndroid.logEvent("BuyCoins01");
    }
    public void OnBuyCoins02 ()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__coins_2");
    }
    public void BuyCoins02_Confirm()
    {
		
        Base.AddMoney(75000);
        UpdateAllControls();
        FlurryAndroid.logEvent("BuyCoins02");
    }
    public void OnBuyCoins03 ()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__coins_3");
        FlurryAndroid.logEvent("BuyCoins03");
    }
    public void BuyCoins03_Confirm()
    {
		
        Base.AddMoney(150000);
        UpdateAllControls();
    }
    public void OnBuyCoins04 ()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__coins_4");
        FlurryAndroid.logEvent("BuyCoins04");
    }
    public void BuyCoins04_Confirm()
    {
		
        Base.AddMoney(750000);
        UpdateAllControls();
    }
    /// <summary>
    /// The gold packs only send purchase requests. Pack 1 logs no analytics event.
    /// </summary>
    public void OnBuyGold01 ()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_1");
    }
    public void OnBuyGold02 ()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_2");
        FlurryAndroid.logEvent("BuyGold02");
    }

    public void OnBuyGold03()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_3");
        FlurryAndroid.logEvent("BuyGold03");
    }

    public void OnBuyGold04()
    {
		InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_4");
        FlurryAndroid.logEvent("BuyGold04");
    }

    /// <summary>
    /// Owned premium items get alpha 0.3 and a disabled button. Consumable counts come from the
    /// profile. Store prices are read only once InAppShop exists, and the offer-screen label copies
    /// the shop tab's premium-life price.
    /// </summary>
    void UpdateBoosts2()
    {
        this.money.text = Base.profile.money.ToString();
        this.gold.text = Base.profile.gold.ToString();

        for (int i = 0; i < 2; ++i)
        {
            if (Base.profile.premiumLive)
            {
                premiumLife_w[i].alpha = 0.3f;
                premiumLife_btn[i].enabled = false;
            }
            else
            {
                premiumLife_w[i].alpha = 1.0f;
                premiumLife_btn[i].enabled = true;
            }
        }


        if (Base.profile.premiumCoin)
        {
            premiumDBCoin_w.alpha = 0.3f;
            premiumDbCoin_btn.enabled = false;
        }
        else
        {
            premiumDBCoin_w.alpha = 1f;
            premiumDbCoin_btn.enabled = true;
        }

        unbreakableAmount.text = Base.profile.immortal.ToString();
        plus1coinAmount.text = Base.profile.plus1coins.ToString();
		if (InAppShop.instance != null)
		{
			premiumLife_price[0].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.plus_heart");
			premiumLife_price[1].text = premiumLife_price[0].text;
			premiumDBCoin_price.text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.double_coins");
		}
    }

    /// <summary>
    /// Spends the fixed coin price and adds one to the immortal count. If the player has too few
    /// coins, the money tab opens instead.
    /// </summary>
    public void OnBuyImmortal()
    {
        if (Base.profile.money >= price_immortal)
        {
            Base.SpendMoney(price_immortal);
            Base.profile.immortal++;
            UpdateBoosts2();
            FlurryAndroid.logEvent("BuyImmortal");
        }
        else
        {
            OnBtnShopMoney();
        }
    }

    /// <summary>
    /// Same as OnBuyImmortal for the plus-one-coin consumable and its own price.
    /// </summary>
    public void OnBuyPlus1Coin()
    {
        if (Base.profile.money >= price_plus1coin)
        {
            Base.SpendMoney(price_plus1coin);
            Base.profile.plus1coins++;
            UpdateBoosts2();
            FlurryAndroid.logEvent("BuyPlus1Coin");
        }
        else
        {
            OnBtnShopMoney();
        }
    }

    /// <summary>
    /// Fills the eight pack price labels from the store. Until InAppShop exists, the labels keep
    /// their scene text.
    /// </summary>
    void UpdateMoney()
    {
        if (InAppShop.instance != null)
        {
			prices[0][0].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__coins_1");
			prices[0][1].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__coins_2");
			prices[0][2].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__coins_3");
			prices[0][3].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__coins_4");
			
			prices[1][0].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__gold_1");
			prices[1][1].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__gold_2");
			prices[1][2].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__gold_3");
			prices[1][3].text = InAppShop.instance.ProductPrice("com.cyrevex.snowboard_run.buy__gold_4");
		}
    }


    /// <summary>
    /// The "controls" key defaults to 0. A value of 0 highlights tilt and 1 highlights swipe; any
    /// other value highlights neither. "allSound" defaults to 1, and the cross is shown only when
    /// it is 0.
    /// </summary>
    void UpdateSettings()
    {
        int controls = PlayerPrefs.GetInt("controls", 0);
		Debug.Log("CONTROLS: " + controls);
        NGUITools.SetActive(tiltControl_h, (controls == 0));
        NGUITools.SetActive(swipeControl_h, (controls == 1));

        /* music */
        int music = PlayerPrefs.GetInt("allSound", 1);
        NGUITools.SetActive(sound_off, music == 0 ? true : false);
    }

    /// <summary>
    /// A missing key counts as sound on, so the first press turns sound off. The new state goes to
    /// the music object first, then to PlayerPrefs, and only then is the settings screen redrawn.
    /// </summary>
    public void OnSoundChanged()
    {
        bool music = (PlayerPrefs.GetInt("allSound", 1) == 1) ? true : false;
        music = !music; 
        Base.music.soundState = music;
        Base.music.MusicSwitch(music);
        PlayerPrefs.SetInt("allSound", music ? 1 : 0);
        UpdateSettings();
    }

    /// <summary>
    /// Stores the tilt scheme (0) and redraws the highlights.
    /// </summary>
    public void OnTiltControlChanged()
    {
        PlayerPrefs.SetInt("controls", 0);
        UpdateSettings();
        Debug.Log("OnTiltControlSelected");
    }

    /// <summary>
    /// Stores the swipe scheme (1) and redraws the highlights.
    /// </summary>
    public void OnSwipeControlChanged()
    {
        PlayerPrefs.SetInt("controls", 1);
        UpdateSettings();
        Debug.Log("OnSwipeControlSelected");
    }

	/// <summary>
	/// Escape is the key Unity reports for the Android back button. On the main screen it stops the
	/// music, saves the profile, ends the analytics session and quits two seconds later through
	/// Invoke. On any other screen it acts as the back button.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (screenMain.gameObject.activeSelf) 
			{ 
				Base.music.MusicSwitch(false);
				Saver.EncryptProfileFile();
				FlurryAndroid.onEndSession();
				this.Invoke("ExitGame", 2);
			}
			else { this.OnBackBtn(); }
		}
	}
	
	void ExitGame() { Application.Quit(); }
	
	
	/// <summary>
	/// Players with no finished level get the tutorial. Otherwise Random.Range(0,10) returns 0..9,
	/// and values below 5 pick place1, an even split. The start counters are not changed here.
	/// </summary>
	public void StartVersusMode()
	{
		if (Base.profile.totalLevelFinished == 0)
		{
			this.StartLocationTutor();
			return;
		}
		
		int ran = Random.Range(0,10);
		if (ran < 5) { Base.loadInfo.location = "place1"; }
		else { Base.loadInfo.location = "place2"; }
		
		Base.loadInfo.gameType = Base.GameType.MultAsync;
		this.LoadLocation(Base.loadInfo.location);
	}
	
	/// <summary>
	/// Starts place1 in single infinite mode.
	/// </summary>
	public void StartLocation1 ()
	{
		Base.loadInfo.location = "place1";
		// Counts how often place1 was started while the game runs; StartLocation uses the gap
		// between the two counters to stop one location repeating too often.
		locationLoaded[0]++;
		Base.loadInfo.gameType = Base.GameType.SingleInfinite;
		this.LoadLocation(Base.loadInfo.location);
	}
    
    /// <summary>
    /// Starts place2 in single infinite mode and counts the start in locationLoaded[1].
    /// </summary>
    public void StartLocation2 ()
	{
		Base.loadInfo.location = "place2";
		locationLoaded[1]++;
		Base.loadInfo.gameType = Base.GameType.SingleInfinite;
		this.LoadLocation(Base.loadInfo.location);
	}
	
	/// <summary>
	/// Starts the tutorial scene in tutorial mode. It is reached from StartLocation and
	/// StartVersusMode until a level has been finished.
	/// </summary>
	public void StartLocationTutor()
	{
		Base.loadInfo.location = "tutorial";
		Base.loadInfo.gameType = Base.GameType.Tutorial;
		this.LoadLocation(Base.loadInfo.location);
	}
	
	public void StartLocation()
	{
		if (Base.profile.totalLevelFinished == 0)
		{
			this.StartLocationTutor();
			return;
		}
		
		// A gap above 3 forces place2 and one below -3 forces place1; anything else is a coin
		// flip. With counts 5 and 1 the gap is 4, so place2 is started. The counters are sbyte, so
		// past 127 they wrap to -128 in the default unchecked context.
		sbyte interval = (sbyte)(locationLoaded[0]-locationLoaded[1]);
		if (interval > 3)
		{
			this.StartLocation2();
		}
		else if (interval < -3)
		{
			this.StartLocation1();			
		}
		else
		{
			int ran = Random.Range(0,10);
			if (ran < 5) { this.StartLocation1 (); }
			else { this.StartLocation2 (); }
		}
		
	}

    
    /// <summary>
    /// The loaded flag makes the first call the only one that acts. It needs a SplashScreen
    /// component on this GameObject and at least two music audio sources, which are set to half the
    /// music volume while the splash plays.
    /// </summary>
    public void LoadLocation (string scene) 
	{ 
			if (loaded) { return; }
			connect.StopAllCoroutines();
			loaded = true;
			
			Base.SetLoadingParameters();

			SplashScreen ss;	
			ss = GetComponent<SplashScreen>(); 
			ss.levelToLoad = scene;
			ss.StartSplash();
			float half = Base.music.volume * 0.5f;
			Base.music.audioSources[0].volume = half;
			Base.music.audioSources[1].volume = half;

	}

	/// <summary>
	/// Disabling the component stops Unity from calling Update, so Escape is no longer handled
	/// here.
	/// </summary>
	public void MenuOff ()
	{
		this.enabled = false;	
	}

    /// <summary>
    /// If the player is not signed in, this only starts sign-in. The leaderboard opens on a later
    /// press once signed in.
    /// </summary>
    public void OnBtnLeaderboards()
    {
        if (PlayGameServices.isSignedIn() )
        {
            Debug.Log("PlayGames: isSignedIn : showLeaderboard");
            PlayGameServices.showLeaderboards();
        }
        else
        {
            Debug.Log("PlayGames: authenticating");
            PlayGameServices.authenticate();
        }
    }

    /// <summary>
    /// Same sign-in rule as OnBtnLeaderboards, for the achievements screen.
    /// </summary>
    public void OnBtnAchievements()
    {
        if (PlayGameServices.isSignedIn() )
        {
            Debug.Log("PlayGames: isSignedIn : showAchievements");
            PlayGameServices.showAchievements();
        }
        else
        {
            Debug.Log("PlayGames: authenticating");
            PlayGameServices.authenticate();
        }
    }
	/// <summary>
	/// Base.boards is indexed here by skin index for skin prices. owned is true when the skin is
	/// not yet in ownedSkins, and boughtCharacter is true when the character is not yet bought. For
	/// example, an unowned coin-priced skin with a bought character shows the board button with its
	/// coin icon and price, plus both balance panels and add-money.
	/// </summary>
	public void UpdateCharScreen()
	{
        OnBoardSelect(Base.profile.currentBoardSkin, false);
        board_skin_price_gold.text = Base.boards[Base.profile.currentBoardSkin].skinPrice.ToString();
        board_skin_price_coins.text = Base.boards[Base.profile.currentBoardSkin].skinPrice.ToString();
        btn_buy_char_price_gold.text = Base.modelPrices[this._boarderIdx].ToString();
		
		charScreenGold.text = Base.profile.gold.ToString();
        charScreenCoins.text = Base.profile.money.ToString();
		
		
		bool owned = !Base.profile.ownedSkins[Base.profile.currentBoardSkin];
		bool inGold = Base.boards[Base.profile.currentBoardSkin].skinPriceInGold;
		bool boughtCharacter = !Base.profile.boughtModel[_boarderIdx];
		

			
		NGUITools.SetActive(this.btn_buy_char, boughtCharacter);
		NGUITools.SetActive(this.btn_buy_board_gold.transform.parent.gameObject, owned);
		
		NGUITools.SetActive(this.charScreenGold.transform.parent.gameObject, boughtCharacter || owned);
        NGUITools.SetActive(this.board_skin_price_gold.gameObject, owned && inGold);
        NGUITools.SetActive(this.btn_buy_board_gold, owned && inGold);

		NGUITools.SetActive(charScreenAddMoney, boughtCharacter || owned);
		
        NGUITools.SetActive(this.charScreenCoins.transform.parent.gameObject, owned || boughtCharacter);
        NGUITools.SetActive(this.board_skin_price_coins.gameObject, owned && !inGold);
        NGUITools.SetActive(this.btn_buy_board_coins, owned && !inGold);

    }
    
    /// <summary>
    /// Charges gold or coins depending on the skin's skinPriceInGold flag, marks the skin owned and
    /// redraws. If the player cannot afford it, GoToMoneyShop runs.
    /// </summary>
    public void OnBuyBoardSkin()
    {
        int price = Base.boards[Base.profile.currentBoardSkin].skinPrice;
        bool ingold = Base.boards[Base.profile.currentBoardSkin].skinPriceInGold;
        if (ingold)
        {
            if (Base.profile.gold >= price)
            {
                Base.SpendGold((uint)price);
                Base.profile.ownedSkins[Base.profile.currentBoardSkin] = true;
                UpdateCharScreen();
				FlurryAndroid.logEvent("BuyBoardSkin_Gold");
            }
            else { GoToMoneyShop(); }
        }
        else
        {
            if (Base.profile.money >= price)
            {
                Base.SpendMoney((uint)price);
                Base.profile.ownedSkins[Base.profile.currentBoardSkin] = true;
                UpdateCharScreen();
				FlurryAndroid.logEvent("BuyBoardSkin_Money");
            }
            else { GoToMoneyShop(); }
        }
    }
    
    /// <summary>
    /// The character is always paid in gold, because ingold is fixed to true. On success the
    /// character is marked bought for the current index.
    /// </summary>
    public void OnBuyChar()
    {
        int price = (int)Base.modelPrices[_boarderIdx];
        bool ingold = true;
        if (ingold)
        {
            if (Base.profile.gold >= price)
            {
                Base.SpendGold((uint)price);
                Base.profile.boughtModel[_boarderIdx] = true;
                UpdateCharScreen();
				FlurryAndroid.logEvent("BuyCharacter");
            }
            else
            {
                GoToMoneyShop();
            }
        }
        
     }

    /// <summary>
    /// Restores the skin snapshot before leaving. ShowShopScreen selects the trix tab, so
    /// OnBtnShopMoney must run after it to end on the money tab.
    /// </summary>
    public void GoToMoneyShop()
    {
        Base.profile.currentBoardSkin = (sbyte)initBoard;
        ShowShopScreen();
        OnBtnShopMoney();
    }

    /// <summary>
    /// Passes the load request to the ad helper.
    /// </summary>
    public void LoadFullScreen()
    {
       AdsSdkSample.LoadFullScreen();
    }

    /// <summary>
    /// Asks the analytics library to display an ad for the named placement.
    /// </summary>
    public void ShowFullscreenAd()
    {
		Debug.Log("ShowFullscreenAd");
		FlurryAndroid.displayAd("Runner Continue", FlurryAdPlacement.AT_APP_STARTUP, 1000L);
    }

}
