/*
 * Builds the pieces every scene and prefab is made from. Each helper creates or extends a
 * GameObject, attaches engine components and returns the piece the caller stores in a script
 * field. Obj is the base of the others: Art adds a SpriteRenderer, Button adds a trigger box and
 * up/down sprites, and Text adds a digit display. Prefab wraps a builder so that the object is
 * produced through EngineLoop.Prefab instead of being built directly.
 */
using System;
using UnityEngine;

/// <summary>
/// Small builders for the parts every scene is made of: blank sprites, plain objects, buttons,
/// digit texts and the camera. Art is missing, so every sprite is a blank placeholder.
/// </summary>
static class Parts
{
    /// <summary>
    /// Layer index shared by every platform collider and by the character's ground mask (1 &lt;&lt;
    /// 8 = 256), so both sides must keep using this constant.
    /// </summary>
    public const int PlatformLayer = 8;

    public static Sprite[] Sprites(string name, int count, float width = 16, float height = 16)
    {
        Sprite[] sprites = new Sprite[count];
        // Each sprite is named name_i, so Sprites("puff", 3) gives puff_0, puff_1 and puff_2, all
        // the same size; a count of 0 yields an empty array.
        for (int i = 0; i < count; i++) sprites[i] = new Sprite(name + "_" + i, width, height);
        return sprites;
    }

    public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        // The parent is set before the position, so x, y and z are local to the parent; with no
        // parent they are world coordinates.
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static GameObject Art(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = Obj(name, parent, x, y, z);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
        return go;
    }

    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        T c = go.AddComponent<T>();
        if (set != null) set(c);
        return c;
    }

    public static BoxCollider2D Box(GameObject go, float w, float h, float ox = 0, float oy = 0, bool trigger = false)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.offset = new Vector2(ox, oy);
        box.isTrigger = trigger;
        return box;
    }

    public static SimpleButton Button(string name, GameObject parent, float x = 0, float y = 0, float w = 40, float h = 40)
    {
        // Buttons sit at local z -1 and get a trigger box the same w by h as their up and down
        // sprites; Program.Tap aims at this box's centre.
        GameObject go = Art(name, parent, x, y, -1);
        Box(go, w, h, 0, 0, true);
        SimpleButton b = go.AddComponent<SimpleButton>();
        b.spriteUp = new Sprite(name + "_up", w, h);
        b.spriteDown = new Sprite(name + "_down", w, h);
        return b;
    }

    public static TextComponent Text(string name, GameObject parent, float x = 0, float y = 0)
    {
        GameObject go = Art(name, parent, x, y, -1);
        TextComponent t = go.AddComponent<TextComponent>();
        // TextComponent gets 43 digit sprites of 8 by 12, and a digit prefab that carries only an
        // empty SpriteRenderer.
        t.numberSprites = Sprites("digit", 43, 8, 12);
        t.digitPrefab = EngineLoop.Prefab(() => { GameObject d = new GameObject("digit"); d.AddComponent<SpriteRenderer>(); return d; });
        return t;
    }

    public static TextMesh Label(string name, GameObject parent, float x = 0, float y = 0)
    {
        GameObject go = Obj(name, parent, x, y, -1);
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<TextMesh>();
    }

    /// <summary>The main camera with its scale controller; HUD parts hang under it.</summary>
    public static GameObject Camera()
    {
        // The camera sits at z -10, and the MainCamera tag is what lets Camera.main find it, which
        // Program.Tap depends on.
        GameObject go = Obj("Main Camera", null, 0, 0, -10);
        go.tag = "MainCamera";
        go.AddComponent<Camera>();
        go.AddComponent<CameraScaleController>();
        return go;
    }

    /// <summary>The scene-change cover: a shape with a solid centre.</summary>
    public static TransitionController Transition(GameObject camera)
    {
        // Local z 5 under the camera, a larger z than the popups (-3) and buttons (-1) hung on the
        // same camera.
        GameObject go = Art("transition", camera, 0, 0, 5);
        TransitionController t = go.AddComponent<TransitionController>();
        t.solidCenter = Art("transition centre", go);
        return t;
    }

    /// <summary>A prefab: made outside the scene, it gets no messages until instantiated.</summary>
    public static GameObject Prefab(string name, Action<GameObject> build)
    {
        // The builder runs inside EngineLoop.Prefab's factory, so everything it adds, child
        // objects included, becomes part of the prefab.
        return EngineLoop.Prefab(() =>
        {
            GameObject go = new GameObject(name);
            build(go);
            return go;
        });
    }
}
