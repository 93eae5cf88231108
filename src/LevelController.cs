/*
 * Builds one level chunk as a Unity GameObject, either from a level XML resource or from
 * ProceduralLevelGenerator, and turns tile codes into platforms, enemies, collectibles and
 * background sprites on a 16-pixel grid. create is the entry point. readLevelXml passes each layer
 * to readLayerXml, which expands run-length entries and hands each cell to createObject, or to
 * createAutoTile for background art. makeGroups then scans the Tile grid filled during reading,
 * joins horizontal runs into platform groups, adds shadows and numbers them. For background chunks
 * read from XML, no grid is allocated, and unknown codes are queued in buildList and built a few
 * at a time in FixedUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;


/// <summary>
/// Holds the tile grid and level bounds of one chunk; create adds one instance to each level
/// GameObject it makes.
/// </summary>
public class LevelController : MonoBehaviour {  
  /// <summary>
  /// Leftmost counted column, with relativeYStart as its row; it starts at 10000 so the first
  /// counted cell replaces it, and create shifts the level so this cell lands at (xP, yP).
  /// </summary>
  public int relativeXStart = 10000;
  /// <summary>
  /// Rightmost counted column, with relativeYEnd as its row; both start at 0 and change only on a
  /// strictly larger x.
  /// </summary>
  public int relativeXEnd;
  public int relativeYStart;
  public int relativeYEnd;
  /// <summary>
  /// Lowest counted row over all layers; 10000 is a start value that any real row beats.
  /// </summary>
  public int relativeLowest = 10000;
  /// <summary>
  /// For XML levels this is the file's w plus one, because rows wrap after WIDTH - 1 cells; the
  /// spare column keeps the x + 1 partner cell of a piece in the last column inside grid.
  /// </summary>
  public int WIDTH;
  public int HEIGHT;
  /// <summary>
  /// Tiles whose MovingPlatform is told to fall on the next FixedUpdate; the list is emptied right
  /// after.
  /// </summary>
  public List<Tile> movingPlatformsToFall = new List<Tile>();
  /// <summary>
  /// Indexed [column, row], with row 0 at the bottom because readLayerXml starts at HEIGHT - 1;
  /// read by makeGroups and by the path, conn, steam and camera_centered cases.
  /// </summary>
  public Tile[,] grid;
  /// <summary>
  /// Static, so it applies to every LevelController created while it is set: it skips grid
  /// allocation and grouping, and it sends unknown codes to buildList instead of building them at
  /// once.
  /// </summary>
  public static bool isBackgroundChunk = false;
  /// <summary>
  /// Set once createObject places the character; after that readLayerXml no longer moves the start
  /// and end bounds.
  /// </summary>
  private bool characterInLevelXml;
  /// <summary>
  /// Counts every coin code read, including coins that are not instantiated.
  /// </summary>
  private int totalCoins;
  private GameObject bottomShadow;
  /// <summary>
  /// Deferred background tiles, consumed in order by proceedBuild starting at currentBuildIndex.
  /// </summary>
  public List<BuildObject> buildList = new List<BuildObject>();
  int currentBuildIndex;
  bool incrementalBuilding = false;

  /// <summary>
  /// Arguments of one createAutoTile call, kept for later.
  /// </summary>
  public struct BuildObject {
    public string tileType;
    public int x;
    public int y;
    public int rotation;
    public bool flipped;
  }


  void Awake () {
  }
  
  /// <summary>
  /// Reading or generation runs first because the bounds it sets decide the placement, and grouping
  /// runs last. Example: relativeXStart 3 and relativeYStart 5 put the level origin at (xP - 48, yP
  /// - 80).
  /// </summary>
  public static GameObject create(bool fromXml, float xP = 0, float yP = 0, string name = "") {
    GameObject level = new GameObject("level");
    LevelController c = level.AddComponent<LevelController>();
    
    if (fromXml) {
      c.readLevelXml(name);
    }
    else {
      // Procedural chunks have a fixed size of 150 by 18 cells and always get a grid.
      c.WIDTH = 150;
      c.HEIGHT = 18;
      c.grid = new Tile[c.WIDTH, c.HEIGHT];
      
      ProceduralLevelGenerator.generate(c);
    }
    
    level.transform.position = new Vector3(xP - c.relativeXStart * 16,
                                           yP - c.relativeYStart * 16,
                                           0f);
                                           
    // Background chunks have no platforms to group, and those read from XML have no grid.
    if (!isBackgroundChunk) {
      c.makeGroups();
    }
    
    return level;
  }
  
  
  void FixedUpdate () {
    if (incrementalBuilding) {
      proceedBuild ();
    }
    if (movingPlatformsToFall.Count > 0) {
      for (int i = 0; i < movingPlatformsToFall.Count; i ++) {
        // Falls are applied in the physics step and the list is then cleared, so each queued tile
        // is handled once.
        movingPlatformsToFall[i].go.GetComponent<MovingPlatform>().fall(true);
      }
      
      movingPlatformsToFall.Clear();
    }
  }
  
  
  /// <summary>
  /// Builds the next batch of buildList entries: five per call, or up to 10000 when GameController
  /// has no backgrounds yet. Batches start at a multiple of the batch size and step by one, so i
  /// meets buildList.Count exactly, and that ends incremental building. Example with 12 entries:
  /// the calls build 0–4, then 5–9, then 10–11, and then stop.
  /// </summary>
  void proceedBuild () {
    int buildAtEach = 5;
    if (GameController.instance.backgrounds.Count == 0) {
      buildAtEach = 10000;
    }
    
    for (int i = currentBuildIndex; i < currentBuildIndex + buildAtEach; i ++) {
      if (i == buildList.Count) {
        incrementalBuilding = false;
        break;
      }
      
      createAutoTile(buildList[i].tileType,
                     buildList[i].x,
                     buildList[i].y,
                     buildList[i].rotation,
                     buildList[i].flipped);
    }
    
    // Advances by a full batch even after a short final batch; no further call follows, because
    // incrementalBuilding is already false.
    currentBuildIndex += buildAtEach;
  }
  
  
  /// <summary>
  /// Queues one createAutoTile call for proceedBuild instead of building it now.
  /// </summary>
  public void storeObject (string tileType, int x, int y, int rotation = 0, bool flipped = false) {
    BuildObject bo = new BuildObject();
    bo.tileType = tileType;
    bo.x = x;
    bo.y = y;
    bo.rotation = rotation;
    bo.flipped = flipped;
    buildList.Add(bo);
  }

  
  /// <summary>
  /// In an editor build the name is ignored and levels\test.xml is read from the parent of
  /// Application.dataPath; otherwise the TextAsset levels/name is loaded from Resources. Only the
  /// first level element is used, and its children are handled in document order, so path and conn
  /// elements act on tiles built by the layers before them.
  /// </summary>
  void readLevelXml (string name) {
    XmlDocument xmlDoc = new XmlDocument();
    
    if (GlobalSettings.instance.isEditorBuild()) {
      string filePath = Application.dataPath + "/../"; // WeekendProject directory
      
      filePath += "levels\\test.xml";
      xmlDoc.LoadXml(File.ReadAllText(filePath));
    }
    else {
      TextAsset levelFile = (TextAsset)Resources.Load("levels/" + name, typeof(TextAsset));
      xmlDoc.LoadXml(levelFile.text);
    }
    
    XmlNodeList levelNode = xmlDoc.GetElementsByTagName("level");
    XmlNode currentLevel = null;

    if (levelNode.Count > 0) {
      currentLevel = levelNode.Item(0);
    }

    if (currentLevel != null) {
      // Example: w 120 and h 18 give WIDTH 121 and HEIGHT 18, with rows of 120 cells.
      WIDTH = XmlConvert.ToInt32(currentLevel.Attributes.GetNamedItem("w").Value) + 1;
      HEIGHT = XmlConvert.ToInt32(currentLevel.Attributes.GetNamedItem("h").Value);
      if (!isBackgroundChunk) {
        grid = new Tile[WIDTH, HEIGHT];
      }
      
      foreach (XmlNode current in currentLevel.ChildNodes) {
        // The b, t, a and f layers share one parser, and each layer starts again at the top-left
        // cell.
        if (current.Name == "b") {
          readLayerXml(current.InnerText);
        }

        if (current.Name == "t") {
          readLayerXml(current.InnerText);
        }

        if (current.Name == "a") {
          readLayerXml(current.InnerText);
        }

        if (current.Name == "f") {
          readLayerXml(current.InnerText);
        }
        
        // XML rows count from the top, so y becomes HEIGHT - y - 1; points are attached only when
        // a tile exists in that cell.
        if (current.Name == "path") {
                  
          int uX = XmlConvert.ToInt32(current.Attributes.GetNamedItem("x").Value);
          int uY = HEIGHT - XmlConvert.ToInt32(current.Attributes.GetNamedItem("y").Value) - 1;
          string pointsStr = current.Attributes.GetNamedItem("pts").Value;
          
          Tile tile = grid[uX, uY];        
          if (tile != null) {
            processPathPoints(pointsStr, tile.go.GetComponent<EntityOnPath>());
          }
        }
        
        // Links a source cell (sx, sy) with a marker row my. Depending on the exact tile type, the
        // row difference sets a falling distance in pixels, a generator offset or a conveyor speed
        // multiplier. Example: sy 4 and my 9 give an offset of 5 and a maxFallingDist of 80.
        if (current.Name == "conn") {
          int sX = XmlConvert.ToInt32(current.Attributes.GetNamedItem("sx").Value);
          int sY = XmlConvert.ToInt32(current.Attributes.GetNamedItem("sy").Value);
          int mY = XmlConvert.ToInt32(current.Attributes.GetNamedItem("my").Value);
          
          Tile tile = grid[sX, HEIGHT - 1 - sY];
          float offset = mY - sY;
          
          if (tile.type == Tile.TYPE.FALLING) {
            tile.go.GetComponent<FallingPlatform>().maxFallingDist = offset * 16;
          }
          if (tile.type == Tile.TYPE.PLATFORM_ELEMENT) {
            tile.go.GetComponent<PlatformElement>().createGenerator(offset);
          }
          if (tile.type == Tile.TYPE.CONVEYOR) {
            tile.go.GetComponent<ConveyorPlatform>().speedMultiplier = offset;
          }
        }
      }
      
      // Starts deferred building and builds the first batch at once; FixedUpdate builds the rest.
      if (isBackgroundChunk) {
        incrementalBuilding = true;
        proceedBuild ();      
      } 
    }
  }
  
  
  /// <summary>
  /// Parses points written as [x,y] joined by '&gt;', skipping brackets and arrows: ',' ends x, and
  /// ']' ends y and adds the point with y flipped. Example: "[3,2]&gt;[7,2]" with HEIGHT 18 adds
  /// (3,15) and then (7,15).
  /// </summary>
  void processPathPoints (string str, EntityOnPath obj) {
    
    string curVal = string.Empty;
    int x = 0;
    int y = 0;
    for (int i = 0; i < str.Length; i ++) {
      if (str[i] == ']') {
        y = int.Parse(curVal);
        obj.addPathPoint(new Vector2(x, HEIGHT - y - 1));
        curVal = string.Empty;
      }
      else if (str[i] == ',') {
        x = int.Parse(curVal);
        curVal = string.Empty;
      }
      else if (str[i] != '>' && str[i] != '[') {
        curVal += str[i];
      }
    }
  }
  
  
  /// <summary>
  /// Builds the object for one tile code at cell (x, y), placing it at (x*16, y*16) in the level,
  /// with z used for layering. Returns true for handled codes, including codes that build nothing,
  /// and false for unknown codes, which readLayerXml then treats as background art.
  /// </summary>
  public bool createObject (string tileType, int x, int y, int rotation = 0, bool flipped = false) {
    
    // Only the first character is instantiated; later character codes are accepted and ignored.
    if (tileType == "character" && GameController.instance.character == null) {
      GameObject character = Instantiate(GameController.instance.character_new_pref);
      character.transform.parent = gameObject.transform;
      character.transform.localPosition = new Vector3(x * 16, y*16, -1);
      GameController.instance.character = character.GetComponent<Character>();
      characterInLevelXml = true;
    }
    else if (tileType == "character") {
    }
    else if (tileType == "metal_tile_left" ||
             tileType == "metal_tile_middle" ||
             tileType == "metal_tile_right") {
      // metal tile can be made of one or two tiles, detect them later
      Tile.TYPE type = Tile.TYPE.NORMAL;
        
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 0);
        
      Tile tile = new Tile();
      tile.init(this, x, y, type);
      tile.go = tileGO;
      
      tileGO.GetComponent<Platform>().init(this, tile);
      
      // Second cell of the two-cell piece, with the same type and no go of its own.
      tile = new Tile();
      tile.init(this, x + 1, y, type);
    }
    else if (tileType == "rock_tile_left" ||
             tileType == "rock_tile_middle1" ||
             tileType == "rock_tile_middle2" ||
             tileType == "rock_tile_right") {

      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 0);
        
      Tile tile = new Tile();
      // Rock pieces are CRUMBLE cells, which createShadow gives a shadow height of 5.
      tile.init(this, x, y, Tile.TYPE.CRUMBLE);
      tile.go = tileGO;
      
      tileGO.GetComponent<Platform>().init(this, tile);
      
      tile = new Tile();
      tile.init(this, x + 1, y, Tile.TYPE.CRUMBLE);
    }
    else if (tileType.StartsWith("moving_platform")) {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 0);
      
      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.MOVING);
      tile.go = tileGO;
      
      tileGO.GetComponent<Platform>().init(this, tile);  
    }
    else if (tileType.StartsWith("orange_moving_platform")) {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 0);
      
      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.MOVING);
      tile.go = tileGO;
      
      tileGO.GetComponent<Platform>().init(this, tile);
      // Unlike other moving platforms, the orange ones start still.
      tileGO.GetComponent<MovingPlatform>().startedMoving = false;
    }
    else if (tileType.StartsWith("rail_break")) {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 10);
      
      // Outside endless mode a RAIL_BREAK Tile is made with no go; in endless mode only the sprite
      // exists.
      if (!GlobalSettings.instance.endlessMode) {
        Tile tile = new Tile();
        tile.init(this, x, y, Tile.TYPE.RAIL_BREAK);
      }
    }
    else if (tileType == "flying_enemy") {
      GameObject go = Instantiate(GameController.instance.flying_enemy_pref);
      go.transform.parent = gameObject.transform;
      go.transform.localPosition = new Vector3(x * 16, y * 16, 0);
      
      Tile tile = new Tile();
      // UNDEFINED keeps this cell out of groups and out of the bounds counted by readLayerXml.
      tile.init(this, x, y, Tile.TYPE.UNDEFINED);
      tile.go = go;
      
      go.GetComponent<Platform>().init(this, tile);
    }
    else if (tileType == "walker_basic") {
      GameObject go = Instantiate(GameController.instance.walker_pref);
      go.transform.parent = gameObject.transform;
      go.transform.localPosition = new Vector3(x * 16, y * 16, 0);
      go.GetComponent<PlatformElement>().type = PlatformElement.TYPE.WALKER_JUMP_ON;
      go.GetComponent<PlatformElement>().level = this;
      // Receives !flipped, so a mirrored code starts the walker in the other direction.
      go.GetComponent<PlatformElement>().setStartDirection(!flipped);

      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.PLATFORM_ELEMENT);
      tile.go = go;
    }
    else if (tileType == "walker_dog") {
      GameObject go = Instantiate(GameController.instance.getTilePrefab(tileType));
      go.transform.parent = gameObject.transform;
      go.transform.localPosition = new Vector3(x * 16, y * 16, 0);
      go.GetComponent<PlatformElement>().type = PlatformElement.TYPE.WALKER_DEADLY;
      go.GetComponent<PlatformElement>().level = this;
      go.GetComponent<PlatformElement>().setStartDirection(!flipped);
      
      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.PLATFORM_ELEMENT);
      tile.go = go;
    }
    else if (tileType.StartsWith("crate")) {
      GameObject go = Instantiate(GameController.instance.getTilePrefab(tileType));
      go.transform.parent = gameObject.transform;
      // A z of 0.1 keeps crates just behind objects at z 0.
      go.transform.localPosition = new Vector3(x * 16, y * 16, 0.1f);
      go.GetComponent<PlatformElement>().type = PlatformElement.TYPE.CRATE;
      go.GetComponent<PlatformElement>().level = this;
      
      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.PLATFORM_ELEMENT);
      tile.go = go;
    }
    else if (tileType.StartsWith("lifter")) {
      GameObject go = Instantiate(GameController.instance.getTilePrefab(tileType));
      go.transform.parent = gameObject.transform;
      go.transform.localPosition = new Vector3(x * 16, y * 16, 0);
      go.GetComponent<PlatformElement>().type = PlatformElement.TYPE.LIFTER;
      go.GetComponent<PlatformElement>().level = this;

      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.PLATFORM_ELEMENT);
      tile.go = go;
    }
    else if (tileType.StartsWith("pipe")) {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 0);
      
      Tile tile = new Tile();
      // Pipe cells carry both PIPE and NORMAL bits, so makeGroups can join them with NORMAL
      // neighbours, and createShadow gives them height 6.
      tile.init(this, x, y, Tile.TYPE.PIPE | Tile.TYPE.NORMAL);
      tile.go = tileGO;
      tileGO.GetComponent<Platform>().init(this, tile);

      tile = new Tile();
      tile.init(this, x + 1, y, Tile.TYPE.PIPE | Tile.TYPE.NORMAL);
    }
    else if (tileType == "falling_tile_left" ||
             tileType == "falling_tile_middle" ||
             tileType == "falling_tile_right") {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 0);
      
      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.FALLING);
      tile.go = tileGO;
      tileGO.GetComponent<Platform>().init(this, tile);

      tile = new Tile();
      tile.init(this, x + 1, y, Tile.TYPE.FALLING);
    }
    else if (tileType.StartsWith("steam_tile")) {
      // Every steam code uses one prefab; the suffix only sets the impact count, 0 for _1 and 1
      // for _2, and any other suffix leaves the prefab default.
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab("steam_tile"));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, -2);
      
      if (tileType == "steam_tile_1") {
        tileGO.GetComponent<SteamGenerator>().setImpactCount(0);
      }
      if (tileType == "steam_tile_2") {
        tileGO.GetComponent<SteamGenerator>().setImpactCount(1);
      }
      
      // Grid rows grow upward, so y - 1 is the cell below the steam source. If that cell has no
      // object, the pipe is taken to start one column to the left, whose object sits at x - 1.
      if (grid[x, y - 1].go != null) {
        grid[x, y - 1].go.GetComponent<PipePlatform>().steamGenerator = tileGO.GetComponent<SteamGenerator>();      
      }
      else {
        // other kind of steam tiles (not pipes)
        grid[x - 1, y - 1].go.GetComponent<PipePlatform>().steamGenerator = tileGO.GetComponent<SteamGenerator>();      
      }
    }
    else if (tileType.StartsWith("conveyor_belt")) {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 0);
      
      Tile tile = new Tile();
      tile.init(this, x, y, Tile.TYPE.CONVEYOR);
      tile.go = tileGO;
      tileGO.GetComponent<Platform>().init(this, tile);
      
      tile = new Tile();
      tile.init(this, x + 1, y, Tile.TYPE.CONVEYOR);
    }
    else if (tileType == "light") {
    }
    else if (tileType == "coin") {
      // In endless mode a coin appears with a chance of 1 in randomLimit, since int Random.Range
      // excludes its upper bound. platformNumber counts groups numbered so far, so the chance
      // grows: 5 gives 20/4 = 5, or 1 in 5, and 20 gives 5/4 = 1, raised to 2, or 1 in 2.
      int randomLimit = (25 - ProceduralLevelGenerator.platformNumber) / 4;
      if (randomLimit < 2) {
        randomLimit = 2;
      }
      
      int shouldCreateThisCoin = UnityEngine.Random.Range(0, randomLimit);
      if (!GlobalSettings.instance.endlessMode) {
        // Outside endless mode the stored state for this level cell decides instead, and only 0
        // creates the coin.
        shouldCreateThisCoin = GlobalSettings.instance.getCoinPresentInLevel(GlobalSettings.instance.levelSelected, x, y);
      }
            
      if (shouldCreateThisCoin == 0) {
        GameObject tileGO = Instantiate(GameController.instance.coin_pref);
        tileGO.transform.parent = gameObject.transform;
        tileGO.transform.localPosition = new Vector3(x * 16, y*16, -1);

        // relative position is required to determine if a coin was obtained from the last level
        tileGO.GetComponent<Coin>().xT = x;
        tileGO.GetComponent<Coin>().yT = y;
      }
      totalCoins ++;
    }
    else if (tileType == "life") {
      GameObject tileGO = Instantiate(GameController.instance.life_pref);
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, -1);
      
      // relative position is required to determine if a life was obtained from the last level
      tileGO.GetComponent<CollectibleLife>().xT = x;
      tileGO.GetComponent<CollectibleLife>().yT = y;
    }
    else if (tileType == "fan") {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 5);
      tileGO.GetComponent<SimpleAnim>().setup(tileType);
    }
    else if (tileType == "decal46" || tileType == "decal47") {
      // fan particle sources
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab("embedded_machine_1"));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 5);
      tileGO.GetComponent<SimpleAnim>().setup("embedded_machine_1");
    }
    else if (tileType.StartsWith("embedded_machine")) {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 5);
      tileGO.GetComponent<SimpleAnim>().setup(tileType);
    }
    else if (tileType == "background_ypos") {
      // Overrides the anchor row used by create; a later counted cell further left in readLayerXml
      // sets it again.
      relativeYStart = y;
    }
    else if (tileType == "camera_centered") {
      // Needs a Tile already in this cell from an earlier code.
      grid[x, y].cameraCentered = true;
    }
    else if (tileType == "end_platform") {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 5);
    }
    else if (tileType == "end_game_platform") {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 5);
    }
    else if (tileType == "city_skape") {
      GameObject tileGO = Instantiate(GameController.instance.getTilePrefab(tileType));
      tileGO.transform.parent = gameObject.transform;
      tileGO.transform.localPosition = new Vector3(x * 16, y*16, 11);
    }
    else if (tileType == "gap") {
      // Builds nothing, but readLayerXml still counts gap cells toward the bounds.
      return true;
    }
    else if (tileType == "camera_height") {
      // which y value is computed depending of the position of the character, 
      // since we can have 3 types of y-centering positions for the characters
      GameController.instance.cameraYCharacterOffset =
        GameController.instance.character.transform.localPosition.y -
        16 * 2 -
        y * 16;
    }
    else {
      // Unknown code: the caller falls back to background art.
      return false;
    }
    
    return true;
  }

  /// <summary>
  /// Decodes a layer of comma-separated entries of the form code[*...][+...][:count]. Cells fill
  /// left to right from the top row down, and a row wraps after WIDTH - 1 cells. '-' is an empty
  /// cell that still advances the cursor.
  /// </summary>
  void readLayerXml (string layerXml) {
    string[] delim = new string[1]{","};
    string[] tileXml = layerXml.Split(delim, StringSplitOptions.None); 
    int x = 0;
    int y = HEIGHT - 1;
    
    for (int i = 0; i < tileXml.Length; i ++) {
      
      string[] delim2 = new string[1]{":"};
      string[] entryXml = tileXml[i].Split(delim2, StringSplitOptions.None);
      int number = 0;
      
      if (entryXml.Length > 1) {
        number = int.Parse(entryXml[1]);
      }
      else {
        number = 1;
      }
      
      string type = entryXml[0];
      int rotation = 0;
      bool flippedX = false;
      
      // Plus signs are stripped before stars, so the flip mark has to come last: in "wall*+" both
      // marks apply, but in "wall+*" the '+' stays part of the code.
      while (type[type.Length - 1] == '+') {
        type = type.Substring (0, type.Length - 1);
        flippedX = true;
      }
      
      while (type[type.Length - 1] == '*') {
        type = type.Substring(0, type.Length - 1);
        rotation += 90;
      }
      
      // Maps the star count to the angles used elsewhere: one star gives -90, two give 180 and
      // three give 90. Example: "wall***+:2" gives two cells of code wall, rotated 90 and
      // mirrored.
      if (rotation == 90) {
        rotation = -90;
      }
      else if (rotation == 270) {
        rotation = 90;
      }
      
      for (int t = 0; t < number; t ++) {
        if (type != "-") {
          
          // Handled codes are done here; unknown codes are queued in background chunks and built
          // as background art otherwise.
          if (createObject(type, x, y, rotation, flippedX)) {
            // actual creation
          }
          else if (isBackgroundChunk) {
            storeObject(type, x, y, rotation, flippedX);
          }
          else {
            createAutoTile(type, x, y, rotation, flippedX);
          }
          
          // A cell counts toward the bounds when it is in a background chunk, holds a Platform
          // object with a set type, or is a gap; short-circuiting keeps background chunks from
          // touching the null grid.
          if (isBackgroundChunk ||
              (grid[x, y] != null &&
               grid[x, y].go != null &&
               grid[x, y].go.GetComponent<Platform>() != null &&
               grid[x, y].type != Tile.TYPE.UNDEFINED) ||
              type == "gap") {
            
            
            if (!characterInLevelXml) {
              // Strict comparisons keep the first cell scanned on a tie, which is the topmost such
              // cell of the earliest layer.
              if (x < relativeXStart) {
                relativeXStart = x;
                relativeYStart = y;              
              }
              if (x > relativeXEnd) {
                relativeXEnd = x;
                relativeYEnd = y;
              }
            }
            if (y < relativeLowest) {
              relativeLowest = y;
            }
          }
        }
        x ++;
        // After WIDTH - 1 cells the cursor wraps to column 0 of the row below.
        if (x >= WIDTH - 1) {
          x = 0;
          y --;
        }
      }
    }
  }

  /// <summary>
  /// Moves obj by whole tiles so that a rotated or mirrored sprite still covers its cell.
  /// </summary>
  public void translate (GameObject obj, int rotation, bool flipped) {
    Vector2 vRot = tileOffsetForRotationAndFlip(rotation, flipped);

    obj.transform.localPosition += new Vector3(vRot.x * 16, vRot.y * 16, 0);
  }
  
  /// <summary>
  /// Returns the tile shift for the rotations 0, 90, -90 and 180 produced by readLayerXml; rotation
  /// sets a base and a flip adds to it. Examples: 180 with a flip gives (1,-1) + (-1,0) = (0,-1),
  /// and 90 with a flip gives (0,0).
  /// </summary>
  public static Vector2 tileOffsetForRotationAndFlip (int rotation, bool flipped) {
    float xOffset = 0;
    float yOffset = 0;
    if (rotation == 90) {
      xOffset = 0;
      yOffset = -1;
    }
    if (rotation == -90) {
      xOffset = 1;
      yOffset = 0;
    }
    if (rotation == 180) {
      xOffset = 1;
      yOffset = -1;
    }
    if (flipped) {
      if (rotation == 0) {
        xOffset += 1;
        yOffset += 0;
      }
      if (rotation == 90) {
        xOffset += 0;
        yOffset += 1;
      }
      if (rotation == 180) {
        xOffset += -1;
        yOffset += 0;
      }
      if (rotation == -90) {
        xOffset += 0;
        yOffset += -1;
      }
    }
    
    return new Vector2(xOffset, yOffset);
  }
  
  
  /// <summary>
  /// Creates a background sprite at z 10 for a code that createObject did not handle. crackN,
  /// decalN and decorationN pick sprite N from the matching 1-based array, and other codes keep the
  /// prefab's sprite. Rotation and mirroring come after placement, because translate adds to the
  /// final local position.
  /// </summary>
  public GameObject createAutoTile (string name, int xT, int yT, int rotation, bool flippedX) {
    GameObject back = Instantiate(GameController.instance.tile_background_pref);
    back.transform.parent = gameObject.transform;
    Vector3 relPos = new Vector3(xT * 16,yT*16, 10);
    back.transform.position = relPos;
    // localPosition is set last, so it decides the placement relative to the level.
    back.transform.localPosition = relPos;
    
    SpriteRenderer sRend = back.GetComponent<SpriteRenderer>();
    // cracks
    if (name.StartsWith("crack")) {
      int spriteNumber = int.Parse(name.Remove(0, 5));
      sRend.sprite = GameController.instance.backgroundCrackSprites[spriteNumber - 1];
    }
    // decals
    else if (name.StartsWith("decal")) {
      // Remove strips the prefix length, 5 for decal and 10 for decoration, so decal12 reads 12
      // and uses index 11.
      int spriteNumber = int.Parse(name.Remove(0, 5));
      sRend.sprite = GameController.instance.backgroundDecalSprites[spriteNumber - 1];
    }
    // decoration
    else if (name.StartsWith("decoration")) {
      int spriteNumber = int.Parse(name.Remove(0, 10));
      sRend.sprite = GameController.instance.backgroundDecoSprites[spriteNumber - 1];
    }
        
    back.transform.Rotate(new Vector3(0, 0, rotation));
    if (flippedX) {
      Vector3 scale = back.transform.localScale;
      scale.x *= -1;
      back.transform.localScale = scale;
    }
    translate(back, rotation, flippedX);
    
    return back;
  }
  
  
  /// <summary>
  /// Scans the grid from the bottom row up and left to right, and starts a group at each ungrouped
  /// cell with a go whose type is neither UNDEFINED nor PLATFORM_ELEMENT. The group extends right
  /// over non-null cells sharing any type bit with the start, and these cells need no go. Setting
  /// firstTileInGroup keeps later columns from starting a new group. Example: metal pieces at
  /// columns 4 and 6 fill columns 4 to 7 and form one group of width 4.
  /// </summary>
  void makeGroups () { 
    // Grouping preparation. Iterate normal platforms in level grid
    
    // The only tiles with collider width higher than 16 pixels are moving ones
    // and they are identified by their path. Overlap rule:
    // One tile can only have one path attached to. 
    // example:
    //   [T]
    //   [T][P]
    // same for this (participating tiles are actually created on background chunk batching)
    //   [B][B]
    //   [P][ ]
    // 
    // pseudocode:
    //   iterate all grid tiles
    //   if normal type tile found,
    //      iterate it and all normal neighbours to the right until found a falling tile or gap tile
    //      for each normal neighbour check if normal neighbour has referenced path. first check which has (stop found if so)
    //      then check also if that neighbour is a bunch of moving tiles and share path
    //      
    
    // filter lists
    List<Tile> firstTilesXOrder = new List<Tile>();

    for (int j = 0; j < HEIGHT; j ++) {
      for (int i = 0; i < WIDTH; i ++) {
        
        if (grid[i, j] != null && grid[i, j].firstTileInGroup == null && grid[i, j].go != null) {
          Tile.TYPE type = grid[i, j].type;
          
          if (type != Tile.TYPE.UNDEFINED && type != Tile.TYPE.PLATFORM_ELEMENT) {
            grid[i, j].firstTileInGroup = grid[i, j];
            firstTilesXOrder.Add(grid[i, j]);
            
            // to make sure that all the platforms in group have the same path
            EntityOnPath targetPath = null; 
            
            int width = 1;
            
            for (; i + width < WIDTH && grid[i + width, j] != null &&
                   ((grid[i + width, j].type & type) != 0); width ++) {
              grid[i + width, j].firstTileInGroup = grid[i, j].firstTileInGroup;
              // The last moving cell in the run with path points sets targetPath, and every cell
              // of the group is later given that path.
              if (((grid[i + width, j].type & Tile.TYPE.MOVING) != 0) &&
                  (grid[i + width, j].go.GetComponent<EntityOnPath>().pathPoints.Count > 0)) {
                targetPath = grid[i + width, j].go.GetComponent<EntityOnPath>();
              }
            }
            
            // The shadow is built once per group, hung on the start tile and sized by the group
            // width.
            createShadow(grid[i, j], width);
            
            // create railings
            if (type == Tile.TYPE.FALLING) {
              // Only a start cell whose type is exactly FALLING gets a railing spanning the group.
              grid[i, j].go.GetComponent<FallingPlatform>().addRailing (width);
            }
            
            for (int iShadow = 0; iShadow < width; iShadow ++) {
              grid[i + iShadow, j].groupWidth = width;
              if (targetPath != null) {
                grid[i + iShadow, j].go.GetComponent<MovingPlatform>().assignPath(targetPath);
              }
            }
          }
        }
      }
    }
    
    // Reorder tiles from left to right, they will be used for platform generation
    for (int i = 0; i < firstTilesXOrder.Count; i ++) {
      // Insertion sort by gridX: the part before i is already ordered, and tile i moves ahead of
      // the first tile with a larger x. Equal x keeps scan order, lower row first.
      for (int k = 0; k < i; k ++) {
        if (firstTilesXOrder[i].gridX < firstTilesXOrder[k].gridX) {
          Tile tempT = firstTilesXOrder[i];
          firstTilesXOrder.RemoveAt(i);
          firstTilesXOrder.Insert(k , tempT);
          break;
        }
      }
    }
    
    // Groups are added to the shared list left to right, after the groups of chunks built earlier.
    GameController.instance.tileGroups.AddRange(firstTilesXOrder);

    // set indexes of platforms which will be used to determine
    // if a coin was grabbed when retrying the level
    for (int i = 0; i < firstTilesXOrder.Count; i ++) {
      // platformNumber is a static counter shared by all chunks, so indexes continue across
      // levels. Example: if it is 12, three groups get 12, 13 and 14 and it ends at 15. The same
      // counter drives the coin chance in createObject.
      ProceduralLevelGenerator.platformNumber ++;
      firstTilesXOrder[i].indexTileGroup = ProceduralLevelGenerator.platformNumber - 1;
      
      if (GlobalSettings.instance.endlessMode) {
        ProceduralLevelGenerator.createNumberPlate(this, firstTilesXOrder[i].gridX, firstTilesXOrder[i].gridY, firstTilesXOrder[i].indexTileGroup);
      }
    }
  }
  
  
  /// <summary>
  /// Builds a drop shadow below a group of width tiles under the start tile's shadow container. It
  /// uses edge pieces down the left column (mirrored) and the right column, corner pieces in the
  /// last row plus one row below it, a filler over the inner columns and a bottom strip. The height
  /// in tiles depends on type bits, and later checks win, so a PIPE|NORMAL tile gets 6.
  /// </summary>
  void createShadow (Tile tile, int width) {
    tile.go.GetComponent<Platform>().addShadowContainer();
    
    int height = 9;
    if ((tile.type & Tile.TYPE.CRUMBLE) != 0) {
      height = 5;
    }
    if ((tile.type & Tile.TYPE.FALLING) != 0) {
      height = 7;
    }
    if ((tile.type & Tile.TYPE.MOVING) != 0) {
      height = 1;
    }
    if ((tile.type & Tile.TYPE.PIPE) != 0) {
      height = 6;
    }
    if ((tile.type & Tile.TYPE.JUMP_PAD) != 0) {
      height = 6;
    }
    
    for (int j = 0; j < height; j ++) {
      if (j < height-1) {
        // middle
        GameObject shadow = Instantiate(GameController.instance.shadows_pref[2]);
        shadow.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
        // Positions are in pixels from the start tile: column centres are at 8 and (width-1)*16+8,
        // and row j is centred at -j*16-8.
        shadow.transform.localPosition = new Vector3(8, -j * 16 - 8, 2);
        Vector3 scale = shadow.transform.localScale;
        scale.x *= -1; // flip horizontally
        shadow.transform.localScale = scale;
        
        shadow = Instantiate(GameController.instance.shadows_pref[2]);
        shadow.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
        shadow.transform.localPosition = new Vector3((width-1) * 16 + 8, -j * 16 - 8, 2);
      }
      else {
        // bottom corner
        GameObject shadow = Instantiate(GameController.instance.shadows_pref[0]);
        shadow.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
        shadow.transform.localPosition = new Vector3(8, -j * 16 - 8, 2);
        Vector3 scale = shadow.transform.localScale;
        scale.x *= -1; // flip horizontally
        shadow.transform.localScale = scale;
        
        shadow = Instantiate(GameController.instance.shadows_pref[1]);
        shadow.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
        // This extra corner piece sits one row below the last edge row, at -j*16-24.
        shadow.transform.localPosition = new Vector3(8, -j * 16 - 16*2+8, 2);
        scale = shadow.transform.localScale;
        scale.x *= -1; // flip horizontally
        shadow.transform.localScale = scale;
        
        shadow = Instantiate(GameController.instance.shadows_pref[1]);
        shadow.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
        shadow.transform.localPosition = new Vector3((width-1) * 16 + 8, -j * 16 - 16*2+8, 2);
        
        shadow = Instantiate(GameController.instance.shadows_pref[0]);
        shadow.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
        shadow.transform.localPosition = new Vector3((width-1) * 16 + 8, -j * 16 - 8, 2);
      }
    }
    
    // fill in middle gap
    GameObject filler = Instantiate(GameController.instance.shadows_pref[4]);
    filler.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
    // The filler is centred on the whole shadow and scaled by width - 2 columns and height rows.
    // Example for width 4 and height 9: centre (32,-72) and scale 2 by 9.
    filler.transform.localPosition = new Vector3(width * 16/2, -height*16/2, 2);
    Vector3 s = filler.transform.localScale;
    s.x *= (width-2);
    s.y *= height;
    filler.transform.localScale = s;

    GameObject bottom = Instantiate(GameController.instance.shadows_pref[3]);
    bottom.transform.parent = tile.go.GetComponent<Platform>().shadowContainer.transform;
    // The bottom strip lies just under the last row, at -height*16-8, which is -152 for height 9,
    // and spans the inner columns.
    bottom.transform.localPosition = new Vector3(width * 16/2, -height*16 - 8, 2);
    s = bottom.transform.localScale;
    s.x *= (width - 2);
    bottom.transform.localScale = s;
  }
}
