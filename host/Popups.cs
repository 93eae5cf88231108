/*
 * Assembles the popup windows, the end-of-run menu prefab and the particle pool owner that the
 * Scenes builders hand to screen scripts. Every window comes from Window: inactive art under the
 * camera at z -3, given a Dim overlay child. Buttons and digit texts are then placed at fixed
 * local offsets and stored in the popup component's fields. EndScreen and the street lights go
 * through Parts.Prefab, while the popups are created directly under the given camera.
 */
using UnityEngine;
using static Parts;

/// <summary>
/// The popups and menus the screens open, the score-screen menu prefab and the particle pools.
/// Popups start closed (inactive) under the camera.
/// </summary>
static class Popups
{
    static GameObject Window(string name, GameObject camera)
    {
        GameObject go = Art(name, camera, 0, 0, -3);
        // Deactivated at once, so the window is hidden when the scene starts; its children are
        // built under it while it is inactive.
        go.SetActive(false);
        return go;
    }

    /// <summary>The dark overlay behind a popup, covering the screen.</summary>
    static SpriteRenderer Dim(GameObject popup)
    {
        GameObject go = Art(popup.name + " dim", popup, 0, 0, 1);
        // A 40 by 80 scale stretches the blank overlay sprite to cover the screen; local z 1 puts
        // it one unit deeper than the window's own art.
        go.transform.localScale = new Vector3(40, 80, 1);
        return go.GetComponent<SpriteRenderer>();
    }

    public static Settings Settings(GameObject camera)
    {
        GameObject go = Window("settings", camera);
        Settings s = go.AddComponent<Settings>();
        s.overlay = Dim(go);
        s.musicButton = Button("music switch", go, -50, 40);
        s.sfxButton = Button("sound switch", go, 50, 40);
        s.clearDataButton = Button("clear data", go, 0, -40, 120, 40);
        s.switchOnSprite = new Sprite("switch on", 40, 40);
        s.switchOffSprite = new Sprite("switch off", 40, 40);
        // The clear-data confirmation is a separate window under the camera, not a child of
        // settings, so deactivating settings leaves its active state alone.
        GameObject clear = Window("clear data popup", camera);
        s.clearDataPopup = clear.AddComponent<ClearDataPopup>();
        s.clearDataPopup.overlay = Dim(clear);
        s.clearDataPopup.yesButton = Button("clear data yes", clear, -50, 0);
        s.clearDataPopup.noButton = Button("clear data no", clear, 50, 0);
        return s;
    }

    public static OutOfLivesPopup OutOfLives(GameObject camera)
    {
        GameObject go = Window("out of lives popup", camera);
        OutOfLivesPopup o = go.AddComponent<OutOfLivesPopup>();
        o.overlay = Dim(go);
        o.refillButton = Button("refill lives", go, 0, -40, 120, 40);
        o.closeButton = Button("out of lives close", go, -110, 110);
        o.costText = Text("refill cost", go, 0, -80);
        return o;
    }

    public static StorePopup Store(GameObject camera)
    {
        GameObject go = Window("store popup", camera);
        StorePopup s = go.AddComponent<StorePopup>();
        s.overlay = Dim(go);
        // Three tiers; tier button i sits at y 60 - 60i, so the tiers land at 60, 0 and -60. Each
        // has its coin quantity text 50 left and its price text 50 right of the button's centre.
        s.tierButtons = new SimpleButton[3];
        s.priceTexts = new TextComponent[3];
        s.quantityTexts = new TextComponent[3];
        for (int i = 0; i < 3; i++)
        {
            s.tierButtons[i] = Button("store tier " + (i + 1), go, 0, 60 - i * 60, 200, 50);
            s.quantityTexts[i] = Text("store coins " + (i + 1), s.tierButtons[i].gameObject, -50, 0);
            s.priceTexts[i] = Text("store price " + (i + 1), s.tierButtons[i].gameObject, 50, 0);
        }
        s.closeButton = Button("store close", go, 110, 110);
        return s;
    }

    public static PauseMenu Pause(GameObject camera)
    {
        GameObject go = Window("pause menu", camera);
        PauseMenu p = go.AddComponent<PauseMenu>();
        p.overlay = Dim(go);
        // The pause menu gets only its overlay; no buttons are created for it here.
        return p;
    }

    public static TryAgainPopup TryAgain(GameObject camera)
    {
        GameObject go = Window("try again popup", camera);
        TryAgainPopup t = go.AddComponent<TryAgainPopup>();
        t.overlay = Dim(go);
        t.yesButton = Button("try again yes", go, -50, 0);
        t.noButton = Button("try again no", go, 50, 0);
        return t;
    }

    public static ContinuePopup Continue(GameObject camera)
    {
        GameObject go = Window("continue popup", camera);
        ContinuePopup c = go.AddComponent<ContinuePopup>();
        c.overlay = Dim(go);
        c.payButton = Button("continue pay", go, -60, 0);
        c.watchButton = Button("continue watch", go, 0, 0);
        c.closeButton = Button("continue close", go, 60, 0);
        // The greyed-out watch art sits at the window's centre, exactly where the watch button is.
        c.watchGreyedOut = Art("watch greyed out", go);
        c.costText = Text("continue cost", go, -60, -30);
        c.scoreText = Text("continue score", go, 0, 60);
        return c;
    }

    /// <summary>The score-screen menu that the game instantiates above the camera when a run ends.</summary>
    public static GameObject EndScreen()
    {
        return Prefab("end screen menu", go =>
        {
            EndScreen e = go.AddComponent<EndScreen>();
            // The camera comes to rest 820 below the menu, and pans 670 up to the character row.
            GameObject view = Obj("score view", go, 0, -820);
            e.playButton = Button("play", view, 0, -60, 120, 40);
            e.shareButton = Button("share", view, -60, -120);
            e.achievementButton = Button("achievements", view, 0, -120);
            e.highscoreButton = Button("leaderboard", view, 60, -120);
            // The grey achievement and leaderboard buttons sit exactly on the spots of the normal
            // ones, (0, -120) and (60, -120).
            e.achievementGreyButton = Button("achievements grey", view, 0, -120);
            e.highscoreGreyButton = Button("leaderboard grey", view, 60, -120);
            e.levelsButton = Button("levels", view, -60, -180);
            e.characterButton = Button("characters", view, 60, -180);
            e.videoRecordingButton = Button("video recording", view, 0, -240);
            e.videoRecordingSprites = Sprites("video recording", 2);
            e.levelsButtonNormalSprite = new Sprite("levels normal");
            e.levelsButtonGreenSprite = new Sprite("levels green");
            // The order of newEffects is the character marker first, then the level marker, each a
            // child of its own button.
            e.newEffects = new GameObject[] { Art("new character", e.characterButton.gameObject), Art("new level", e.levelsButton.gameObject) };
            e.scoreText = Text("score", view, 0, 80);
            e.bestText = Text("best", view, 0, 40);
            GameObject character = Obj("score character", view, 0, 0);
            // The score character is the same Bouncer build as the menu character. Its box reaches
            // down to y -30, and the floor box centred at -40 with height 16 has its top at -32,
            // just below it.
            e.character = Prefabs.Bouncer(character);
            Box(Obj("score floor", view, 0, -40), 200, 16);
            // The character row is placed 150 below the menu origin: -150 - (-820) = 670 above the
            // score view.
            e.characterSelect = Scenes.CharacterSelect(go, -150);
            // Back-reference so the character row can reach this menu.
            e.characterSelect.endScreen = e;
        });
    }

    /// <summary>The particle pools' owner and what it pools.</summary>
    public static Particles Particles(GameObject go)
    {
        Particles p = go.AddComponent<Particles>();
        // Two lamp-post prefabs, plain and shadow, built the same way and differing only in name.
        p.streetLightPrefabs = new GameObject[] { StreetLight("street light"), StreetLight("street light shadow") };
        p.carSprites = Sprites("car", 5, 48, 24);
        p.smallCrumbleSprites = Sprites("small crumble", 6, 4, 4);
        p.bigCrumbleSprites = Sprites("big crumble", 7, 8, 8);
        p.flyerSprites = Sprites("flyer debris", 5, 6, 6);
        p.characterPropSprites = Sprites("friend debris", 3, 8, 8);
        return p;
    }

    /// <summary>A lamp post with its two lights, which StreetLight switches and flickers.</summary>
    static GameObject StreetLight(string name)
    {
        // Each lamp post has its two light children 12 to either side and 120 up, near the top of
        // the 128-tall post sprite.
        return Prefab(name, go =>
        {
            go.AddComponent<SpriteRenderer>().sprite = new Sprite(name, 16, 128);
            go.AddComponent<StreetLight>().lights = new GameObject[] { Art(name + " light 1", go, -12, 120), Art(name + " light 2", go, 12, 120) };
        });
    }
}
