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
        go.SetActive(false);
        return go;
    }

    public static Settings Settings(GameObject camera)
    {
        GameObject go = Window("settings", camera);
        Settings s = go.AddComponent<Settings>();
        GameObject clear = Window("clear data popup", camera);
        s.clearDataPopup = clear.AddComponent<ClearDataPopup>();
        s.clearDataPopup.yesButton = Button("clear data yes", clear, -50, 0);
        s.clearDataPopup.noButton = Button("clear data no", clear, 50, 0);
        return s;
    }

    public static OutOfLivesPopup OutOfLives(GameObject camera)
    {
        GameObject go = Window("out of lives popup", camera);
        return go.AddComponent<OutOfLivesPopup>();
    }

    public static StorePopup Store(GameObject camera)
    {
        GameObject go = Window("store popup", camera);
        return go.AddComponent<StorePopup>();
    }

    public static PauseMenu Pause(GameObject camera)
    {
        GameObject go = Window("pause menu", camera);
        return go.AddComponent<PauseMenu>();
    }

    public static TryAgainPopup TryAgain(GameObject camera)
    {
        GameObject go = Window("try again popup", camera);
        TryAgainPopup t = go.AddComponent<TryAgainPopup>();
        t.yesButton = Button("try again yes", go, -50, 0);
        t.noButton = Button("try again no", go, 50, 0);
        return t;
    }

    public static ContinuePopup Continue(GameObject camera)
    {
        GameObject go = Window("continue popup", camera);
        ContinuePopup c = go.AddComponent<ContinuePopup>();
        c.payButton = Button("continue pay", go, -60, 0);
        c.watchButton = Button("continue watch", go, 0, 0);
        c.closeButton = Button("continue close", go, 60, 0);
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
            e.playButton = Button("play", go, 0, -60, 120, 40);
            e.shareButton = Button("share", go, -60, -120);
            e.achievementButton = Button("achievements", go, 0, -120);
            e.highscoreButton = Button("leaderboard", go, 60, -120);
            e.achievementGreyButton = Button("achievements grey", go, 0, -120);
            e.highscoreGreyButton = Button("leaderboard grey", go, 60, -120);
            e.levelsButton = Button("levels", go, -60, -180);
            e.characterButton = Button("characters", go, 60, -180);
            e.videoRecordingButton = Button("video recording", go, 0, -240);
            e.videoRecordingSprites = Sprites("video recording", 2);
            e.levelsButtonNormalSprite = new Sprite("levels normal");
            e.levelsButtonGreenSprite = new Sprite("levels green");
            e.newEffects = new GameObject[] { Art("new character", e.characterButton.gameObject), Art("new level", e.levelsButton.gameObject) };
            e.scoreText = Text("score", go, 0, 80);
            e.bestText = Text("best", go, 0, 40);
            GameObject character = Obj("score character", go, 0, 0);
            e.character = Prefabs.Bouncer(character);
            Box(Obj("score floor", go, 0, -40), 200, 16);
            e.characterSelect = Scenes.CharacterSelect(go, 670);
            e.characterSelect.endScreen = e;
        });
    }

    /// <summary>The particle pools' owner and what it pools.</summary>
    public static Particles Particles(GameObject go)
    {
        return go.AddComponent<Particles>();
    }
}
