using UnityEngine;

public class PipePlatform : Platform 
{
	public SteamGenerator steamGenerator;
}
