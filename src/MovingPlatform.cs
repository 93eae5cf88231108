using UnityEngine;

public class MovingPlatform : EntityOnPath 
{
	public bool startedMoving = true;
	
	private int fallenTimer;
	
	
	public override void FixedUpdate()
	{
		if (fallenTimer > 0)
		{
			fallenTimer = drop(transform, fallenTimer);
		}
		else if (startedMoving)
		{
			base.FixedUpdate();
			
			// The group's first tile rides the rail for the group: once it is mostly over a break, the
			// whole group drops.
			if (tile.firstTileInGroup == tile)
			{
				Tile t = Tile.getTile(level, (int)(transform.localPosition.x / 16 + 0.5f), (int)(transform.localPosition.y / 16 + 0.5f));
				if (t != null && (t.type & Tile.TYPE.RAIL_BREAK) != 0) level.movingPlatformsToFall.AddRange(tile.getTilesInGroup());
			}
		}
	}
	
	
	public override void jumpOn(bool spread = true)
	{
		base.jumpOn(spread);
		// Orange platforms wait for the first jump.
		startedMoving = true;
	}
	
	
	public void fall(bool spread)
	{
		if (fallenTimer == 0)
		{
			fallenTimer = 1;
			if (spread)
			{
				foreach (Tile t in tile.getTilesInGroup())
				{
					if (t.go != null) t.go.GetComponent<MovingPlatform>().fall(false);
				}
				GameController.instance.screenShake(4, 4);
				SoundManager.instance.playSound("rope_break");
			}
		}
	}
}
