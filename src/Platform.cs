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
	/// True once the platform has sunk below the lowest row of its level, gaps included.
	/// </summary>
	public bool isTooLow()
	{
		return transform.localPosition.y < level.relativeLowest * 16;
	}
}
