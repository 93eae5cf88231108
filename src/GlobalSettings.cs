/*
 * Keeps one persistent object that holds the player's progress and options, loaded from
 * PlayerPrefs on the first Awake and written back as they change. init must run before other
 * members are used through the static instance. It fixes the frame rate, keeps the object across
 * scene loads, and reads coins, lives, selections and flags. Per-level coin counts, collected-coin
 * tile flags, and level and character unlocks live only in PlayerPrefs and are read on demand,
 * while coin and life totals are cached in fields and saved when they change.
 */
using UnityEngine;

public class GlobalSettings : MonoBehaviour {

	public static GlobalSettings instance;

	public const bool AMAZON = false;
	public const int STARTING_LIVES = 10;
	public const int TOTAL_LEVELS = 40;
	public const int TOTAL_LEVELS_PLUS_EXTREME = 50;

	/// <summary>
	/// Coin count per level, indexed from 0; it has 50 entries, one for each of
	/// TOTAL_LEVELS_PLUS_EXTREME, and the first 40 cover the normal levels.
	/// </summary>
	private int[] totalCoinsInLevel = {4, 7, 7, 6, 4, 7, 7, 8, 5, 8, 11, 5, 7, 5, 8, 7, 6, 6, 6, 4,
									 8, 10, 8, 6, 6, 5, 6, 5, 4, 7, 6, 7, 6, 11, 11, 6, 3, 9, 5, 13,
									 6, 7, 5, 4, 4, 4, 5, 5, 4, 4};
	private bool EDITOR_BUILD = false;

	public int totalCoins;
	public int totalLives;
	public int lastScore;
	public bool endlessMode;
	public int levelSelected;
	public int characterSelected;

	private bool allLevelsUnlocked;
	private bool allCharactersUnlocked;
	public bool holding;

	public Sprite[] characterNormalSprites;
	public Sprite[] characterDeathSprites;
	public Sprite[] characterLimbSprites;

	//0 = hasn't seen tutorial
	//1 = I've seen the tutorial before in endless mode
	public int hasSeenTutorial;
	public bool videoRecordingOn;

	void Awake()
	{
		init();
	}

	public bool isEditorBuild()
	{
		return EDITOR_BUILD;
	}

	public void init()
	{
		// Only the first object to run init becomes the instance; any later one returns here and
		// loads nothing.
		if (instance != null) {
			return;
		}

		// Runs before the prefs are read, so when recording is unsupported the 0 it stores is what
		// the video recording read below picks up.
		getVideoRecordingSupported();
		
		Application.targetFrameRate = 60;

		Debug.Log("GlobalSettings init");
		instance = this;

		DontDestroyOnLoad (gameObject);

		totalCoins = PlayerPrefs.GetInt ("total coins");

		// GetInt gives 0 for a missing key, so HasKey tells a first run apart from a player with
		// no lives left; only a first run gets STARTING_LIVES, which is saved at once.
		if (PlayerPrefs.HasKey ("total lives")) {
			totalLives = PlayerPrefs.GetInt ("total lives");
		} else {
			totalLives = STARTING_LIVES;
			PlayerPrefs.SetInt("total lives", totalLives);
		}

		levelSelected = PlayerPrefs.GetInt ("level selected");
		characterSelected = PlayerPrefs.GetInt ("character selected");
		endlessMode = PlayerPrefs.GetInt ("endless mode") == 1 ? true : false;
		hasSeenTutorial = PlayerPrefs.GetInt ("has seen tutorial");
		videoRecordingOn = PlayerPrefs.GetInt ("video recording") == 0 ? false : true;

	}

	// Update is called once per frame
	void Update () {
		// holding stays true from the frame mouse button 0 goes down until the frame it is
		// released.
		if (Input.GetMouseButtonDown (0)) {
			holding = true;
		} else if (Input.GetMouseButtonUp (0)) {
			holding = false;
		}
	}

	public int getCoinsCollectedInLevel(int levelIndex)
	{
		return PlayerPrefs.GetInt ("coins collected lvl" + levelIndex);
	}

	public void addCoinCollected (int coinsAdded, bool coinsFromLevel = false, int xT = 0, int yT = 0)
	{
		//only add to coins in levels if your not just playing free play or still in the tutorial
		if (!endlessMode && coinsFromLevel) {
			int levelCoins = getCoinsCollectedInLevel(levelSelected);
			levelCoins += coinsAdded;
			PlayerPrefs.SetInt("coins collected lvl" + levelSelected, levelCoins);
			// Marks this coin tile as taken under a key built from level and tile, e.g. level 2,
			// tile (4,7) gives "2x4y7"; getCoinPresentInLevel reads the same key.
			PlayerPrefs.SetInt(""+levelSelected + "x" + xT + "y" + yT, 1);
		}
		// The running total grows on every call, including endless mode and purchases.
		totalCoins += coinsAdded;
		PlayerPrefs.SetInt ("total coins", totalCoins);
		PlayerPrefs.Save ();
	}

	public int getTotalCoinsInLevel(int levelIndex)
	{
		// An index outside 0 to 49 throws.
		return totalCoinsInLevel [levelIndex];
	}

	public void addLifeCollected (int livesAdded)
	{

		totalLives += livesAdded;
		PlayerPrefs.SetInt ("total lives", totalLives);
		PlayerPrefs.Save ();
	}

	public bool getCharacterUnlocked (string characterName)
	{
		if (allCharactersUnlocked) {
			return true;
		}
		int unlocked = PlayerPrefs.GetInt ("character unlocked" + characterName);
		// "vim" counts as unlocked whether or not its key was ever set.
		if (characterName == "vim") {
			return true;
		}
		return unlocked == 1;
	}

	public void setCharacterUnlocked (string characterName)
	{
		PlayerPrefs.SetInt("character unlocked" + characterName, 1);
		PlayerPrefs.Save ();
	}

	public int getTotalCharactersUnlocked ()
	{
		int totalUnlocked = 0;
		for (int i = 0; i < CharacterSelect.TOTAL_CHARACTERS; i++) {
			if (getCharacterUnlocked (CharacterSelect.characterNames [i])) {
				totalUnlocked++;
			}
		}
		return totalUnlocked;
	}

	public void clearData()
	{
		// Wipes every stored key, including unlocks and coin tile flags, then resets the cached
		// fields to first-run values.
		PlayerPrefs.DeleteAll();
		levelSelected = 0;
		characterSelected = 0;
		endlessMode = false;
		totalCoins = 0;
		totalLives = STARTING_LIVES;
		hasSeenTutorial = 0;
	}

	public int getCoinPresentInLevel(int levelIndex, int xT, int yT)
	{
		return PlayerPrefs.GetInt(levelIndex + "x" + xT + "y" + yT);
	}

	public int getTotalCoinsInGame()
	{
		int count = 0;
		// Sums only the first TOTAL_LEVELS entries, so the last ten entries of the table are not
		// counted.
		for (int i = 0; i < TOTAL_LEVELS; i++) {
			count += instance.getTotalCoinsInLevel (i);
		}
		return count;
	}

	public int getTotalCoinsCollected()
	{
		int count = 0;
		for (int i = 0; i < TOTAL_LEVELS; i++) {
			count += instance.getCoinsCollectedInLevel (i);
		}
		return count;
	}

	public bool getLevelUnlocked (int i)
	{
		// Level 0 is always open; any other level needs its stored flag set to 1, or
		// allLevelsUnlocked.
		return i == 0 || PlayerPrefs.GetInt ("level unlocked" + i) == 1 || allLevelsUnlocked;
	}

	public void setLevelUnlocked (int i)
	{
		PlayerPrefs.SetInt ("level unlocked" + i, 1);
	}

	public bool getVideoRecordingSupported()
	{
		bool supported = GameServices.recordingIsSupported ();
		
		// On an unsupported device recording is turned off both in the field and in the saved
		// prefs.
		if (!supported) {
			videoRecordingOn = false;
			PlayerPrefs.SetInt("video recording", 0);
			PlayerPrefs.Save();				
		}
		
		return supported;
	}

}
