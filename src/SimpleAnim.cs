using UnityEngine;

public class SimpleAnim : MonoBehaviour 
{
	public void setup(string animName)
	{
	}
}
