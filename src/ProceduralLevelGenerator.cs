using UnityEngine;

/// <summary>
/// Fills the empty grid of an endless-mode level with platform groups and gaps that a bounce
/// clears, harder as the run's platform count grows, and sets the bounds readLayerXml sets for a
/// level file.
/// </summary>
public class ProceduralLevelGenerator 
{
	// The run starts on this grid row and may climb MAX_DRIFT rows above it, never below it, so
	// the camera floor set by the first level holds and elements and flying enemies above the
	// highest platform still fit in the 18 rows.
	private const int BASE_ROW = 2;
	private const int MAX_DRIFT = 8;
	private const int FLYING_ENEMY_HEIGHT = 6;
	private const int MOVING_TRAVEL = 3;
	
	public static int platformNumber;
	public static int platformYOffsetFromStart;
	
	// Each kind joins the draw from its group number on.
	private static string[] kinds = {"metal_tile", "rock_tile", "moving_platform", "falling_tile", "conveyor_belt", "orange_moving_platform", "pipe"};
	private static int[] kindsFrom = {0, 4, 8, 10, 12, 14, 18};
	private static string[] elements = {"crate_small_oil", "walker_basic", "lifter", "walker_dog"};
	private static int[] elementsFrom = {5, 6, 9, 16};
	private const int FLYING_ENEMY_FROM = 20;
	
	
	public static void generate(LevelController level)
	{
		int y = BASE_ROW + platformYOffsetFromStart;
		level.relativeXStart = 0;
		level.relativeYStart = y;
		level.relativeLowest = y;
		
		// The character is placed three cells into the first group, so it is a wide plain one.
		createRun(level, "metal_tile", 0, y, 3);
		int x = 6;
		
		int groups = Random.Range(5, 8);
		string previous = "metal_tile";
		for (int g = 1; g <= groups; g ++)
		{
			int difficulty = platformNumber + g;
			// The last group is plain, as the next level joins it on the same row.
			string kind = "metal_tile";
			if (g < groups)
			{
				kind = pickKind(difficulty);
			}
			
			// Steps up are at most two rows. A moving group never sits higher, since it may have
			// moved away when the character jumps, and nor does a group after a falling one, which
			// may have sunk by then.
			int rise = 0;
			if (difficulty >= 3)
			{
				rise = Random.Range(-2, 3);
			}
			if (y + rise < BASE_ROW || y + rise > BASE_ROW + MAX_DRIFT)
			{
				rise = -rise;
			}
			if ((kind.EndsWith("moving_platform") || previous == "falling_tile") && rise > 0)
			{
				rise = 0;
			}
			
			// Three-cell gaps grow likelier with difficulty, but never before a step up.
			int gap = 2;
			if (rise <= 0 && Random.Range(0, 30) < difficulty)
			{
				gap = 3;
			}
			
			x += gap;
			y += rise;
			if (y < level.relativeLowest)
			{
				level.relativeLowest = y;
			}
			
			// Groups narrow from four pieces to three.
			int pieces = 3;
			if (g < groups && difficulty >= 3)
			{
				int most = 4;
				if (difficulty >= 15) most = 3;
				pieces = Random.Range(2, most + 1);
			}
			
			// Enemies grow likelier with difficulty. A walker is taller than a bounce from below, so
			// they wait on plain groups that are no step up, three pieces wide to land beside them.
			bool enemy = kind == "metal_tile" && g < groups && rise <= 0 && difficulty >= elementsFrom[0] && Random.Range(0, 40) < difficulty;
			if (enemy)
			{
				pieces = 3;
			}
			
			int width = createGroup(level, kind, x, y, pieces);
			if (enemy)
			{
				addEnemy(level, x, y, width, difficulty);
			}
			
			level.createObject("coin", x + Random.Range(0, width), y + 3);
			
			x += width;
			if (kind.EndsWith("moving_platform"))
			{
				x += MOVING_TRAVEL;
			}
			previous = kind;
		}
		
		// The last group is plain: its last piece starts two cells before its end.
		level.relativeXEnd = x - 2;
		level.relativeYEnd = y;
		platformYOffsetFromStart = y - BASE_ROW;
	}
	
	
	public static void createNumberPlate(LevelController level, int x, int y, int index)
	{
		GameObject tileGO = level.grid[x, y].go;
		GameObject plate = Object.Instantiate(GameController.instance.platformNumber_pref);
		plate.transform.parent = tileGO.transform;
		plate.transform.localPosition = new Vector3(8, 24, -1);
		plate.GetComponent<TextComponent>().setStringValue(index.ToString());
		tileGO.GetComponent<Platform>().numberPlate = plate;
	}
	
	
	private static string pickKind(int difficulty)
	{
		int unlocked = 0;
		while (unlocked < kinds.Length && kindsFrom[unlocked] <= difficulty)
		{
			unlocked ++;
		}
		// Plain metal is drawn twice as often as each other kind.
		int k = Random.Range(0, unlocked + 1);
		if (k == unlocked) k = 0;
		return kinds[k];
	}
	
	
	/// <summary>
	/// Places one group of the given kind from cell x and returns its width in cells. Pieces are
	/// two cells wide, except moving platforms, which are one cell each.
	/// </summary>
	private static int createGroup(LevelController level, string kind, int x, int y, int pieces)
	{
		if (kind.EndsWith("moving_platform"))
		{
			int cells = pieces + 1;
			createRun(level, kind, x, y, cells);
			// makeGroups gives the whole group the path of a cell after its first.
			EntityOnPath path = level.grid[x + 1, y].go.GetComponent<EntityOnPath>();
			path.addPathPoint(new Vector2(x + 1, y));
			path.addPathPoint(new Vector2(x + 1 + MOVING_TRAVEL, y));
			return cells;
		}
		
		if (kind == "pipe")
		{
			// A pipe that starts a metal group; landing on it switches the steam above it. A
			// continue puts the character two cells into the group, clear of the steam.
			level.createObject("pipe", x, y);
			level.createObject("metal_tile_middle", x + 2, y);
			level.createObject("metal_tile_right", x + 4, y);
			level.createObject("steam_tile_1", x, y + 1);
			return 6;
		}
		
		createRun(level, kind, x, y, pieces);
		if (kind == "falling_tile")
		{
			// As a level file's connection sets it: the group falls after sinking two or three rows.
			level.grid[x, y].go.GetComponent<FallingPlatform>().maxFallingDist = Random.Range(2, 4) * 16;
		}
		if (kind == "conveyor_belt")
		{
			level.grid[x, y].go.GetComponent<ConveyorPlatform>().speedMultiplier = Random.Range(1, 3);
		}
		return pieces * 2;
	}
	
	
	/// <summary>
	/// Places a run of left, middle and right pieces, or of belt pieces.
	/// </summary>
	private static void createRun(LevelController level, string kind, int x, int y, int pieces)
	{
		int step = 2;
		if (kind.EndsWith("moving_platform")) step = 1;
		
		for (int i = 0; i < pieces; i ++)
		{
			string name = kind;
			if (kind != "conveyor_belt")
			{
				if (i == 0) name += "_left";
				else if (i == pieces - 1) name += "_right";
				else if (kind == "rock_tile") name += "_middle" + (i % 2 + 1);
				else name += "_middle";
			}
			level.createObject(name, x + i * step, y);
		}
	}
	
	
	/// <summary>
	/// Puts an element unlocked by the group number in the cell above the group, or from
	/// FLYING_ENEMY_FROM on sometimes a flying enemy patrolling high above it.
	/// </summary>
	private static void addEnemy(LevelController level, int x, int y, int width, int difficulty)
	{
		if (difficulty >= FLYING_ENEMY_FROM && Random.Range(0, 3) == 0)
		{
			level.createObject("flying_enemy", x, y + FLYING_ENEMY_HEIGHT);
			EntityOnPath path = level.grid[x, y + FLYING_ENEMY_HEIGHT].go.GetComponent<EntityOnPath>();
			path.addPathPoint(new Vector2(x, y + FLYING_ENEMY_HEIGHT));
			path.addPathPoint(new Vector2(x + width - 1, y + FLYING_ENEMY_HEIGHT));
			return;
		}
		
		int unlocked = 0;
		while (unlocked < elements.Length && elementsFrom[unlocked] <= difficulty)
		{
			unlocked ++;
		}
		level.createObject(elements[Random.Range(0, unlocked)], x + Random.Range(1, width - 1), y + 1, 0, Random.Range(0, 2) == 0);
	}
}
