// Endless mode: generated levels, chunks and backgrounds streaming in, numbered platforms and the
// score, the danger sign, the generator's rules, and the particle pools.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EndlessTests : Stage
{
    static GameController StartEndless(int seed)
    {
        PlayerPrefs.SetInt("endless mode", 1);
        PlayerPrefs.SetInt("has seen tutorial", 1);
        UnityEngine.Random.InitState(seed);
        Program.Start("game");
        return GameController.instance;
    }

    /// <summary>Waits for a bounce, then drops the character onto the group's first tile.</summary>
    static void LandOn(Tile group)
    {
        Character c = GameController.instance.character;
        for (int i = 0; i < 120 && c.body.velocity.y <= 50; i++) Frames(1);
        c.transform.position = group.go.transform.position + new Vector3(8, 40, -1);
        c.body.velocity = Vector2.zero;
        for (int i = 0; i < 60 && c.indexTileGroup != group.indexTileGroup; i++) Frames(1);
    }

    static Tile FirstGroupOf(LevelController level)
    {
        return GameController.instance.tileGroups.First(t => t.getLevel() == level);
    }

    [Fact]
    public void RunStreamsLevelsAndBackgroundsAndScoresLandingsOnNumberedPlatforms()
    {
        GameController g = StartEndless(1);
        Frames(60);
        Character c = g.character;
        Assert.Equal(150, g.levels[0].WIDTH);
        Assert.Equal(0, c.deadTimer);
        Assert.Equal(0, c.indexTileGroup);

        for (int i = 1; i <= 4; i++)
        {
            Tile first = FirstGroupOf(g.levels[i]);
            LandOn(first);
            Assert.Equal(first.indexTileGroup, GlobalSettings.instance.lastScore);
            Assert.Equal(i, g.currentLevel);
            Assert.Equal(i + 2, g.levels.Count);
            Assert.True(g.levels[i - 1].gameObject.activeInHierarchy);
            if (i >= 2) Assert.False(g.levels[i - 2].gameObject.activeInHierarchy);
        }
        Assert.Equal(0, c.deadTimer);
        // Generated levels and hand-made chunks alike.
        Assert.Contains(g.levels, l => l.WIDTH != 150);

        Assert.True(g.currentBackground >= 2);
        Assert.Equal(g.currentBackground + 2, g.backgrounds.Count);
        Assert.False(g.backgrounds[g.currentBackground - 2].gameObject.activeInHierarchy);
        Assert.True(g.backgrounds[g.currentBackground - 1].gameObject.activeInHierarchy);

        // Groups are numbered in order across levels, left to right, each with its plate.
        for (int i = 0; i < g.tileGroups.Count; i++)
        {
            Tile t = g.tileGroups[i];
            Assert.Equal(i, t.indexTileGroup);
            if (i > 0) Assert.True(t.go.transform.position.x > g.tileGroups[i - 1].go.transform.position.x);
            Assert.Equal(i.ToString(), t.go.GetComponent<Platform>().numberPlate.GetComponent<TextComponent>().getStringValue());
        }

        // Landing on each level's first platform and on each platform before an enemy's, one landing
        // has the enemy beyond the view's right edge: the danger sign sounds, hides once the enemy is
        // in view, and the run goes on scoring.
        for (int i = c.indexTileGroup + 1; i < g.tileGroups.Count - 1 && !printed.Contains("sound: sfx/danger"); i++)
        {
            Platform next = g.tileGroups[i + 1].go.GetComponent<Platform>();
            if (next.walkerOnIt != null || next.flyingEnemyOnIt != null || g.tileGroups[i] == FirstGroupOf(g.tileGroups[i].getLevel())) LandOn(g.tileGroups[i]);
        }
        Assert.Contains("sound: sfx/danger", printed);
        LandOn(g.tileGroups[c.indexTileGroup + 1]);
        Assert.False(g.dangerSignal.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(c.indexTileGroup, GlobalSettings.instance.lastScore);
        Assert.Equal(0, c.deadTimer);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void ContinueRebuildsTheBrokenRespawnPlatformOfTheLevelBehind()
    {
        PlayerPrefs.SetInt("total coins", 1000);
        GameController g = StartEndless(5);
        Frames(60);
        Tile rock = g.tileGroups.First(t => t.getLevel() == g.levels[1] && t.type == Tile.TYPE.CRUMBLE);
        LandOn(rock);
        BoxCollider2D piece = rock.go.GetComponent<BoxCollider2D>();
        for (int i = 0; i < 400 && piece.enabled; i++) Frames(1);

        // Off the broken rock, the character drops past the next level's start and dies there.
        Character c = g.character;
        c.transform.position = new Vector3(g.levels[2].transform.position.x + 4, rock.go.transform.position.y - 100, c.transform.position.z);
        for (int i = 0; i < 300 && GameObject.Find("continue popup") == null; i++) Frames(1);
        Assert.Equal(2, g.currentLevel);
        Program.Run("tap continue pay");
        Assert.True(piece.enabled);
        Frames(200);
        Assert.Equal(rock.indexTileGroup, g.character.indexTileGroup);
        Assert.Equal(0, g.character.deadTimer);
        Assert.Empty(EngineLoop.errors);
    }

    /// <summary>Platform kinds of the groups of levels generated from the given platform count on.</summary>
    static List<Tile> Generate(int platformNumber, int levels)
    {
        List<Tile> groups = new List<Tile>();
        for (int n = 0; n < levels; n++)
        {
            ProceduralLevelGenerator.platformNumber = platformNumber;
            int offset = ProceduralLevelGenerator.platformYOffsetFromStart;
            int before = GameController.instance.tileGroups.Count;
            LevelController.isBackgroundChunk = false;
            LevelController l = LevelController.create(false, 0, 0).GetComponent<LevelController>();
            List<Tile> made = GameController.instance.tileGroups.Skip(before).ToList();
            groups.AddRange(made);

            // Bounds as readLayerXml sets them: the first group holds the spawn cell, the end is
            // the first cell of the rightmost piece, the lowest row is the lowest platform.
            Assert.Equal(0, l.relativeXStart);
            Assert.Equal(made[0], l.grid[0, l.relativeYStart]);
            Assert.True(made[0].groupWidth >= 6);
            Assert.NotNull(l.grid[l.relativeXEnd, l.relativeYEnd].go.GetComponent<Platform>());
            Assert.Equal(made.Last().gridX + made.Last().groupWidth - 2, l.relativeXEnd);
            Assert.Equal(made.Min(t => t.gridY), l.relativeLowest);

            // The run never sinks below its start nor climbs out of the grid.
            Assert.Equal(offset + l.relativeYEnd - l.relativeYStart, ProceduralLevelGenerator.platformYOffsetFromStart);
            Assert.InRange(ProceduralLevelGenerator.platformYOffsetFromStart, 0, 8);

            // Gaps a bounce clears: two or three cells past a group's reach, at most two rows up.
            for (int i = 1; i < made.Count; i++)
            {
                Tile a = made[i - 1], b = made[i];
                int reach = a.gridX + a.groupWidth + (a.type == Tile.TYPE.MOVING ? 3 : 0);
                Assert.InRange(b.gridX - reach, 2, 3);
                Assert.True(b.gridY - a.gridY <= 2);
            }
        }
        return groups;
    }

    static Tile.TYPE Kinds(Tile group)
    {
        Tile.TYPE kinds = 0;
        for (int x = group.gridX; x < group.gridX + group.groupWidth; x++) kinds |= group.getLevel().grid[x, group.gridY].type;
        return kinds;
    }

    static bool HasElement(Tile group)
    {
        LevelController l = group.getLevel();
        for (int x = group.gridX; x < group.gridX + group.groupWidth; x++)
            for (int y = group.gridY + 1; y < l.HEIGHT; y++)
                if (l.grid[x, y] != null && (l.grid[x, y].type == Tile.TYPE.PLATFORM_ELEMENT || l.grid[x, y].type == Tile.TYPE.UNDEFINED)) return true;
        return false;
    }

    [Fact]
    public void GeneratorKeepsBoundsGapsAndDriftAndGrowsHarder()
    {
        StartEndless(2);
        Frames(1);
        ProceduralLevelGenerator.platformYOffsetFromStart = 0;

        List<Tile> easy = Generate(0, 10);
        Assert.All(easy, t => Assert.True(Kinds(t) == Tile.TYPE.NORMAL || Kinds(t) == Tile.TYPE.CRUMBLE));
        Assert.DoesNotContain(easy, t => t.indexTileGroup - easy.First(f => f.getLevel() == t.getLevel()).indexTileGroup < 5 && HasElement(t));

        List<Tile> hard = Generate(40, 20);
        foreach (Tile.TYPE kind in new[] { Tile.TYPE.CRUMBLE, Tile.TYPE.MOVING, Tile.TYPE.FALLING, Tile.TYPE.CONVEYOR, Tile.TYPE.PIPE })
            Assert.Contains(hard, t => (Kinds(t) & kind) != 0);
        Assert.Contains(hard, HasElement);
        Assert.All(hard, t => Assert.True(t.groupWidth <= 6));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void ParticlePoolHandsOutFreeCopiesAndTakesThemBack()
    {
        Particles p = null;
        EngineLoop.Build(() =>
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            p = new GameObject("particles").AddComponent<Particles>();
            p.streetLightPrefabs = new GameObject[0];
            p.carSprites = p.smallCrumbleSprites = p.bigCrumbleSprites = p.flyerSprites = p.characterPropSprites = new Sprite[0];
        });
        GameObject[] pool = null;
        p.addToPool(ref pool, new Sprite[] { new Sprite("debris_0"), new Sprite("debris_1") }, 2, true);
        p.addToPool(ref pool, new Sprite[] { new Sprite("car_0") }, 1, false);
        Assert.Equal(5, pool.Length);
        Assert.All(pool, go => Assert.False(go.activeInHierarchy));
        Assert.Null(pool[4].GetComponent<Rigidbody2D>());

        GameObject a = p.addParticle(pool, 1, new Vector3(10, 20, 0));
        GameObject b = p.addParticle(pool, 1, new Vector3(30, 20, 0));
        Assert.NotSame(a, b);
        Assert.Equal("debris_1", a.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("debris_1", b.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(new Vector3(10, 20, 0), a.transform.position);
        Assert.Null(p.addParticle(pool, 1, Vector3.zero));
        Assert.Equal("car_0", p.addParticle(pool, 2, Vector3.zero).GetComponent<SpriteRenderer>().sprite.name);

        p.removeParticle(a);
        Assert.Same(a, p.addParticle(pool, 1, new Vector3(0, 50, 0)));

        // Debris that falls far below the view goes back to the pool by itself.
        b.transform.position = new Vector3(0, -1000, 0);
        Frames(2);
        Assert.False(b.activeInHierarchy);
        Assert.True(a.activeInHierarchy);
        Assert.Empty(EngineLoop.errors);
    }
}
