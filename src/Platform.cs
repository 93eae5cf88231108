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
	}
	
	
	public void addShadowContainer()
	{
	}
	
	
	public bool isTooLow()
	{
		return false;
	}
}
