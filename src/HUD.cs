/*
 * Drives the overlay shown during a run. Awake finds the interface objects under the tagged root
 * once and wires their buttons to handlers here; after that, panels are shown or hidden as the run
 * moves between play, pause, the continue offer, results and exit. Each frame, Update drains the
 * timed power-up bars, runs the continue countdown and polls the shop for a purchase answer.
 * Pause, restart and quit share the flags pause, loaded and blockExitMenu, and restart or quit may
 * first pass through a fullscreen ad whose close or click event finishes the move. moveController,
 * mainCollision and animator are not set here and must hold live objects before the result and
 * exit paths run.
 */
using System;
using UnityEngine;

public class HUD : MonoBehaviour
{
    /// <summary>
    /// Orders floats from largest to smallest, so the sorted dictionary of racer z positions lists
    /// the one furthest along z first; keys 50, 80 and 65 come out as 80, 65, 50.
    /// </summary>
    public class RComparer : System.Collections.Generic.Comparer<float>
    {
        public override int Compare(float x, float y)
        {
            return y.CompareTo(x);
        }
    }

    /// <summary>
    /// Remembers what to do after the fullscreen ad step; the ad close and click handlers read it.
    /// </summary>
    public enum NextAction
    {
        Restart,
        ReturnToMainMenu
    }

    /// <summary>
    /// Set to the last HUD whose Awake ran, so other scripts reach the overlay through it.
    /// </summary>
    public static HUD hud;

    /// <summary>
    /// True while PauseGame has frozen the game; OnPausePressed toggles between PauseGame and
    /// Unpaused on it.
    /// </summary>
    private bool pause = false;
    /// <summary>
    /// Gates the pause button, since OnPausePressed does nothing while this is false. It is cleared
    /// while the continue offer, results or controls screen is up and set again when play resumes.
    /// </summary>
    [NonSerialized]
    public bool loaded = false;
    /// <summary>
    /// Set once a restart or quit has begun. After that, the continue offer, single results,
    /// restart and quit requests are ignored, so the scene load is not started twice.
    /// </summary>
    private bool blockExitMenu = false;

    [NonSerialized]
    public CameraController camController;
    [NonSerialized]
    public MoveController moveController;
    [NonSerialized]
    public MainCollision mainCollision;
    [NonSerialized]
    public Animator_OWN animator;

    [NonSerialized]
    public GameObject NGUIroot;
    [NonSerialized]
    public GameObject NGUI_HUD;
    [NonSerialized]
    GameObject
        NGUI_resScreen;
    GameObject NGUI_resScreen2;
    GameObject NGUI_pauseMenu;
    GameObject NGUI_swipeTips;
    GameObject NGUI_continue;
    GameObject NGUI_controlsTut;
    GameObject NGUI_highScore;
    GameObject NGUI_offerGoPro;
    GameObject[] tiltControl_h;
    GameObject[] swipeControl_h;
    GameObject sound_off;
    [NonSerialized]
    public GameObject leftSwipeTip;
    [NonSerialized]
    public GameObject rightSwipeTip;
    [NonSerialized]
    public TweenAlpha HUD_attention;
    [NonSerialized]
    public UILabel HUD_attention_txt;
    [NonSerialized]
    public GameObject HUD_2x;
    [NonSerialized]
    public GameObject HUD_ram;
    [NonSerialized]
    public UILabel counter;
    UILabel highScore;
    /// <summary>
    /// Five timed power-up bars; index 1 serves the unbreakable bonus and index 4 doubled coins.
    /// </summary>
    [NonSerialized]
    UISprite[] bar;
    /// <summary>
    /// Full width of a bar's right anchor, read from bar 0 before Awake zeroes every bar.
    /// </summary>
    int bar_w;
    /// <summary>
    /// Start time of each bar in scaled game time; together with bar_endTime it gives the share
    /// left.
    /// </summary>
    float[] bar_startTime;
    /// <summary>
    /// End time of each bar; 0 marks the bar idle, so UpdateBars skips it.
    /// </summary>
    float[] bar_endTime;
    GameObject[] hearts;
    /// <summary>
    /// Control scheme in use, 0 for tilt and 1 for swipe as the highlight logic in
    /// UpdatePauseMenuControls shows; it is saved under the "controls" key.
    /// </summary>
    [NonSerialized]
    public sbyte control;
    /// <summary>
    /// Awake overwrites the result labels from the chosen results screen, so any inspector values
    /// are replaced.
    /// </summary>
    public UILabel resultScore;
    public UILabel resultMoney;
    public UILabel resultDistance;
    public UILabel resultTime;
    public UILabel resultVictory;
    /// <summary>
    /// Awake does not look this up, so it must be assigned in the inspector; Start hides it.
    /// </summary>
    public GameObject spriteVictory;

    //continue
    float continue_time = 4f;
    UILabel continue_gold_total;
    UILabel continue_gold_price;
    UISprite continue_timer;
    /// <summary>
    /// Real-time moment the continue countdown began; 0 means no countdown is running, which
    /// UpdateContinue checks.
    /// </summary>
    float continue_start_time;
    UIButton continueFilm;

    UISprite btn_bonus_coins;
    UISprite btn_bonus_super;
    int btn_bonus_super_h;

    GameObject
        TutTip_Tap;
    GameObject TutTip_SwipeUp;
    GameObject TutTip_SwipeDown;

    public GameObject btn_pause;

    HUDText scoreTip;

    /// <summary>
    /// Ends up holding the results-screen restart button: Awake reuses the field after wiring the
    /// pause-menu one, and ResultSingleScreen hides this one in tutorials.
    /// </summary>
    UIButton btnRestart;
    UIButton btnMainMenu;

    UIButton btnTutNext;

    /// <summary>
    /// Four rows of racer names and scores on the multiplayer results screen, index 0 being first
    /// place.
    /// </summary>
    UILabel[] place;
    UILabel[] score;
    UILabel rankPoints;
    /// <summary>
    /// Filled in Awake only for MultAsync games.
    /// </summary>
    UILabel[] playerRank;
    UILabel currRank;
    UILabel nextRank;
    UISprite bar_diff;
    UISprite bar_main;
    NextAction nextAction;

    //Request ads
    float timeBannerLoad;
    /// <summary>
    /// True when the last InitAdsSdk call asked for a fullscreen ad; restart and quit then go
    /// through CheckFullScreenBannerLoad.
    /// </summary>
    bool tryBannerLoad = false;
    /// <summary>
    /// Set and cleared by the fullscreen ad load events.
    /// </summary>
    bool bannerLoaded = false;

    SponsorPay.SponsorPayPlugin sponsorPayPlugin;
    string mbeOffersStatus;
    /// <summary>
    /// Whether the last offer request reported offers; it enables the video continue button.
    /// </summary>
    bool bOffersStatus;
    /// <summary>
    /// True from the start of a reward video until its result arrives; while set, the continue
    /// countdown is held.
    /// </summary>
    bool busy;
    /// <summary>
    /// Set only when a video closes as finished; ContinueSkipped grants a free continue on it.
    /// </summary>
    bool mbeApproved;

	/// <summary>
	/// Looks up every panel, label and button by child path once. A renamed or missing child throws
	/// on the .gameObject access here rather than later.
	/// </summary>
	void Awake()
    {
        hud = this;
        NGUIroot = GameObject.FindWithTag("NGUIroot");
        
        NGUI_HUD = NGUIroot.transform.Find("HUD").gameObject;

        // In multiplayer, "ResultsScreen2" becomes the main results screen and the other becomes
        // the spare that Start merely hides.
        if (Base.loadInfo.gameType == Base.GameType.MultAsync || Base.loadInfo.gameType == Base.GameType.MultSync)
        {
            NGUI_resScreen = NGUIroot.transform.Find("ResultsScreen2").gameObject;
            NGUI_resScreen2 = NGUIroot.transform.Find("ResultsScreen").gameObject;
        } else
        { 
            NGUI_resScreen = NGUIroot.transform.Find("ResultsScreen").gameObject;
            NGUI_resScreen2 = NGUIroot.transform.Find("ResultsScreen2").gameObject;
        }
			

        // All result labels and result buttons below come from this background, so they belong to
        // whichever screen was chosen above.
        GameObject background = NGUI_resScreen.transform.Find("Background").gameObject;
        NGUI_continue = NGUIroot.transform.FindChild("Continue").gameObject;
        NGUI_controlsTut = NGUIroot.transform.FindChild("ControlsSelect").gameObject;
        NGUI_highScore = NGUIroot.transform.FindChild("HighScoreScreen").gameObject;
        highScore = NGUI_highScore.transform.FindChild("Background/LabelScoreVal").gameObject.GetComponent<UILabel>();
        NGUI_offerGoPro = NGUIroot.transform.FindChild("OfferGoPro/Background").gameObject;

        TutTip_Tap = NGUIroot.transform.FindChild("TutTip_Tap").gameObject;
        TutTip_SwipeUp = NGUIroot.transform.FindChild("TutTip_SwipeUp").gameObject;
        TutTip_SwipeDown = NGUIroot.transform.FindChild("TutTip_SwipeDown").gameObject;

        resultScore = background.transform.FindChild("LabelScoreVal").gameObject.GetComponent<UILabel>();
        resultMoney = background.transform.FindChild("LabelMoneyVal").gameObject.GetComponent<UILabel>();
        resultDistance = background.transform.FindChild("LabelDistanceVal").gameObject.GetComponent<UILabel>();
        resultTime = background.transform.FindChild("LabelTimeVal").gameObject.GetComponent<UILabel>();
        resultVictory = background.transform.FindChild("LabelVictory").gameObject.GetComponent<UILabel>();
        // Rank points and the four place rows exist only on the multiplayer screen, so they are
        // looked up only there; Place_1 to Place_4 land at indexes 0 to 3.
        if (Base.loadInfo.gameType == Base.GameType.MultAsync || Base.loadInfo.gameType == Base.GameType.MultSync)
        {
            rankPoints = background.transform.FindChild("LabelRankPointsVal").gameObject.GetComponent<UILabel>();
            place = new UILabel[4];
            score = new UILabel[4];
            for (int i = 1; i <= 4; i++)
            {
                string childName = "Place_" + i;
                place[i - 1] = background.transform.FindChild(childName).gameObject.GetComponent<UILabel>();
                childName = "Score_" + i;
                score[i - 1] = background.transform.FindChild(childName).gameObject.GetComponent<UILabel>();
            }
        }

        NGUI_pauseMenu = NGUIroot.transform.Find("PauseMenu").gameObject;

        NGUI_swipeTips = NGUIroot.transform.Find("SwipeTips").gameObject;

        tiltControl_h = new GameObject[2];
        swipeControl_h = new GameObject[2];
        tiltControl_h[0] = NGUI_pauseMenu.transform.Find("BtnTiltControl/high").gameObject;
        tiltControl_h[1] = NGUI_controlsTut.transform.Find("BtnTiltControl/high").gameObject;
        swipeControl_h[0] = NGUI_pauseMenu.transform.Find("BtnSwipeControl/high").gameObject;
        swipeControl_h[1] = NGUI_controlsTut.transform.Find("BtnSwipeControl/high").gameObject;

        sound_off = NGUI_pauseMenu.transform.Find("BtnSound/soundCross").gameObject;

        leftSwipeTip = NGUI_swipeTips.transform.Find("LeftSide").gameObject;
        rightSwipeTip = NGUI_swipeTips.transform.Find("RightSide").gameObject;

        HUD_attention = NGUI_HUD.transform.Find("HUD_attention").gameObject.GetComponent<TweenAlpha>();
        HUD_attention_txt = NGUI_HUD.transform.Find("HUD_attention").gameObject.GetComponent<UILabel>();
        // Starts fully opaque; BonusStep later resets it to 0 and replays the tween.
        HUD_attention.value = 1f;
        HUD_ram = NGUI_HUD.transform.Find("HUD_ram").gameObject;
        HUD_2x = NGUI_HUD.transform.Find("HUD_2x").gameObject;

        btn_bonus_coins = NGUI_HUD.transform.FindChild("btn_bonus_coins").gameObject.GetComponent<UISprite>();
        btn_bonus_super = NGUI_HUD.transform.FindChild("btn_bonus_super").gameObject.GetComponent<UISprite>();
        btn_bonus_super_h = btn_bonus_super.bottomAnchor.absolute;

        hearts = new GameObject[2];
        hearts[0] = NGUI_HUD.transform.Find("heart_0").gameObject;
        hearts[1] = NGUI_HUD.transform.Find("heart_1").gameObject;

        scoreTip = NGUI_HUD.transform.FindChild("ScoreTip").gameObject.GetComponent<HUDText>();

        bar = new UISprite[5];
        bar_startTime = new float[5];
        bar_endTime = new float[5];

        bar[0] = NGUI_HUD.transform.FindChild("bar_0").gameObject.GetComponent<UISprite>();
        bar[1] = NGUI_HUD.transform.FindChild("bar_1").gameObject.GetComponent<UISprite>();
        bar[2] = NGUI_HUD.transform.FindChild("bar_2").gameObject.GetComponent<UISprite>();
        bar[3] = NGUI_HUD.transform.FindChild("bar_3").gameObject.GetComponent<UISprite>();
        bar[4] = NGUI_HUD.transform.FindChild("bar_4").gameObject.GetComponent<UISprite>();
        // The width of bar 0 is kept before the loop zeroes all five bars, and StartBar restores
        // each bar to it.
        bar_w = bar[0].rightAnchor.absolute;

        for (int i = 0; i < 5; i++)
        {
            bar[i].rightAnchor.absolute = 0;
            NGUITools.SetActive(bar[i].gameObject, false);
        }

        continue_gold_total = NGUI_continue.transform.FindChild("back/gold_value").gameObject.GetComponent<UILabel>();
        continue_gold_price = NGUI_continue.transform.FindChild("back/gold_price").gameObject.GetComponent<UILabel>();
        continue_timer = NGUI_continue.transform.FindChild("timer_front").gameObject.GetComponent<UISprite>();

        counter = NGUI_HUD.transform.FindChild("COUNTER").gameObject.GetComponent<UILabel>();
        NGUITools.SetActive(counter.gameObject, false);

        //onClick

        btn_pause = NGUI_HUD.transform.FindChild("PauseBtn").gameObject;
        EventDelegate.Add(btn_pause.GetComponent<UIButton>().onClick, OnPausePressed);

        UIButton t = NGUI_pauseMenu.transform.FindChild("BtnQuit").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t.onClick, OnQuitPressed);

        // The pause-menu restart button is wired here, and the field is then reused for the
        // results-screen restart button.
        btnRestart = NGUI_pauseMenu.transform.FindChild("BtnRestart").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(btnRestart.onClick, OnRestartPressed);

        btnMainMenu = background.transform.FindChild("BtnMainMenu").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(btnMainMenu.onClick, OnQuitPressed);

        btnRestart = background.transform.FindChild("BtnRestart").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(btnRestart.onClick, OnRestartPressed);

        btnTutNext = background.transform.FindChild("BtnTutNext").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(btnTutNext.onClick, OnQuitPressed);

        // The high-score screen's next button leads on to the multiplayer results.
        UIButton t1 = NGUI_highScore.transform.FindChild("Background/BtnNext").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t1.onClick, ResultMultiplayerScreen);

        UIButton t2 = NGUI_pauseMenu.transform.FindChild("BtnTiltControl").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t2.onClick, OnTiltControlChanged);
        t2 = NGUI_controlsTut.transform.FindChild("BtnTiltControl").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t2.onClick, OnTiltControlChanged);

        UIButton t3 = NGUI_pauseMenu.transform.FindChild("BtnSwipeControl").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t3.onClick, OnSwipeControlChanged);
        t3 = NGUI_controlsTut.transform.FindChild("BtnSwipeControl").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t3.onClick, OnSwipeControlChanged);

        UIButton t4 = NGUI_controlsTut.transform.FindChild("BtnStart").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t4.onClick, SelectControlsOff);

        UIButton t5 = NGUI_pauseMenu.transform.FindChild("BtnSound").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t5.onClick, OnSoundChanged);

        UIButton t6 = NGUI_pauseMenu.transform.FindChild("BtnPlay").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t6.onClick, OnPausePressed);

        UIButton t7 = NGUI_continue.transform.FindChild("back/play").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t7.onClick, OnContinueAccepted);

        continueFilm = NGUI_continue.transform.FindChild("back/play_film").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(continueFilm.onClick, OnContinueAcceptedVideo);

        // The bonus buttons react on touch rather than on click.
        UIButton t8 = btn_bonus_coins.gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t8.onTouch, PlusOneCoinOn);

        UIButton t9 = btn_bonus_super.gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t9.onTouch, UnbreakableOn);

        // The stop button ends the run the same way an expired continue countdown does.
        UIButton t10 = NGUI_HUD.transform.FindChild("BtnStop").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t10.onClick, TestEndOfRace);

        UIButton t11 = NGUI_offerGoPro.transform.FindChild("BtnSkip").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t11.onClick, OfferSkip);

        UIButton t12 = NGUI_offerGoPro.transform.FindChild("BtnBuy").gameObject.GetComponent<UIButton>();
        EventDelegate.Add(t12.onClick, OfferBuy);

        // Rank labels and rank bars are looked up only for MultAsync games;
        // ResultMultiplayerScreen writes to them.
        if(Base.loadInfo.gameType == Base.GameType.MultAsync)
        {
            playerRank = new UILabel[4];
            for (int i = 1; i <= 4; i++)
            {
                string childName = "rank_" + i + "/Label";
                playerRank[i - 1] = background.transform.FindChild(childName).gameObject.GetComponent<UILabel>();
            }
            currRank = background.transform.FindChild("rank_left/Label").gameObject.GetComponent<UILabel>();
            nextRank = background.transform.FindChild("rank_right/Label").gameObject.GetComponent<UILabel>();
            bar_diff = background.transform.FindChild("bar_diff").gameObject.GetComponent<UISprite>();
            bar_main = background.transform.FindChild("bar_main").gameObject.GetComponent<UISprite>();
        }
    }

    /// <summary>
    /// Runs after every Awake, so the looked-up panels are ready. It hides every panel except the
    /// play overlay, and also hides that overlay's pause button.
    /// </summary>
    void Start()
	{
        camController = this.GetComponent<CameraController>();

        NGUITools.SetActive(NGUI_HUD, true);
        NGUITools.SetActive(btn_pause,false);
        NGUITools.SetActive(NGUI_pauseMenu, false);
		NGUITools.SetActive(NGUI_resScreen, false);
        NGUITools.SetActive(NGUI_resScreen2, false);
        NGUITools.SetActive(NGUI_swipeTips, false);
        NGUITools.SetActive(NGUI_continue, false);
        NGUITools.SetActive(NGUI_controlsTut, false);
        NGUITools.SetActive(NGUI_offerGoPro, false);
        NGUITools.SetActive(TutTip_Tap, false);
        NGUITools.SetActive(TutTip_SwipeUp, false);
        NGUITools.SetActive(TutTip_SwipeDown, false);
        NGUITools.SetActive(spriteVictory, false);
        NGUITools.SetActive(btnTutNext.gameObject, false);

        // Premium lives raise the attempts to 2, which UpdateAttempts shows as two hearts.
        if (Base.profile.premiumLive)
        {
            Base.loadInfo.attempts = 2;
        }
        UpdateAttempts();

        // Reads the saved control scheme and reapplies it, which also shows or hides the swipe
        // tips.
        UpdatePauseMenuControls();

		NGUITools.SetActive(sound_off, !Base.music.soundState);

        UpdateBonusActivation();

        // When the offer plug-in has loaded, an offer request is sent and the three result events
        // are hooked; OnDestroy unhooks them.
        if (InAppShop.sponsorPaySDKloaded)
        {
            sponsorPayPlugin = SponsorPayPluginMonoBehaviour.PluginInstance;
            sponsorPayPlugin.RequestBrandEngageOffers(String.Empty, false);
            sponsorPayPlugin.OnBrandEngageRequestResponseReceived += OnSPBrandEngageResponseReceived;
            sponsorPayPlugin.OnBrandEngageRequestErrorReceived += OnSPBrandEngageErrorReceived;
            sponsorPayPlugin.OnBrandEngageResultReceived += OnMBEResultReceived;
        }
    }

    /// <summary>
    /// The offer is shown only when the shop can take a purchase and the profile flag male is set.
    /// Otherwise the results are shown at once.
    /// </summary>
    public void OfferGoProTry2Show()
    {
        if (InAppShop.instance.Ready() && Base.profile.male)
        {
            NGUITools.SetActive(NGUI_offerGoPro, true);
            NGUITools.SetActive(NGUI_HUD, false);
        }
        else
            ResultMultiplayerScreen();
    }

    /// <summary>
    /// Closes the offer panel and moves on to the multiplayer results.
    /// </summary>
    public void OfferSkip()
    {
        NGUITools.SetActive(NGUI_offerGoPro, false);
        ResultMultiplayerScreen();
    }

    /// <summary>
    /// Starts a purchase only when the shop is ready, then moves on to the results at once without
    /// waiting for the purchase outcome.
    /// </summary>
    public void OfferBuy()
    {
        if (InAppShop.instance.Ready())
        {
            InAppShop.instance.Purchase("com.cyrevex.snowboard_run.offer");
        }
        NGUITools.SetActive(NGUI_offerGoPro, false);
        ResultMultiplayerScreen();
    }

    #region MBE Sponsorpay

    /// <summary>
    ///Indicate that sponsorpay sdk was initialized success and MBE offers are available or not
    ///
    /// <param name="offersAvailable">Returns true if offers are available</param>
    /// </summary>
    public void OnSPBrandEngageResponseReceived(bool offersAvailable)
    {
        bOffersStatus = offersAvailable;
        if (offersAvailable)
        {
            mbeOffersStatus = "Offers are available";
        }
        else
        {
            mbeOffersStatus = "No offers";
        }
        Debug.Log("SPlog__ " + mbeOffersStatus);
    }


    /// <summary>
    ///Throw error if occured while requesting for MBE offers
    ///
    /// <param name="message">Occured error</param>
    /// </summary>
    public void OnSPBrandEngageErrorReceived(string message)
    {
        mbeOffersStatus = "Error:\n" + message;
        bOffersStatus = false;
        Debug.Log("SPlog__ " + mbeOffersStatus);
    }

    public void OnMBEResultReceived(string message)
    {
        mbeOffersStatus = "No offers";
        Debug.Log("SPlog__ MBE RESULT " + message);
        // Only a finished video grants the continue. An aborted one clears the approval, and any
        // other message leaves it as it was.
        if (message == "CLOSE_FINISHED")
            mbeApproved = true;
        else if (message == "CLOSE_ABORTED")
            mbeApproved = false;

        // Clearing busy lets the continue countdown run again, and a fresh request readies the
        // next offer.
        busy = false;
        sponsorPayPlugin.RequestBrandEngageOffers(String.Empty, false);
    }

    /// <summary>
    /// Marks the video as running and clears any older approval; UpdateContinue then holds the
    /// countdown until OnMBEResultReceived clears busy.
    /// </summary>
    public void startMBEEngagement()
    {
        sponsorPayPlugin.StartBrandEngage();
        busy = true;
        mbeApproved = false;
    }

    public bool IsBusy()
    {
        return busy;
    }

    public bool IsOffersAvailable()
    {
        return bOffersStatus;
    }

    public bool IsMbeApproved()
    {
        return mbeApproved;
    }

    public void ResetApprove()
    {
        mbeApproved = false;
    }

    #endregion

    #region Banner loading & onLoad event
    /// <summary>
    /// Asks for a fullscreen ad at most once per 240 seconds of real time, and an earlier attempt
    /// inside that window keeps its state. All of these must hold: more than one run, an even count
    /// of restart or quit presses, Base.isNexus false, the ad bridge installed and a connection. So
    /// ads come on every other exit.
    /// </summary>
    public void InitAdsSdk()
    {
        if ((tryBannerLoad && Time.realtimeSinceStartup - timeBannerLoad < 240))
            return; //4 min

        if (Base.profile.totalRun > 1 && 
            Base.qtyBannerLoaded % 2 == 0 && 
            !Base.isNexus && 
            AdsSdkSample.installed &&
            Base.CheckForInternetConnection(false))
        {
            AdsSdkSample.LoadFullScreen();
            // Handlers are attached once: those of an earlier request are removed first.
            RemoveAdsHandlers();
            AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerLoaded += Fullscreen_OnBannerLoaded;
            AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerLoadError += Fullscreen_OnBannerLoadError;
            AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerNoAd += Fullscreen_OnBannerNoAd;
            AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerClose += Fullscreen_OnBannerClose;
            AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerClick += Fullscreen_OnBannerClick;

            // Recording the time and the attempt is what later makes restart and quit go through
            // the ad step.
            timeBannerLoad = Time.realtimeSinceStartup;
            tryBannerLoad = true;
        }
        else
            tryBannerLoad = false;
    }

    /// <summary>
    /// Detaches this HUD's fullscreen handlers from the persistent ads bridge.
    /// </summary>
    void RemoveAdsHandlers()
    {
        AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerLoaded -= Fullscreen_OnBannerLoaded;
        AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerLoadError -= Fullscreen_OnBannerLoadError;
        AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerNoAd -= Fullscreen_OnBannerNoAd;
        AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerClose -= Fullscreen_OnBannerClose;
        AdsSdkSample.adsSdk.sdk.Fullscreen_OnBannerClick -= Fullscreen_OnBannerClick;
    }

    /// <summary>
    /// The persistent ads and offer plug-ins outlive this HUD, so its handlers leave with it.
    /// </summary>
    void OnDestroy()
    {
        if (AdsSdkSample.installed)
            RemoveAdsHandlers();
        if (sponsorPayPlugin != null)
        {
            sponsorPayPlugin.OnBrandEngageRequestResponseReceived -= OnSPBrandEngageResponseReceived;
            sponsorPayPlugin.OnBrandEngageRequestErrorReceived -= OnSPBrandEngageErrorReceived;
            sponsorPayPlugin.OnBrandEngageResultReceived -= OnMBEResultReceived;
        }
    }

    /// <summary>
    /// A loaded ad is shown, and its close or click event carries on the restart or quit. With no
    /// ad, the close handler runs straight away, so the pending action still proceeds.
    /// </summary>
    void CheckFullScreenBannerLoad()
    {
        if (bannerLoaded)
            AdsSdkSample.ShowFullscreen();
        else
            Fullscreen_OnBannerClose();
    }

    void Fullscreen_OnBannerLoaded()
    {
        Debug.Log("MoneyTap__ BannerLoaded");
        bannerLoaded = true;
    }

    void Fullscreen_OnBannerLoadError()
    {
        Debug.Log("MoneyTap__ BannerLoadError");
        bannerLoaded = false;
    }

    void Fullscreen_OnBannerNoAd()
    {
        Debug.Log("MoneyTap__ OnBannerNoAd");
        bannerLoaded = false;
    }

    /// <summary>
    /// The close and click events both finish the step chosen by the last restart or quit press.
    /// </summary>
    void Fullscreen_OnBannerClose()
    {
        Debug.Log("MoneyTap__ OnBannerClose");
        if (nextAction == NextAction.Restart)
            DelayedRestart();
        else
            DelayedQuit();
    }

    void Fullscreen_OnBannerClick()
    {
        Debug.Log("MoneyTap__ OnBannerClick");
        if (nextAction == NextAction.Restart)
            DelayedRestart();
        else
            DelayedQuit();
    }
    #endregion Banner loading & onLoad event

    /// <summary>
    /// Shows each bonus button only while its stock in the load info is above zero. It is called
    /// after each use, so a button hides once its last charge is spent.
    /// </summary>
    void UpdateBonusActivation()
    {
        if (Base.loadInfo.unbreakable > 0)
        {
            NGUITools.SetActive(btn_bonus_super.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(btn_bonus_super.gameObject, false);
        }

        if (Base.loadInfo.duplicateCoins > 0)
        {
            NGUITools.SetActive(btn_bonus_coins.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(btn_bonus_coins.gameObject, false);
        }
    }

	/// <summary>
	/// UpdateBars runs on scaled time and stops while timeScale is 0, while UpdateContinue measures
	/// real time and keeps counting.
	/// </summary>
	void Update()
	{
        UpdateBars();
        UpdateContinue();

        if (NGUI_HUD != null && NGUI_HUD.activeSelf)
        {
            // Escape, which is also the back button on Android, toggles pause only while the play
            // overlay is visible.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                OnPausePressed();
            }
        }
	}

    /// <summary>
    /// Starts the countdown from real time and fills in the price and gold. The video button is
    /// enabled only when offers were reported, and a fullscreen ad starts loading for the exit that
    /// may follow. Clearing loaded keeps the pause button out while the offer is up.
    /// </summary>
    public void ShowContinueDialogue()
    {
        if (blockExitMenu)
        {
            return;
        }
        loaded = false;
        continue_start_time = Time.realtimeSinceStartup;
        NGUITools.SetActive(NGUI_continue, true);
        continue_gold_price.text = Base.loadInfo.attemptPrice.ToString();
        continue_gold_total.text = Base.profile.gold.ToString();
        continueFilm.isEnabled = IsOffersAvailable();
        InitAdsSdk();
    }

    /// <summary>
    /// The fill shrinks from 1 to 0 over continue_time: 1 second into a 4 second countdown gives r
    /// = 0.25 and a fill of 0.75. Once past the end, the countdown calls ContinueSkipped, which
    /// grants the continue if a video was finished, so a video that runs past the deadline still
    /// counts.
    /// </summary>
    void UpdateContinue()
    {
        if (IsBusy())
        {
            return; //Continue timer pause while watching mbe movie
        }
        if (continue_start_time != 0)
        {
            if (continue_start_time + continue_time > Time.realtimeSinceStartup)
            {
                float r = (Time.realtimeSinceStartup - continue_start_time) / continue_time;
                continue_timer.fillAmount = 1 - r;
            }
            else
            {
                ContinueSkipped();
            }
        }

        // A shop answer is handled once. Success spends the new gold on the continue and failure
        // leads to quit; the state then goes back to IDLE so the next frame does not repeat it.
        if (InAppShop.instance != null && InAppShop.instance.ResponceToContinueReceived())
        {
            continue_gold_total.text = "received";
            if (InAppShop.instance.GetResponceToContinue())
            {
                ContinueAccepedConfirm();
                continue_gold_total.text = "confirm";
            }
            else
            {
                OnQuitPressed();
                continue_gold_total.text = InAppShop.instance.publicError;
            }
            InAppShop.instance.responceState = InAppShop.ResponceToContinue.IDLE;
        }
    }

    /// <summary>
    /// Called when the countdown runs out. A finished reward video grants the continue free of
    /// gold, so the approval is checked before the run is ended.
    /// </summary>
    void ContinueSkipped()
    {
        if (IsMbeApproved())
        {
            ContinueActivate();
            ResetApprove();
            return;
        }
        Debug.Log("ContinueSkipped");
        continue_start_time = 0f;
        NGUITools.SetActive(NGUI_continue, false);
        // Only MultAsync games end the race and go through the offer and high-score checks; other
        // game types show the single results at once.
        if (Base.loadInfo.gameType == Base.GameType.MultAsync)
        {
            moveController.EndOfRace(0f, true);
            PreResultsChecks();
        }
        else
            ResultSingleScreen();
    }

    /// <summary>
    /// Ends the run the same way an expired countdown does.
    /// </summary>
    void TestEndOfRace()
    {
        ContinueSkipped();
    }

    /// <summary>
    /// With enough gold, the continue is paid at once. Otherwise a gold pack is bought by price
    /// tier (up to 10, 55, 250 or 500), so a price of 40 picks the second pack; above 500 nothing
    /// is bought. Zeroing the countdown keeps the dialogue open until UpdateContinue sees the
    /// shop's answer.
    /// </summary>
    void OnContinueAccepted()
    {
        Debug.Log("OnContinueAccepted");
        loaded = true;
        if (Base.loadInfo.attemptPrice <= Base.profile.gold)
        {
            ContinueAccepedConfirm();
        }
        else
        {
            if (InAppShop.instance.Ready())
            {
                if (Base.loadInfo.attemptPrice <= 10)
                {
                    InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_1");
                    InAppShop.instance.StartWaitingResponceToContinue();
                    continue_start_time = 0f;
                }
                else if (Base.loadInfo.attemptPrice <= 55)
                {
                    InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_2");
                    InAppShop.instance.StartWaitingResponceToContinue();
                    continue_start_time = 0f;
                }
                else if (Base.loadInfo.attemptPrice <= 250)
                {
                    InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_3");
                    InAppShop.instance.StartWaitingResponceToContinue();
                    continue_start_time = 0f;
                }
                else if (Base.loadInfo.attemptPrice <= 500)
                {
                    InAppShop.instance.Purchase("com.cyrevex.snowboard_run.buy__gold_4");
                    InAppShop.instance.StartWaitingResponceToContinue();
                    continue_start_time = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Starts the reward video only if offers were reported; ContinueSkipped then grants the
    /// continue when the countdown ends with approval set.
    /// </summary>
    void OnContinueAcceptedVideo()
    {
        loaded = true;
        if (IsOffersAvailable())
        {
            Debug.Log("SPlog__ START VIDEO");
            startMBEEngagement();
        }
    }

    /// <summary>
    /// The price shown is spent, then doubled for the next continue. For example, a price of 10
    /// spends 10 and leaves 20 as the next price.
    /// </summary>
    void ContinueAccepedConfirm()
    {
        Base.SpendGold(Base.loadInfo.attemptPrice);
        Base.loadInfo.attemptPrice *= 2;
        ContinueActivate();
    }

    /// <summary>
    /// Shared end of every continue path: it stops the countdown, resumes the rider through the
    /// Continue coroutine and brings back the play overlay. CancelInvoke drops any pending Invoke
    /// of this method so it does not run again.
    /// </summary>
    void ContinueActivate()
    {
        CancelInvoke("ContinueActivate");
        continue_start_time = 0f;
        StartCoroutine(moveController.Continue(0f));
        NGUITools.SetActive(NGUI_continue, false);
        NGUITools.SetActive(NGUI_HUD, true);
    }
    
    /// <summary>
    /// Each active bar fills to 1 minus the elapsed share of its span. A 10 second bar started at
    /// time 20 shows 0.75 at time 22.5, and it is hidden and reset once the time passes 30.
    /// </summary>
    void UpdateBars()
    {
        for (int i = 0; i < 5; i++)
        {
            if (bar_endTime[i] != 0)
            {
                if (Time.time > bar_endTime[i])
                {
                    NGUITools.SetActive(bar[i].gameObject, false);
                    bar[i].rightAnchor.absolute = 0;
                    bar_endTime[i] = 0f;
                }
                else
                {
                    float r = (Time.time - bar_startTime[i]) / (bar_endTime[i] - bar_startTime[i]);
                    bar[i].fillAmount = 1 - r;
                }
            }
        }
    }

    /// <summary>
    /// Calling this on a running bar replaces its span, so a second pickup restarts the full length
    /// rather than adding to it.
    /// </summary>
    void StartBar(int idx, float time)
    {
        bar_startTime[idx] = Time.time;
        bar_endTime[idx] = Time.time + time;
        NGUITools.SetActive(bar[idx].gameObject, true);
        bar[idx].rightAnchor.absolute = bar_w;
    }

    /// <summary>
    /// The unbreakable bonus uses bar 1.
    /// </summary>
    public void StarUnbreakble(float time)
    {
        StartBar(1, time);
    }

    /// <summary>
    /// Doubled coins use bar 4.
    /// </summary>
    public void StartDoubleCoins(float time)
    {
        Debug.Log("Base.loadInfo.unbreakable " + time);
        StartBar(4, time);
    }

    /// <summary>
    /// Heart 0 shows for one or more attempts, heart 1 for two or more.
    /// </summary>
    public void UpdateAttempts()
    {
        NGUITools.SetActive(hearts[0], Base.loadInfo.attempts > 0);
        NGUITools.SetActive(hearts[1], Base.loadInfo.attempts > 1);
    }

	/// <summary>
	/// Reads the saved scheme (tilt when none is saved), reapplies it through SetControls and
	/// highlights the matching button in both the pause menu and the controls screen.
	/// </summary>
	private void UpdatePauseMenuControls()
	{
		control = (sbyte)PlayerPrefs.GetInt("controls", 0);
        SetControls(control);
        Debug.Log("CONTROLS: " + control);

        for (int i = 0; i < 2; i++)
        {
            NGUITools.SetActive(tiltControl_h[i], control == 0);
            NGUITools.SetActive(swipeControl_h[i], control == 1);
        }
	}

	/// <summary>
	/// Flips the sound flag, switches music and effects to match, saves the flag under "allSound"
	/// and shows the cross while sound is off. When sound turns on, audio source 0 is kept muted.
	/// </summary>
	public void OnSoundChanged()
	{
		Base.music.soundState = !Base.music.soundState;
        Base.music.MusicSwitch(Base.music.soundState);
        SoundsController.sounder.AllSoundSwitch(Base.music.soundState);
        if (Base.music.soundState)
        {
            SoundsController.sounder.audios[0].mute = true;
        }
		PlayerPrefs.SetInt("allSound", Base.music.soundState ? 1 : 0);
		NGUITools.SetActive(sound_off, !Base.music.soundState);
	}

	/// <summary>
	/// Saves tilt first, so UpdatePauseMenuControls reads 0 back and highlights it.
	/// </summary>
	public void OnTiltControlChanged()
	{
        SetControls(0);
		UpdatePauseMenuControls();
		Debug.Log("OnTiltControlSelected");
	}
	
	/// <summary>
	/// Saves swipe first, so UpdatePauseMenuControls reads 1 back and highlights it.
	/// </summary>
	public void OnSwipeControlChanged()
	{
        SetControls(1);
        UpdatePauseMenuControls();
		Debug.Log("OnSwipeControlSelected");
	}

    /// <summary>
    /// Refreshes the load parameters, then reloads the current scene through a splash component
    /// added to this object.
    /// </summary>
    public void Restart()
    {
        Base.SetLoadingParameters();
        SplashScreen splashScreen = gameObject.AddComponent<SplashScreen>();
        splashScreen.levelToLoad = Application.loadedLevelName;
        splashScreen.StartSplash();
    }

    /// <summary>
    /// Freezes the game by setting timeScale to 0 and stops the camera and rider input. When sound
    /// is on, it also halves both music sources and mutes effect sources 0 and 2; Unpaused undoes
    /// each step.
    /// </summary>
    void PauseGame()
    {       
        pause = true;
        Time.timeScale = 0f;
        camController.enabled = false;
        moveController.controlIsActive = false;
        if (Base.music.soundState)
        {
            float volume = Base.music.volume * 0.5f;
            Base.music.audioSources[0].volume = volume;
            Base.music.audioSources[1].volume = volume;
            SoundsController.sounder.audios[0].mute = true;
            SoundsController.sounder.audios[2].mute = true;
        }
    }

    /// <summary>
    /// Also reloads the control scheme from its saved value, since it may have changed in the pause
    /// menu. Restart and quit call this too, so the next scene starts with timeScale 1.
    /// </summary>
    void Unpaused()
    {
        pause = false;
        Time.timeScale = 1f;
        camController.enabled = true;
        control = (sbyte)PlayerPrefs.GetInt("controls", 0);
		moveController.controlIsActive = true;
        if (Base.music.soundState)
        {
            float volume = Base.music.volume;
            Base.music.audioSources[0].volume = volume;
            Base.music.audioSources[1].volume = volume;
            SoundsController.sounder.audios[0].mute = false;
            SoundsController.sounder.audios[2].mute = false;
        }
    }

    /// <summary>
    /// Swipe tips show only for swipe control and only while the player has finished fewer than 2
    /// levels; from then on they stay hidden. The choice is saved under "controls" right away.
    /// </summary>
    public void SetControls(sbyte type)
    {
        if (Base.profile.totalLevelFinished < 2)
        {
            NGUITools.SetActive(NGUI_swipeTips.gameObject, type == 1);
            NGUITools.SetActive(leftSwipeTip.gameObject, type == 1);
            NGUITools.SetActive(rightSwipeTip.gameObject, type == 1);
        }
        else
        {
            NGUITools.SetActive(NGUI_swipeTips.gameObject, false);
            NGUITools.SetActive(leftSwipeTip.gameObject, false);
            NGUITools.SetActive(rightSwipeTip.gameObject, false);
        }
        control = type;
        PlayerPrefs.SetInt("controls", type);
    }


    /// <summary>
    /// Shows progress such as 2/5 and replays the fade from its start on each call.
    /// </summary>
    public void BonusStep(int current, int total)
    {
        HUD_attention_txt.text = "" + current + "/" + total;
        HUD_attention.value = 0;
        HUD_attention.ResetToBeginning();
        HUD_attention.PlayForward();
        Debug.Log(HUD_attention_txt.text);
    }

    /// <summary>
    /// Places 1 to 3 earn 30, 20 and 10, and any other place earns 0. A rank below 6 then costs 20
    /// and a rank below 11 costs 10. At rank 3, first place gives 30 - 20 = 10 and fourth gives
    /// -20; at rank 12, second place gives 20.
    /// </summary>
    public int RankPointsByPlace(int place)
    {
        int rankLvl = Base.GetRank();
        sbyte baseDelta = 0;
        if(rankLvl < 6)
        {
            baseDelta = 20;
        }
        else if(rankLvl < 11)
        {
            baseDelta = 10;
        }
        int delta = 0;
        if (place == 1)
        {
            delta = 30;
        }
        else if (place == 2)
        {
            delta = +20;
        }
        else if (place == 3)
        {
            delta = +10;
        }
        delta -= baseDelta;
        return delta;
    }

    /// <summary>
    /// Derives another row's score from the player's: the factor table is 1 at index 3 and is read
    /// at 3 - user_place + place, both 0-based. With the player second (user_place 1) and 1000
    /// points, row 0 shows 1315, row 1 shows 1000 and row 3 shows 643. For values 0 to 3 the index
    /// stays within 0 to 6.
    /// </summary>
    public int GetScoreByPlace(int place, int user_place, int user_score)
    {
        float[] k_score = { 1.71598f, 1.49296f, 1.31545f, 1, 0.84563f, 0.64352f, 0.46326f };
        return (int)(user_score * k_score[3 - user_place + place]);
    }


    /// <summary>
    /// Ranks the player among the first three objects tagged NPC by z position, so at least three
    /// such objects must exist. The rank fields it writes are filled in Awake only for MultAsync
    /// games.
    /// </summary>
    public void ResultMultiplayerScreen()
    {
        NGUITools.SetActive(NGUI_highScore, false);
        loaded = false;
        moveController.scoring = false;

        resultScore.text = moveController.score.result.ToString("N0");
        resultMoney.text = moveController.score.coinsQty.ToString();
        resultDistance.text = moveController.score.moveDistanse.ToString("N0");

        // Time is cut to whole seconds and shown as mm:ss, so 125 seconds becomes 02:05.
        uint t = (uint)moveController.score.moveTime;
        uint minutes = t / 60;
        uint seconds = t % 60;
        resultTime.text = string.Format("{0:00}:{1:00}", minutes, seconds);

        GameObject[] tagNPC = GameObject.FindGameObjectsWithTag("NPC");

        RComparer r = new RComparer();
        System.Collections.Generic.SortedDictionary<float, string> sort_list = new System.Collections.Generic.SortedDictionary<float, string>(r);
        string name_p = "Me";
        sort_list.Clear();
        sort_list.Add(moveController.cTransform.position.z, name_p);
        
        for (int i = 0; i < 3; i++)
        {
            float npcZ = tagNPC[i].transform.position.z;
            // Dictionary keys must be unique, so a racer at exactly the same z is nudged up by
            // 0.01 until its key is free; a tie therefore ranks the later racer ahead.
            while(sort_list.ContainsKey(npcZ))
            {
                npcZ += 0.01f;
            }
            sort_list.Add(npcZ, tagNPC[i].GetComponent<NPCtracker>().NPCname);
        }
        int user_place = 0;
        int k = 0;
        // Racers come out from largest z down, so row k is place k + 1; the player's row turns red
        // and the player's 1-based place is kept.
        foreach (System.Collections.Generic.KeyValuePair<float, string> p in sort_list)
        {
            place[k].text = p.Value;
            if(p.Value == name_p)
            {
                place[k].color = Color.red;
                user_place = k+1;
            }
            else
            {
                place[k].color = Color.white;
            }

            k++;
        }

        for (int i = 0; i < 4; i++)
        {
            score[i].text = GetScoreByPlace(i, user_place - 1, (int)moveController.score.result).ToString();
        }
        // The stored result is multiplied by 5 minus the place: 4 for first, 1 for fourth.
        moveController.score.result *= (ushort)Mathf.Abs(user_place - 5);

        int rankPointsAdd = RankPointsByPlace(user_place);
        rankPoints.text = rankPointsAdd.ToString();

        if (rankPointsAdd < 0)
            bar_diff.color = Color.red;
        else
            bar_diff.color = Color.green;
        
        // Progress and rank are read before and after the points are banked so the bars can show
        // the change; the bank is clamped at 0.
        float oldRankProgres = Base.GetRankProgress(0f);
        int oldRank = Base.GetRank();

        Base.profile.rankBank += rankPointsAdd;
        if (Base.profile.rankBank < 0)
            Base.profile.rankBank = 0;

        float newRankPrograss = Base.GetRankProgress(0f);
        int newRank = Base.GetRank();

        // If the rank is unchanged, a gain puts old progress on the main bar and new progress on
        // bar_diff, and a loss swaps them, so the green or red bar_diff shows the difference.
        // After a rank change, the main bar is empty and bar_diff shows only the new progress.
        bool showMainBar = (oldRank == newRank);

        for (int i = 0; i < 4; i++)
        {
            // Other rows get random rank numbers from 1 to 14, since the integer Range excludes
            // its upper bound; the player's row then gets the real rank.
            playerRank[i].text = UnityEngine.Random.Range(1, 15).ToString();
        }
        playerRank[user_place - 1].text = Base.GetRank().ToString();

        currRank.text = Base.GetRank().ToString();
        // A lower number is a higher rank here, the next rank being one less. At rank 1, the
        // next-rank label and bars are left as they were.
        if(Base.GetRank() != 1)
        {
            nextRank.text = (Base.GetRank() - 1).ToString();

            if (showMainBar && (rankPointsAdd >= 0))
            {
                bar_main.fillAmount = oldRankProgres;
                bar_diff.fillAmount = newRankPrograss;
            }
            else if (showMainBar && (rankPointsAdd < 0))
            {
                bar_main.fillAmount = newRankPrograss;
                bar_diff.fillAmount = oldRankProgres;
            }
            else if (!showMainBar)
            {
                bar_main.fillAmount = 0f;
                bar_diff.fillAmount = newRankPrograss;
            }
        }

        NGUITools.SetActive(NGUI_HUD, false);
        NGUITools.SetActive(NGUI_resScreen, true);
        NGUITools.SetActive(btnTutNext.gameObject, false);
    }

    /// <summary>
    /// Fills the same labels as the multiplayer screen except the places. In tutorials, the next
    /// button replaces the main-menu and restart buttons.
    /// </summary>
    public void ResultSingleScreen()
    {
        if(blockExitMenu)
        {
            return;
        }
        loaded = false;
        moveController.scoring = false;
        resultScore.text = moveController.score.result.ToString("N0");
        resultMoney.text = moveController.score.coinsQty.ToString();
        resultDistance.text = moveController.score.moveDistanse.ToString("N0");

        uint t = (uint)moveController.score.moveTime;
        uint minutes = t / 60;
        uint seconds = t % 60;
        resultTime.text = string.Format("{0:00}:{1:00}", minutes, seconds);

        resultVictory.text = "";

        NGUITools.SetActive(NGUI_HUD, false);
        NGUITools.SetActive(NGUI_resScreen, true);
        NGUITools.SetActive(btnTutNext.gameObject, false);
        if (Base.loadInfo.gameType == Base.GameType.Tutorial)
        {
            NGUITools.SetActive(btnTutNext.gameObject, true);
            NGUITools.SetActive(btnMainMenu.gameObject, false);
            NGUITools.SetActive(btnRestart.gameObject, false);
        }
    }

    /// <summary>
    /// Uses one doubled-coin charge if any remain, then refreshes the bonus buttons.
    /// </summary>
    public void PlusOneCoinOn()
    {
        if (Base.loadInfo.duplicateCoins > 0)
        {
            mainCollision.PlusOneCoin();
            Base.loadInfo.duplicateCoins -= 1;
        }
        UpdateBonusActivation();
    }

    /// <summary>
    /// Uses one unbreakable charge if any remain, then refreshes the bonus buttons.
    /// </summary>
    public void UnbreakableOn()
    {
        if (Base.loadInfo.unbreakable > 0)
        {
            mainCollision.Breakeable(-1f);
            Base.loadInfo.unbreakable -= 1;
        }
        UpdateBonusActivation();
    }

    /// <summary>
    /// Each per-event score handler only logs its source and passes the value on to ShowScore.
    /// </summary>
    public void PipeScore(ushort score)
    {
        Debug.Log("PipeScore: " + score);
        ShowScore(score);
    }

    public void ParachuteScore(ushort score)
    {
        Debug.Log("ParachuteScore: " + score);
        ShowScore(score); 
    }

    public void FlagScore(ushort score)
    {
        Debug.Log("FlagScore: " + score);
        ShowScore(score);
    }

    public void GateScore(ushort score)
    {
        Debug.Log("GateScore: " + score);
        ShowScore(score);
    }

    public void TrickScore(ushort score)
    {
        Debug.Log("TrickScore: " + score);
        ShowScore(score);
    }

    /// <summary>
    /// Adds a cyan floating number to the score tip.
    /// </summary>
    public void ShowScore(ushort score)
    {
        scoreTip.Add(score, Color.cyan, 0f);
    }

    /// <summary>
    /// Ignored while loaded is false. After the toggle, the overlay and the pause menu are always
    /// shown opposite each other.
    /// </summary>
    public void OnPausePressed()
    {
        if (!loaded)
        {
            return;
        }
        if (pause)
        {
            Unpaused();
        }
        else
        {
            PauseGame();
        }
        NGUITools.SetActive(NGUI_HUD, !pause);
        NGUITools.SetActive(NGUI_pauseMenu, pause);
    }
    
    /// <summary>
    /// Each restart or quit press bumps the shared counter that decides on which exits ads and the
    /// offer appear. The press then goes through the ad if one was requested, or straight to the
    /// close handler, which runs DelayedRestart.
    /// </summary>
    public void OnRestartPressed()
    {
        Debug.Log("OnRestartPressed");
        if (blockExitMenu)
        {
            return;
        }
        Base.qtyBannerLoaded++;
        nextAction = NextAction.Restart;
        if (tryBannerLoad)
            CheckFullScreenBannerLoad();
        else
            Fullscreen_OnBannerClose();
    }

    /// <summary>
    /// Locks the menus first, unfreezes time, stops the rider, animations and camera, then reloads
    /// the scene.
    /// </summary>
    void DelayedRestart()
    {
        blockExitMenu = true;
        Unpaused();
        moveController.info.fallingOn = true;
        animator.playAnimations = animator.stopAllAnimations_stop;
        camController.dead = true;
        Restart();
    }

    /// <summary>
    /// Replaces the continue dialogue with the new best score; its next button leads on to
    /// ResultMultiplayerScreen.
    /// </summary>
    public void ShowHighScore()
    {
        NGUITools.SetActive(NGUI_continue, false);
        NGUITools.SetActive(NGUI_highScore, true);
        highScore.text = Base.profile.bestScore.ToString();
    }

    /// <summary>
    /// After more than one run, on the odd counts that InitAdsSdk skips, the offer is considered
    /// before the results. Otherwise a new best score is stored, submitted to the overall
    /// leaderboard and shown first.
    /// </summary>
    public void PreResultsChecks()
    {
        NGUITools.SetActive(NGUI_HUD, false);
        if (Base.profile.totalRun > 1 &&
            Base.qtyBannerLoaded % 2 != 0)
        {
            // A saved counter of these odd-count exits shows the offer at counts 0, 2, 5 and 11,
            // that is on the 1st, 3rd, 6th and 12th such exit, and goes straight to the results on
            // the rest.
            int val = PlayerPrefs.GetInt("GoPro", 0);
            if (val == 0 || val == 2 || val == 5 || val == 11)
            {
                OfferGoProTry2Show();
            }
            else
            {
                ResultMultiplayerScreen();
            }
            val++;
            PlayerPrefs.SetInt("GoPro", val);
        }
        else if (moveController.score.result > Base.profile.bestScore)
        {
            Base.profile.bestScore = moveController.score.result;
            PlayGameServices.submitScore("LEADERBOARD_OVERALL_ID", (long)Base.profile.bestScore);
            ShowHighScore();
        }
        else
        {
            ResultMultiplayerScreen();
        }
    }

	/// <summary>
	/// Follows the same path as restart but ends in DelayedQuit.
	/// </summary>
	public void OnQuitPressed()
	{
        Debug.Log("OnQuitPressed");
        if (blockExitMenu)
        {
            return;
        }
        Base.qtyBannerLoaded++;
        nextAction = NextAction.ReturnToMainMenu;
        if (tryBannerLoad)
            CheckFullScreenBannerLoad();
        else
            Fullscreen_OnBannerClose();
	}

	/// <summary>
	/// Commits the run to the profile before leaving. Best distance and totals are updated and
	/// submitted to leaderboards, unused bonus charges go back to the profile stock, money is paid,
	/// the profile file is saved and the run is logged to analytics.
	/// </summary>
	void DelayedQuit()
	{
        try
        {
            Unpaused();
            blockExitMenu = true;
            moveController.info.fallingOn = true;
            animator.playAnimations = animator.stopAllAnimations_stop;
            camController.dead = true;

            // Music drops to a quarter of its volume during the exit.
            float volume = Base.music.volume * 0.25f;
            Base.music.audioSources[0].volume = volume;
            Base.music.audioSources[1].volume = volume;

            if (moveController.score.moveDistanse > Base.profile.bestDistance)
            {
                Base.profile.bestDistance = moveController.score.moveDistanse;
                PlayGameServices.submitScore("LEADERBOARD_DISTANCE_ID", (long)Base.profile.bestDistance);
            }
            Base.profile.totalCoins += moveController.score.coinsQty;
            PlayGameServices.submitScore("LEADERBOARD_COINS_ID", Base.profile.totalCoins);           
            Base.profile.totalPipes += moveController.score.pipesQty;
            PlayGameServices.submitScore("LEADERBOARD_PIPES_ID", Base.profile.totalPipes);
            Base.profile.totalParachutes += moveController.score.parachuteQty;
            PlayGameServices.submitScore("LEADERBOARD_PARACHUTES_ID", Base.profile.totalParachutes);
            Base.profile.totalLevelFinished++;
            if (Base.loadInfo.duplicateCoins > 0)
            {
                Base.profile.plus1coins += Base.loadInfo.duplicateCoins;
            }
            if (Base.loadInfo.unbreakable > 0)
            {
                Base.profile.immortal += Base.loadInfo.unbreakable;
            }
            // Money is the coins plus one per full 2500 points: 120 coins and a result of 10,000
            // pay 124.
            uint money = moveController.score.coinsQty + (uint)(moveController.score.result / 2500);
            Base.AddMoney(money);
            Saver.EncryptProfileFile();

            System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();
            dict.Add("finish", Base.profile.totalLevelFinished.ToString());
            dict.Add("score", moveController.score.result.ToString());
            dict.Add("move time", moveController.score.moveTime.ToString());
            dict.Add("move distance", moveController.score.moveDistanse.ToString());
            dict.Add("coins", moveController.score.coinsQty.ToString());
            dict.Add("pipes", moveController.score.pipesQty.ToString());
            dict.Add("parachutes", moveController.score.parachuteQty.ToString());
            dict.Add("money", money.ToString());
            FlurryAndroid.logEvent("Exit location", dict);

            Invoke("ToMenu", 1f);
        }
        catch(Exception ex)
        {
            Debug.LogError("DelayedQuit error: " + ex.Data);
        }
        finally
        {
            // The finally block loads the menu whether or not a step above threw.
            ToMenu();
        }
	}

    /// <summary>
    /// Loads the start menu scene by name.
    /// </summary>
    void ToMenu()
    {
        Application.LoadLevel("0_start_menu");
    }

	/// <summary>
	/// Freezes the game behind the controls screen and blocks the pause button through loaded;
	/// SelectControlsOff, wired to that screen's start button, reverses both.
	/// </summary>
	public void SelectControlsOn()
	{
        loaded = false;
		PauseGame();
        NGUITools.SetActive(NGUI_controlsTut, true);
	}

	public void SelectControlsOff()
	{
        loaded = true;
		Unpaused();
        NGUITools.SetActive(NGUI_controlsTut, false);
	}

    /// <summary>
    /// These helper pairs show and hide the tutorial tips for tap, swipe up and swipe down.
    /// </summary>
    public void JumpHeplerOn()
    {
        NGUITools.SetActive(TutTip_Tap, true);
    }

    public void JumpHeplerOff()
    {
        NGUITools.SetActive(TutTip_Tap, false);
    }

    public void JumpUpHeplerOn()
    {
        NGUITools.SetActive(TutTip_SwipeUp, true);
    }

    public void JumpUpHeplerOff()
    {
        NGUITools.SetActive(TutTip_SwipeUp, false);
    }

    public void JumpDownHeplerOn()
    {
        NGUITools.SetActive(TutTip_SwipeDown, true);
    }

    public void JumpDownHeplerOff()
    {
        NGUITools.SetActive(TutTip_SwipeDown, false);
    }
}
