using UnityEngine;

/// <summary>
/// A button pressed by a touch that begins on it and is released on it. It shows spriteDown while
/// held and spriteUp otherwise.
/// </summary>
public class SimpleButton : MonoBehaviour 
{
	public Sprite spriteUp;
	public Sprite spriteDown;
	
	private bool clickable = true;
	private bool touchBeganOnButton;
	private SpriteRenderer sr;
	
	
	private void Awake()
	{
		sr = GetComponent<SpriteRenderer>();
	}
	
	
	private void Update()
	{
		if (Input.touchCount == 0) 
		{
			touchBeganOnButton = false;
		}
		else if (Input.GetTouch(0).phase == TouchPhase.Began)
		{
			touchBeganOnButton = isTouched();
		}
		
		if (isPressed()) SoundManager.instance.playSound("click");
		
		if (sr != null && spriteUp != null)
		{
			sr.sprite = isDown() ? spriteDown : spriteUp;
		}
	}
	
	
	private bool isTouched()
	{
		Collider2D col = GetComponent<Collider2D>();
		Vector3 point = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
		return col != null && col.OverlapPoint(point);
	}
	
	
	/// <summary>
	/// True in the frame a touch that began on the button is released on it, so every caller in
	/// that frame gets the same answer.
	/// </summary>
	public bool isPressed()
	{
		return clickable && gameObject.activeInHierarchy && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended && touchBeganOnButton && isTouched();
	}
	
	
	public bool isDown()
	{
		return clickable && gameObject.activeInHierarchy && Input.touchCount > 0 && Input.GetTouch(0).phase != TouchPhase.Ended && touchBeganOnButton && isTouched();
	}
	
	
	public void setActive(bool active)
	{
		gameObject.SetActive(active);
	}
	
	
	public void setClickable(bool c)
	{
		clickable = c;
	}
}
