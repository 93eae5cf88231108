// Level play: platforms and platform elements in small levels written for each test and read
// through LevelController.create, in the host's game scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets its own instance and so its own temporary levels folder; xUnit disposes it after
/// the test, which restores Resources.root, deletes the folder and then runs the base class's
/// Dispose.
/// </summary>
public class LevelPlayTests : Stage, IDisposable
{
    /// <summary>
    /// A unique folder name per instance keeps tests from reading each other's level files.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "levels-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured when the instance is built, before any Play points Resources.root at the temporary
    /// folder.
    /// </summary>
    readonly string shipped = Resources.root;

    void IDisposable.Dispose()
    {
        Resources.root = shipped;
        if (Directory.Exists(root)) Directory.Delete(root, true);
        Dispose();
    }

    /// <summary>
    /// Writes an 18-row level under the file name of the given level index and starts the game on
    /// it. Cells are "name x row [layer]", rows counted up from the bottom; tail holds paths and
    /// connections (their y counted down from the top, 17 - row).
    /// </summary>
    void Play(string file, int index, int width, string tail, params string[] cells)
    {
        List<string[]> layers = new List<string[]>();
        foreach (string cell in cells)
        {
            string[] p = cell.Split(' ');
            int i = (17 - int.Parse(p[2])) * width + int.Parse(p[1]);
            int n = p.Length > 3 ? int.Parse(p[3]) : 0;
            while (layers.Count <= n) layers.Add(Enumerable.Repeat("-", width * 18).ToArray());
            layers[n][i] = p[0];
        }
        Directory.CreateDirectory(Path.Combine(root, "levels"));
        // Each layer becomes one <t> element holding its cell names joined by commas, in layer
        // order.
        string xml = string.Concat(layers.Select(l => "<t>" + string.Join(",", l) + "</t>"));
        File.WriteAllText(Path.Combine(root, "levels", file + ".xml"), "<level w=\"" + width + "\" h=\"18\">" + xml + tail + "</level>");
        // From here level files are read from the temporary folder, and the "level selected" pref
        // makes the game load the file just written for that index.
        Resources.root = root;
        PlayerPrefs.SetInt("level selected", index);
        Program.Start("game");
    }

    /// <summary>
    /// By default the level is 20 cells wide, written as "lvl_1_dressed" and loaded as index 0.
    /// </summary>
    void Play(string tail, params string[] cells) { Play("lvl_1_dressed", 0, 20, tail, cells); }

    static string[] Floor(string name, int x, int row, int pieces)
    {
        // Pieces are two cells apart: Floor("rock_tile_middle1", 0, 6, 4) gives cells at x 0, 2, 4
        // and 6 on row 6.
        return Enumerable.Range(0, pieces).Select(i => name + " " + (x + 2 * i) + " " + row).ToArray();
    }

    static Character Character { get { return GameController.instance.character; } }
    /// <summary>
    /// The grid takes the same x and bottom-up row that Play writes, so Cell(3, 6) is the cell
    /// written as "name 3 6".
    /// </summary>
    static GameObject Cell(int x, int row) { return GameController.instance.level.grid[x, row].go; }
    int Count(string line) { return printed.Count(l => l == line); }
    int Bounces { get { return Count("sound: sfx/bounce"); } }

    /// <summary>
    /// Steps single frames until done holds or the budget runs out, then asserts it, so a timeout
    /// fails the test instead of hanging.
    /// </summary>
    static void Until(Func<bool> done, int frames = 1500)
    {
        for (int i = 0; i < frames && !done(); i++) EngineLoop.Frame();
        Assert.True(done());
    }

    [Fact]
    public void RockBreaksOnTheFourthJumpAndTheCharacterDropsThrough()
    {
        Play("", Floor("rock_tile_middle1", 0, 6, 4));
        int[] pieces = { 0, 2, 4, 6 };
        // After three bounces every piece of the rock still collides; after the fourth none does,
        // and with nothing below, the character falls to its death.
        Until(() => Bounces == 3);
        Assert.All(pieces, x => Assert.True(Cell(x, 6).GetComponent<BoxCollider2D>().enabled));
        Until(() => Bounces == 4);
        Assert.All(pieces, x => Assert.False(Cell(x, 6).GetComponent<BoxCollider2D>().enabled));
        Until(() => Character.deadTimer > 0);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void FallingPlatformSinksAJumpAtATimeThenFallsBelowTheLowestRow()
    {
        // The gap two rows down is the level's lowest row: two 20 px collapses still stay above it.
        Play("", Floor("falling_tile_middle", 0, 6, 4).Append("gap 1 4").ToArray());
        // Each of the first two bounces plays a chain sound and breaks no rope; the third bounce
        // plays the rope break.
        Until(() => Bounces == 2);
        Assert.Equal(2, Count("sound: sfx/chain"));
        Assert.Equal(0, Count("sound: sfx/rope_break"));
        Until(() => Bounces == 3);
        Assert.Equal(1, Count("sound: sfx/rope_break"));
        Frames(60);
        Assert.All(new[] { 0, 2, 4, 6 }, x => Assert.True(Cell(x, 6).transform.localPosition.y < 0));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void OrangePlatformStartsWhenJumpedOnFollowsItsPathAndFallsAtTheRailBreak()
    {
        // Path y values count from the top, so y 11 is row 6; the path runs from column 1 to
        // column 7, and the rail break sits at column 6.
        Play("<path x=\"1\" y=\"11\" pts=\"[1,11]>[7,11]\"/>", "orange_moving_platform_left 0 6", "orange_moving_platform_middle 1 6",
             "orange_moving_platform_middle 2 6", "orange_moving_platform_right 3 6", "rail_break 6 6");
        Frames(10);
        // Before the first bounce the platform stays at its start.
        Assert.Equal(0, Cell(0, 6).transform.localPosition.x);
        Until(() => Bounces == 1);
        Frames(40);
        float x = Cell(0, 6).transform.localPosition.x;
        Assert.True(x > 30 && x < 88);
        // The pieces move as one: the right piece stays 3 cells of 16 px, that is 48, ahead of the
        // left one.
        Assert.Equal(x + 48, Cell(3, 6).transform.localPosition.x);
        // The first piece is mostly over the break from 88 on.
        Until(() => Count("sound: sfx/rope_break") == 1);
        Frames(30);
        // Once fallen, the pieces keep the x where they left the rail: 88 for the first and 16
        // more for each next piece.
        Assert.All(new[] { 0, 1, 2, 3 }, i => Assert.Equal(88 + i * 16, Cell(i, 6).transform.localPosition.x));
        Assert.All(new[] { 0, 1, 2, 3 }, i => Assert.True(Cell(i, 6).transform.localPosition.y < 0));
        // The level's list of moving platforms waiting to fall is empty once they have fallen.
        Assert.Empty(GameController.instance.level.movingPlatformsToFall);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void JumpingOnAPipeSwitchesItsSteam()
    {
        // The vent stands over the pipe's right half, clear of the character on its left half.
        Play("", "metal_tile_left 0 6", "pipe 3 6", "metal_tile_right 5 6", "steam_tile_1 4 7 1");
        // The vent is found by the clone name of the steam_tile placed from layer 1.
        SteamGenerator vent = GameObject.Find("steam_tile(Clone)").GetComponent<SteamGenerator>();
        BoxCollider2D steam = vent.GetComponent<BoxCollider2D>();
        // The first bounce on the pipe turns the steam on with its sound; the second turns it off.
        Until(() => Bounces == 1);
        Assert.True(steam.enabled);
        Assert.Equal(1, Count("sound: sfx/steam"));
        Until(() => Bounces == 2);
        Assert.False(steam.enabled);

        // Hits while the steam is still dying away switch it on, off and on again, seen whole.
        vent.impact();
        vent.impact();
        Assert.False(steam.enabled);
        vent.impact();
        // Twenty frames let the last switch-on show in full, with both the collider and the sprite
        // on.
        Frames(20);
        Assert.True(steam.enabled && vent.steam.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(0, Character.deadTimer);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void GameStartedWithNoSettingsMakesItsOwn()
    {
        Program.Start("intro");
        // The intro scene provides a GlobalSettings; it is destroyed and the static reference
        // cleared before the game scene loads, so the game scene has to create its own.
        UnityEngine.Object.Destroy(GlobalSettings.instance.gameObject);
        GlobalSettings.instance = null;
        EngineLoop.LoadScene("game");
        Assert.NotNull(GlobalSettings.instance);
        Assert.NotNull(GameController.instance.level);
    }

    [Fact]
    public void WalkerIsSetOnItsPlatformTurnsAtTheGroupsEndsAndIsStomped()
    {
        // A four-piece floor with a walker over cell 3, where the character lands, and a one-piece
        // platform at cell 10 with a walker pacing on it.
        Play("", Floor("metal_tile_middle", 0, 6, 4).Concat(new[] { "walker_basic 3 7", "metal_tile_middle 10 6", "walker_basic 11 7" }).ToArray());
        Walker pacer = (Walker)Cell(11, 7).GetComponent<PlatformElement>();
        Walker under = (Walker)Cell(3, 7).GetComponent<PlatformElement>();
        Frames(1);
        Assert.Equal(96, pacer.transform.localPosition.y);
        // walkerOnIt is kept on the group's first piece, cell 0, even though the walker stands
        // over cell 3.
        Assert.Same(under, Cell(0, 6).GetComponent<Platform>().walkerOnIt);
        Assert.Same(pacer, Cell(10, 6).GetComponent<Platform>().walkerOnIt);
        // The pacer turns at local x 160, the left end of its piece at cell 10, and again at about
        // 175, so it stays within its one group.
        Until(() => !pacer.movingLeft);
        Assert.InRange(pacer.transform.localPosition.x, 160, 161);
        Until(() => pacer.movingLeft);
        Assert.InRange(pacer.transform.localPosition.x, 175, 176);
        // The character came down on the walker under it.
        Assert.Equal(1, Count("sound: sfx/walker_stomp"));
        Assert.Equal(0, Character.deadTimer);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void DogKillsTheCharacterLandingOnIt()
    {
        Play("", Floor("metal_tile_middle", 0, 6, 4).Append("walker_dog 3 7").ToArray());
        // Thirty frames are enough for the first landing, and the death is logged with its cause.
        Until(() => Character.deadTimer > 0, 30);
        Assert.Contains("log: DEATH: HIT_BY_ENEMY", printed);
    }

    [Fact]
    public void LifterMakesTheNextBounceAPadJump()
    {
        Play("", Floor("metal_tile_middle", 0, 6, 4).Append("lifter 3 7").ToArray());
        Until(() => Bounces == 1);
        Assert.Equal(1, Count("sound: sfx/spring"));
        // Just after the spring sound the character rises faster than 270 and the pad flag is
        // already cleared, so only this one bounce is a pad jump.
        Assert.True(Character.body.velocity.y > 270);
        Assert.False(Character.nextJumpIsPad);
        // A plain bounce rises about 61 px; this one about 101.
        Until(() => Character.body.velocity.y < 0);
        Assert.True(Character.tip.position.y - GameController.instance.level.transform.position.y > 104 + 90);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void GeneratorReplacesTheCrateTheBeltCarriedOff()
    {
        // One row of connection: a crate every 60 steps.
        Play("<conn sx=\"12\" sy=\"10\" my=\"11\"/>", Floor("metal_tile_middle", 0, 6, 4).Concat(Floor("conveyor_belt", 10, 6, 2)).Append("crate_small_oil 12 7").ToArray());
        PlatformElement first = Cell(12, 7).GetComponent<PlatformElement>();
        // The belt carries the crate to the right until it starts falling, past local x 200,
        // within 60 frames.
        Until(() => first.falling, 60);
        Assert.True(first.transform.localPosition.x > 200);
        // Within 30 frames a new crate takes the cell; after one more frame it stands at 96 and is
        // not falling.
        Until(() => Cell(12, 7) != first.gameObject, 30);
        PlatformElement next = Cell(12, 7).GetComponent<PlatformElement>();
        Frames(1);
        Assert.Equal(96, next.transform.localPosition.y);
        Assert.False(next.falling);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void BeltCarryingTheTipOffItsEndTakesBackTheBounce()
    {
        // Three rows of connection: the belt moves 1.8 px a step, 36 px while the character crouches.
        Play("<conn sx=\"0\" sy=\"11\" my=\"14\"/>", "conveyor_belt 0 6", "conveyor_belt 2 6", "metal_tile_middle 10 6");
        // The bounce is taken back, so right after it the character is not moving up; with no
        // floor under it, it dies within 200 frames.
        Until(() => Bounces == 1);
        Assert.True(Character.body.velocity.y <= 0);
        Until(() => Character.deadTimer > 0, 200);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void StompingAFriendEndsTheLevel()
    {
        // The friend is moved under the character, which comes down on it before touching the floor.
        Play("", Floor("metal_tile_middle", 0, 6, 5).Append("end_platform 0 14").ToArray());
        EndPlatform end = GameObject.Find("end_platform(Clone)").GetComponent<EndPlatform>();
        // Local (48, 112) puts the friend above cell 3 of the floor, in the path of the
        // character's fall.
        end.character1.transform.position = GameController.instance.level.transform.position + new Vector3(48, 112, 0);
        Until(() => Character.finishTimer > 0, 30);
        Assert.True(end.character1.dead);
        Assert.Equal(1, Count("sound: sfx/stomp_friend"));
        // No bounce sound plays, because the character came down on the friend and not on the
        // floor.
        Assert.Equal(0, Bounces);
        Until(() => printed.Contains("scene: level selection"));
        // Finishing index 0 stores "level unlocked1".
        Assert.Equal(1, PlayerPrefs.GetInt("level unlocked1"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void GameEndFloorLeadsToTheEnding()
    {
        // Written under the file name that index 39 loads, with the game-end platform instead of
        // an end platform.
        Play("lvl_cloud_dog_3_dressed", 39, 20, "", Floor("metal_tile_middle", 1, 6, 5).Append("end_game_platform 0 12").ToArray());
        Until(() => printed.Contains("scene: ending"));
        // The win jingle is printed before the ending scene loads.
        Assert.True(printed.IndexOf("sound: sfx/gopogo_jingle_win") < printed.IndexOf("scene: ending"));
        Assert.Equal(1, PlayerPrefs.GetInt("level unlocked40"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void FirstShippedLevelIsPlayedToItsEndWithASwipeScript()
    {
        // Resources.root is still the shipped one here, so the first shipped level is played
        // through touch, drag and release commands.
        Program.Start("game");
        foreach (string line in new[] { "wait 60", "touch 320 600", "drag 60 10", "wait 270", "drag 60 2", "wait 100",
                                         "drag -60 2", "wait 52", "drag 60 2", "wait 40", "release", "wait 200" })
            Program.Run(line);
        Assert.Contains("scene: level selection", printed);
        Assert.Equal(1, PlayerPrefs.GetInt("level unlocked1"));
        Assert.Empty(EngineLoop.errors);
    }
}
