/*
 * Conveyor platform whose belt animation speed and direction follow a multiplier copied from the
 * first tile of its group. That multiplier also scales movingSpeed once at start.
 */
using UnityEngine;

public class ConveyorPlatform : Platform 
{
	public Sprite[] sprites;
	public float movingSpeed = 0.6f;
	public float speedMultiplier = 1;
	
	public override void Start ()
	{
		base.Start();
		speedMultiplier = tile.firstTileInGroup.go.GetComponent<ConveyorPlatform>().speedMultiplier;
		movingSpeed *= speedMultiplier;
	}
	
	
	private void FixedUpdate()
	{
		float spriteID = GameController.instance.timer / 1.666f * speedMultiplier % sprites.Length;
		// A negative multiplier gives a negative remainder, so adding the length maps -1.5 to 2.5
		// with 4 sprites.
		if (spriteID < 0)spriteID += sprites.Length;
		sr.sprite = sprites[(int)spriteID];
	}
	
	
	public override void jumpOn (bool spread = true)
	{
		base.jumpOn(spread);
	}
}
