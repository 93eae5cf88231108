using UnityEngine;

/// <summary>
/// Something standing on a platform: a walker, a crate, a lifter or a friend. Its pivot is at its
/// feet; it is built one cell above its platform and set down onto the platform's top.
/// </summary>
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
	
	private Vector3 platformPosition;
	private int fallenTimer;
	
	
	public virtual void Start()
	{
		sr = GetComponent<SpriteRenderer>();
		
		Vector3 p = transform.position - level.transform.position;
		int x = (int)(p.x / 16 + 0.5f);
		int y = (int)(p.y / 16 + 0.5f) - 1;
		startTile = Tile.getTile(level, x, y);
		// With nothing under it, it has no platform, and the character dies touching it.
		if (startTile == null) return;
		
		// The second cell of a two-cell piece has no object of its own.
		GameObject piece = startTile.go != null ? startTile.go : Tile.getTile(level, x - 1, y).go;
		platform = piece.GetComponent<Platform>();
		platformPosition = platform.transform.position;
		transform.position = new Vector3(transform.position.x, platformPosition.y, transform.position.z);
		
		if (this is Walker) startTile.firstTileInGroup.go.GetComponent<Platform>().walkerOnIt = (Walker)this;
	}
	
	
	public virtual void FixedUpdate()
	{
		if (falling)
		{
			fallenTimer = Platform.drop(transform, fallenTimer);
			return;
		}
		if (platform == null) return;
		
		// A crumbled platform has lost its collider.
		if (!platform.GetComponent<BoxCollider2D>().enabled)
		{
			fall();
			return;
		}
		
		// Carried by its platform's own motion and by a conveyor's belt.
		Vector3 p = transform.position + platform.transform.position - platformPosition;
		platformPosition = platform.transform.position;
		ConveyorPlatform conveyor = platform as ConveyorPlatform;
		if (conveyor != null) p.x += conveyor.movingSpeed;
		
		// The group spans from its first tile's cell; the element's cell must stay within it.
		Tile first = startTile.firstTileInGroup;
		float left = platformPosition.x - (platform.getTile().gridX - first.gridX) * 16;
		float right = left + (first.groupWidth - 1) * 16;
		if (speed > 0)
		{
			if (movingLeft && p.x <= left) movingLeft = false;
			else if (!movingLeft && p.x >= right) movingLeft = true;
			p.x += movingLeft ? -speed : speed;
		}
		transform.position = p;
		
		// Carried past an end of its group, it drops.
		if (p.x < left - 8 || p.x > right + 8) fall();
	}
	
	
	public virtual float getYTop()
	{
		BoxCollider2D box = GetComponent<BoxCollider2D>();
		return transform.position.y + box.offset.y + box.size.y / 2;
	}
	
	
	public virtual void hitOnTop()
	{
		// A lifter makes the next bounce a pad jump.
		if (type == TYPE.LIFTER)
		{
			GameController.instance.character.nextJumpIsPad = true;
			SoundManager.instance.playSound("spring");
		}
	}
	
	
	/// <summary>
	/// Drops the element off its platform, which no longer has it.
	/// </summary>
	public void fall()
	{
		if (falling) return;
		falling = true;
		GetComponent<BoxCollider2D>().enabled = false;
		if (platform != null && startTile.firstTileInGroup.go.GetComponent<Platform>().walkerOnIt == this)
		{
			startTile.firstTileInGroup.go.GetComponent<Platform>().walkerOnIt = null;
		}
		platform = null;
	}
	
	
	public void setStartDirection(bool left)
	{
		movingLeft = left;
	}
	
	
	/// <summary>
	/// Spawns a copy of this element in its cell every 60 steps for each row of the connection.
	/// </summary>
	public void createGenerator(float offset)
	{
		int x = (int)(transform.localPosition.x / 16);
		int y = (int)(transform.localPosition.y / 16);
		gameObject.AddComponent<ElementGenerator>().init(level, type, x, y, !movingLeft, (int)(offset * 60));
	}
	
	
	/// <summary>
	/// Riding a moving platform, it can be met from any side, like a cloud.
	/// </summary>
	public bool hasCloudBehaviour()
	{
		return platform is MovingPlatform;
	}
	
	
	private void OnCollisionEnter2D(Collision2D col)
	{
		Character character = col.gameObject.GetComponent<Character>();
		if (character == null || dead) return;
		
		if (type == TYPE.WALKER_DEADLY)
		{
			character.deathImpact = col.contacts[0].point;
			character.die(Character.DEATH_TYPE.HIT_BY_ENEMY);
		}
		// Character stomps walkers itself; anything else landed on is told here.
		else if (!(this is Walker) && character.tip.position.y >= getYTop() - 14)
		{
			hitOnTop();
		}
	}
}
