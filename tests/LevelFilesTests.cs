/*
 * Loads each level index below TOTAL_LEVELS_PLUS_EXTREME into the game scene in turn. For each one
 * it checks that the cell three right of the start is in a platform group and that the Coin count
 * matches the settings' table. It also checks for a finish tile, or for index 39 the game-end
 * tile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelFilesTests : Stage
{
    [Fact]
    public void EveryLevelLoadsWithItsSpawnOnAPlatformTheTableCoinsAndAnEnd()
    {
        Program.Start("title screen");
        for (int i = 0; i < GlobalSettings.TOTAL_LEVELS_PLUS_EXTREME; i++)
        {
            GlobalSettings.instance.levelSelected = i;
            EngineLoop.LoadScene("game");
            Frames(2);
            LevelController level = GameController.instance.level;
            Tile spawn = Tile.getTile(level, level.relativeXStart + 3, level.relativeYStart);
            Assert.True(spawn != null && spawn.firstTileInGroup != null, "spawn of level " + i);
            Assert.Equal(GlobalSettings.instance.getTotalCoinsInLevel(i), level.GetComponentsInChildren<Coin>().Length);
            Tile.TYPE end = i == 39 ? Tile.TYPE.END_GAME : Tile.TYPE.FINISH;
            Assert.True(level.grid.Cast<Tile>().Any(t => t != null && t.type == end), "end of level " + i);
        }
        Assert.Empty(EngineLoop.errors);
    }
}
