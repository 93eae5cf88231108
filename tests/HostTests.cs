/*
 * Runs the host by scene names and command lines: the intro moves on to the title screen after
 * waiting, a tap on the start button opens level selection, and a GAF clip's player changes scene
 * once its clip stops. An unknown command or object name is printed, and Run still returns true.
 */
using UnityEngine;
using Xunit;

public class HostTests : Stage
{
    [Fact]
    public void IntroReachesTitleAndStartButtonReachesLevelSelection()
    {
        Program.Start("intro");
        Program.Run("wait 400");
        Assert.Equal("title screen", Application.loadedLevelName);
        Assert.Contains("sound: sfx/ralnozo_sound", printed);

        Program.Run("tap tap to start");
        Program.Run("wait 60");
        Assert.Equal("level selection", Application.loadedLevelName);

        // A clip that is not baked, started by its own player, moves on once it has played.
        GAF.Core.GAFMovieClip clip = null;
        EngineLoop.Build(() =>
        {
            GameObject go = new GameObject("clip");
            clip = go.AddComponent<GAF.Core.GAFMovieClip>();
            go.AddComponent<GAFVideo>().nextScene = "title screen";
        });
        // The clip plays for two waits and then stops, after which its GAFVideo loads nextScene.
        clip.playing = true;
        Program.Run("wait 2");
        clip.playing = false;
        Program.Run("wait 2");
        Assert.Equal("title screen", Application.loadedLevelName);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void UnknownCommandAndNameAreReportedAndTheRunGoesOn()
    {
        Program.Start("title screen");
        Assert.True(Program.Run("jump"));
        Assert.True(Program.Run("tap nothing here"));
        Assert.Contains("unknown command: jump", printed);
        Assert.Contains("no active object named nothing here", printed);
    }
}
