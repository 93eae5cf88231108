/*
 * Builds a horizontal row of character figures that the player can scroll through, buy with coins
 * and pick from, then pans the camera back down to the screen that opened it. Start spawns one
 * figure per slot and tints the locked ones. Update handles the select and unlock buttons.
 * FixedUpdate runs the camera pan, deactivates off-screen figures, refreshes the label whenever
 * the scroller's slot changes and animates the unlock stars. characterNames and characterCost
 * share slot indices, and GlobalSettings holds unlock state, coins and the chosen slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterSelect : MonoBehaviour
{
    //if you add a character and STILL use 20 as the limit, you will crash depending
    //on local settings
    public const int TOTAL_CHARACTERS = 40;
    public SimpleButton selectButton;

    public SimpleButton unlockButton;
    
    public TextComponent characterName;

    public EndScreen endScreen;

    public LevelSelection levelSelectScreen;

    public Scroller scroller;

    public GameObject character_pref;

    public BoxCollider2D floorCollider;

    public GameObject star_pref;
    public Sprite[] starSprites;

    /// <summary>
    /// These arrays are sized TOTAL_CHARACTERS, and Start and FixedUpdate walk all of
    /// it, so all three must change together.
    /// </summary>
    GameObject[] characters = new GameObject[TOTAL_CHARACTERS];

    /// <summary>
    /// Slot i's name is the key passed to getCharacterUnlocked and setCharacterUnlocked, so
    /// renaming an entry changes which saved unlock it reads.
    /// </summary>
    public static string[] characterNames = new string[TOTAL_CHARACTERS] {
            "vim",
            "stretch",
            "kidney",
            "snog",
            "puck",
            "austin",
            "justin",
            "zaggy",
            "mr trump",
            "green ninja",
            "gunbrick dude",
            "mike",
            "jerome",
            "z",
            "king edward",
            "wizard",
            "easter",
            "sid",
            "mute",
            "dozzy",
            "panic bot",
            "baggy",
            "bill and phil",
            "silly sausage",
            "snot",
            "coz",
            "rosy",
            "viking garry",
            "visor",
            "emote",
            "finn",
            "banana",
            "ribbit",
            "rust bucket",
            "tick",
            "thumb up",
            "sister",
            "fruit bat",
            "leggy",
            "scratch"
     };

    /// <summary>
    /// Checked after every purchase, and the cameo achievement fires only when the count of
    /// unlocked names here reaches the literal 11 below, so that literal must follow this array's
    /// size.
    /// </summary>
    string[] ralnozoCharacters = new string[11] { "austin", "green ninja", "gunbrick dude", "justin", "king edward", "wizard", "panic bot",
                                                    "silly sausage", "viking garry", "ribbit", "rust bucket"};

    /// <summary>
    /// Prices by slot, in the same order as characterNames; the first slot costs 0.
    /// </summary>
    int[] characterCost = new int[TOTAL_CHARACTERS] {

        0, //vim
        20, //stretch
        50, //kidney
        50, //snog
        60, //puck

        60, //austin
        60, //justin
        65, //zaggy
        70, //mr trump

        70, //green ninja
        75, //gunbrick dude
        75, //mike
        80, //jerome
        80, //z

        85, //king edward
        85, //wizard
        90, //easter
        100, //sid
        100, //mute

        100, //dozzy
        110, //panic bot
        120, //baggy
        120, //bill and phil

        150, //silly sausage
        150, //snot
        200, //coz
        250, //rosy

        300, //viking garry
        320, //visor
        400, //emote
        400, //finn
        400, //banana

        420, //ribbit
        430, //rust bucket
        450, //tick
        480, //thumb up
        500, //sister

        510, //fruit bat
        550,  //leggy
        600,  //scratch

    };

    List<GameObject> stars = new List<GameObject>();

    /// <summary>
    /// Set by panCameraToEndScreen and consumed by the pan in FixedUpdate.
    /// </summary>
    float cameraYTarget;
    /// <summary>
    /// Stays true until FixedUpdate reaches cameraYTarget; panCameraToEndScreen also reads it to
    /// avoid retargeting mid-pan.
    /// </summary>
    public bool panning;
    public TextComponent characterCostText;
    // Use this for initialization
    void Start()
    {

        for (int i = 0; i < TOTAL_CHARACTERS; i++)
        {

            // Parenting to the scroller makes the whole row move with it. Figures sit 65 units
            // apart with y = 20 + cos(1.5i)*10, so slot 0 is at 30 and slot 1 at about 20.7,
            // giving uneven heights between 10 and 30.
            characters[i] = Instantiate(character_pref);
            characters[i].transform.parent = scroller.transform;
            characters[i].transform.localPosition = new Vector3(i * 65, +20 + Mathf.Cos(i * 1.5f) * 10);

            // A slot with no body sprite falls back to slot 0's body; the limbs assignment below
            // has no such fallback.
            if (GlobalSettings.instance.characterNormalSprites[i] != null)
            {
                characters[i].GetComponent<UICharacter>().characterBody.GetComponent<SpriteRenderer>().sprite = GlobalSettings.instance.characterNormalSprites[i];
            }
            else
            {
                characters[i].GetComponent<UICharacter>().characterBody.GetComponent<SpriteRenderer>().sprite = GlobalSettings.instance.characterNormalSprites[0];
            }

            characters[i].GetComponent<UICharacter>().limbs.GetComponent<SpriteRenderer>().sprite = GlobalSettings.instance.characterLimbSprites[i];

            // Locked figures get the tinted look from setCharacterVisible, and
            // UICharacter.unlocked is kept in step with it.
            if (i > characterNames.Length - 1 || !GlobalSettings.instance.getCharacterUnlocked(characterNames[i]))
            {
                setCharacterVisible(i, false);
                characters[i].GetComponent<UICharacter>().unlocked = false;
            }
            else
            {
                setCharacterVisible(i, true);
                characters[i].GetComponent<UICharacter>().unlocked = true;
            }
        }

        // The 65 passed here equals the spacing used when placing the figures.
        scroller.setLimits(4, 4, TOTAL_CHARACTERS - 1, 65, 196, true, true);

        // Restores the saved choice so the row opens on it; this also seeds the change check in
        // FixedUpdate.
        indexCharacterSelected = GlobalSettings.instance.characterSelected;
        scroller.setPosition(indexCharacterSelected, 0);

        // Widens the floor collider to 80 times its x scale so it extends under the spread-out
        // row.
        Vector3 s = floorCollider.transform.localScale;
        s.x *= 80;
        floorCollider.transform.localScale = s;

        characterCostText.setVisible(false);

        updateElement();

        GameServices.TrackScreenView("Character Selection");
    }

    /// <summary>
    /// Marks the slot unlocked, clears its tint and saves it, then bursts stars; it does not charge
    /// coins, which the caller does afterwards.
    /// </summary>
    void unlockCharacter(int indexCharacter)
    {
        characters[indexCharacter].GetComponent<UICharacter>().unlocked = true;
        setCharacterVisible(indexCharacter, true);

        GlobalSettings.instance.setCharacterUnlocked(characterNames[indexCharacter]);

        SoundManager.instance.playSound("character_unlock", 0.85f);

        float a = 0;
        // The stars fan out evenly: a grows by 2π/12 (30°) per star, and each unit direction is
        // scaled to speed 200, so the fourth star (a = π/2) flies straight up at 200.
        int nStars = 12;
        for (int i = 0; i < nStars; i++)
        {

            GameObject s = Instantiate(star_pref);
            s.transform.position = characters[indexCharacter].transform.position + new Vector3(0, 12, 0);
            s.GetComponent<Rigidbody2D>().velocity = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            s.GetComponent<Rigidbody2D>().velocity *= 200;
            stars.Add(s);

            a += Mathf.PI * 2 / nStars;

        }

        // Starts the star animation in FixedUpdate.
        unlockingTimer = 1;

    }

    /// <summary>
    /// Nothing is hidden: the "_Intensity" shader value on body, pogo stick, stopper and limbs is
    /// set to 0 for unlocked and 1 for locked. Renderer.material gives each figure its own material
    /// instance, so tints don't leak between figures.
    /// </summary>
    void setCharacterVisible(int characterIndex, bool visible)
    {

        SpriteRenderer b = characters[characterIndex].GetComponent<UICharacter>().characterBody.GetComponent<SpriteRenderer>();
        SpriteRenderer p = characters[characterIndex].GetComponent<UICharacter>().pogoStick.GetComponent<SpriteRenderer>();
        SpriteRenderer pp = characters[characterIndex].GetComponent<UICharacter>().pogoStopper.GetComponent<SpriteRenderer>();
        SpriteRenderer l = characters[characterIndex].GetComponent<UICharacter>().limbs.GetComponent<SpriteRenderer>();

        if (visible)
        {
            b.material.SetFloat("_Intensity", 0);
            p.material.SetFloat("_Intensity", 0);
            pp.material.SetFloat("_Intensity", 0);
            l.material.SetFloat("_Intensity", 0);
        }
        else
        {
            b.material.SetFloat("_Intensity", 1);
            p.material.SetFloat("_Intensity", 1);
            pp.material.SetFloat("_Intensity", 1);
            l.material.SetFloat("_Intensity", 1);
        }

    }

    void FixedUpdate()
    {

        if (panning)
        {
            float y = Camera.main.transform.position.y;

            // Each step moves one tenth of the remaining gap, but always at least 3 units down.
            // With a 670 drop the first step is -67 and the final steps are -3, so the pan always
            // ends.
            float dy = (cameraYTarget - y) / 10;
            if (dy > -3)
                dy = -3;

            y += dy;

            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, y,
                   Camera.main.transform.position.z);

            // On reaching or passing the target, the camera snaps exactly onto it and the host
            // screen is told the character select is no longer showing.
            if (y <= cameraYTarget)
            {
                panning = false;

                Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, cameraYTarget,
                    Camera.main.transform.position.z);

                if (endScreen != null)
                    endScreen.onCharacterSelect = false;
                else
                    levelSelectScreen.onCharacterSelect = false;

            }
        }


        // Culling uses a half-width equal to zoom size / screen ratio plus a 15-unit margin.
        // Figures outside that band around the camera's x are deactivated and those inside are
        // reactivated. activeInHierarchy checks avoid a SetActive call every step.
        float limits = CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio;
        float margin = 15;

        for (int i = 0; i < TOTAL_CHARACTERS; i++)
        {
            if (characters[i].transform.position.x > Camera.main.transform.position.x + limits + margin)
            {
                //if right
                if (characters[i].activeInHierarchy)
                {
                    characters[i].SetActive(false);
                }
            }
            else if (characters[i].transform.position.x < Camera.main.transform.position.x - limits - margin)
            {
                // if left
                if (characters[i].activeInHierarchy)
                {
                    characters[i].SetActive(false);
                }
            }
            else if (!characters[i].activeInHierarchy)
            {
                characters[i].SetActive(true);
            }
        }

        //this will constantly update the character name when the user swipe the screen
        int sel = scroller.getSelectedElement();
        // Refreshes the label and buttons only when the scroller lands on a different slot.
        if (sel != indexCharacterSelected)
        {
            indexCharacterSelected = sel;
            updateElement();
        }

        // The timer counts 1 to 24, showing starSprites[timer - 1] on every star, so starSprites
        // needs at least 24 entries. At 25 the timer resets and the list is emptied.
        if (unlockingTimer > 0)
        {

            for (int i = 0; i < stars.Count; i++)
            {
                SpriteRenderer r = stars[i].GetComponent<SpriteRenderer>();
                r.sprite = starSprites[unlockingTimer - 1];
            }

            unlockingTimer++;
            if (unlockingTimer == 25)
            {
                unlockingTimer = 0;
                stars.Clear();
            }
        }
    }


    /// <summary>
    /// The slot last shown in the label.
    /// </summary>
    int indexCharacterSelected;

    int unlockingTimer;

    /// <summary>
    /// Clamps the slot to the last name and shows its uppercased name and cost. A locked slot shows
    /// the cost and the unlock button; an unlocked one shows only the select button.
    /// </summary>
    public void updateElement()
    {
        int sel = scroller.getSelectedElement();

        if (sel > characterNames.Length - 1)
            sel = characterNames.Length - 1;

        characterName.setStringValue(characterNames[sel].ToUpper());
        characterCostText.setStringValue("A" + characterCost[sel].ToString());

        if (!GlobalSettings.instance.getCharacterUnlocked(characterNames[sel]))
        {
            characterCostText.setVisible(true);

            unlockButton.setActive(true);
            selectButton.setActive(false);
        }
        else
        {
            characterCostText.setVisible(false);
            unlockButton.setActive(false);
            selectButton.setActive(true);
        }

    }



    /// <summary>
    /// While the relevant store popup is open (the in-game one if GameController exists, otherwise
    /// level select's), scrolling is disabled and the buttons are ignored for the frame.
    /// </summary>
    void Update()
    {

        if (GameController.instance != null)
        {
            if (GameController.instance.storePopup.gameObject.activeInHierarchy)
            {
                scroller.setTouchElement(false);
                return;
            }
            else
            {
                scroller.setTouchElement(true);
            }
        }
        else
        {

            if (levelSelectScreen.storePopup.gameObject.activeInHierarchy)
            {
                scroller.setTouchElement(false);
                return;
            }
            else
            {
                scroller.setTouchElement(true);
            }

        }

        // Stores the choice in GlobalSettings and under the PlayerPrefs key "character selected",
        // saves it, then pans back.
        if (selectButton.isPressed())
        {
            if (scroller.getSelectedElement() <= characterNames.Length - 1)
            {

                GlobalSettings.instance.characterSelected = scroller.getSelectedElement();

                PlayerPrefs.SetInt("character selected", GlobalSettings.instance.characterSelected);

                PlayerPrefs.Save();

                panCameraToEndScreen();
                //have to pan back the camera to the enscreen

            }
        }

        if (unlockButton.isPressed())
        {

            int sel = scroller.getSelectedElement();
            // Buying needs a slot inside the price table and enough coins.
            if (sel <= characterCost.Length - 1 && GlobalSettings.instance.totalCoins >= characterCost[sel])
            {
                unlockCharacter(sel);
                updateElement();

                // Coins are removed by adding a negative amount.
                GlobalSettings.instance.addCoinCollected(-characterCost[sel], false);

                // Refreshes whichever coin display belongs to the current host.
                if (GameController.instance != null)
                    GameController.instance.updateCoinCounter();
                else
                    levelSelectScreen.coinText.setStringValue(GlobalSettings.instance.totalCoins.ToString());

                // Turns off the first newEffects object on each host screen that exists.
                if (endScreen != null)
                    endScreen.newEffects[0].SetActive(false);

                if (levelSelectScreen != null)
                    levelSelectScreen.newEffects[0].SetActive(false);

                Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_UNLOCK_A_CHARACTER);

                // Reports the full-collection achievement when the unlocked total equals
                // TOTAL_CHARACTERS.
                if (GlobalSettings.instance.getTotalCharactersUnlocked() == CharacterSelect.TOTAL_CHARACTERS)
                    Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_UNLOCK_30_CHARACTERS);

                int n = 0;
                for (int j = 0; j < ralnozoCharacters.Length; j++)
                {
                    if (GlobalSettings.instance.getCharacterUnlocked(ralnozoCharacters[j]))
                        n++;
                }

                if (n == 11)
                    Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_UNLOCK_9_CAMEOS);

                GameServices.TrackEvent("Character Unlocking", "unlocked", characterNames[sel]);

            }
            else
            {

                //fail to unlock when not enough money

                if (endScreen != null)
                {
                    // Reached when coins are short or the slot is past the price table. The store
                    // opens on the host that owns this screen and is set to just close afterwards.
                    GameController.instance.storePopup.open(true);
                    GameController.instance.storePopup.returnTo = StorePopup.RETURN_TO.JUST_CLOSE;
                }
                else
                {
                    levelSelectScreen.storePopup.open(true);
                    levelSelectScreen.storePopup.returnTo = StorePopup.RETURN_TO.JUST_CLOSE;
                }

            }

        }

    }

    /// <summary>
    /// With an end screen, the target is 670 below and is set only when neither side is already
    /// panning; it also starts endScreen's replacingCharacterTimer. Without one, the target is 710
    /// below. panning is set true in every case, so a call made mid-pan keeps the old target.
    /// </summary>
    public void panCameraToEndScreen()
    {

        if (endScreen != null)
        {
            if ((!panning) && (!endScreen.panning))
            {
                cameraYTarget = Camera.main.transform.position.y - 670;
                endScreen.replacingCharacterTimer = 1;

            }
        }
        else
        {
            cameraYTarget = Camera.main.transform.position.y - 710;
        }

        panning = true;
    }

    /// <summary>
    /// Returns true if any locked character is affordable now. For example, with 60 coins and only
    /// the first two unlocked, the 50-coin third slot makes it true.
    /// </summary>
    public bool checkForNewCharacterAvailable()
    {
        for (int i = 0; i < characterNames.Length; i++)
        {
            if ((!GlobalSettings.instance.getCharacterUnlocked(characterNames[i]))
                && (GlobalSettings.instance.totalCoins >= characterCost[i]))
                return true;
        }

        return false;
    }
}
