/*
 * Builds and runs a side-scrolling game scene: it lays out level chunks and background chunks from
 * left to right, spawns the character, moves the camera and the ambient street lamps and cars, and
 * handles the HUD buttons, pausing, continuing after death and the end-screen pan. Awake fills the
 * first chunks and places the character. The first FixedUpdate calls lazyStart to place the
 * camera, then every step runs updateCamera followed by the effects that read the camera's new
 * position. Update streams new chunks in endless mode and reads button input. The shared state is
 * the levels and backgrounds lists, the index of the current chunk, the X/Y cursors where the next
 * chunk goes, and Camera.main.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameController : MonoBehaviour {

    /// <summary>
    /// Awake builds this many level chunks and backgrounds up front in endless mode. Update then
    /// adds exactly one chunk per advance, so the chunk after the current one always exists.
    /// </summary>
    private const int LEVELS_AHEAD = 2;
    /// <summary>
    /// Number of passed levels kept active behind the current one. For example, when currentLevel
    /// becomes 3, the level at index 1 is disabled and index 2 stays active.
    /// </summary>
    private const int LEVELS_BEHIND = 1;

    public GameObject flying_enemy_pref;
    public GameObject walker_pref;
    public GameObject character_new_pref;
    public GameObject coin_pref;
    public GameObject life_pref;
    /// <summary>
    /// createBottomShadow instantiates the elements at indices 4, 5 and 6, so this array needs at
    /// least seven entries.
    /// </summary>
    public GameObject[] shadows_pref;
    /// <summary>
    /// Searched by GameObject name in getTilePrefab.
    /// </summary>
    public GameObject[] prefabs;

    public Sprite[] backgroundCrackSprites;
    public Sprite[] backgroundDecalSprites;
    public Sprite[] backgroundDecoSprites;

    public GameObject tile_background_pref;
    public GameObject platformNumber_pref;

    public GameObject endScreenMenu_pref;
    /// <summary>
    /// Null during play. exitToScoreScreen instantiates it, and Update, updateCamera and
    /// OnApplicationPause test it for null to tell play from the end screen.
    /// </summary>
    public GameObject endScreenMenu;

    public OverlayText overlay;

    /// <summary>
    /// Y of the street lamps and cars, set once in lazyStart from the camera's lower limit.
    /// </summary>
    float lampHeight;

    /// <summary>
    /// Horizontal gap between consecutive lamps. It is re-rolled to an integer from 240 to 319 in
    /// lazyStart and after every 700 units the camera travels.
    /// </summary>
    float distanceBetweenLamps = 250.0f;

    /// <summary>
    /// Sum of the camera's X movement, reset to zero once it passes 700.
    /// </summary>
    float distanceCovered = 0;

    List<GameObject> lamps = new List<GameObject>();

    /// <summary>
    /// Target camera Y for the follow mode. setCameraYLocked derives it from a platform's Y minus
    /// cameraYCharacterOffset.
    /// </summary>
    public float cameraYLocked;

    public bool cameraCentered;
    /// <summary>
    /// 0 when idle. cameraCenterChange sets it to 1, and updateCamera counts it up and resets it at
    /// 50, keeping the X easing fast for those steps.
    /// </summary>
    public int cameraCenterChangeTimer;

    public Camera cameraGrabPass;

    /// <summary>
    /// Camera X recorded in updateCamera's follow branch before the camera moves. FixedUpdate
    /// subtracts it from the new X to get the step's camera movement for the lamp parallax.
    /// </summary>
    float camXLast;

    public float cameraYCharacterOffset = 15;

    /// <summary>
    /// Lowest Y the follow camera may reach, computed in lazyStart.
    /// </summary>
    float cameraLowerLimit;

    /// <summary>
    /// 0 when idle. exitToScoreScreen sets it to 1, and it counts up each step while the camera
    /// pans up to the end-screen menu.
    /// </summary>
    int cameraPanningTimer;
    /// <summary>
    /// Drives a 30-step fade-in of the bottom buttons after the pan ends. 0 means not fading.
    /// </summary>
    int bottomButtonsTimer;
    /// <summary>
    /// Divisor for the camera's X easing: a larger value follows more slowly. It is forced to 30
    /// during a centering change, then drops by 0.5 per step back to the floor of 5.
    /// </summary>
    float cameraXSpeedCoef = 5.0f;

    /// <summary>
    /// Shake amplitudes on each axis. They decay by 0.2 per step in updateCamera.
    /// </summary>
    protected float screenShakeXValue;
    protected float screenShakeYValue;
    public bool hasWatchedVideoAd;

    /// <summary>
    /// Opacity passed to FallingPlatform.fadeRailings during the end-screen pan, lowered by 0.06
    /// per step to a floor of 0.
    /// </summary>
    float railFadingOpacity = 1.0f;

    GameObject bottomShadow;

    public SimpleButton cogButton;
    public GameObject coinCounter;
    public TextComponent coinText;

    public GameObject lifeCounter;
    public TextComponent lifeText;
    public SimpleButton removeAdsButton;
    public SimpleButton ralnozoButton;

    public PauseMenu pauseMenu;

    public PopupWindow tryAgainPopup;
    public OutOfLivesPopup outOfLivesPopup;
    public StorePopup storePopup;
    public ContinuePopup continuePopup;

    public SimpleButton videoEditButton;
    public SimpleButton googlePlayButton;

    public TutorialAnimation tutorialAnimation;

    public GameObject dangerSignal;
    public GameObject lightPref;

    /// <summary>
    /// Tutorial sprite alpha, lowered by 0.06 per step while tutorialFading is set.
    /// </summary>
    float tutorialOpacity = 1.0f;

    /// <summary>
    /// Set by lazyStart, so FixedUpdate calls it only on the first step.
    /// </summary>
    bool lazyStarted;

    /// <summary>
    /// Index into levels of the chunk the character is in. It only advances in endless mode.
    /// </summary>
    public int currentLevel;
    public List<LevelController> levels = new List<LevelController>();
    /// <summary>
    /// Indexed by GlobalSettings.instance.levelSelected in normal mode. It has 50 entries, so the
    /// valid indices are 0 to 49.
    /// </summary>
    private string[] levelNames = {
		"lvl_1_dressed",
		"lvl_crumble_1_dressed",
		"lvl_dog_crate_2_dressed",
		"lvl_moving_3_dressed",
		"lvl_crumble_crates_2_dressed",
		"lvl_crumble_walkers_2_dressed",
		"lvl_drop_moving_1_dressed",
		"lvl_cloud_1_dressed",
		"lvl_pipe_1_dressed",
		"lvl_cloud_dog_2_dressed",
		"lvl_cloud_walker_1_dressed",
		"lvl_crumble_walkers_1_dressed",
		"lvl_cloud_flying_1_dressed",
		"lvl_jump_walkers_1_dressed",
		"lvl_moving_2_dressed",
		"lvl_crumble_dog_1_dressed",
		"lvl_moving_1_dressed",
		"lvl_conveyor_lifter_1_dressed",
		"lvl_dog_crate_1_dressed",
		"lvl_moving_lifter_1_dressed",
		"lvl_conveyor_walkers_2_dressed",
		"lvl_flying_1_dressed",
		"lvl_crumble_crate_falling_1_dressed",
		"lvl_cloud_dog_1_b_dressed",
		"lvl_moving_break_1_dressed",
		"lvl_conveyor_walkers_1_dressed",
		"lvl_moving_lifter_2_dressed",
		"lvl_normal_1_dressed",
		"lvl_drop_dog_1_dressed",
		"lvl_crumble_crates_1_dressed",
		"lvl_pipe_walkers_1_dressed",
		"lvl_moving_flying_1_dressed",
		"lvl_jump_walkers_2_dressed",
		"lvl_drop_moving_2_dressed",
		"lvl_moving_break_2_dressed",
		"lvl_drop_flying_1_dressed",
		"lvl_moving_lifter_3_dressed",
		"lvl_crumble_normal_1_dressed",
		"lvl_crumble_pipe_1_dressed",
		"lvl_cloud_dog_3_dressed",
		"lvl_upd1_double_gates",
		"lvl_upd1_odyssey",
		"lvl_upd1_barell_land",
		"lvl_upd1_bouncy_bird",
		"lvl_upd1_hell_conveyer",
		"lvl_upd1_verti_q",
		"lvl_upd1_operation_fracture",
		"lvl_upd1_small_case",
		"lvl_upd1_big_case",
		"lvl_upd1_terrible_certainty"
	};

	/// <summary>
	/// Hand-made chunks for endless mode. createNextLevel draws from the first half early, the
	/// whole list in the middle, and the second half later.
	/// </summary>
	private string[] chunkNames = {
		"chunk_2", 
        "chunk_12", 
        "chunk_3", 
        "chunk_4", 
        "chunk_9", 
        "chunk_10", 
        "chunk_8", 
        "chunk_7"
	};

	public LevelController level;
    public Character character;

    /// <summary>
    /// Parallel to carSpeeds: the same index refers to the same car, and both lists are trimmed
    /// together.
    /// </summary>
    List<GameObject> cars = new List<GameObject>();
    List<float> carSpeeds = new List<float>();

    /// <summary>
    /// Counts FixedUpdate steps up to 100, at which point a car may spawn.
    /// </summary>
    int carTimer = 0;

    /// <summary>
    /// Index into backgrounds of the background the character has passed. It keeps index
    /// currentBackground + 1 valid the same way currentLevel does.
    /// </summary>
    public int currentBackground;
    public List<LevelController> backgrounds = new List<LevelController>();
    private string[] backgroundNames = {
                                           "back_1",
                                           "back_2",
                                           "back_3",
                                           "back_4",
                                           "back_5",
                                           "back_6",
                                           "back_7",
                                           "back_8",
                                           "back_9",
                                           "back_10",
                                           "back_11",
                                           "back_12",
                                           "back_13",
                                           "back_14",
                                           "back_15",
                                           "back_16",
                                           "back_17",
                                           "back_18"
                                       };

    /// <summary>
    /// X cursor for the next background chunk, advanced by each chunk's width plus a 16-unit gap.
    /// </summary>
    float lastBackgroundPosX = -40.0f;
    /// <summary>
    /// X cursor for the next level chunk. Together with lastLevelPosY it marks where
    /// createNextLevel places the next chunk.
    /// </summary>
    public float lastLevelPosX = 0.0f;
    public float lastLevelPosY = 0.0f;

    public float blendObjDepth = -8.0f;

    /// <summary>
    /// Read by index through character.startIndexTileGroup and character.indexTileGroup for camera
    /// centering and respawning.
    /// </summary>
    public List<Tile> tileGroups = new List<Tile>();

    public bool hasReachedGameEndingPlatform = false;

    public int totalWalkersStomped = 0;

    /// <summary>
    /// Counts FixedUpdate steps. It sets the phase of the screen shake and starts the music at step
    /// 43.
    /// </summary>
    public int timer = 0;

    public int nContinue = 0;

    TextComponent bouncingText;
    int bouncingTextTimer;

    /// <summary>
    /// Static, so it survives a scene reload. When finishGame was called with restart set, the next
    /// Awake and that finishGame skip fading out the music.
    /// </summary>
    private static bool hasRestarted = false;

    public bool tutorialFading = false;

    /// <summary>
    /// Stays 0 until continueGame sets it to 1, then counts up each FixedUpdate. OnApplicationPause
    /// only opens the pause menu once it exceeds 10.
    /// </summary>
    int continueTimer;

    /// <summary>
    /// Places one level chunk at the cursor and advances the cursor past it. In endless mode,
    /// Random.Range(0, 4) yields 0 to 3, so three times in four, and always for the very first
    /// chunk, the chunk is generated procedurally. Otherwise a hand-made chunk is picked by the
    /// generator's platform count. The X cursor moves by the chunk's width in tiles times 16 plus a
    /// 32-unit gap; for example, relativeXStart 0 and relativeXEnd 20 advance it by 352. The Y
    /// cursor moves by the chunk's height change times 16.
    /// </summary>
    void createNextLevel(int levelNumber = 0)
    {
        // Clears the static flag that createNextBackground sets, so it is false while this level
        // chunk is created.
        LevelController.isBackgroundChunk = false;

        GameObject go = null;

        if (GlobalSettings.instance.endlessMode)
        {
            int i = UnityEngine.Random.Range(0, 4);
            if (i > 0 || levels.Count == 0) 
            {
                go = LevelController.create(false, lastLevelPosX, lastLevelPosY, string.Empty);

            }
            else
            {
                int index = 0;
                if(ProceduralLevelGenerator.platformNumber <= 7)
                {
                    // The integer Range excludes the upper bound, so with 8 names this picks index
                    // 0 to 3.
                    index = (UnityEngine.Random.Range(0, chunkNames.Length / 2));
                }
                else if(ProceduralLevelGenerator.platformNumber <= 16)
                {
                    index = (UnityEngine.Random.Range(0, chunkNames.Length));
                }
                else
                {
                    // Picks index 4 to 7, the second half of chunkNames.
                    index = (UnityEngine.Random.Range(chunkNames.Length / 2, chunkNames.Length));

                }

                go = LevelController.create(true, lastLevelPosX, lastLevelPosY, chunkNames[index]);
            }
        }
        else
        {
            // levelNumber must be a valid index into levelNames.
            go = LevelController.create(true, lastLevelPosX, lastLevelPosY, levelNames[levelNumber]);
        }

        LevelController lCont = go.GetComponent<LevelController>();
        levels.Add(lCont);
        lastLevelPosX += (lCont.relativeXEnd - lCont.relativeXStart) * 16 + 32;
        lastLevelPosY += (lCont.relativeYEnd - lCont.relativeYStart) * 16;
    }

    /// <summary>
    /// Adds a random background chunk at lastBackgroundPosX, then sets its height to match a level.
    /// The search walks forward from currentLevel + 1 and stops either at index levels.Count - 1 or
    /// at the first level whose X is at or past the new cursor (the end of this background). It
    /// then steps back one. For example, with currentLevel 0 and two levels, the first test breaks
    /// at 1, and stepping back picks levels[0].
    /// </summary>
    void createNextBackground()
    {
        LevelController.isBackgroundChunk = true;

        GameObject go = null;

        int index = (UnityEngine.Random.Range(0, backgroundNames.Length));

        go = LevelController.create(true, lastBackgroundPosX, 0, backgroundNames[index]);

        LevelController lCont = go.GetComponent<LevelController>();

        backgrounds.Add(lCont);
        lastBackgroundPosX += (lCont.relativeXEnd - lCont.relativeXStart) * 16 + 16;

        int distances = 0;
        while (true)
        {
            distances++;

            if(currentLevel + distances >= levels.Count - 1)
            {
                break;
            }

            Vector3 pos = levels[currentLevel + distances].transform.position;
            if (pos.x >= lastBackgroundPosX)
            {
                break;
            }
        }
        distances--;

        // Puts the background's start row at the same world height as the chosen level's start
        // row: the level's Y plus its start row times 16, minus the background's start row times
        // 16.
        go.transform.position = new Vector3(go.transform.position.x, levels[currentLevel + distances].transform.position.y + levels[currentLevel + distances].relativeYStart * 16 - lCont.relativeYStart * 16, go.transform.position.z);
    }

    /// <summary>
    /// Applies the same level search and height alignment as createNextBackground to an existing
    /// chunk. The search compares against the current lastBackgroundPosX cursor, not the object's
    /// own X.
    /// </summary>
    public void positionBackground(GameObject obj)
    {
        LevelController lCont = obj.GetComponent<LevelController>();

        int distances = 0;
        while (true)
        {
            distances++;

            if(currentLevel + distances >= levels.Count - 1)
            {
                break;
            }

            Vector3 pos = levels[currentLevel + distances].transform.position;
            if (pos.x >= lastBackgroundPosX)
            {
                break;
            }
        }
        distances--;

        obj.transform.position = new Vector3(obj.transform.position.x, levels[currentLevel + distances].transform.position.y + levels[currentLevel + distances].relativeYStart * 16 - lCont.relativeYStart * 16, obj.transform.position.z);
    }

	/// <summary>
	/// Set in Awake. continueGame and finishGame read this class through it.
	/// </summary>
	public static GameController instance = null;

	/// <summary>
	/// The order matters. It sets the singleton first, then makes sure GlobalSettings exists before
	/// any of its fields are read, resets the generator's static counters, builds the first chunks,
	/// and only then reads levels[0] for the character.
	/// </summary>
	void Awake()
	{

        GameController.instance = this;
        
        // Game speed while playing. unpauseGame restores the same 1.35 after pauseGame sets 0.
        Time.timeScale = 1.35f;

        // Covers a scene started without a GlobalSettings object. The lines below read
        // GlobalSettings.instance, so the added component must have set it by then.
        if (GlobalSettings.instance == null)
        {
            GameObject root = new GameObject();
            root.AddComponent<GlobalSettings>();
            root.GetComponent<GlobalSettings>().init();
        }

        // Editor builds always run the selected level instead of endless mode.
        if (GlobalSettings.instance.isEditorBuild())
        {
            GlobalSettings.instance.endlessMode = false;
        }

        // These statics outlive a scene reload, so they are zeroed before any chunk is generated.
        ProceduralLevelGenerator.platformNumber = 0;
        ProceduralLevelGenerator.platformYOffsetFromStart = 0;

        FallingPlatform.railings.Clear();

        if (GlobalSettings.instance.endlessMode)
        {
            // Alternates levels and backgrounds so each background's height search sees the levels
            // built so far. The first call finds the list empty and therefore always produces a
            // procedural chunk.
            for (int i = 0; i < LEVELS_AHEAD; i++)
            {
                createNextLevel();
                createNextBackground();
            }
        }
        else
        {
            createNextLevel(GlobalSettings.instance.levelSelected);
        }

        if (character == null) 
        {
            // Spawns the character 3 tiles right of and 2 tiles above the first level's start.
            // character is read on the next lines, so the spawned object must have assigned it.
            levels[0].createObject("character", levels[0].relativeXStart + 3, levels[0].relativeYStart + 2, 0, false);
        }

        // Removes the character from any chunk hierarchy, so disabling passed chunks with
        // SetActive(false) does not also disable the character.
        character.transform.parent = null;

        level = levels[0];

        updateCoinCounter();

        updateLifeCounter();

        GlobalSettings.instance.lastScore = 0;

        AdsManager.instance.LoadAd();

        if (GlobalSettings.instance.endlessMode && GlobalSettings.instance.videoRecordingOn == true)
        {
            GameServices.startNextRecording();
        }

        // After a restart the music keeps playing instead of fading out.
        if (!hasRestarted) SoundManager.instance.fadeOutMusic();

        hasWatchedVideoAd = false;

        // Sends one analytics screen name per block of ten levels. Level 40 has its own name.
        if(GlobalSettings.instance.endlessMode == false)
        {
            if(GlobalSettings.instance.levelSelected <= 9)
            {
                GameServices.TrackScreenView("Game: Level 0-9");
            }
            else if(GlobalSettings.instance.levelSelected <= 19)
            {
                GameServices.TrackScreenView("Game: Level 10-19");
            }
            else if (GlobalSettings.instance.levelSelected <= 29)
            {
                GameServices.TrackScreenView("Game: Level 20-29");
            }
            else if (GlobalSettings.instance.levelSelected <= 39)
            {
                GameServices.TrackScreenView("Game: Level 30-39");
            }
            else if (GlobalSettings.instance.levelSelected == 40)
            {
                GameServices.TrackScreenView("Game: Level 40");
            }

        }
        else
        {
            GameServices.TrackScreenView("Game: Endless");
        }

        // Shows the level number counted from 1, so levelSelected 0 shows "1". Endless mode shows
        // "A".
        if (GlobalSettings.instance.endlessMode == false) overlay.setNumber((GlobalSettings.instance.levelSelected + 1).ToString());
        else overlay.setNumber("A");
    }

    public void updateCoinCounter()
    {
        // Mirrors GlobalSettings.instance.totalCoins into the HUD text.
        coinText.setStringValue(GlobalSettings.instance.totalCoins.ToString());
    }

    public void updateLifeCounter()
    {
        // Mirrors GlobalSettings.instance.totalLives into the HUD text.
        lifeText.setStringValue(GlobalSettings.instance.totalLives.ToString());
    }

    /// <summary>
    /// Lays out the HUD in camera-local units. cameraZoomNormalSize is the vertical extent (it is
    /// also used as the grab camera's orthographicSize), and that value divided by screenRatio is
    /// the horizontal extent. For example, the cog button sits 24 units in from the top-right
    /// corner. The video, store and sign-in buttons start hidden.
    /// </summary>
    void Start()
    {
        cogButton.transform.localPosition = new Vector3((CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio) - 24, CameraScaleController.instance.cameraZoomNormalSize - 24, 1);
        coinCounter.transform.localPosition = new Vector3(-(CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio) + 10, CameraScaleController.instance.cameraZoomNormalSize - 10, 1);

        lifeCounter.transform.localPosition = coinCounter.transform.localPosition + new Vector3(1, -30, 0);
        videoEditButton.transform.localPosition = new Vector3(-(CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio) + 9, -CameraScaleController.instance.cameraZoomNormalSize + 9, 1);
        videoEditButton.setActive(false);

        googlePlayButton.transform.localPosition = cogButton.transform.localPosition + new Vector3(-50, 0, 0);
        googlePlayButton.setActive(false);

        removeAdsButton.transform.localPosition = new Vector3(0, -CameraScaleController.instance.cameraZoomNormalSize, 1);
        ralnozoButton.transform.localPosition = new Vector3(0, -CameraScaleController.instance.cameraZoomNormalSize, 1);
        removeAdsButton.setActive(false);
        ralnozoButton.setActive(false);

        pauseMenu.gameObject.SetActive(false);

        cameraGrabPass.orthographicSize = CameraScaleController.instance.cameraZoomNormalSize;
        // Gives the grab-pass camera its own 512x512 target with a 24-bit depth buffer and point
        // filtering.
        cameraGrabPass.targetTexture = new RenderTexture(512, 512, 24);
        cameraGrabPass.targetTexture.filterMode = FilterMode.Point;

        // PlayerPrefs.GetInt returns 0 when the key has never been saved.
        totalWalkersStomped = PlayerPrefs.GetInt("total stomped");

        if(GlobalSettings.instance.hasSeenTutorial == 1)
        {
            tutorialAnimation.gameObject.SetActive(false);
        }
        else
        {
            tutorialAnimation.gameObject.SetActive(true);

            // Places the tutorial 110 units above the bottom edge, but never lower than -150. For
            // example, a size of 240 gives -130, while a size of 300 gives -190, which is clamped
            // to -150.
            float wantedY = -CameraScaleController.instance.cameraZoomNormalSize + 110;
            if (wantedY < -150) wantedY = -150;
            tutorialAnimation.transform.localPosition = new Vector3(tutorialAnimation.transform.localPosition.x, wantedY, tutorialAnimation.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Runs once, from the first FixedUpdate. It places the camera from the character's tile group
    /// and position, sets the camera's lower limit and the lamp height derived from it, builds the
    /// bottom shadow, and spawns the first lamp.
    /// </summary>
    void lazyStart()
    {
        cameraCentered = tileGroups[character.startIndexTileGroup].cameraCentered;

        if (cameraCentered)
        {
            // Puts the camera cameraYCharacterOffset + 69 units below the character. In the
            // uncentered case the camera sits 80 units to the right, which leaves the character
            // left of center.
            Camera.main.transform.position = new Vector3(character.transform.position.x, character.transform.position.y - cameraYCharacterOffset - 69, -10);
        }
        else
        {
            Camera.main.transform.position = new Vector3(character.transform.position.x + 80, character.transform.position.y - cameraYCharacterOffset - 69, -10);
        }

        cameraYLocked = Camera.main.transform.position.y;
        // Distance in world units from the level's start row down to its lowest row, minus the
        // offset. For example, relativeLowest 2 and relativeYStart 5 give -48 - 15 = -63.
        cameraLowerLimit = level.relativeLowest * 16 - level.relativeYStart * 16 - cameraYCharacterOffset;
            
        createBottomShadow();

        // Random.Range(0, 350) gives 0 to 349, so the first lamp lands between 250 left of and 99
        // right of the camera.
        float x = Camera.main.transform.position.x - 250 + UnityEngine.Random.Range(0, 350);
        // One view half-height plus 4 below the lower limit, which is near the bottom of the
        // lowest camera view.
        lampHeight = cameraLowerLimit - CameraScaleController.instance.cameraZoomNormalSize - 4;


        int randShadow = 0;
        // One chance in four of using lamp variant 1 instead of 0.
        int i = UnityEngine.Random.Range(0, 4);
        if (i == 0)
        {
            randShadow = 1;
        }

        GameObject lamp = Particles.instance.addParticle(Particles.instance.streetLights, randShadow, new Vector3(x, lampHeight, -5), 1);
        lamp.GetComponent<StreetLight>().init();
        lamps.Add(lamp);

        camXLast = Camera.main.transform.position.x;

        distanceBetweenLamps = UnityEngine.Random.Range(240, 320);

        lazyStarted = true;
    }

    /// <summary>
    /// In endless mode, once a living character passes the next chunk's X, the current index
    /// advances and one new chunk is built. Because every advance adds one chunk, index
    /// currentLevel + 1 always exists; for example, currentLevel 1 goes with a count of 3.
    /// Backgrounds work the same way, and the background two behind is disabled. Button input is
    /// handled afterwards.
    /// </summary>
    void Update()
    {

        if (GlobalSettings.instance.endlessMode && levels.Count > 1)
        {
            LevelController levelNext = levels[currentLevel + 1];
            if (character.transform.position.x > levelNext.transform.position.x)
            {
                // A dead character (deadTimer above 0) does not advance the chunks, even if it has
                // passed the boundary.
                if (character.deadTimer == 0)
                {
                    currentLevel++;
                    level = levels[currentLevel];

                    createNextLevel();

                    if (currentLevel - 1 - LEVELS_BEHIND >= 0)
                    {
                        levels[currentLevel - 1 - LEVELS_BEHIND].gameObject.SetActive(false);
                    }
                }
            }

            LevelController backNext = backgrounds[currentBackground + 1];
            if (character.transform.position.x > backNext.transform.position.x)
            {
                currentBackground++;

                createNextBackground();


                if (currentBackground - 1 - 1 >= 0)
                {
                    backgrounds[currentBackground - 1 - 1].gameObject.SetActive(false);
                }
            }
        }

        

        // The cog button or Escape toggles the pause menu only when no popup is open. On the end
        // screen only the cog button acts, and it returns to the title scene.
        if (cogButton.isPressed() || Input.GetKeyDown(KeyCode.Escape))
        {
            if (!tryAgainPopup.gameObject.activeInHierarchy && !outOfLivesPopup.gameObject.activeInHierarchy && !storePopup.gameObject.activeInHierarchy && !continuePopup.gameObject.activeInHierarchy)
            {
                if (endScreenMenu == null)
                {
                    if (pauseMenu.gameObject.activeInHierarchy == false)
                    {
                        pauseMenu.open();
                    }
                    else
                    {
                        pauseMenu.close();
                    }
                }
                else if (cogButton.isPressed())
                {
                    // Loads the title scene with the transition flag cleared.
                    TransitionController.seeTransition = false;
                    Application.LoadLevel("title screen");
                }
            }
        }

        if (videoEditButton.isPressed())
        {
            GameServices.showPreviewRecording();
        }

        if(ralnozoButton.isPressed())
        {
            CrossPromotion.instance.OpenMoreRalnozo();
        }

        if(removeAdsButton.isPressed())
        {
            GameServices.RemoveAdsInApp();
        }

        if(googlePlayButton.isPressed())
        {
            // The same button signs the player out when signed in and starts sign-in otherwise.
            if(GameServices.IsPlayerSignedIn())
            {
                GameServices.ForceSignOut();
            }
            else
            {
                GoogleSignoutListener.signIn();
            }
        }

    }

    /// <summary>
    /// Unity calls this on both pause and resume, and pauseStatus is not checked. The pause menu
    /// opens only during play with no popup open and only once continueTimer exceeds 10, which
    /// requires an earlier continueGame.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (endScreenMenu == null && !tryAgainPopup.gameObject.activeInHierarchy && !outOfLivesPopup.gameObject.activeInHierarchy && !storePopup.gameObject.activeInHierarchy && !continuePopup.gameObject.activeInHierarchy)
        {
            if(continueTimer > 10) pauseMenu.open();
        }
    }

    public void setCameraYLocked(float yPlatform)
    {
        // Keeps the camera target cameraYCharacterOffset below the given platform Y.
        cameraYLocked = yPlatform - cameraYCharacterOffset;
    }

    /// <summary>
    /// Has two modes. While cameraPanningTimer is above 0, it pans the camera upward to the
    /// end-screen menu. Otherwise it eases the camera toward the character within fixed bounds and
    /// then applies any shake. Once the end-screen menu exists and the pan is over, it leaves the
    /// camera alone.
    /// </summary>
    void updateCamera()
    {
        if (cameraPanningTimer > 0)
        {
            // From pan step 10 the rails fade by 0.06 per step, reaching 0 after about 17 steps.
            if(cameraPanningTimer >= 10)
            {
                railFadingOpacity -= 0.06f;

                if (railFadingOpacity < 0) railFadingOpacity = 0;

                FallingPlatform.fadeRailings(railFadingOpacity);
            }

            // The menu is created 1500 units above the camera, so this target is about 680 units
            // above the pan's starting point.
            float target = endScreenMenu.transform.position.y - 820;
            float currentY = Camera.main.transform.position.y;
            float speed = 0;

            // For the first 34 steps the speed ramps up by 1.2 per step and is capped at 22, so
            // step 5 moves 6 units. After that the camera covers 1/5.5 of the remaining gap each
            // step, with a minimum of 1.5 so it always arrives.
            if (cameraPanningTimer <= 34)
            {
                speed = cameraPanningTimer * 1.2f;
                if (speed > 22)
                    speed = 22;
            }
            else if (cameraPanningTimer > 34)
            {
                speed = (target - currentY) / 5.5f;
                if (speed < 1.5f)
                {
                    speed = 1.5f;
                }
            }

            cameraPanningTimer++;

            currentY += speed;

            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, currentY, Camera.main.transform.position.z);

            // On arrival the camera snaps exactly to the target and the 30-step button fade starts
            // from alpha 0. All levels and the character are then disabled and the title music
            // starts.
            if (currentY >= target)
            {
                cameraPanningTimer = 0;
                Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, target, Camera.main.transform.position.z);

                bottomButtonsTimer = 1;

                removeAdsButton.setActive(true);
                ralnozoButton.setActive(true);
                googlePlayButton.setActive(true);

                googlePlayButton.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
                removeAdsButton.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
                ralnozoButton.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);

                //Disables view of levels behind menu (optimization)
                for(int i = 0; i < levels.Count; i++)
                {
                    levels[i].gameObject.SetActive(false);
                }

                character.gameObject.SetActive(false);

                SoundManager.instance.playMusic("gopogo_title", 1, 0.0f);
            }
        }
        else
        {
            if (endScreenMenu != null)
            {
                return;
            }

            camXLast = Camera.main.transform.position.x;

            float xPosLock = character.transform.position.x;
            if (cameraCentered == false) xPosLock += 80;

            // While the character is dead, the camera holds its current X.
            if (character.deadTimer > 0)
            {
                xPosLock = Camera.main.transform.position.x;
            }

            float yPosLock = cameraYLocked;

            //CheckBoundsForCamera
            if (yPosLock < cameraLowerLimit)
            {
                yPosLock = cameraLowerLimit;
            }


            Vector3 pos = new Vector3(xPosLock, yPosLock, -10);

            // Counts 1 to 49 and then stops, so a centering change keeps the divisor at 30 for 49
            // steps.
            if (cameraCenterChangeTimer > 0)
            {
                cameraCenterChangeTimer++;
                if (cameraCenterChangeTimer == 50) cameraCenterChangeTimer = 0;
            }

            if (cameraCenterChangeTimer > 0)
            {
                cameraXSpeedCoef = 30;
            }
            else
            {
                cameraXSpeedCoef -= 0.5f;
                if (cameraXSpeedCoef < 5) cameraXSpeedCoef = 5;
            }


            // Each step closes 1/cameraXSpeedCoef of the X gap and 1/20 of the Y gap. For example,
            // a 100-unit X gap with the divisor at 5 moves the camera 20 units.
            Camera.main.transform.position += new Vector3((pos.x - Camera.main.transform.position.x) / cameraXSpeedCoef, (pos.y - Camera.main.transform.position.y) / 20.0f, 0);

            // The camera never goes left of X 104.
            if (Camera.main.transform.position.x < 104)
            {
                Camera.main.transform.position = new Vector3(104, Camera.main.transform.position.y, Camera.main.transform.position.z);
            }

            if (GlobalSettings.instance.endlessMode == false)
            {
                // In normal mode the camera's X relative to the level is capped at relativeXEnd *
                // 16 - 72. For example, relativeXEnd 100 caps it at 1528 past the level's origin.
                if (Camera.main.transform.position.x - level.transform.position.x > (level.relativeXEnd * 16 - 160 + 32 + 56))
                {
                    Camera.main.transform.position = new Vector3(level.relativeXEnd * 16 - 160 + 32 + 56 + level.transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
                }
            }

            // Keeps the character no more than 170 units above the camera's center.
            if (character.transform.position.y - Camera.main.transform.position.y > 170)
            {
                Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, character.transform.position.y - 170, Camera.main.transform.position.z);
            }

            if (screenShakeXValue > 0 || screenShakeYValue > 0)
            {
                Vector3 shakeVec = new Vector3(0, 0, 0);

                // The sine has a period of about 5.6 steps. The amplitude drops by 0.2 per step,
                // so a shake of 4 dies out after 20 steps.
                shakeVec.x = Mathf.Sin((timer * 3.14f) / 2.8f) * screenShakeXValue;
                shakeVec.y = Mathf.Sin((timer * 3.14f) / 2.8f) * screenShakeYValue;

                Camera.main.transform.position = Camera.main.transform.position + shakeVec;

                screenShakeXValue -= 0.2f;
                if (screenShakeXValue < 0) screenShakeXValue = 0;

                screenShakeYValue -= 0.2f;
                if (screenShakeYValue < 0) screenShakeYValue = 0;
            }
        }
    }

    public void screenShake(float xValue, float yValue)
    {
        // Replaces any shake still running instead of adding to it.
        screenShakeXValue = xValue;
        screenShakeYValue = yValue;
    }

    public void cameraCenterChange(bool centered = true)
    {
        // Only an actual change of mode restarts the fast-easing timer.
        if (centered != cameraCentered)
        {
            cameraCentered = centered;
            cameraCenterChangeTimer = 1;
        }
    }

    public void startBouncingTextEffect(TextComponent text)
    {
        bouncingText = text;
        // FixedUpdate animates the text from this point, starting at step 1.
        bouncingTextTimer = 1;
    }

    public void pauseGame()
    {
        Time.timeScale = 0;
    }

    public void unpauseGame()
    {
        Time.timeScale = 1.35f;
    }

    /// <summary>
    /// Notifies the ad manager, saves the stomp count in endless mode, and checks the coin
    /// achievements. hasRestarted stays static so the next Awake knows whether to fade the music.
    /// </summary>
    public void finishGame(bool restart = false)
    {
        if(GlobalSettings.instance.endlessMode) AdsManager.instance.EndOfGame();
        if(restart) AdsManager.instance.RestartPressed();

        hasRestarted = restart;

        if(GlobalSettings.instance.endlessMode)
        {
            PlayerPrefs.SetInt("total stomped", GameController.instance.totalWalkersStomped);
            PlayerPrefs.Save();
        }

        Achievements.checkCoinsAchievements();

        if(!hasRestarted) SoundManager.instance.fadeOutMusic();

    }

    public void exitToScoreScreen()
    {
        // The guard allows only one end screen per game and none while a pan is running.
        if (endScreenMenu == null && cameraPanningTimer == 0)
        {
            tutorialAnimation.gameObject.SetActive(false);
            finishGame();
            endScreenMenu = Instantiate(endScreenMenu_pref);
            // Spawns the menu 1500 units above the camera. Setting cameraPanningTimer to 1 hands
            // the camera to the panning branch of updateCamera.
            endScreenMenu.transform.localPosition = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y + 1500, -5);
            cameraPanningTimer = 1;

            videoEditButton.setActive(false);
        }
    }

    /// <summary>
    /// Respawns the character at the tile group it was last on. It places the new character 2 tiles
    /// right and 3 tiles up of the group's grid position, rebuilds crumbling or falling platforms
    /// on that row, and resets any walker on the respawn platform. fromPaying only changes the
    /// continue count.
    /// </summary>
    public void continueGame(bool fromPaying = false)
    {
        if (fromPaying)
        {
            nContinue++;
            
        }

        continueTimer = 1;

        // Unity's Destroy takes effect after the current frame, so the old character's
        // indexTileGroup can still be read on the next line.
        Destroy(character.gameObject);

        int index = character.indexTileGroup;

        // character is read again right after the spawn, so the new character must have assigned
        // it.
        character = null;

        int startX = GameController.instance.tileGroups[index].gridX;
        int startY = GameController.instance.tileGroups[index].gridY;

        GameController.instance.tileGroups[index].getLevel().createObject("character", startX + 2, startY + 3, 0, false);
        character.transform.parent = null;

        // Crumbling or falling platforms are rebuilt from the respawn tile rightwards until the
        // row hits an empty tile or a different type. Tiles are looked up in the respawn group's
        // level.
        LevelController respawnLevel = GameController.instance.tileGroups[index].getLevel();
        if (GameController.instance.tileGroups[index].type == Tile.TYPE.CRUMBLE)
        {
            // For example, with startX 10, crumble tiles at 10, 11 and 12, and a normal tile at
            // 13, the loop rebuilds three platforms and stops at 13. Crumble tiles without a
            // GameObject are skipped without ending the scan.
            int i = 0;
            while (true)
            {
                if (Tile.getTile(respawnLevel, startX + i, startY) != null)
                {
                    if (Tile.getTile(respawnLevel, startX + i, startY).type == Tile.TYPE.CRUMBLE)
                    {
                        if (Tile.getTile(respawnLevel, startX + i, startY).go != null)
                        {
                            Tile.getTile(respawnLevel, startX + i, startY).go.GetComponent<CrumblePlatform>().rebuild();
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

                i++;
            }
        }

        // Works the same way as the crumble scan, for falling platforms.
        if (GameController.instance.tileGroups[index].type == Tile.TYPE.FALLING)
        {
            int i = 0;
            while (true)
            {
                if (Tile.getTile(respawnLevel, startX + i, startY) != null)
                {
                    if (Tile.getTile(respawnLevel, startX + i, startY).type == Tile.TYPE.FALLING)
                    {
                        if (Tile.getTile(respawnLevel, startX + i, startY).go != null)
                        {
                            Tile.getTile(respawnLevel, startX + i, startY).go.GetComponent<FallingPlatform>().rebuild();
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

                i++;
            }
        }

        // If a walker is standing on the respawn platform, it is returned to its start position.
        if (GameController.instance.tileGroups[index].go.GetComponent<Platform>().walkerOnIt)
        {
            GameController.instance.tileGroups[index].go.GetComponent<Platform>().walkerOnIt.resetPosition();
        }

        videoEditButton.setActive(false);

        // In endless mode with recording on, a new recording starts for the continued run.
        if (GlobalSettings.instance.endlessMode && GlobalSettings.instance.videoRecordingOn == true)
        {
            GameServices.startNextRecording();
        }
    }

    /// <summary>
    /// Runs once per physics step. The order matters: lazyStart must place the camera before
    /// updateCamera runs, and the bottom shadow, lamps and cars all read the camera's position
    /// after updateCamera has moved it.
    /// </summary>
    private void FixedUpdate()
    {
        timer++;

        if (lazyStarted == false)
        {
            lazyStart();
        }

        if (continueTimer > 0) continueTimer++;

        updateCamera();

        if (bottomButtonsTimer > 0)
        {
            // Alpha rises by 1/30 per step; for example, step 15 gives 0.5. At step 30 it reaches
            // 1 and the fade stops.
            float alpha = bottomButtonsTimer / 30.0f;
            bottomButtonsTimer++;
            if (alpha >= 1)
            {
                alpha = 1;
                bottomButtonsTimer = 0;
            }

            removeAdsButton.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, alpha);
            ralnozoButton.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, alpha);
            googlePlayButton.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, alpha);
        }

        // The bottom shadow follows the camera's X and keeps its Y.
        bottomShadow.transform.position = new Vector3(Camera.main.transform.position.x, bottomShadow.transform.position.y, bottomShadow.transform.position.z);

        int createNewLamp = 0;

        if (lamps.Count > 0)
        {
            // At most one lamp is added per step, at the last lamp's X plus the gap, whenever that
            // position falls left of 300 units past the camera.
            if (lamps[lamps.Count - 1].transform.position.x + distanceBetweenLamps < Camera.main.transform.position.x + 300)
            {
                createNewLamp = 1;
            }
        }

        if (createNewLamp > 0)
        {
            int randShadow = 0;
            int i = UnityEngine.Random.Range(0, 4);
            if (i == 0)
            {
                randShadow = 1;
            }

            int randFlick = 0;
            // One chance in five of placing the lamp 50 units lower.
            i = UnityEngine.Random.Range(0, 5);
            if (i == 0)
            {
                randFlick = 50;
            }

            GameObject lamp = null;

            if (createNewLamp == 1)
            {
                lamp = Particles.instance.addParticle(Particles.instance.streetLights, randShadow, new Vector3(lamps[lamps.Count - 1].transform.position.x + distanceBetweenLamps, lampHeight - randFlick, -5), 1);
            }

            if (createNewLamp == 2)
            {
                lamp = Particles.instance.addParticle(Particles.instance.streetLights, randShadow, new Vector3(lamps[0].transform.position.x - distanceBetweenLamps, lampHeight - randFlick, -5), 1);
            }

            lamp.GetComponent<StreetLight>().init();

            if (lamp != null)
            {
                lamps.Add(lamp);
            }
        }

        // How far the camera moved in X this step.
        float diff = Camera.main.transform.position.x - camXLast;

        distanceCovered += diff;

        if (distanceCovered > 700)
        {
            distanceBetweenLamps = UnityEngine.Random.Range(240, 320);
            distanceCovered = 0.0f;
        }
        
        for (int i = lamps.Count - 1; i >= 0; i--)
        {
            // Besides the camera's own movement, each lamp moves against it by diff/3.5. For
            // example, when the camera moves 7, a lamp moves -2 in the world and slides 9 relative
            // to the camera. The loop runs backward so RemoveAt does not skip entries.
            lamps[i].transform.Translate(-diff / 3.5f, 0, 0);
            float shadowDiff = lamps[i].transform.position.x - Camera.main.transform.position.x;
            // Lamps more than 300 units left or right of the camera are disabled and removed from
            // the list.
            if (shadowDiff < -300)
            {
                lamps[i].SetActive(false);
                lamps.RemoveAt(i);
            }
            else if (shadowDiff > 300)
            {
                lamps[i].SetActive(false);
                lamps.RemoveAt(i);
            }
        }



        carTimer++;
        // Every 100 steps there is a 50% chance of spawning one of five car variants 300 units
        // right of the camera at lamp height, with a random speed from 4.5 to 8.
        if (carTimer == 100)
        {
            carTimer = 0;

            int i = UnityEngine.Random.Range(0, 2);
            if (i == 0)
            {
                int index = UnityEngine.Random.Range(0, 5);
                GameObject go = Particles.instance.addParticle(Particles.instance.getCarParticles(), index, new Vector3(Camera.main.transform.position.x + 300, lampHeight, 1), 1);

                // Only a non-null spawn is added, so the two parallel lists stay the same length.
                if (go != null)
                {
                    cars.Add(go);
                    carSpeeds.Add(UnityEngine.Random.Range(4.5f, 8.0f));
                }
            }
        }

        for (int i = cars.Count - 1; i >= 0; i--)
        {
            cars[i].transform.Translate(new Vector2(-carSpeeds[i], 0));

            // Cars more than 300 left of the camera are culled.
            if (cars[i].transform.position.x - Camera.main.transform.position.x < -300)
            {
                cars[i].SetActive(false);
                cars.RemoveAt(i);
                carSpeeds.RemoveAt(i);
            }
        }

        //Do coin bouncing effect when a coin is collected
        if (bouncingTextTimer > 0)
        {
            // Scale goes 1.125, 1.25, 1.375, 1.5 over steps 1 to 4, then back down to 1.0 by step
            // 8, and is set to exactly 1 at step 9. At step 20 the counter is set to -1, and the
            // increment below brings it to 0, which ends the effect.
            bouncingText.setTint(new Color(1, 1, 1));

            if (bouncingTextTimer <= 4)
            {
                bouncingText.setScale2(1 + bouncingTextTimer / 8f);
            }
            else if (bouncingTextTimer <= 8)
            {
                bouncingText.setScale2(1.5f - (bouncingTextTimer - 4) / 8f);
            }
            else if (bouncingTextTimer == 9)
            {
                bouncingText.setScale2(1);
            }
            else if (bouncingTextTimer == 20)
            {
                bouncingText = null;
                bouncingTextTimer = -1;
            }

            // The score sound plays once, at step 7 of the bounce.
            if (bouncingTextTimer == 7)
            {
				SoundManager.instance.playSound("score_inc", 0.5f, false);
            }

            bouncingTextTimer++;
        }

        if (tutorialFading && GlobalSettings.instance.hasSeenTutorial == 0)
        {
            tutorialOpacity -= 0.06f;
            if (tutorialOpacity >= 0)
            {
                tutorialAnimation.gameObject.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, tutorialOpacity);
            }
            else
            {
                tutorialAnimation.gameObject.SetActive(false);

                GlobalSettings.instance.hasSeenTutorial = 1;

                PlayerPrefs.SetInt("has seen tutorial", 1);
                PlayerPrefs.Save();
            }
        }

        // Starts the mode's music on the 43rd physics step.
        if(timer == 43)
        {
            if(GlobalSettings.instance.endlessMode)
            {
                SoundManager.instance.playMusic("gopogo_endless", 1, 0.0f);
            }
            else
            {
                SoundManager.instance.playMusic("gopogo_normal", 1, 0.0f);
            }
        }
    }

    void createBottomShadow()
    {
        // Stacks three shadow pieces under one parent, each stretched 22 times in X. The parent
        // sits 160 units below the camera's lower limit, and FixedUpdate then keeps it on the
        // camera's X.
        bottomShadow = new GameObject("bottom shadow");

        GameObject shadow = GameObject.Instantiate(shadows_pref[5]);
        shadow.transform.parent = bottomShadow.transform;
        shadow.transform.localPosition = new Vector3(0, -16, 0);
        Vector3 local = shadow.transform.localScale;
        local.x = 22;
        shadow.transform.localScale = local;
        
		shadow = GameObject.Instantiate(shadows_pref[6]);
        shadow.transform.parent = bottomShadow.transform;
        shadow.transform.localPosition = new Vector3(0, -32, 0);
        local = shadow.transform.localScale;
        local.x = 22;
        shadow.transform.localScale = local;
        
		shadow = GameObject.Instantiate(shadows_pref[4]);
        shadow.transform.parent = bottomShadow.transform;
        shadow.transform.localPosition = new Vector3(0, -96, 0);
        local = shadow.transform.localScale;
        local.x = 22;
        local.y = 7;
        shadow.transform.localScale = local;

        bottomShadow.transform.position = new Vector3(Camera.main.transform.position.x, cameraLowerLimit - 160, 0);

    }

    public GameObject getTilePrefab(string name)
    {
        // "-" marks an empty cell and always gives null.
        if (name.Equals("-")) 
		{
			return null;
		}


		// Linear search by GameObject name. It skips null slots, returns the first match, and
		// returns null if nothing matches.
		for (int r = 0; r < prefabs.Length; r++) 
		{
            if (prefabs[r] == null) continue;

			if (prefabs[r].name == name) 
			{
				return prefabs[r];
			}
		}

        return null;
    }

}
