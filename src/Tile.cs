/*
 * Describes one cell of a level grid and registers itself in the LevelController's grid. Tiles in
 * the same row whose type is exactly equal form a group. spreadEffect and getTilesInGroup walk
 * that run outward, first to the right and then to the left, stopping at a gap or a different
 * type.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tile {

  /// <summary>
  /// Bit flags, so one tile can carry several kinds at once; EMPTY is the same value as UNDEFINED.
  /// </summary>
  public enum TYPE {
    UNDEFINED = 0,
    NORMAL = (1 << 0),
    FLOOR = (1 << 1),
    CRUMBLE = (1 << 2),
    FALLING = (1 << 3),
    MOVING = (1 << 4),
    FINISH = (1 << 5),
    RAIL_BREAK = (1 << 6),
    PIPE = (1 << 7),
    JUMP_PAD = (1 << 8),
    CONVEYOR = (1 << 9),
    PLATFORM_ELEMENT = (1 << 10),
    END_GAME = (1 << 11),
    EMPTY = UNDEFINED
  };

  public int gridX;
  public int gridY;
  public TYPE type;
  public GameObject go;
  public Tile firstTileInGroup;
  public int indexTileGroup;
  public int groupWidth;

  public bool cameraCentered = false;

  private LevelController level;


  public void init(LevelController l, int xT, int yT, TYPE t) {
    level = l;
    type = t;
    if (level.grid[xT, yT] != null) {
      // A tile placed over an existing one adds that tile's flags to its own type and then
      // replaces it in the grid.
      type |= level.grid[xT, yT].type;
    }
    gridX = xT;
    gridY = yT;

    level.grid[xT, yT] = this;
  }

  public void spreadEffect() {
    int i = 1;
    while (getTile(level, gridX + i, gridY) != null && getTile(level, gridX + i, gridY).type == type) {
      // Tiles without a GameObject still continue the run but receive no jumpOn call.
      if (getTile(level, gridX + i, gridY).go != null) {
        getTile(level, gridX + i, gridY).go.GetComponent<Platform>().jumpOn(false);
      }
      i++;
    }

    i = -1;
    while (getTile(level, gridX + i, gridY) != null && getTile(level, gridX + i, gridY).type == type) {
      if (getTile(level, gridX + i, gridY).go != null) {
        getTile(level, gridX + i, gridY).go.GetComponent<Platform>().jumpOn(false);
      }
      i--;
    }
  }

  public static Tile getTile(LevelController level, int xT, int yT) {
    // Only x is bounds-checked; y must already lie inside the grid.
    if (xT < 0 || xT >= level.WIDTH) return null;
    return level.grid[xT, yT];
  }

  /// <summary>
  /// The list starts with this tile, then its right neighbours, then its left neighbours nearest
  /// first; for a run at x 3..6 called on x 5 it is 5, 6, 4, 3.
  /// </summary>
  public List<Tile> getTilesInGroup() {
    List<Tile> l = new List<Tile>();
    l.Add(this);
    int i = 1;
    while (getTile(level, gridX + i, gridY) != null && getTile(level, gridX + i, gridY).type == type) {
      l.Add(getTile(level, gridX + i, gridY));

      i++;
    }

    i = -1;
    while (getTile(level, gridX + i, gridY) != null && getTile(level, gridX + i, gridY).type == type) {
      l.Add(getTile(level, gridX + i, gridY));

      i--;
    }
    return l;
  }


  public LevelController getLevel() {
    return level;
  }
}
