using UnityEngine;

public class Particles : MonoBehaviour 
{
	public static Particles instance;
	
	public GameObject[] streetLights;
	
	
	public void addToPool(ref GameObject[] pool, Sprite[] sprites, int copies, bool physics)
	{
	}
	
	
	public GameObject addParticle(GameObject[] pool, int index, Vector3 position, int copies = 1)
	{
		return null;
	}
	
	
	public void removeParticle(GameObject particle)
	{
	}
	
	
	public GameObject[] getCarParticles()
	{
		return null;
	}
	
	
	public GameObject[] getSmallCrumbleParticles()
	{
		return null;
	}
	
	
	public GameObject[] getBigCrumbleParticles()
	{
		return null;
	}
	
	
	public GameObject[] getFlyerParticles()
	{
		return null;
	}
	
	
	public GameObject[] getCharacterPropParticles()
	{
		return null;
	}
}
