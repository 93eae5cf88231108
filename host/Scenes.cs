/*
 * Describes the game's scenes in code. Start fixes the screen size, gravity and physics step,
 * registers one builder per scene name for EngineLoop.LoadScene, and builds the objects kept
 * across loads. It must run before the first scene loads. Each scene builder makes a camera (all
 * but intro and ending also make the transition cover), creates the screen's controller, and
 * assigns the objects and prefabs it uses from Parts, Popups and Prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using static Parts;

/// <summary>
/// One builder per scene, registered under the scene's name, creating what that scene's scripts
/// reference, field by field; and the objects the first scene keeps for the whole run.
/// </summary>
static class Scenes
{
    public static void Register()
    {
        EngineLoop.RegisterScene("intro", Intro);
        EngineLoop.RegisterScene("title screen", TitleScreen);
        EngineLoop.RegisterScene("level selection", LevelSelection);
        EngineLoop.RegisterScene("game", Game);
        EngineLoop.RegisterScene("ending", Ending);
    }

    /// <summary>The engine's project settings and the objects kept for the whole run.</summary>
    public static void Start()
    {
        // The screen is 640 by 1136 pixels; WorldToScreenPoint maps into this, so tap positions
        // depend on it.
        Screen.width = 640;
        Screen.height = 1136;
        // With 16-unit tiles, a gravity of -600 means about 37.5 tiles per second squared.
        Physics2D.gravity = new Vector2(0, -600);
        // A 0.02 s fixed step gives 50 physics steps per second.
        Time.fixedDeltaTime = 0.02f;
        // Registration happens here, before Program.Start calls LoadScene.
        Register();
        // Three product ids, tiers 1 to 3, each mapped to a price string.
        GameServices.storeProducts = new Dictionary<string, string>() { { "coins_tier_1", "USD0.99" }, { "coins_tier_2", "USD1.99" }, { "coins_tier_3", "USD3.99" } };
        EngineLoop.Build(() =>
        {
            Add<GlobalSettings>(Obj("GlobalSettings"), g =>
            {
                g.characterNormalSprites = Sprites("character", 40);
                g.characterDeathSprites = Sprites("character death", 40);
                g.characterLimbSprites = Sprites("character limbs", 40);
            });
            Obj("SoundManager").AddComponent<SoundManager>();
            Obj("AdsManager").AddComponent<AdsManager>();
            // The promotion panel is kept across loads and placed at z -4; its two units sit 70 to
            // the left and right of centre.
            CrossPromotion promotion = Kept(Obj("CrossPromotion", null, 0, 0, -4)).AddComponent<CrossPromotion>();
            promotion.adUnits = new AdUnit[] { PromotionUnit("promotion 1", promotion.gameObject, -70), PromotionUnit("promotion 2", promotion.gameObject, 70) };
            promotion.closeButton = Button("promotion close", promotion.gameObject, 120, 180);
            Kept(Obj("InAppPurchaseListener")).AddComponent<InAppPurchaseListener>();
            Kept(Obj("GoogleSignoutListener")).AddComponent<GoogleSignoutListener>();
            Kept(Obj("IcentivizedAdListener")).AddComponent<IcentivizedAdListener>();
        });
    }

    /// <summary>Where the promoted games and their images are: a setting, an example site by default.</summary>
    static readonly string promotionSite = System.Environment.GetEnvironmentVariable("PROMOTION_SITE") ?? "http://www.games-studio.example/promotion/";

    static AdUnit PromotionUnit(string name, GameObject parent, float x)
    {
        AdUnit unit = Button(name, parent, x, 0, 120, 160).gameObject.AddComponent<AdUnit>();
        // The page is the site followed by the name with spaces turned into dashes, and the image
        // is that page plus .png; "promotion 1" ends in promotion-1 and promotion-1.png.
        string page = promotionSite + name.Replace(' ', '-');
        unit.Init(page, page + ".png");
        return unit;
    }

    static GameObject Kept(GameObject go)
    {
        // DontDestroyOnLoad keeps the object alive when later scenes load.
        Object.DontDestroyOnLoad(go);
        return go;
    }

    static void Intro()
    {
        Camera();
        Obj("intro").AddComponent<RalnozoIntro>();
        GameObject clip = Obj("intro clip");
        // The clip has 300 baked frames, and the video component names the title screen as the
        // next scene.
        clip.AddComponent<GAF.Core.GAFBakedMovieClip>().frameCount = 300;
        clip.AddComponent<GAFVideo>().nextScene = "title screen";
    }

    static void TitleScreen()
    {
        GameObject camera = Camera();
        Transition(camera);
        GameObject title = Art("TitleScreen");
        TitleScreen t = title.AddComponent<TitleScreen>();
        t.cogButton = Button("cog", camera);
        // The tap-to-start trigger is 600 by 600, far larger than the 40 by 40 default button.
        t.tapToStartButton = Button("tap to start", camera, 0, -100, 600, 600);
        t.googlePlayButton = Button("google play", camera);
        t.start = Art("start", title);
        t.startSprites = Sprites("start", 23);
        t.copyright = Art("copyright", title);
        t.settings = Popups.Settings(camera);
    }

    static void LevelSelection()
    {
        GameObject camera = Camera();
        Transition(camera);
        GameObject screen = Obj("level selection");
        LevelSelection l = screen.AddComponent<LevelSelection>();
        l.cogButton = Button("cog", camera);
        l.endlessButton = Button("endless", screen, 0, -150, 120, 40);
        l.removeAdsButton = Button("remove ads", screen);
        l.ralnozoButton = Button("more games", screen);
        SideBySide(l.removeAdsButton, l.ralnozoButton);
        l.characterButton = Button("characters", screen, 0, 150, 120, 40);
        l.googlePlayButton = Button("google play", camera);
        l.newEffects = new GameObject[] { Art("new character", l.characterButton.gameObject) };
        l.unlockingSprites = Sprites("unlocking", 38);
        l.coinCounter = Art("coin counter", camera);
        // Counter texts sit 20 to the right of their counter icons.
        l.coinText = Text("coins", l.coinCounter, 20);
        l.lifeCounter = Art("life counter", camera);
        l.lifeText = Text("lives", l.lifeCounter, 20);
        l.scroller = Obj("level scroller", screen, 0, 40);
        l.scroller.AddComponent<Scroller>();
        // Three level-button prefabs built the same way, differing only in names.
        l.levelButton_pref = LevelButton("level button");
        l.levelButtonSelected_pref = LevelButton("level button selected");
        l.levelButtonExtreme_pref = LevelButton("level button extreme");
        l.outOfLivesPopup = Popups.OutOfLives(camera);
        l.storePopup = Popups.Store(camera);
        // The character row is placed 710 above the level screen.
        l.characterSelect = CharacterSelect(screen, 710);
        l.characterSelect.levelSelectScreen = l;
    }

    /// <summary>The scripts put both bottom buttons at one point; their art hangs left and right of it.</summary>
    static void SideBySide(SimpleButton left, SimpleButton right)
    {
        // The left box centre moves to (-25, 20) and the right to (25, 20), 50 apart, so a tap on
        // each hits its own button.
        left.GetComponent<BoxCollider2D>().offset = new Vector2(-25, 20);
        right.GetComponent<BoxCollider2D>().offset = new Vector2(25, 20);
    }

    static GameObject LevelButton(string name)
    {
        return Prefab(name, go =>
        {
            go.AddComponent<SpriteRenderer>();
            Box(go, 60, 60);
            SimpleButton b = go.AddComponent<SimpleButton>();
            b.spriteUp = new Sprite(name + "_up", 60, 60);
            b.spriteDown = new Sprite(name + "_down", 60, 60);
            // Children are tagged, and the lock starts inactive.
            Art("extreme", go).tag = "extreme";
            Text("level number", go).gameObject.tag = "level number";
            Text("level coin number", go, 0, -20).gameObject.tag = "level coin number";
            GameObject levelLock = Art("level lock", go);
            levelLock.tag = "level lock";
            levelLock.SetActive(false);
        });
    }

    /// <summary>The character row with its scroller, placed the given height above its screen.</summary>
    public static CharacterSelect CharacterSelect(GameObject parent, float height)
    {
        GameObject go = Obj("character select", parent, 0, height);
        CharacterSelect c = go.AddComponent<CharacterSelect>();
        c.selectButton = Button("select", go, 0, -120, 120, 40);
        c.unlockButton = Button("unlock", go, 0, -120, 120, 40);
        c.characterName = Text("character name", go, 0, 120);
        c.characterCostText = Text("character cost", go, 0, -80);
        GameObject row = Obj("character scroller", go, 0, 0);
        c.scroller = row.AddComponent<Scroller>();
        c.character_pref = Prefabs.UICharacter();
        // A 16 by 16 floor 40 below the row's origin; its top at -32 lies just under a bouncer's
        // box bottom at -30.
        c.floorCollider = Box(Obj("character floor", go, 0, -40), 16, 16);
        // Stars have gravityScale 0, so they move only by velocities set on them.
        c.star_pref = Prefab("star", s => { s.AddComponent<SpriteRenderer>(); s.AddComponent<Rigidbody2D>().gravityScale = 0; });
        c.starSprites = Sprites("star", 24);
        return c;
    }

    static void Game()
    {
        GameObject camera = Camera();
        Transition(camera);
        // A second camera, a child of the main one, is stored as cameraGrabPass.
        GameObject grab = Obj("grab pass camera", camera);
        GameObject particles = Obj("particles");
        Popups.Particles(particles);
        GameObject root = Obj("game");
        GameController g = root.AddComponent<GameController>();
        g.cameraGrabPass = grab.AddComponent<Camera>();
        g.flying_enemy_pref = Prefabs.FlyingEnemy();
        g.walker_pref = Prefabs.Walker("walker_basic", PlatformElement.TYPE.WALKER_JUMP_ON);
        g.character_new_pref = Prefabs.Character();
        g.coin_pref = Prefabs.Coin();
        g.life_pref = Prefabs.Life();
        g.shadows_pref = Prefabs.Shadows();
        g.prefabs = Prefabs.Tiles();
        g.backgroundCrackSprites = Sprites("crack", 50);
        g.backgroundDecalSprites = Sprites("decal", 50);
        g.backgroundDecoSprites = Sprites("decoration", 50);
        g.tile_background_pref = Prefab("background tile", go => go.AddComponent<SpriteRenderer>());
        // Platform numbers are Text built in the prefab factory with no parent.
        g.platformNumber_pref = EngineLoop.Prefab(() => Text("platform number", null).gameObject);
        g.endScreenMenu_pref = Popups.EndScreen();
        // The overlay sits 100 above centre under the camera, with its digit text as a child.
        g.overlay = Art("overlay", camera, 0, 100).AddComponent<OverlayText>();
        g.overlay.text = Text("overlay number", g.overlay.gameObject);
        g.cogButton = Button("cog", camera);
        g.coinCounter = Art("coin counter", camera);
        g.coinText = Text("coins", g.coinCounter, 20);
        g.lifeCounter = Art("life counter", camera);
        g.lifeText = Text("lives", g.lifeCounter, 20);
        g.removeAdsButton = Button("remove ads", camera);
        g.ralnozoButton = Button("more games", camera);
        SideBySide(g.removeAdsButton, g.ralnozoButton);
        g.videoEditButton = Button("video edit", camera);
        g.googlePlayButton = Button("google play", camera);
        g.pauseMenu = Popups.Pause(camera);
        g.tryAgainPopup = Popups.TryAgain(camera);
        g.outOfLivesPopup = Popups.OutOfLives(camera);
        g.storePopup = Popups.Store(camera);
        g.continuePopup = Popups.Continue(camera);
        GameObject tutorial = Art("tutorial", camera, 0, -150);
        g.tutorialAnimation = tutorial.AddComponent<TutorialAnimation>();
        g.tutorialAnimation.sprites = Sprites("tutorial", 42);
        // The danger sign sits at z -2 under the camera, between the buttons (-1) and the popups
        // (-3).
        g.dangerSignal = Art("danger sign", camera, 0, 0, -2);
        g.dangerSignal.AddComponent<DangerSign>();
    }

    static void Ending()
    {
        GameObject camera = Camera();
        GameObject go = Obj("ending");
        Ending e = go.AddComponent<Ending>();
        e.background = Art("ending background", go);
        e.sun = Art("sun", go);
        e.prx1 = Art("parallax 1", go);
        e.prx2 = Art("parallax 2", go);
        e.prx3 = Art("parallax 3", go);
        e.prx4 = Art("parallax 4", go);
        e.roof = Art("roof", go);
        e.credits = Art("credits", go);
        e.skipButton = Button("skip", camera, 0, 0, 80, 40);
        e.skipText = Label("skip text", e.skipButton.gameObject);
        e.congrats = Label("congrats", go, 0, 100);
        e.characters = new GameObject[30];
        // 30 ending characters in a row 20 apart: x runs from -300 to 280, all at y -200.
        for (int i = 0; i < 30; i++) e.characters[i] = Art("ending character " + i, go, i * 20 - 300, -200);
    }
}
