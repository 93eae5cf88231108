using UnityEngine;

public class Scroller : MonoBehaviour 
{
	public bool hasScrolled;
	
	
	public void setLimits(float left, float right, int elements, float step, float band, bool snap, bool wide = false)
	{
	}
	
	
	public void setPosition(int element, float offset)
	{
	}
	
	
	public int getSelectedElement()
	{
		return 0;
	}
	
	
	public void setTouchElement(bool touch)
	{
	}
}
