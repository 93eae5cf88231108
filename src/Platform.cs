using UnityEngine;

public class Platform : MonoBehaviour 
{
	protected Tile tile;
	protected LevelController level;
	protected SpriteRenderer sr;
	
	public GameObject shadowContainer;
	public GameObject numberPlate;
	public Walker walkerOnIt;
	public FlyingEnemy flyingEnemyOnIt;
	public bool hasBeenJumpedOn;
	
	
	public void init(LevelController l, Tile t)
	{
		level = l;
		tile = t;
	}
	
	
	public Tile getTile()
	{
		return tile;
	}
	
	
	public virtual void Start()
	{
		sr = GetComponent<SpriteRenderer>();
	}
	
	
	public virtual void jumpOn(bool spread = true)
	{
		hasBeenJumpedOn = true;
		if (spread) tile.spreadEffect();
		
		// EndPlatform marks the floor below it; the game-end floor leads to the ending.
		if (tile.type == Tile.TYPE.END_GAME) GameController.instance.hasReachedGameEndingPlatform = true;
		if (tile.type == Tile.TYPE.FINISH || tile.type == Tile.TYPE.END_GAME) GameController.instance.character.finish();
	}
	
	
	public void addShadowContainer()
	{
		shadowContainer = new GameObject("shadow container");
		shadowContainer.transform.parent = transform;
		shadowContainer.transform.localPosition = Vector3.zero;
	}
	
	
	/// <summary>
	/// One step of a drop like a falling platform's: 0.4 px faster a step, capped at 7, for 61
	/// steps. Returns the next step.
	/// </summary>
	public static int drop(Transform t, int step)
	{
		if (step >= 62) return step;
		float y = step * 0.4f;
		if (y > 7) y = 7;
		t.Translate(new Vector2(0, -y));
		return step + 1;
	}
	
	
	/// <summary>
	/// True once the platform has sunk below the lowest row of its level, gaps included.
	/// </summary>
	public bool isTooLow()
	{
		return transform.localPosition.y < level.relativeLowest * 16;
	}
}
