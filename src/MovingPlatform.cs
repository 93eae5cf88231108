using UnityEngine;

public class MovingPlatform : EntityOnPath 
{
	public bool startedMoving = true;
	
	
	public void fall(bool spread)
	{
	}
}
