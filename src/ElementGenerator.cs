/*
 * Spawner that needs init to set its level, element type, tile position, flip and period. It then
 * creates a new element through the level's createObject each time its step counter reaches the
 * period.
 */
using UnityEngine;

public class ElementGenerator : MonoBehaviour 
{
	private LevelController level;
	private PlatformElement.TYPE type;
	
	private int x;
	private int y;
	private bool flipped;
	private int timer;
	private int frequency = 300;
	
	
	private void Start () 
	{
	
	}
	
	
	public void init(LevelController l, PlatformElement.TYPE t, int xT, int yT, bool fl, int fr)
	{
		level = l;
		type = t;
		x = xT;
		y = yT;
		flipped = fl;
		frequency = fr;
	}
	
	
	private void FixedUpdate () 
	{
		timer ++;
		// With a frequency of 300, spawns fall on steps 300, 600 and so on.
		if (timer == frequency)
		{
			timer = 0;
			generate();
		}
	}
	
	
	private void generate()
	{
		// Only four types map to a prefab name; any other type passes the empty name on.
		string element = string.Empty;
		
		if (type == PlatformElement.TYPE.WALKER_DEADLY) element = "walker_dog";
		if (type == PlatformElement.TYPE.WALKER_JUMP_ON) element = "walker_basic";
		if (type == PlatformElement.TYPE.CRATE) element = "crate_small_oil";
		if (type == PlatformElement.TYPE.LIFTER) element = "lifter";
		
		level.createObject(element, x, y, 0, flipped);
	}
}
