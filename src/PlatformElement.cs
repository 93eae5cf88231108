using UnityEngine;

public class PlatformElement : MonoBehaviour 
{
	public enum TYPE {WALKER_JUMP_ON, WALKER_DEADLY, CRATE, LIFTER};
	
	public TYPE type;
	public LevelController level;
	public Platform platform;
	public Tile startTile;
	public float speed;
	public bool movingLeft;
	public bool falling;
	public bool dead;
	protected SpriteRenderer sr;
	
	
	public virtual void Start()
	{
		sr = GetComponent<SpriteRenderer>();
	}
	
	
	public virtual void FixedUpdate()
	{
	}
	
	
	public virtual float getYTop()
	{
		return 0;
	}
	
	
	public virtual void hitOnTop()
	{
	}
	
	
	public void fall()
	{
	}
	
	
	public void setStartDirection(bool left)
	{
		movingLeft = left;
	}
	
	
	public void createGenerator(float offset)
	{
	}
	
	
	public bool hasCloudBehaviour()
	{
		return false;
	}
}
