/*
 * Plays the closing credits. Start resets the time scale to 1, hides locked characters, places the
 * skip button and builds a summary of coins collected and characters unlocked. FixedUpdate scrolls
 * the scenery and credits by fixed amounts each step for 3450 steps, then loads level selection;
 * Update lets the skip button or Escape leave sooner.
 */
using UnityEngine;

public class Ending : MonoBehaviour
{
	public GameObject background;
	public GameObject sun;
	public GameObject prx1;
	public GameObject prx2;
	public GameObject prx3;
	public GameObject prx4;
	public GameObject roof;
	public GameObject credits;

	public SimpleButton skipButton;
	public TextMesh skipText;
	
	public GameObject[] characters;
	
	private int timer;
    
    public TextMesh congrats;
    private string congratsText;

    // Use this for initialization
    void Start()
    {
		Time.timeScale = 1.0f;
		
		// hide characters that have not been unlocked
		for (int i = 0; i < CharacterSelect.characterNames.Length; i++)
		{
			// Only the first 30 slots are checked, and empty slots are skipped; characters is
			// indexed in step with characterNames.
			if (i <= 29 && !GlobalSettings.instance.getCharacterUnlocked(CharacterSelect.characterNames[i]) &&  characters[i] != null)
			{
				characters[i].SetActive(false);
			}
		}
		
		// re-position skip button
		skipButton.transform.localPosition = new Vector3(skipButton.transform.localPosition.x, -CameraScaleController.instance.cameraZoomNormalSize + 30.0f,  skipButton.transform.localPosition.z);
		skipText.GetComponent<MeshRenderer>().material.color = new Color(1, 1, 1, 0.5f);

        // calculate percentage of coins collected and characters unlocked
        int unlockedCount = 0;
        for (int i = 0; i < CharacterSelect.TOTAL_CHARACTERS; i++)
        {
            if (GlobalSettings.instance.getCharacterUnlocked(CharacterSelect.characterNames[i]))
                unlockedCount++;
        }
        int totalCoinsInGame = GlobalSettings.instance.getTotalCoinsInGame();
        int totalCoinsCollected = GlobalSettings.instance.getTotalCoinsCollected();
        // Both sides are cast to float so the division keeps its fraction; the result is then
        // truncated and capped at 100, so 37 of 120 gives 30.83, shown as 30.
        float totalCoinsPercentage = (float)totalCoinsCollected / (float)totalCoinsInGame * 100;
        totalCoinsPercentage = (int)totalCoinsPercentage;
        if (totalCoinsPercentage > 100)
            totalCoinsPercentage = 100;

        congratsText = "Congratulations!\n\nYou've collected ";
        congratsText = congratsText + totalCoinsPercentage + "% of coins,\n";
        congratsText = congratsText + "and unlocked " + unlockedCount;
        congratsText = congratsText + " out of " + CharacterSelect.TOTAL_CHARACTERS.ToString() + "\ncharacters.";
        congrats.text = congratsText;

        SoundManager.instance.playMusic("gopogo_title", 1f, 0f);
        
        GameServices.TrackScreenView("Ending");
    }
    
    void FixedUpdate()
    {
		// end credits
		if (timer < 3450)
		{
		    // The far layers drift slowest, from 0.02 units per step for prx1 up to 0.26 for the
		    // roof, while the credits rise 0.35 per step, about 1207 units over the run.
		    sun.transform.Translate(new Vector2(0f, -0.08f));
		    background.transform.Translate(new Vector2(0f, -0.15f));
		    prx1.transform.Translate(new Vector2(-0.02f, 0f));
		    prx2.transform.Translate(new Vector2(-0.03f, 0f));
		    prx3.transform.Translate(new Vector2(-0.07f, 0f));
		    prx4.transform.Translate(new Vector2(-0.10f, 0f));
			roof.transform.Translate(new Vector2(-0.26f, 0f));
		    
		    credits.transform.Translate(new Vector2(0f, 0.35f));
		}
		// end credits are over
		else if (timer == 3450)
		{
			// The timer keeps counting past 3450, so this load is requested only once.
			TransitionController.seeTransition = false;
			Application.LoadLevel("level selection");
		}
		
		timer++;
    }

	void Update()
	{
		if (skipButton.isPressed() || Input.GetKeyDown(KeyCode.Escape))
		{
			TransitionController.seeTransition = false;
			Application.LoadLevel("level selection");
		}
	}
}
