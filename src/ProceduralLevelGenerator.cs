using UnityEngine;

public class ProceduralLevelGenerator 
{
	public static int platformNumber;
	public static int platformYOffsetFromStart;
	
	
	public static void generate(LevelController level)
	{
	}
	
	
	public static void createNumberPlate(LevelController level, int x, int y, int index)
	{
	}
}
