/*
 * Builds the level selection screen: one button per level, laid out in a row under the scroller,
 * with extreme levels added once the first index past the regular levels is unlocked. Each button
 * shows its number and coin tally and stays locked until its level is unlocked. A level named by
 * the static levelUnlocking plays an unlock animation in FixedUpdate and stays unclickable until
 * it ends. Update starts a level when lives remain, otherwise opens the out-of-lives popup, and
 * handles the other buttons and the pan to the character select.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelSelection : MonoBehaviour {

	public SimpleButton cogButton;
	public SimpleButton endlessButton;
	public SimpleButton removeAdsButton;
	public SimpleButton ralnozoButton;
    public SimpleButton characterButton;
	public SimpleButton googlePlayButton;
	public GameObject[] newEffects;
	public Sprite[] unlockingSprites;
	private int timer;
	
	public GameObject coinCounter;
	public TextComponent coinText;
	public GameObject lifeCounter;
	public TextComponent lifeText;
	
	public GameObject scroller;
	public GameObject levelButton_pref;
	public GameObject levelButtonSelected_pref;
	public GameObject levelButtonExtreme_pref;
	private List<SimpleButton> buttons = new List<SimpleButton>();
	
	/// <summary>
	/// Static, so it carries the level to animate across scene loads; it resets to 0 when the
	/// animation ends, and level 0 itself never animates.
	/// </summary>
	public static int levelUnlocking = 0;
	private int unlockingTimer = 0;
	private GameObject unlockingObj;
	private SimpleButton unlockingButton;

    public CharacterSelect characterSelect;
    public bool panning;
    private float cameraYTarget;
    public bool onCharacterSelect;
	
	public OutOfLivesPopup outOfLivesPopup;
	/// <summary>
	/// Stored when the out-of-lives popup opens.
	/// </summary>
	public int attemptedLevelSelection = 0;
	
	public StorePopup storePopup;

    /// <summary>
    /// One entry each, so newEffects may hold only a single marker.
    /// </summary>
    private int[] exclamationTimer = new int[] { 0 };
    private int[] exclamationPauseTimer = new int[1];
    private int[] exclamBobCount = new int[] { 1 };
	
	public static LevelSelection instance;

	// Use this for initialization
	void Start()
	{
		instance = this;
		
		// A time scale of 1.35 makes FixedUpdate run 1.35 times as often in real time, so every
		// step-counted animation here plays that much faster.
		Time.timeScale = 1.35f;
	    
	    // The coin counter sits 10 units in from the top-left, as derived from the camera size and
	    // screen ratio; the life counter sits 30 units below it.
	    coinCounter.transform.localPosition = new Vector3(-CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio + 10, CameraScaleController.instance.cameraZoomNormalSize - 10, 1);
	    lifeCounter.transform.localPosition = coinCounter.transform.localPosition + new Vector3(0, -30, 0);

		// if the global settings manager is not present
		if (GlobalSettings.instance == null)
		{
			// generate one on the fly
			GameObject go = new GameObject();
			// Created and initialised when no GlobalSettings exists yet, since the code below
			// reads it.
			go.AddComponent<GlobalSettings>();
			go.GetComponent<GlobalSettings>().init();
		}
		
		// re-position cog, remove ads and ralnozo buttons
		cogButton.transform.position = new Vector3(CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio - 24, CameraScaleController.instance.cameraZoomNormalSize - 24, 1);
		removeAdsButton.transform.position = new Vector3(removeAdsButton.transform.localPosition.x, -CameraScaleController.instance.cameraZoomNormalSize, removeAdsButton.transform.localPosition.z);
		ralnozoButton.transform.position = new Vector3(removeAdsButton.transform.localPosition.x, -CameraScaleController.instance.cameraZoomNormalSize, removeAdsButton.transform.localPosition.z);
		
		googlePlayButton.setActive(true);
		googlePlayButton.transform.localPosition = cogButton.transform.localPosition + new Vector3(-50.0f, 0, 0);
		
		// generate level selection buttons
		int levelButtons = GlobalSettings.TOTAL_LEVELS;
		// Levels are indexed from 0, so TOTAL_LEVELS is the first index past the regular levels;
		// once that level is unlocked, the row grows to include the extreme levels.
		if (GlobalSettings.instance.getLevelUnlocked(GlobalSettings.TOTAL_LEVELS))
			levelButtons = GlobalSettings.TOTAL_LEVELS_PLUS_EXTREME;
		for (int i = 0; i < levelButtons; i++)
		{
			GameObject level = null;
			// The selected prefab wins even for an extreme level.
			if (i == GlobalSettings.instance.levelSelected)
				level = Instantiate(levelButtonSelected_pref);
			else if (i < GlobalSettings.TOTAL_LEVELS)
				level = Instantiate(levelButton_pref);
			else
				level = Instantiate(levelButtonExtreme_pref);
			
			level.transform.parent = scroller.transform;
			// Buttons sit 68 units apart, so level index 3 is at x 204.
			level.transform.localPosition = new Vector3(i * 68, 0, 0);
			
			level.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
			level.GetComponent<SpriteRenderer>().sortingOrder = 1;
			
			// List position matches the level index, which the lock handling and Update both rely
			// on.
			buttons.Add(level.GetComponent<SimpleButton>());
			
			for (int j = 0; j < level.transform.childCount; j++)
			{
				GameObject childObject = level.transform.GetChild(j).gameObject;
				
				// if this is an extreme level or not
				if (childObject.tag == "extreme")
				{
					if (i < GlobalSettings.TOTAL_LEVELS)
					{
						// The extreme badge stays only on levels past the regular range.
						childObject.SetActive(false);
					}
				}
				
				// if this is the level number, add the level number
				else if (childObject.tag == "level number")
				{
					TextComponent levelNumber = childObject.GetComponent<TextComponent>();
					levelNumber.setStringValue((i + 1).ToString());
				}
				
				// if this is the coins collected amount in this level, append it
				else if (childObject.tag == "level coin number")
				{
					// The tally reads the prefix, then collected over total, so 3 of 5 coins shows
					// A3/5.
					string coins = "A";
					coins += GlobalSettings.instance.getCoinsCollectedInLevel(i).ToString();
					coins += "/";
					coins += GlobalSettings.instance.getTotalCoinsInLevel(i).ToString();
					childObject.GetComponent<TextComponent>().setStringValue(coins);
				}
				// if this is the lock, take care of the locking
				else if (childObject.tag == "level lock")
				{
					// the level has been unlocked
					if (GlobalSettings.instance.getLevelUnlocked(i) == true)
					{
						// has just been unlocked
						if (levelUnlocking > 0 && levelUnlocking == i)
						{
							// A level just unlocked shows its lock and stays unclickable until the
							// unlock animation in FixedUpdate finishes; the greater-than-zero test
							// means level 0 never takes this path.
							childObject.SetActive(true);
							buttons[i].setClickable(false);
							
							unlockingTimer = 1;
							unlockingObj = childObject;
							unlockingButton = buttons[i];
						}
					}
					// the level needs unlocking
					else
					{
						// Locked levels show the lock and ignore presses.
						childObject.SetActive(true);
						buttons[i].setClickable(false);
					}
				}
			}
		}
		
		scroller.GetComponent<Scroller>().setLimits(-115f, 183f, levelButtons, 68f, 144f, false);
		// Opens the row at the selected level.
		scroller.GetComponent<Scroller>().setPosition(GlobalSettings.instance.levelSelected, 90f);
		
		coinText.setStringValue(GlobalSettings.instance.totalCoins.ToString());
		lifeText.setStringValue(GlobalSettings.instance.totalLives.ToString());
		
        // Check for new characters unlocked
        if (characterSelect.checkForNewCharacterAvailable())
        {
            newEffects[0].SetActive(true);
            SoundManager.instance.playSound("new_character", 0.9f);
        }
        else
            newEffects[0].SetActive(false);
		
		SoundManager.instance.playMusic("gopogo_title", 1f, 0f);
		
		GameServices.TrackScreenView("Level Selection");
	}
    
    void FixedUpdate()
    {
		timer++;
		
		// unlocking animation handling
		if (unlockingTimer > 0)
		{
			// Steps 1 to 59 are a delay; from 60 to 97 the lock shows frames 0 to 37, so
			// unlockingSprites needs at least 38 entries. The sound plays at 66, and at 98 the
			// state resets and the button becomes clickable.
			if (unlockingTimer >= 60)
			{
				unlockingObj.GetComponent<SpriteRenderer>().sprite = unlockingSprites[unlockingTimer - 60];
			}
			unlockingTimer++;
			
			if (unlockingTimer == 66)
				SoundManager.instance.playSound("level_unlock", 0.9f);
			
			if (unlockingTimer == 98)
			{
				unlockingTimer = 0;
				levelUnlocking = 0;
				unlockingButton.setClickable(true);
			}
		}

        if (panning)
        {
            float cameraY = Camera.main.transform.position.y;
            // The same eased pan as on the end screen, here rising 710 units: the first step moves
            // 71, and no step moves less than 3.
            float cameraSpeed = (cameraYTarget - cameraY) / 10f;
            if (cameraSpeed < 3)
                cameraSpeed = 3;
            cameraY += cameraSpeed;
            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, cameraY, Camera.main.transform.position.z);
            if (cameraY >= cameraYTarget)
            {
                panning = false;
                Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, cameraYTarget, Camera.main.transform.position.z);
                onCharacterSelect = true;
                characterSelect.updateElement();
            }
        }

		
		// animation of exclamation mark
		for (int i = 0; i < newEffects.Length; i++)
		{
			if (newEffects[i].activeInHierarchy)
			{
				if (exclamationPauseTimer[i] > 0)
				{
					exclamationPauseTimer[i]++;
					if (exclamationPauseTimer[i] == 30)
						exclamationPauseTimer[i] = 0;
				}
				else
				{
					// the exclamation bobbing
	                int exclamationY = 32;
	                // Bobs between y 27 and 37; the trough test, pause and two-bob cycle work as
	                // on the end screen.
	                newEffects[i].transform.localPosition = new Vector3(newEffects[i].transform.localPosition.x, exclamationY + Mathf.Cos(exclamationTimer[i] / 3f) * 5, newEffects[i].transform.localPosition.z);
	                if (Mathf.Cos(exclamationTimer[i] / 3f) < -0.96f && exclamationTimer[i] > 10)
	                {
						if (exclamBobCount[i] == 1)
						{
							exclamBobCount[i]++;
							exclamationTimer[i] = 9;
						}
						else
						{
		                    exclamationPauseTimer[i] = 1;
		                    exclamationTimer[i] = 9;
							exclamBobCount[i] = 1;
						}
	                }
    	            exclamationTimer[i]++;	
				}
            }
		}
    }
	
	void Update()
	{
		// While the cross-promotion overlay, the out-of-lives popup or the store popup is open,
		// the screen takes no input.
		if (CrossPromotion.instance != null && CrossPromotion.instance.crossPromotionCurrentlyDisplayed) return;
		if (outOfLivesPopup.gameObject.activeInHierarchy)
			return;
		
		if (storePopup.gameObject.activeInHierarchy)
			return;
		
		// Level presses count only while the scroller reports no scrolling.
		if (!scroller.GetComponent<Scroller>().hasScrolled)
		{
			for (int i = 0; i < buttons.Count; i++)
			{
				if (buttons[i].isPressed() == true)
				{
					// start the game if there are lives available
					if (GlobalSettings.instance.totalLives > 0)
					{
						// set the endless mode to false
						GlobalSettings.instance.endlessMode = false;
						// Mode and level are saved to PlayerPrefs before the fade, so they persist
						// with the choice.
						PlayerPrefs.SetInt("endless mode", 0);
						
						// set the selected level
						GlobalSettings.instance.levelSelected = i;
						PlayerPrefs.SetInt("level selected", GlobalSettings.instance.levelSelected);
						PlayerPrefs.Save();
						
						// load the game screen
						TransitionController.instance.fadeIn("game");
					}
					else
					{
						attemptedLevelSelection = i;
						outOfLivesPopup.open(true);
					}
				}
			}
		}
		
		// check for the pressing of the endless mode button
		if (endlessButton.isPressed() == true)
		{
			// set the endless mode to true
			GlobalSettings.instance.endlessMode = true;
			PlayerPrefs.SetInt("endless mode", 1);
			PlayerPrefs.Save();

			// load the game screen
			TransitionController.instance.fadeIn("game");
		}

        // check for the pressing of the character button
        if (characterButton.isPressed() == true)
        {
            panCameraToCharacterSelect();
        }
			
		// check for the pressing of the cog button
		if(cogButton.isPressed() == true)
		{
			// go back to title screen
			TransitionController.seeTransition = false;
			Application.LoadLevel("title screen");
		}
		
		// check for the pressing of the ralnozo button
		if(ralnozoButton.isPressed() == true)
		{
			// open ralnozo page
			CrossPromotion.instance.OpenMoreRalnozo();
		}
		
		// check for pressing the remove ads button
		if (removeAdsButton.isPressed() == true)
		{
			GameServices.RemoveAdsInApp();
		}
		
		// check for pressing the google play button
		if (googlePlayButton.isPressed() == true)
		{
			// The button toggles: when signed in it signs out, and when signed out it starts a
			// sign-in.
			if (GameServices.IsPlayerSignedIn())
				GameServices.ForceSignOut();
			else
				GoogleSignoutListener.signIn();
		}
		
		// go back to title screen
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            // Escape from the character select pans back; otherwise it goes to the title screen.
            if (onCharacterSelect)
                characterSelect.panCameraToEndScreen();
            else
            {
                TransitionController.seeTransition = false;
                Application.LoadLevel("title screen");
            }
		}
	}

    private void panCameraToCharacterSelect()
    {
        // Ignored while either view is already panning, so the target is not moved midway through
        // a pan.
        if (!panning && !characterSelect.panning)
        {
            panning = true;
            cameraYTarget = Camera.main.transform.position.y + 710f;
        }
    }
}
