/*
 * Builds the prefabs that GameController and the menus instantiate: the player character, the menu
 * bouncer, enemies, pickups, shadows and the whole tile set. Most builders go through
 * Parts.Prefab, give the object a SpriteRenderer and a collider sized in world units, then attach
 * the script component and fill it with placeholder frames. Platform pieces and elements share
 * PlatformLayer, so the character's groundCollisionMask hits them. Sizes are in 16-unit cells, and
 * the offsets decide whether a collider sits above or below the object's position.
 */
using System.Collections.Generic;
using UnityEngine;
using static Parts;

/// <summary>
/// The prefabs the game scene's scripts instantiate: the character, enemies, collectibles, shadows,
/// and one prefab per tile name of the level files. Tiles are 16 units; a platform's top is at its
/// position and its collider hangs below it, as Character reads it.
/// </summary>
static class Prefabs
{
    public static GameObject Character()
    {
        return Prefab("character", go =>
        {
            // Rotation is frozen so that collisions can push the character but never tip it over.
            Rigidbody2D body = go.AddComponent<Rigidbody2D>();
            body.constraints = RigidbodyConstraints2D.FreezeRotation;
            PolygonCollider2D stick = go.AddComponent<PolygonCollider2D>();
            // The stick is a 4-wide rectangle from y -30 to 0, so its bottom edge coincides with
            // the tip transform at -30.
            stick.points = new Vector2[] { new Vector2(-2, -30), new Vector2(2, -30), new Vector2(2, 0), new Vector2(-2, 0) };
            Character c = go.AddComponent<Character>();
            c.characterBody = Art("character body", go, 0, 13, 0.4f);
            // The body collider sits on the child at y 13 with radius 8, covering y 5 to 21, above
            // the top of the stick.
            c.characterBody.AddComponent<CircleCollider2D>().radius = 8;
            c.pogoStick = Art("pogo stick", go, 0, -3);
            c.pogoStopper = Art("pogo stopper", go, 0, -20);
            c.limbs = Art("limbs", go, 0, 5);
            c.topOfStopper = Obj("top of stopper", go, 0, -18).transform;
            c.middleOfStick = Obj("middle of stick", go, 0, -15).transform;
            c.tip = Obj("tip", go, 0, -30).transform;
            // Only layer 8 counts as ground: 1 << 8 is 256.
            c.groundCollisionMask = 1 << PlatformLayer;
            c.materialDead = new PhysicsMaterial2D();
            c.popSprites = Sprites("pop", 18);
            c.explodeSprites = Sprites("explode", 14);
            c.puffSprites = Sprites("puff", 7);
            c.panicBotDebrisSprites = Sprites("panic bot debris", 5);
            c.arcadeMachineDebrisSprites = Sprites("arcade machine debris", 5);
            c.greenDebrisSprites = Sprites("green debris", 5);
            c.purpleDebrisSprites = Sprites("purple debris", 5);
            c.jeromeDebrisSprites = Sprites("jerome debris", 5);
            c.paperBagDebrisSprites = Sprites("paper bag debris", 5);
            c.siameseDebrisSprites = Sprites("siamese debris", 5);
            c.snotDebrisSprites = Sprites("snot debris", 5);
            c.visorDebrisSprites = Sprites("visor debris", 5);
        });
    }

    /// <summary>The bouncing menu character of character select and the score screen.</summary>
    public static GameObject UICharacter()
    {
        return Prefab("ui character", go => Bouncer(go));
    }

    /// <summary>
    /// The menu bouncer uses a 4 by 30 box offset -15, spanning y -30 to 0 like the stick polygon.
    /// Unlike Character it has no middleOfStick, no body collider and no debris sprites.
    /// </summary>
    public static UICharacter Bouncer(GameObject go)
    {
        // Bouncer works on an object it is given, so Popups.EndScreen can build it on a plain
        // scene object as well as inside a prefab.
        go.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        Box(go, 4, 30, 0, -15);
        UICharacter c = go.AddComponent<UICharacter>();
        c.characterBody = Art("character body", go, 0, 13, 0.4f);
        c.pogoStick = Art("pogo stick", go, 0, -3);
        c.pogoStopper = Art("pogo stopper", go, 0, -20);
        c.limbs = Art("limbs", go, 0, 5);
        c.topOfStopper = Obj("top of stopper", go, 0, -18).transform;
        c.tip = Obj("tip", go, 0, -30).transform;
        c.puffAnim = Art("puff", go, 0, -30);
        c.puffSprites = Sprites("puff", 7);
        return c;
    }

    public static GameObject Walker(string name, PlatformElement.TYPE type)
    {
        return Prefab(name, go =>
        {
            go.AddComponent<SpriteRenderer>();
            // A 14 by 35 box offset 2 right and 17.5 up runs from y 0 to 35, so the walker's feet
            // are at its position.
            Box(go, 14, 35, 2, 17.5f);
            Walker w = go.AddComponent<Walker>();
            w.type = type;
            w.walkSprites = Sprites(name + " walk", 16);
            w.turnSprites = Sprites(name + " turn", 1);
            w.stompSprites = Sprites(name + " stomp", 45);
            w.fallSprite = new Sprite(name + " fall");
        });
    }

    public static GameObject Element(string name, PlatformElement.TYPE type, float w, float h)
    {
        return Prefab(name, go =>
        {
            go.AddComponent<SpriteRenderer>();
            go.layer = PlatformLayer;
            // Offsetting the box by half its size puts its lower-left corner at the position; a 16
            // by 8 lifter covers x 0..16 and y 0..8, above its position rather than hanging below
            // it.
            Box(go, w, h, w / 2, h / 2);
            go.AddComponent<PlatformElement>().type = type;
        });
    }

    public static GameObject FlyingEnemy()
    {
        return Prefab("flying enemy", go =>
        {
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<CircleCollider2D>().radius = 8;
            FlyingEnemy f = go.AddComponent<FlyingEnemy>();
            f.flyingSprites = Sprites("flying", 15);
            f.idleSprites = Sprites("flying idle", 15);
            f.explodeSprites = Sprites("flying explode", 20);
        });
    }

    public static GameObject Coin()
    {
        return Collectible<Coin>("coin", c => { c.sprites = Sprites("coin", 20); c.collectSprites = Sprites("coin collect", 9); });
    }

    public static GameObject Life()
    {
        return Collectible<CollectibleLife>("life", l => { l.sprites = Sprites("life", 22); l.collectSprites = Sprites("life collect", 9); });
    }

    /// <summary>Something picked up by touching it: a trigger circle.</summary>
    static GameObject Collectible<T>(string name, System.Action<T> set) where T : Component
    {
        return Prefab(name, go =>
        {
            go.AddComponent<SpriteRenderer>();
            CircleCollider2D c = go.AddComponent<CircleCollider2D>();
            c.radius = 6;
            // A trigger reports an overlap with the character instead of blocking it.
            c.isTrigger = true;
            set(go.AddComponent<T>());
        });
    }

    public static GameObject[] Shadows()
    {
        // Seven shadow prefabs, named shadow 0 to shadow 6, each only a SpriteRenderer.
        GameObject[] shadows = new GameObject[7];
        for (int i = 0; i < shadows.Length; i++) shadows[i] = Prefab("shadow " + i, go => go.AddComponent<SpriteRenderer>());
        return shadows;
    }

    /// <summary>A platform piece of the given width in cells with its platform component.</summary>
    static GameObject Platform<T>(string name, int cells) where T : Platform
    {
        return Prefab(name, go =>
        {
            go.AddComponent<SpriteRenderer>();
            go.layer = PlatformLayer;
            // A piece of n cells is 16n wide and 16 tall, and the offset (8n, -8) puts its
            // top-left corner at the position. For 2 cells the box covers x 0..32 and y -16..0.
            Box(go, cells * 16, 16, cells * 8, -8);
            go.AddComponent<T>();
        });
    }

    /// <summary>A friend in the cell above the floor eight (or six) rows below the end platform.</summary>
    static PlatformElement Friend(GameObject end, int id, float x, float y, bool left)
    {
        // Placed relative to the end piece; the 14 by 24 box offset 12 up runs from the friend's
        // feet at y 0 to y 24.
        GameObject go = Art("friend " + id, end, x, y);
        Box(go, 14, 24, 0, 12);
        CharacterProp p = go.AddComponent<CharacterProp>();
        p.id = id;
        p.isLeft = left;
        p.idleSprites = Sprites("friend idle", 8);
        p.victorySprites = Sprites("friend victory", 8);
        p.deathSprite = new Sprite("friend death");
        return p;
    }

    static GameObject End(string name, bool gameEnd)
    {
        return Prefab(name, go =>
        {
            go.AddComponent<SpriteRenderer>();
            EndPlatform e = go.AddComponent<EndPlatform>();
            e.isGameEnd = gameEnd;
            // The friends stand 5 cells below the end piece (-80) on the game-end platform and 7
            // cells below (-112) otherwise.
            float floor = gameEnd ? -5 * 16 : -7 * 16;
            float first = gameEnd ? 96 : 80;
            // The x positions are first, first + 64 and first + 32, so friend 3 stands between
            // friends 1 and 2. That gives 80, 144 and 112 on a normal end, or 96, 160 and 128 on
            // the game end; only friend 1 is marked left.
            e.character1 = Friend(go, 1, first, floor, true);
            e.character2 = Friend(go, 2, first + 64, floor, false);
            e.character3 = Friend(go, 3, first + 32, floor, false);
        });
    }

    /// <summary>One prefab for each tile name the level files use, named as GameController looks them up.</summary>
    public static GameObject[] Tiles()
    {
        List<GameObject> tiles = new List<GameObject>();
        // Metal pieces are plain two-cell Platforms; left, middle and right share one build and
        // differ only in name.
        foreach (string n in new string[] { "metal_tile_left", "metal_tile_middle", "metal_tile_right" }) tiles.Add(Platform<Platform>(n, 2));
        foreach (string n in new string[] { "rock_tile_left", "rock_tile_middle1", "rock_tile_middle2", "rock_tile_right" })
        {
            GameObject rock = Platform<CrumblePlatform>(n, 2);
            // Each rock piece gets three crack frames named after it.
            rock.GetComponent<CrumblePlatform>().sprites = Sprites(n + " crack", 3);
            tiles.Add(rock);
        }
        foreach (string n in new string[] { "falling_tile_left", "falling_tile_middle", "falling_tile_right" }) tiles.Add(Platform<FallingPlatform>(n, 2));
        // Moving-platform pieces are one cell wide, unlike the two-cell pieces around them.
        foreach (string n in new string[] { "moving_platform_left", "moving_platform_middle", "moving_platform_right",
                                            "orange_moving_platform_left", "orange_moving_platform_middle", "orange_moving_platform_right" })
            tiles.Add(Platform<MovingPlatform>(n, 1));
        GameObject conveyor = Platform<ConveyorPlatform>("conveyor_belt", 2);
        conveyor.GetComponent<ConveyorPlatform>().sprites = Sprites("conveyor", 6);
        tiles.Add(conveyor);
        tiles.Add(Platform<PipePlatform>("pipe", 2));
        // The steam tile has no platform layer. Its trigger box covers the cell above its
        // position, x 0..16 and y 0..16, and the steam art is centred 24 up.
        tiles.Add(Prefab("steam_tile", go =>
        {
            // Only the vent scalds: a bounce (about 61 high) clears it, not the whole plume.
            Box(go, 16, 16, 8, 8, true);
            SteamGenerator s = go.AddComponent<SteamGenerator>();
            s.steam = Art("steam", go, 8, 24);
            s.steamLoopSprites = Sprites("steam loop", 8);
            s.steamEndSprites = Sprites("steam end", 11);
        }));
        foreach (string n in new string[] { "rail_break", "city_skape", "falling_railing_left", "falling_railing_left2", "falling_railing_right", "falling_railing_right2", "falling_railing_middle" })
            tiles.Add(Prefab(n, go => go.AddComponent<SpriteRenderer>()));
        foreach (string n in new string[] { "fan", "embedded_machine_1" })
            tiles.Add(Prefab(n, go => { go.AddComponent<SpriteRenderer>(); go.AddComponent<SimpleAnim>().sprites = Sprites(n, 8); }));
        // The dog walker uses the deadly walker type, while Scenes builds walker_basic as the
        // jump-on type.
        tiles.Add(Walker("walker_dog", PlatformElement.TYPE.WALKER_DEADLY));
        tiles.Add(Element("crate_small_oil", PlatformElement.TYPE.CRATE, 16, 16));
        tiles.Add(Element("lifter", PlatformElement.TYPE.LIFTER, 16, 8));
        tiles.Add(End("end_platform", false));
        tiles.Add(End("end_game_platform", true));
        // ToArray keeps insertion order, so the tiles come out in the order they were added above.
        return tiles.ToArray();
    }
}
