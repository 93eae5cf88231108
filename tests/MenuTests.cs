// The menus and popups through the host's real screens: taps, drags and releases on screen points.
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : Stage
{
    /// <summary>
    /// Each test starts with LevelSelection.levelUnlocking at 0 and
    /// TransitionController.seeTransition on. Both are statics, so without this they would carry
    /// over from an earlier test in the same process.
    /// </summary>
    public MenuTests()
    {
        LevelSelection.levelUnlocking = 0;
        TransitionController.seeTransition = true;
    }

    /// <summary>
    /// Writes the JSON straight into this test's prefs file from Stage, then assigns the path to
    /// itself so its setter runs again after the file changed. Every test that uses it calls it
    /// before Program.Start, so the scene starts with these values.
    /// </summary>
    static void Prefs(string json)
    {
        System.IO.File.WriteAllText(PlayerPrefs.path, json);
        PlayerPrefs.path = PlayerPrefs.path;
    }

    /// <summary>
    /// Converts a world point to screen pixels through the main camera and sends a touch there. The
    /// finger stays down until a release line, so drags can follow; Camera.main needs a loaded
    /// scene, so call it only after Program.Start.
    /// </summary>
    static void Touch(Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        Run("touch " + p.x + " " + p.y);
    }

    /// <summary>
    /// Feeds each script line to Program.Run in the order given.
    /// </summary>
    static void Run(params string[] lines)
    {
        foreach (string line in lines) Program.Run(line);
    }

    /// <summary>
    /// A tap is a touch and a release on the same point, with no drag or wait between them.
    /// </summary>
    static void TapAt(Vector3 world)
    {
        Touch(world);
        Run("release");
    }

    /// <summary>
    /// The level buttons are the scroller's children indexed by level number: child 2 starts level
    /// 2 and child 1 starts level 1 in the tests below.
    /// </summary>
    static Transform LevelRow() { return LevelSelection.instance.scroller.transform; }

    /// <summary>
    /// GameObject.Find only returns active objects, so this tells whether a popup, menu or label is
    /// showing.
    /// </summary>
    static bool Active(string name) { return GameObject.Find(name) != null; }

    [Fact]
    public void LevelButtonTapStartsThatLevelButADragAcrossItDoesNot()
    {
        // Levels 1 and 2 are unlocked and there are lives, so only the drag can keep the first
        // gesture from starting level 2.
        Prefs("{\"level unlocked1\":1,\"level unlocked2\":1,\"total lives\":3}");
        Program.Start("level selection");
        Run("wait 5");
        Transform level2 = LevelRow().GetChild(2);
        Touch(level2.position);
        Run("drag -60 5", "release");
        // The button moved with the finger and was released on, yet the drag was no press.
        Assert.True(LevelSelection.instance.scroller.GetComponent<Scroller>().hasScrolled);
        // Sixty frames let the row's momentum carry it further once the finger is lifted.
        Run("wait 60");
        // It glides on past where the finger left it.
        Assert.True(LevelRow().localPosition.x < -145);
        // Still 0: a release that ends a scroll selects no level.
        Assert.Equal(0, GlobalSettings.instance.levelSelected);

        // The row has moved, so the tap reads the button's position again from the same transform.
        TapAt(level2.position);
        Run("wait 100");
        Assert.Equal("game", Application.loadedLevelName);
        Assert.Empty(EngineLoop.errors);
        Assert.Equal(2, GlobalSettings.instance.levelSelected);
        // A level started from the row is in story mode, so 0 is stored; the default of 1 would
        // come back if nothing were written.
        Assert.Equal(0, PlayerPrefs.GetInt("endless mode", 1));
    }

    [Fact]
    public void LevelRowStopsWithItsEndButtonsAtTheLimits()
    {
        // Level 20 is selected, so the row opens scrolled to it.
        Prefs("{\"level selected\":20}");
        Program.Start("level selection");
        Run("wait 5");
        // The selected level comes 90 right of the centre.
        Assert.Equal(90, LevelRow().GetChild(20).position.x, 0);
        Touch(LevelRow().GetChild(20).position);
        // A 4000 drag to the right overshoots the first button; after settling, child 0 sits at x
        // = -115, the left limit.
        Run("drag 4000 10", "release", "wait 60");
        Assert.Equal(-115, LevelRow().GetChild(0).position.x, 0);
        // Child 2 is near the left edge now; dragging 8000 left overshoots the other end, and the
        // last button, child 39, stops at x = 115, mirroring the left limit.
        Touch(LevelRow().GetChild(2).position);
        Run("drag -8000 10", "release", "wait 60");
        Assert.Equal(115, LevelRow().GetChild(39).position.x, 0);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void NoLivesOpensOutOfLivesAndARefillStartsTheAttemptedLevel()
    {
        // No lives, so tapping level 1 opens the out of lives popup instead of the level; 30 coins
        // is short of the refill price.
        Prefs("{\"level unlocked1\":1,\"level unlocked2\":1,\"total lives\":0,\"total coins\":30}");
        Program.Start("level selection");
        Run("wait 5");
        TapAt(LevelRow().GetChild(1).position);
        Assert.True(Active("out of lives popup"));
        Assert.Equal("A50", GameObject.Find("refill cost").GetComponent<TextComponent>().getStringValue());

        // Short of coins: the store opens over the popup; its coins come only from billing's answer.
        Run("tap refill lives");
        Assert.True(Active("store popup"));
        Run("tap store tier 1");
        // The request only prints as unpaid; the total stays at 30 until the listener gets an
        // answer.
        Assert.Contains("services: buy coins_tier_1: unpaid", printed);
        Assert.Equal(30, GlobalSettings.instance.totalCoins);
        // The billing answer arrives as a message to the listener object; tier 1 adds 150, taking
        // 30 to 180.
        GameObject.Find("InAppPurchaseListener").SendMessage("PurchaseCompleted", "coins_tier_1");
        Run("tap store close", "wait 1");
        Assert.False(Active("store popup"));
        // Closing the store leaves the out of lives popup open beneath it, with the coin label
        // already showing the new total.
        Assert.True(Active("out of lives popup"));
        Assert.Equal("180", LevelSelection.instance.coinText.getStringValue());

        // 180 now covers the refill: 50 is taken, leaving 130, lives go to STARTING_LIVES, shown
        // as 10, and the level that was attempted starts.
        Run("tap refill lives");
        Assert.Equal(130, GlobalSettings.instance.totalCoins);
        Assert.Equal(GlobalSettings.STARTING_LIVES, GlobalSettings.instance.totalLives);
        Assert.Equal("10", LevelSelection.instance.lifeText.getStringValue());
        Assert.Empty(EngineLoop.errors);
        Run("wait 100");
        Assert.Equal("game", Application.loadedLevelName);
        Assert.Equal(1, GlobalSettings.instance.levelSelected);
        // The refilled lives are saved to prefs as well as held in GlobalSettings.
        Assert.Equal(GlobalSettings.STARTING_LIVES, PlayerPrefs.GetInt("total lives"));
    }

    [Fact]
    public void OutOfLivesInTheGameGoesBackToTryAgainOrRefillsAndRestartsTheLevel()
    {
        // Level 3 in story mode with no lives and 100 coins, so any retry needs the 50-coin
        // refill.
        Prefs("{\"level selected\":3,\"total lives\":0,\"total coins\":100}");
        Program.Start("game");
        Run("wait 5");
        // The try-again popup is opened directly on a paused game; no death is played out.
        GameController.instance.pauseGame();
        GameController.instance.tryAgainPopup.open(true);
        Run("tap try again yes");
        Assert.True(Active("out of lives popup"));
        // Closed, it hands back to the try-again popup, which asks again.
        Run("tap out of lives close");
        Assert.True(Active("try again popup"));
        // The second yes again finds no lives; this time the refill is paid, 100 - 50 = 50.
        Run("tap try again yes");
        Run("tap refill lives");
        Assert.Equal(50, GlobalSettings.instance.totalCoins);
        Assert.Equal("10", GameController.instance.lifeText.getStringValue());
        Run("wait 100");
        // Two game scene loads: the first start and the restart after the refill, still on level
        // 3.
        Assert.Equal(2, printed.Count(l => l == "scene: game"));
        Assert.Equal(3, GlobalSettings.instance.levelSelected);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void CharacterScrollerSelectsAndUnlocksWithCoinsAndOpensTheStoreWhenShort()
    {
        // 60 coins pay for one unlock of 20 but leave too few for the next character.
        Prefs("{\"total coins\":60}");
        Program.Start("level selection");
        // The 90 frames let the character screen finish opening before its row is read.
        Run("tap characters", "wait 90");
        Transform row = LevelSelection.instance.characterSelect.scroller.transform;
        TextComponent name = LevelSelection.instance.characterSelect.characterName;
        Touch(row.position);
        // A 130 drag left settles one step of 65 along, at -65, on the second character.
        Run("drag -130 10", "wait 1", "release", "wait 60");
        // It settles with the next character at the centre.
        Assert.Equal(-65, row.localPosition.x, 3);
        Assert.Equal("STRETCH", name.getStringValue());

        Run("tap unlock");
        Assert.Equal(40, GlobalSettings.instance.totalCoins);
        Assert.True(GlobalSettings.instance.getCharacterUnlocked("stretch"));
        Run("tap select");
        // Selecting stores the character's index, 1 for the second in the row.
        Assert.Equal(1, PlayerPrefs.GetInt("character selected"));

        // Reopening keeps the row at -65, so a 100 drag moves one more step, to -130.
        Run("wait 90", "tap characters", "wait 90");
        Touch(row.position);
        Run("drag -100 10", "wait 1", "release", "wait 60");
        Assert.Equal("KIDNEY", name.getStringValue());
        // The 40 coins left are too few for KIDNEY, so unlock spends nothing and opens the store,
        // set to just close when done.
        Run("tap unlock");
        Assert.True(Active("store popup"));
        Assert.Equal(StorePopup.RETURN_TO.JUST_CLOSE, LevelSelection.instance.storePopup.returnTo);
        Assert.Equal(40, GlobalSettings.instance.totalCoins);
        // The row stays put under the store.
        Touch(row.position);
        // A 300 drag to the right on the row under the store leaves it at -130.
        Run("drag 300 5", "release");
        Assert.Equal(-130, row.localPosition.x, 3);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void StoreFromTheContinuePopupReturnsToIt()
    {
        Prefs("{\"endless mode\":1}");
        Program.Start("game");
        Run("wait 5");
        GameController.instance.continuePopup.open(true);
        // The pay button opens the store in place of the continue popup.
        Run("tap continue pay");
        Assert.True(Active("store popup"));
        Assert.False(Active("continue popup"));
        // Escape goes to the store alone: it closes and brings back the continue popup, while the
        // game stays paused at time scale 0 with no end screen or pause menu.
        Run("key escape", "wait 1");
        Assert.False(Active("store popup"));
        Assert.True(Active("continue popup"));
        Assert.Null(GameController.instance.endScreenMenu);
        Assert.Equal(0, Time.timeScale);
        Assert.False(Active("pause menu"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void OverlayShowsTheLevelNumberThenFadesAway()
    {
        Prefs("{\"endless mode\":1}");
        Program.Start("game");
        // The number is read right after the scene starts, before any frame has run.
        Assert.Equal("A", GameObject.Find("overlay number").GetComponent<TextComponent>().getStringValue());
        // The overlay is still up after 60 frames and gone by 120.
        Run("wait 60");
        Assert.True(Active("overlay"));
        Run("wait 60");
        Assert.False(Active("overlay"));
    }

    [Fact]
    public void PauseStopsTimeAndTheCogResumes()
    {
        Program.Start("game");
        Run("wait 5", "tap cog");
        Assert.True(Active("pause menu"));
        Assert.Equal(0, Time.timeScale);
        // Resuming restores a time scale of 1.35, not 1, and escape pauses again after that.
        Run("tap cog");
        Assert.False(Active("pause menu"));
        Assert.Equal(1.35f, Time.timeScale);
        Run("key escape");
        Assert.True(Active("pause menu"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void SettingsSwitchesSilenceSoundAndPersist()
    {
        Program.Start("title screen");
        Run("wait 1", "tap cog", "tap music switch", "tap sound switch");
        // Clicks are counted after both switches are off, so the closing cog tap can be shown to
        // add none.
        int clicks = printed.Count(l => l == "sound: sfx/click");
        Run("tap cog");
        Assert.False(Active("settings"));
        Assert.Equal(clicks, printed.Count(l => l == "sound: sfx/click"));
        Assert.False(SoundManager.instance.musicIsPlaying);

        // Another run reads the switches back.
        EngineLoop.Reset();
        SoundManager.instance = null;
        GlobalSettings.instance = null;
        PlayerPrefs.path = PlayerPrefs.path;
        printed.Clear();
        Program.Start("title screen");
        Run("wait 1");
        Assert.Equal(0, SoundManager.instance.musicEnabled);
        Assert.Equal(0, SoundManager.instance.sfxEnabled);
        // With music saved as off, the title music does not start.
        Assert.DoesNotContain("sound: music/gopogo_title", printed);
        Run("tap cog");
        Assert.Equal("switch off", GameObject.Find("sound switch").GetComponent<SimpleButton>().spriteUp.name);
        // Turning music back on starts the title music at once and saves 1.
        Run("tap music switch");
        Assert.Contains("sound: music/gopogo_title", printed);
        Assert.Equal(1, PlayerPrefs.GetInt("music enabled"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void ClearDataFromSettingsResetsCoinsAndLives()
    {
        // Coins, lives and an unlocked level 5 are all set, so clear data must undo each of them.
        Prefs("{\"total coins\":300,\"total lives\":2,\"level unlocked5\":1}");
        Program.Start("title screen");
        // Clear data closes settings and asks for confirmation in its own popup.
        Run("wait 1", "tap cog", "tap clear data");
        Assert.False(Active("settings"));
        Run("tap clear data yes");
        Assert.False(Active("clear data popup"));
        Assert.Equal(0, GlobalSettings.instance.totalCoins);
        // Lives go back to STARTING_LIVES, not to 0.
        Assert.Equal(GlobalSettings.STARTING_LIVES, GlobalSettings.instance.totalLives);
        Assert.False(GlobalSettings.instance.getLevelUnlocked(5));
        Assert.Empty(EngineLoop.errors);
    }
}
