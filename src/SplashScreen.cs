/*
 * Shows a full-screen background with a randomly chosen message banner and fades them in and out,
 * driven by a small state machine. Update moves alpha according to the current FadeStatus. OnGUI
 * draws with that alpha and, when alpha crosses 1 or 0, advances the state or loads levelToLoad.
 * In LoadNextLevelThenFadeOut mode this object and the main camera survive the load.
 * OnLevelWasLoaded then strips the old camera, and the fade-out ends by destroying it and this
 * component.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
    public string levelToLoad = string.Empty;
    public float fadeSpeed = 0.3f;
    public float waitTime = 0.5f;

    public int guiDepth = 0;

    private Texture2D splashLogo_back;
    private Texture2D splashLogo_mess;
    private bool waitForInput = false;
    private bool startAutomatically = false;

    private float timeFadingInFinished = 0;

    private FadeStatus status = FadeStatus.FadeIn;
    private Rect splashLogoPos = new Rect();

    public LogoPositioning logoPositioning = LogoPositioning.Stretched;
    private Vector3 pos = new Vector3();

    private int currContols = 0;

    public SplashType splashType = SplashType.LoadNextLevelThenFadeOut;

    private float alpha = 0;
    private Camera oldCam;
    private GameObject oldCamGO;
    private bool loadingNextLevel=false;

    void Awake()
    {
        oldCam=Camera.main;
        oldCamGO=Camera.main.gameObject;

        // startAutomatically is private and initialised false, so the splash always waits in
        // Paused until StartSplash is called.
        if (startAutomatically)
            status = FadeStatus.FadeIn;
        else
            status = FadeStatus.Paused;

        if (splashType == SplashType.LoadNextLevelThenFadeOut)
        {
            // Keeping this component's object and the main camera alive across LoadLevel lets the
            // splash keep drawing and fade out over the loaded scene.
            DontDestroyOnLoad(this);
            DontDestroyOnLoad(Camera.main);
        }

        splashLogo_back = (Texture2D)Resources.Load("menu");
        // The integer Random.Range excludes its upper bound, so the message index is 0 to 4.
        splashLogo_mess = (Texture2D)Resources.Load("Messages/message_" + Random.Range(0, 5));

    }

	// Use this for initialization
	void Start () {

        if (logoPositioning == LogoPositioning.Centered)
        {
            // Centring example: a 1920x1080 screen and a 512x256 texture give x = 960 - 256 = 704
            // and y = 540 - 128 = 412.
            splashLogoPos.x = Screen.width * 0.5f - splashLogo_back.width * 0.5f;
            splashLogoPos.y = Screen.height * 0.5f - splashLogo_back.height * 0.5f;
            splashLogoPos.width = splashLogo_back.width;
            splashLogoPos.height = splashLogo_back.height;
        }
        else
        {
            splashLogoPos.x = 0;
            splashLogoPos.y = 0;
            splashLogoPos.width = Screen.width;
            splashLogoPos.height = Screen.height;
        }
	}

    public void StartSplash()
    {
        status = FadeStatus.FadeIn;
        // Untagging means Camera.main, which looks up the MainCamera tag, no longer returns this
        // object.
        this.transform.tag = "Untagged";
        this.transform.name = "OldCamera";
    }
	
	// Update is called once per frame
	void Update () {

        switch (status)
        {
            case FadeStatus.FadeIn:
                {
                    // With the default fadeSpeed of 0.3, alpha climbs from 0 past 1 in about 3.3
                    // seconds.
                    alpha += fadeSpeed * Time.deltaTime;
                    break;
                }
            case FadeStatus.FadeWaiting:
                {
                    // Without waitForInput the wait lasts waitTime seconds from the moment OnGUI
                    // recorded full opacity; with it, any held key ends the wait.
                    if ((!waitForInput && Time.time >= timeFadingInFinished + waitTime) ||
                         (waitForInput && Input.anyKey))
                    {
                        status = FadeStatus.FadeOut;

                    }
                    break;
                }
            case FadeStatus.FadeOut:
                {
                    alpha += -fadeSpeed * Time.deltaTime;
                    break;
                }
        }
	
	}

    void OnGUI()
    {
        GUI.depth = guiDepth;
        if (splashLogo_back != null)
        {
            // Alpha is clamped only for drawing; the raw value may overshoot so the checks below
            // can see it cross 1 or 0.
            GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, Mathf.Clamp01(alpha));
            GUI.DrawTexture(splashLogoPos, splashLogo_back);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height / 4), splashLogo_mess);
            if (alpha > 1)
            {
                status = FadeStatus.FadeWaiting;
                timeFadingInFinished = Time.time;
                alpha = 1;

                if (splashType == SplashType.LoadNextLevelThenFadeOut)
                {
                    // A very low depth makes the cameras of the loaded scene render after the old
                    // one.
                    oldCam.depth = -1000;
                    
                    loadingNextLevel = true;
                    // An empty levelToLoad skips loading entirely.
                    if (Application.levelCount >= 1 && levelToLoad != string.Empty)
                    {
                        Application.LoadLevel(levelToLoad);
                    }
                }
            }

            if (alpha < 0)
            {
                if (splashType == SplashType.FadeOutThenLoadNextLevel)
                {
                    if (Application.levelCount >= 1 && levelToLoad != string.Empty)
                    {
                        Application.LoadLevel(levelToLoad);
                    }
                }
                else
                {
                    // The camera object goes after a one-second delay, and removing this component
                    // ends the OnGUI drawing.
                    Destroy(this.oldCamGO, 1);
                    Destroy(this);
                }
            }
        }
    }
    void OnLevelWasLoaded(int lvlIdx)
    {

        // loadingNextLevel is only set in LoadNextLevelThenFadeOut mode. The old camera loses its
        // AudioListener and GUILayer, and the menu or camera controller carried over with it is
        // switched off.
        if (loadingNextLevel)
        {
            Destroy(oldCam.GetComponent<AudioListener>());
            Destroy(oldCam.GetComponent<GUILayer>());
            Main_menu mainMenu = this.GetComponent<Main_menu>();
            if (mainMenu != null)
            {
                mainMenu.MenuOff();
            }
            else
            {
                oldCam.GetComponent<CameraController>().enabled = false;
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, 0.5F);
        Gizmos.DrawCube(transform.position, new Vector3(1, 1, 1));
    }

    /// <summary>
    /// Paused has no case in Update, so alpha stays unchanged until StartSplash moves to FadeIn.
    /// </summary>
    private enum FadeStatus
    {
        Paused,
        FadeIn,
        FadeWaiting,
        FadeOut,
        
    }

    public enum LogoPositioning
    {
        Centered,
        Stretched,
    }

    public enum SplashType
    {
        LoadNextLevelThenFadeOut,
        FadeOutThenLoadNextLevel,
    }
}
