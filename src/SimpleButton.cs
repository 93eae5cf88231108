using UnityEngine;

public class SimpleButton : MonoBehaviour 
{
	public Sprite spriteUp;
	public Sprite spriteDown;
	
	
	public bool isPressed()
	{
		return false;
	}
	
	
	public bool isDown()
	{
		return false;
	}
	
	
	public void setActive(bool active)
	{
		gameObject.SetActive(active);
	}
	
	
	public void setClickable(bool clickable)
	{
	}
}
