/*
 * Animates a character figure standing on a platform and reacts when it is stomped. Each physics
 * step shows the death, victory or idle frames, and the victory loop starts once the first
 * platform of its group has been jumped on. hitOnTop kills the figure, adds effects, ends the run
 * and reports an achievement chosen by side.
 */
using UnityEngine;

public class CharacterProp : PlatformElement 
{
	public Sprite[] idleSprites;
	public Sprite[] victorySprites;
	public Sprite deathSprite;
	public int id;
	public bool isLeft;
	private int victoryTimer;
	
	private int idleTimer = 1;
	
	
	public override void FixedUpdate () 
	{
		base.FixedUpdate();
		if (dead) sr.sprite = deathSprite;
		else if (victoryTimer > 0) 
		{
			// Each frame shows for two steps and then wraps. For example, victoryTimer 7 with 3
			// sprites gives 7 / 2 = 3, then 3 % 3 = 0.
			sr.sprite = victorySprites[victoryTimer / 2 % victorySprites.Length];
			victoryTimer++;
		}
		else 
		{
			sr.sprite =idleSprites[idleTimer / 2 % idleSprites.Length];
			idleTimer++;
		}
		
		if (startTile.firstTileInGroup.go.GetComponent<Platform>().hasBeenJumpedOn && victorySprites.Length > 0 && victoryTimer == 0)
		{
			victoryTimer = 1;
			
			if (victorySprites.Length > 0)
			{
				if (GameController.instance.character.transform.position.x > transform.position.x)
				{
					Vector3 scale = transform.localScale;
					scale.x = -1;
					transform.localScale = scale;
				}
			}
		}
			
	}
	
	public override void hitOnTop()
	{
		dead  = true;
		fall();
		SoundManager.instance.playSound("stomp_friend");
		GameController.instance.character.createPopAnim(transform.position + new Vector3(0, 15, 0));
		
		// An id of 0 spawns no particle; otherwise id - 1 selects the particle frame.
		if(id > 0)
		{
			GameObject particle = Particles.instance.addParticle(Particles.instance.getCharacterPropParticles(), id - 1, transform.position + new Vector3(0, 24, 0), 1);
			particle.GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(-40f, 40f), Random.Range(100f, 200f));
		}
		
		GameController.instance.character.finish();
		
		if(isLeft) Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_STOMP_YOUR_FRIEND_LEFT);
		else Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_STOMP_YOUR_FRIEND_RIGHT);
	}
}
