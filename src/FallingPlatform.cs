/*
 * Hanging platform that sinks a little with each jump and finally drops away. Each jump starts a
 * short cycle of moving down 2 px, then up 1 px, and tracks the net distance. Once the limit
 * copied from the group's first tile has been reached, or when no limit is set and isTooLow
 * returns true, the jump triggers the fall. Static state lets fadeRailings restyle the tall
 * railings of every platform together.
 */
using UnityEngine;
using System.Collections.Generic;

public class FallingPlatform : Platform 
{
	private const int NORMAL_COLLAPSING_TIME = 16;
	private const int EASY_COLLAPSING_TIME = 9;
	
	private int collapsingTimer;
	private int totalCollapse;
	private int fallenTimer;
	
	public GameObject nextPlatform;

	/// <summary>
	/// -1 means no distance limit, and isTooLow decides instead.
	/// </summary>
	public float maxFallingDist = -1;
	
	private float yStart;

	private float distCovered;

	int COLLAPSING_TIME;
	
	static public List<GameObject> railings = new List<GameObject>();

	public override void Start()
	{
		base.Start();
		yStart = transform.localPosition.y;
		
		maxFallingDist = tile.firstTileInGroup.go.GetComponent<FallingPlatform>().maxFallingDist;
		// Start picks the short cycle, but every jump resets it. It becomes the long cycle outside
		// endless mode, and in endless mode from tile group index 11 on.
		COLLAPSING_TIME = EASY_COLLAPSING_TIME;
	}
	
	
	private void FixedUpdate () 
	{
		if (fallenTimer > 0)
		{
			if (fallenTimer < 62)
			{
				// Fall speed grows by 0.4 px per step, caps at 7 px from step 18, and motion stops
				// after step 61.
				float y = fallenTimer * 0.4f;
				if (y > 7) y = 7;
				transform.Translate(new Vector2(0, -y));
				fallenTimer ++;
			}
		}
		else if (collapsingTimer > 0)
		{
			// In the 16-step cycle, steps 1 to 12 move down 2 px and steps 13 to 15 move up 1 px,
			// a net 21 px. The 9-step cycle nets 10 - 3 = 7 px.
			if (collapsingTimer <= COLLAPSING_TIME - 4)
			{
				transform.Translate(new Vector2(0, -2));
				distCovered += 2;
			}
			else
			{
				transform.Translate(new Vector2(0, 1));
				distCovered -= 1;
			}
			collapsingTimer ++;
			if (collapsingTimer == COLLAPSING_TIME) collapsingTimer = 0;
		}
	}
	
	
	public override void jumpOn(bool spread = true)
	{
		base.jumpOn(spread);

		if (!GlobalSettings.instance.endlessMode) COLLAPSING_TIME = NORMAL_COLLAPSING_TIME;
		else
		{
			if (GameController.instance.character.indexTileGroup < 11) COLLAPSING_TIME = EASY_COLLAPSING_TIME;
			else COLLAPSING_TIME = NORMAL_COLLAPSING_TIME;
		}
		
		// A jump during a cycle does not sink the platform further. The fall check uses the
		// distance from finished cycles, so the drop comes on the jump after the limit is reached.
		if (collapsingTimer == 0) 
		{
			collapsingTimer = 1;
			totalCollapse ++;
			
			if (maxFallingDist == -1) 
			{
				if (isTooLow()) fall();
				else SoundManager.instance.playSound("chain", 0.7f);
			}
			else 
			{
				if (distCovered >= maxFallingDist)	fall();
				else SoundManager.instance.playSound("chain", 0.7f);
			}
		}		
	}
	
	
	private void fall()
	{
		if (fallenTimer == 0) 
		{
			fallenTimer = 1;
			GameController.instance.screenShake(4, 4);
			SoundManager.instance.playSound("rope_break");
		}
	}
	
	
	public void rebuild()
	{
		transform.localPosition = new Vector3(transform.localPosition.x, yStart, transform.localPosition.z);
		distCovered = 0;
		collapsingTimer = 0;
		fallenTimer = 0;
	}

	public void addRailing(int width)
	{
		GameObject railing;
		
		// Each side gets a short and a tall rail piece at the same spot. Only the tall ones,
		// stretched to 25 on y, join the shared list.
		railing = Instantiate(GameController.instance.getTilePrefab("falling_railing_left"));
		railing.transform.position = transform.position + new Vector3(0, 64, 0.2f);
		railing.transform.parent = transform;
		
		railing = Instantiate(GameController.instance.getTilePrefab("falling_railing_left2"));
		railing.transform.position = transform.position + new Vector3(0, 64, 0.2f);
		Vector3 scale = railing.transform.localScale;
		scale.y = 25;
		railing.transform.localScale = scale;
		railing.transform.parent = transform;
		railings.Add(railing);
		
		railing = Instantiate(GameController.instance.getTilePrefab("falling_railing_right"));
		// Tiles are 16 px wide, so this puts the right rail 32 px in from the far end.
		railing.transform.position = transform.position + new Vector3((16 * width) - 32, 64, 0.2f);
		railing.transform.parent = transform;
		
		railing = Instantiate(GameController.instance.getTilePrefab("falling_railing_right2"));
		railing.transform.position = transform.position + new Vector3((16 * width) - 32, 64, 0.2f);
		railing.transform.parent = transform;
		scale = railing.transform.localScale;
		scale.y = 25;
		railing.transform.localScale = scale;
		railing.transform.parent = transform;
		railings.Add(railing);
		
		// Middle pieces are spaced 32 px apart from x 32. A width of 10 gives 3 pieces, at 32, 64
		// and 96.
		for (int i = 0; i < width / 2 - 2; i++)
		{
			railing = Instantiate(GameController.instance.getTilePrefab("falling_railing_middle"));
			railing.transform.position = transform.position + new Vector3(32 + 32 * i, 32, 0.2f);
			railing.transform.parent = transform;
		}
	}
	
	
	static public void fadeRailings(float opacity)
	{
		// The list is static and is not cleared in this class, so it holds the tall rails of every
		// falling platform built so far.
		for (int i = 0; i < railings.Count; i ++)
		{
			GameObject railing = railings[i];
			railing.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
			railing.GetComponent<SpriteRenderer>().sortingOrder = 2;
			railing.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, opacity);
		}
	}
}
