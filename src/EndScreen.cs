/*
 * Runs the score screen shown after a run. Start shows the last and best scores, saves a new best
 * to PlayerPrefs, reports the highest score-tier achievement reached, submits the best score, logs
 * a screen view for the score's bucket and lights the markers for new characters and levels.
 * FixedUpdate drives step-counted animations: a delayed character swap, an eased camera pan up to
 * the character select and the markers' bobbing. Update polls the buttons each frame; the pan sets
 * panning and then onCharacterSelect, which Escape reads to choose between panning back and
 * leaving for the title screen.
 */
using UnityEngine;

public class EndScreen : MonoBehaviour {
	
	public SimpleButton playButton;
	public SimpleButton shareButton;
	public SimpleButton achievementButton;
	public SimpleButton highscoreButton;
	public SimpleButton achievementGreyButton;
	public SimpleButton highscoreGreyButton;
	public SimpleButton levelsButton;
    public SimpleButton characterButton;
	public SimpleButton videoRecordingButton;
	/// <summary>
	/// Index 0 is the up sprite while recording is off; index 1 is the pressed sprite, and both
	/// sprites while recording is on.
	/// </summary>
	public Sprite[] videoRecordingSprites;

	public Sprite levelsButtonNormalSprite;
	public Sprite levelsButtonGreenSprite;

	/// <summary>
	/// Index 0 is the new-character marker and index 1 the new-level marker; the timer arrays below
	/// are indexed by the same position and hold two entries, so this array must not hold more.
	/// </summary>
	public GameObject[] newEffects;
	
	public TextComponent scoreText;
	public TextComponent bestText;
	
	public UICharacter character;
    public CharacterSelect characterSelect;
    /// <summary>
    /// Camera y where the pan stops, set to the current y plus 670 when the pan starts.
    /// </summary>
    private float cameraYTarget;
    public bool panning;
    /// <summary>
    /// Counts fixed steps of a character swap; zero means idle, and counting runs only while it
    /// holds a positive value.
    /// </summary>
    public int replacingCharacterTimer;
    public bool onCharacterSelect;
    private int timer;
	
	/// <summary>
	/// Per-marker bob clocks; the second starts at 10 so the two markers do not bob in step.
	/// </summary>
	private int[] exclamationTimer = new int[] { 0, 10 };
	private int[] exclamationPauseTimer = new int[2];
	private int[] exclamBobCount = new int[] { 1, 1 };
	
	private int hasPressedLevelsButton;
	
	// Use this for initialization
	void Start () {

		// Video Recording button
		if (GlobalSettings.instance.getVideoRecordingSupported())
		{
			// Places the button near the bottom-left using the camera's normal size and screen
			// ratio: with a size of 240 and a ratio of 1.5 it lands at x -160 + 22 = -138 and y
			// -240 + 58 = -182.
			videoRecordingButton.transform.localPosition = new Vector3 (-CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio + 22, -CameraScaleController.instance.cameraZoomNormalSize + 58f, 1);
			updateVideoRecordingButton ();
		} 
		else
			videoRecordingButton.setActive (false);

		// Sets the starting sign-in look; FixedUpdate repeats this every step, so a later sign-in
		// or sign-out shows up.
		updateGoogleServicesButtons ();

		// initialize the score text
		if (GlobalSettings.instance.lastScore >= 0)
			scoreText.setStringValue(GlobalSettings.instance.lastScore.ToString());

        // Report achievements
        if (GlobalSettings.instance.lastScore >= 100)
        {
            // Only the highest tier reached is reported: a score of 60 reports the 50 tier alone,
            // and scores below 10 report nothing.
            Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_SCORE_100);
        }
        else if (GlobalSettings.instance.lastScore >= 50 && GlobalSettings.instance.lastScore < 100)
        {
            Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_SCORE_50);
        }
        else if (GlobalSettings.instance.lastScore >= 25 && GlobalSettings.instance.lastScore < 50)
        {
            Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_SCORE_25);
        }
        else if (GlobalSettings.instance.lastScore >= 10 && GlobalSettings.instance.lastScore < 25)
        {
            Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_SCORE_10);
        }
			
		// Update the best score value if this score is better
		int bestScore = PlayerPrefs.GetInt("best score");
		// GetInt yields 0 when the key is absent, so a first score of 0 saves nothing, and a score
		// equal to the best is not written.
		if (GlobalSettings.instance.lastScore > bestScore)
		{
			bestScore = GlobalSettings.instance.lastScore;
			PlayerPrefs.SetInt("best score", bestScore);
			PlayerPrefs.Save();
		}

		// initialize best text
		bestText.setStringValue(bestScore.ToString());

        // characterSelected indexes both the body and the limb sprite arrays, so the two must stay
        // in step for each character.
        character.GetComponent<UICharacter>().characterBody.GetComponent<SpriteRenderer>().sprite = GlobalSettings.instance.characterNormalSprites[GlobalSettings.instance.characterSelected];
        character.GetComponent<UICharacter>().limbs.GetComponent<SpriteRenderer>().sprite = GlobalSettings.instance.characterLimbSprites[GlobalSettings.instance.characterSelected];
        character.GetComponent<UICharacter>().unlocked = true; 

		// check if the player had been in the level selection before this
		hasPressedLevelsButton = PlayerPrefs.GetInt("has pressed levels button");

        // Check for new characters unlocked
        if (characterSelect.checkForNewCharacterAvailable())
        {
            // Both markers can light in the same Start, and each plays the sound, so it can sound
            // twice.
            newEffects[0].SetActive(true);
            SoundManager.instance.playSound("new_character", 0.9f);
        }
        else
            newEffects[0].SetActive(false);

		// check for new levels unlocked
		if (GlobalSettings.instance.totalLives > 0 && !GlobalSettings.instance.getLevelUnlocked(49))
		{
			// The level marker lights only while lives remain and level 49 is still locked.
			newEffects[1].SetActive(true);
			SoundManager.instance.playSound("new_character", 0.9f);
		}
		else
			newEffects[1].SetActive(false);
			
		// Submit score
		GameServices.SubmitScore("YOUR_LEADERBOARD_ID", bestScore);
		
		// Buckets the last score in tens, so 37 logs the 30-39 view; a negative score falls in the
		// 0-9 bucket.
		if (GlobalSettings.instance.lastScore <= 9)
			GameServices.TrackScreenView("Score Screen: 0-9");
		else if (GlobalSettings.instance.lastScore <= 19)
			GameServices.TrackScreenView("Score Screen: 10-19");
		else if (GlobalSettings.instance.lastScore <= 29)
			GameServices.TrackScreenView("Score Screen: 20-29");
		else if (GlobalSettings.instance.lastScore <= 39)
			GameServices.TrackScreenView("Score Screen: 30-39");
		else if (GlobalSettings.instance.lastScore <= 49)
			GameServices.TrackScreenView("Score Screen: 40-49");
		else if (GlobalSettings.instance.lastScore >= 50)
			GameServices.TrackScreenView("Score Screen: 50+");
	}
	
	/// <summary>
	/// Shows either the coloured pair or the grey pair of achievement and leaderboard buttons, so
	/// two of the four are active after each call.
	/// </summary>
	void updateGoogleServicesButtons()
	{
		if (GameServices.IsPlayerSignedIn())
        {
			achievementButton.setActive(true);
			highscoreButton.setActive(true);
			achievementGreyButton.setActive(false);
			highscoreGreyButton.setActive(false);
		}
        else
        {
			achievementButton.setActive(false);
			highscoreButton.setActive(false);
			achievementGreyButton.setActive(true);
			highscoreGreyButton.setActive(true);
		}
	}
	
	void FixedUpdate()
	{
		// update the google services buttons every frame
		updateGoogleServicesButtons();

        // character sprite replacement
        if (replacingCharacterTimer > 0)
        {
            // While a swap runs, the character is held hidden at local y 480; counted from 1, it
            // stays hidden for 19 steps, then reappears there with the sprites of the character
            // now selected.
            character.transform.localPosition = new Vector3(character.transform.localPosition.x, 480, character.transform.localPosition.z);
            character.gameObject.SetActive(false);
            character.puffAnim.SetActive(false);
            replacingCharacterTimer++;
            if (replacingCharacterTimer == 20)
            {
                replacingCharacterTimer = 0;
                character.gameObject.SetActive(true);
                character.GetComponent<UICharacter>().characterBody.GetComponent<SpriteRenderer>().sprite = GlobalSettings.instance.characterNormalSprites[GlobalSettings.instance.characterSelected];
                character.GetComponent<UICharacter>().limbs.GetComponent<SpriteRenderer>().sprite = GlobalSettings.instance.characterLimbSprites[GlobalSettings.instance.characterSelected];
            }
        }

        if (panning)
        {
            float cameraY = Camera.main.transform.position.y;
            // Eases toward the target by a tenth of the distance left, but at least 3 units per
            // step: a 670 rise moves 67, then about 60, and only 3 near the end.
            float cameraSpeed = (cameraYTarget - cameraY) / 10f;
            if (cameraSpeed < 3)
                cameraSpeed = 3;
            cameraY += cameraSpeed;
            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, cameraY, Camera.main.transform.position.z);

            // The last step can overshoot, so the camera snaps to the target before the character
            // select is refreshed.
            if (cameraY >= cameraYTarget)
            {
                panning = false;
                Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, cameraYTarget, Camera.main.transform.position.z);
                onCharacterSelect = true;
                characterSelect.updateElement();
            }
        }

		// animation of the exclamation icons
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
					int exclamationY = 44;
					// Bobs around y 44 by 5 units, so the marker spans 39 to 49.
					newEffects[i].transform.localPosition = new Vector3(newEffects[i].transform.localPosition.x, exclamationY + Mathf.Cos(exclamationTimer[i] / 3f) * 5, newEffects[i].transform.localPosition.z);
					// A trough is a cosine below -0.96 past step 10; from a restart at 10, the
					// next trough comes at step 28. The first trough sends the clock back for a
					// second bob, and the second trough starts the 29-step pause. The
					// greater-than-10 test keeps step 10, itself at a cosine of -0.98, from firing
					// again at once.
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
		
		// increment the global timer for this scene
		timer++;
	}

	// On Update
	void Update () {
		// While the cross-promotion overlay is shown, the screen takes no input at all, including
		// Escape.
		if (CrossPromotion.instance != null && CrossPromotion.instance.crossPromotionCurrentlyDisplayed) return;

		// check for the pressing of the play button
		if (playButton.isPressed() == true)
		{
			// set the endless mode to true
			GlobalSettings.instance.endlessMode = true;
			AdsManager.instance.RestartPressed();

			// go to the game screen
			TransitionController.instance.fadeIn("game");
		}

		// check for the pressing of the level selection button
		if(levelsButton.isPressed() == true)
		{
			// save this event for the first time
			PlayerPrefs.SetInt("has pressed levels button", 1);
			PlayerPrefs.Save();
			// transition to level selection
			TransitionController.instance.fadeIn("level selection");
		}

        // Ignored while the character select is panning; panCameraToCharacterSelect also refuses
        // while this screen pans.
        if (characterButton.isPressed() && !characterSelect.panning)
            panCameraToCharacterSelect();

		// check for the pressing of the share button
		if(shareButton.isPressed() == true)
		{
			// The int overload of Random.Range excludes its upper bound, so i is 0 or 1 and each
			// message is picked half the time.
			int i = Random.Range(0, 2);
			if (i == 0)
				GameServices.SocialShareWithScreenshot("generic", "Can anyone beat " + GlobalSettings.instance.lastScore.ToString() + " at GoPogo? www.ralnozo.example #Ralnozo #Retro #Gopogo");
			if (i == 1)
				GameServices.SocialShareWithScreenshot("generic", "Just got " + GlobalSettings.instance.lastScore.ToString() + " at GoPogo! www.ralnozo.example #Ralnozo #Retro #Gopogo");
		}

		// check for the pressing of the achievment button
		if (achievementButton.isPressed() == true) {
			
			// The coloured and grey buttons act alike: when signed in, the button opens the list;
			// otherwise it starts a sign-in.
			if (GameServices.IsPlayerSignedIn())
				GameServices.ShowAchievements();
			else
				GoogleSignoutListener.signIn();
			
		}

		// check for pressing the achievement button
		if (achievementGreyButton.isPressed() == true) {
			
			if (GameServices.IsPlayerSignedIn())
				GameServices.ShowAchievements();
			else
				GoogleSignoutListener.signIn();
			
		}
			
			
		// check for the pressing of the highscore buttons
		if (highscoreButton.isPressed() == true) {
			
			if (GameServices.IsPlayerSignedIn())
				GameServices.ShowLeaderboard("YOUR_LEADERBOARD_ID");
			else
				GoogleSignoutListener.signIn();
			
		}
		if (highscoreGreyButton.isPressed() == true) {
			
			if (GameServices.IsPlayerSignedIn())
				GameServices.ShowLeaderboard("YOUR_LEADERBOARD_ID");
			else
				GoogleSignoutListener.signIn();
			
		}

		// check for the pressing of the video recording button
		if (videoRecordingButton.isDown())
		{
			// While held, the button previews the state a release will switch to: from off it
			// shows the on sprite, and from on it shows the off sprite.
			if (GlobalSettings.instance.videoRecordingOn == false)
			{
				videoRecordingButton.spriteUp = videoRecordingSprites[1];
				videoRecordingButton.spriteDown = videoRecordingSprites[1];
			}
				
			else
			{
				videoRecordingButton.spriteUp = videoRecordingSprites[0];
				videoRecordingButton.spriteDown = videoRecordingSprites[1];
			}
		}

		if (videoRecordingButton.isPressed())
		{
			// A release flips the setting and saves it at once as 1 or 0.
			GlobalSettings.instance.videoRecordingOn = !GlobalSettings.instance.videoRecordingOn;
			PlayerPrefs.SetInt("video recording", GlobalSettings.instance.videoRecordingOn ? 1 : 0);
			PlayerPrefs.Save();
		}

        // Escape is ignored while the store popup is open; on the character select it pans back
        // through CharacterSelect, and otherwise it loads the title screen.
        if (Input.GetKeyDown(KeyCode.Escape) && !GameController.instance.storePopup.gameObject.activeInHierarchy)
        {
            if (onCharacterSelect)
                characterSelect.panCameraToEndScreen();
            else
            {
                TransitionController.seeTransition = false;
                Application.LoadLevel("title screen");
            }
        }
	}

	// updates the video recording button sprites
	void updateVideoRecordingButton()
	{
		// Matches the sprites to the saved setting and applies the up sprite to the renderer at
		// once, so the right look shows before any press.
		if (GlobalSettings.instance.videoRecordingOn)
		{
			videoRecordingButton.spriteUp = videoRecordingSprites[1];
			videoRecordingButton.spriteDown = videoRecordingSprites[1];
			videoRecordingButton.GetComponent<SpriteRenderer>().sprite = videoRecordingButton.spriteUp;
		}
		else
		{
			videoRecordingButton.spriteUp = videoRecordingSprites[0];
			videoRecordingButton.spriteDown = videoRecordingSprites[1];
			videoRecordingButton.GetComponent<SpriteRenderer>().sprite = videoRecordingButton.spriteUp;
		}
	}

    private void panCameraToCharacterSelect()
    {
        // Ignored while either this screen or the character select is already panning, so a pan
        // never restarts midway with a new target.
        if (!panning && !characterSelect.panning)
        {
            panning = true;
            cameraYTarget = Camera.main.transform.position.y + 670;
        }
    }
}
