/*
 * Runs the title screen. Start places buttons relative to the camera's size and ratio, makes sure
 * a GlobalSettings exists and preloads an ad. It also loads 44 animation frames and starts music
 * and tracking. FixedUpdate steps the title and start-prompt animations unless the settings panel
 * or a cross promotion is showing. Update routes button and Escape presses to the settings panel,
 * scene transitions, sign-in or the exit prompt. Starting the game is blocked while settings or
 * its clear-data popup is open.
 */
using UnityEngine;

public class TitleScreen : MonoBehaviour
{
    public SimpleButton cogButton;
    public Settings settings;
    public SimpleButton tapToStartButton;
    public GameObject start;
    public Sprite[] startSprites;
    public GameObject copyright;
    public SimpleButton googlePlayButton;

    protected Sprite[] sprites;
    private SpriteRenderer sr;
    private SpriteRenderer startSr;
    private int timer;
    private int frame;

    void Start()
    {
        // timeScale persists across scenes, so it is restored to normal speed here.
        Time.timeScale = 1;
        googlePlayButton.setActive(true);
        // Mirrors the cog button: it sits 26 in from -cameraZoomNormalSize / screenRatio and 24
        // below cameraZoomNormalSize.
        googlePlayButton.transform.localPosition = new Vector3( -CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio + 26, CameraScaleController.instance.cameraZoomNormalSize - 24, 1);
        sr = GetComponent<SpriteRenderer>();
        startSr = start.GetComponent<SpriteRenderer>();

        // GlobalSettings is read below for totalCoins and in Update for endlessMode, so it must
        // exist before either runs.
        if (GlobalSettings.instance == null)
        {
            GameObject go = new GameObject();
            go.AddComponent<GlobalSettings>();
            go.GetComponent<GlobalSettings>().init(); 
           
        }

        GameServices.LoadAd("YOUR_ADMOB_FULLSCREEN_AD_UNIT_ID");


        cogButton.transform.localPosition = new Vector3(CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio - 24,CameraScaleController.instance.cameraZoomNormalSize - 24, 1);

        // scy is how far 284 exceeds the camera's half-height, and the background is moved down by
        // half of it. For example, a half-height of 240 gives scy 44 and y -22.
        float sizeY = 284;
        float scy = sizeY - CameraScaleController.instance.cameraZoomNormalSize;
        transform.position = new Vector3(0,-scy/2,0);

        // The prompt sits 66 above the bottom minus scy/0.9, but never lower than 35 above it.
        // With half-height 240, -174 - 48.9 = -222.9 is clamped to -205.
        float ypos = -CameraScaleController.instance.cameraZoomNormalSize+66 - scy/0.9f;
        if (ypos < -CameraScaleController.instance.cameraZoomNormalSize + 35)
        {
            ypos = -CameraScaleController.instance.cameraZoomNormalSize + 35;
        }
        start.transform.position = new Vector3(0, ypos, -1);

        copyright.transform.position = new Vector3(0, -CameraScaleController.instance.cameraZoomNormalSize + 9, -1);

        sprites = new Sprite[44];
        string leadingZero = string.Empty;
        for (int i = 0; i < 44; i++)
        {
            leadingZero = string.Empty;
            // Pads single-digit indices so the names run from title_screen_00 to title_screen_43.
            if (i < 10) leadingZero = "0";
            sprites[i] = Resources.Load("title screen frames/title_screen_" + leadingZero + i, typeof(Sprite)) as Sprite;
        }

        SoundManager.instance.playMusic("gopogo_title");

        GameServices.TrackScreenView("Title Screen");
        GameServices.TrackEvent("Currency", "Total Coins", GlobalSettings.instance.totalCoins.ToString());
    }

    void FixedUpdate()
    {
        if (CrossPromotion.instance != null && CrossPromotion.instance.crossPromotionCurrentlyDisplayed)
            return;

        if (settings.gameObject.activeInHierarchy )
            return;

        // Each title frame shows for two physics steps. frame never reaches 87, so frame/2 stays
        // at most 43, the last of the 44 loaded sprites.
        sr.sprite = sprites[frame/2];

        // The prompt cycles through 23 frames at the same rate, so startSprites needs at least 23
        // entries.
        int startFrame = (frame / 2) % 23;
        startSr.sprite = startSprites[startFrame];

        timer++;
        frame++;

        // After frame 86 the animation loops back to frame 30, which is sprite 15, so sprites 0 to
        // 14 play only once.
        if (frame == 30 + 30 + 27)
        {
            frame = 30;
        }
    }

    void Update()
    {
        if (CrossPromotion.instance != null && CrossPromotion.instance.crossPromotionCurrentlyDisplayed)
            return;

        if (cogButton.isPressed())
        {
            if (settings.gameObject.activeInHierarchy)
            {
                settings.close();
            }
            else
            {
                if (!settings.clearDataPopup.gameObject.activeInHierarchy)
                {
                    settings.open(true);
                }
            }
        }

        // Endless mode goes straight to the game; otherwise the player goes to level selection.
        if (tapToStartButton.isPressed() && !settings.gameObject.activeInHierarchy && !settings.clearDataPopup.gameObject.activeInHierarchy)
        {
            if (GlobalSettings.instance.endlessMode)
            {
                TransitionController.instance.fadeIn("game");
            }
            else
            {
                TransitionController.instance.fadeIn("level selection");
            }

        }

        if (googlePlayButton.isPressed())
        {
            // The same button toggles: it signs out a signed-in player and otherwise starts
            // sign-in.
            if (GameServices.IsPlayerSignedIn())
            {
                GameServices.ForceSignOut();
            }
            else
            {
                GoogleSignoutListener.signIn();
            }
        }

        if ( Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape first closes settings, and only with both panels closed does it ask to exit.
            if ( settings.gameObject.activeInHierarchy )
            {
                settings.close();
            }
            else
            {
                if (!settings.clearDataPopup.gameObject.activeInHierarchy)
                {
                    GameServices.ShowExitConfirm();
                }
            }
        }
	}

    public void Quit(string msg)
    {
        Application.Quit();
    }
}
