using UnityEngine;

public class OverlayText : MonoBehaviour 
{
	public void setNumber(string number)
	{
	}
}
