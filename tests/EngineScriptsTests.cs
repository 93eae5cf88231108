// SoundManager, GlobalSettings and TextComponent running on the engine stand-in.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a bare SoundManager and reads what it played from the printed lines, where an
/// effect that sounds shows as "sound: sfx/" plus its clip name.
/// </summary>
public class SoundManagerTests : Stage
{
    SoundManager Make()
    {
        SoundManager sm = null;
        // The manager is built inside EngineLoop.Build and one frame is then stepped, so each test
        // starts from a manager that has been through the loop once.
        EngineLoop.Build(() => sm = new GameObject("SoundManager").AddComponent<SoundManager>());
        Frames(1);
        return sm;
    }

    /// <summary>
    /// Counts exact printed lines, so a dropped repeat or a silenced effect adds nothing to the
    /// count.
    /// </summary>
    int Played(string clip) { return printed.Count(l => l == "sound: sfx/" + clip); }

    [Fact]
    public void RepeatOfTheSameClipWithinEightFramesIsDropped()
    {
        SoundManager sm = Make();
        sm.playSound("coin");
        // Same clip in the same frame is dropped, so the count stays 1.
        sm.playSound("coin");
        Assert.Equal(1, Played("coin"));
        // Seven frames on, the repeat is still dropped; after one more frame it plays and the
        // count becomes 2.
        Frames(7);
        sm.playSound("coin");
        Assert.Equal(1, Played("coin"));
        Frames(1);
        sm.playSound("coin");
        Assert.Equal(2, Played("coin"));
        // A different clip in between lets the same clip sound again in the same frame (coin
        // reaches 3), so the repeat check only compares with the last clip played.
        sm.playSound("click");
        sm.playSound("coin");
        Assert.Equal(3, Played("coin"));
        Assert.Equal(1, Played("click"));

        // A looping effect's source, taken again in the round, plays the next effect once.
        sm.playSound("steam", 0.55f, true);
        foreach (string clip in new[] { "zap", "crash", "death", "spring", "chain" }) sm.playSound(clip);
        Assert.All(sm.GetComponentsInChildren<AudioSource>(), s => Assert.False(s.loop));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void SfxDisabledInPrefsSilencesEffects()
    {
        // Set before the manager is built, so it reads the pref when it starts and holds it as the
        // int 0.
        PlayerPrefs.SetInt("sfx enabled", 0);
        SoundManager sm = Make();
        Assert.Equal(0, sm.sfxEnabled);
        sm.playSound("coin");
        // No line starting with "sound:" is printed at all.
        Assert.DoesNotContain(printed, l => l.StartsWith("sound:"));
    }
}

public class GlobalSettingsTests : Stage
{
    static GlobalSettings Make()
    {
        // The built component is not kept; GlobalSettings.instance is read instead, which the new
        // component is expected to fill in.
        EngineLoop.Build(() => new GameObject("GlobalSettings").AddComponent<GlobalSettings>());
        return GlobalSettings.instance;
    }

    [Fact]
    public void KeepsCoinsPerLevelAndReadsThemBackAfterARestart()
    {
        GlobalSettings gs = Make();
        Assert.Equal(GlobalSettings.STARTING_LIVES, gs.totalLives);
        gs.levelSelected = 3;
        // A coin with a cell in a run that is not endless counts for levelSelected 3 and marks
        // that cell: 2 + 1 gives level 3 a count of 3.
        gs.addCoinCollected(2, true, 4, 5);
        gs.addCoinCollected(1, true, 6, 7);
        // Without a cell, the 5 coins go to the total only.
        gs.addCoinCollected(5);
        gs.endlessMode = true;
        // In endless mode the coin raises the total to 2 + 1 + 5 + 1 = 9, but it neither marks
        // cell 8, 9 nor raises level 3's count.
        gs.addCoinCollected(1, true, 8, 9);
        Assert.Equal(3, gs.getCoinsCollectedInLevel(3));
        Assert.Equal(0, gs.getCoinsCollectedInLevel(2));
        Assert.Equal(1, gs.getCoinPresentInLevel(3, 4, 5));
        Assert.Equal(0, gs.getCoinPresentInLevel(3, 8, 9));
        Assert.Equal(9, gs.totalCoins);

        // A new run: the engine and the singleton start over, the prefs come back from the file.
        EngineLoop.Reset();
        // Cleared so that Make builds a fresh singleton instead of reusing the old one.
        GlobalSettings.instance = null;
        // Assigning the path to itself goes through its setter, which is relied on to reread the
        // saved prefs; the value stays the same.
        PlayerPrefs.path = PlayerPrefs.path;
        GlobalSettings again = Make();
        Assert.Equal(9, again.totalCoins);
        Assert.Equal(3, again.getCoinsCollectedInLevel(3));
        // The cell marked by the second coin comes back too, not only the counts.
        Assert.Equal(1, again.getCoinPresentInLevel(3, 6, 7));
    }
}

public class TextComponentTests : Stage
{
    TextComponent Make()
    {
        // A template digit with a SpriteRenderer; each shown character becomes a child copy of it.
        GameObject prefab = EngineLoop.Prefab(() =>
        {
            GameObject d = new GameObject("digit");
            d.AddComponent<SpriteRenderer>();
            return d;
        });
        TextComponent text = null;
        EngineLoop.Build(() =>
        {
            GameObject go = new GameObject("label");
            go.transform.position = new Vector3(100, 50, 0);
            // The label's sortingOrder of 5 is expected on each digit it lays out.
            go.AddComponent<SpriteRenderer>().sortingOrder = 5;
            text = go.AddComponent<TextComponent>();
            text.digitPrefab = prefab;
            // '1' is 8 wide, '2' is 10 wide; regularGap 2, spaceGap 6.
            text.numberSprites = new Sprite[] { new Sprite("0", 8, 10), new Sprite("1", 8, 10), new Sprite("2", 10, 10) };
        });
        return text;
    }

    /// <summary>
    /// Checks the number of digit children first, then each digit's local x to three decimal
    /// places.
    /// </summary>
    static void AssertDigits(TextComponent text, params float[] xs)
    {
        Assert.Equal(xs.Length, text.transform.childCount);
        for (int i = 0; i < xs.Length; i++)
            Assert.Equal(xs[i], text.transform.GetChild(i).localPosition.x, 3);
    }

    [Fact]
    public void LaysOutDigitsCentredWithGapsAndReplacesThemOnANewValue()
    {
        TextComponent text = Make();
        text.setStringValue("12");
        // Total 8 + 2 + 10 = 20, so the digits start at -10.
        AssertDigits(text, -10, 0);
        // getTotalSize gives the same laid-out width, 8 + 2 + 10 = 20.
        Assert.Equal(20, text.getTotalSize(), 3);
        SpriteRenderer second = text.transform.GetChild(1).GetComponent<SpriteRenderer>();
        Assert.Equal("2", second.sprite.name);
        Assert.Equal(5, second.sortingOrder);

        // Spaces add the space gap, unknown characters are skipped, and a new value replaces the digits.
        Transform first = text.transform.GetChild(0);
        // The space adds its 6 on top of the regular gap of 2, giving 8 + 2 + 6 + 10 = 26 wide, so
        // the 1 starts at -13 and the 2 at -13 + 16 = 3.
        text.setStringValue("1 2");
        // A destroyed object compares equal to null, so this checks that the old digit was
        // destroyed, not merely moved.
        Assert.True(first.gameObject == null);
        AssertDigits(text, -13, 3);
        // The ? adds neither width nor a gap, so the layout matches that of "12".
        text.setStringValue("1?2");
        AssertDigits(text, -10, 0);
        text.setStringValue("2");
        // A single 10-wide digit starts at -5.
        AssertDigits(text, -5);
        Assert.Equal(1, text.getLengthValue());
        Assert.Equal("2", text.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
        Assert.Empty(EngineLoop.errors);
    }
}
