using UnityEngine;

/// <summary>
/// The number shown over the screen as play starts: held for a moment, then faded out.
/// </summary>
public class OverlayText : MonoBehaviour 
{
	private const int HOLD_TIME = 60;
	private const float FADE_SPEED = 0.05f;
	
	public TextComponent text;
	
	private int timer;
	private float opacity;
	
	
	public void setNumber(string number)
	{
		gameObject.SetActive(true);
		text.setStringValue(number);
		timer = 0;
		setOpacity(1);
	}
	
	
	void FixedUpdate()
	{
		timer++;
		
		if (timer > HOLD_TIME)
		{
			setOpacity(opacity - FADE_SPEED);
			
			if (opacity <= 0)
			{
				gameObject.SetActive(false);
			}
		}
	}
	
	
	void setOpacity(float o)
	{
		opacity = o;
		GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, opacity);
		text.setTint(new Color(1, 1, 1, opacity));
	}
}
