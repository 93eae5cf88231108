using UnityEngine;

public class PipePlatform : Platform 
{
	public SteamGenerator steamGenerator;
	
	
	public override void jumpOn(bool spread = true)
	{
		base.jumpOn(spread);
		// Pipes without a vent of their own only pass the jump along.
		if (steamGenerator != null) steamGenerator.impact();
	}
}
