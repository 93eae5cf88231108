using UnityEngine;

/// <summary>
/// The "more games" promotion, kept across scenes. While it shows, its units load their images and
/// a tap on one opens its url; the close button hides it.
/// </summary>
public class CrossPromotion : MonoBehaviour 
{
	public static CrossPromotion instance;
	
	public bool crossPromotionCurrentlyDisplayed;
	
	public AdUnit[] adUnits;
	public SimpleButton closeButton;
	
	
	void Awake()
	{
		instance = this;
		show(false);
	}
	
	
	void Update()
	{
		if (!crossPromotionCurrentlyDisplayed)
			return;
		
		foreach (AdUnit unit in adUnits)
		{
			if (unit.GetComponent<SimpleButton>().isPressed())
			{
				Application.OpenURL(unit.url);
			}
		}
		
		// Hidden after this frame's updates, so the screen below doesn't take the same tap.
		if (closeButton.isPressed())
		{
			Invoke("close", 0);
		}
	}
	
	
	public void OpenMoreRalnozo()
	{
		// Shown in front of the camera of the current scene.
		Vector3 cam = Camera.main.transform.position;
		transform.position = new Vector3(cam.x, cam.y, transform.position.z);
		show(true);
		
		foreach (AdUnit unit in adUnits)
		{
			unit.Load();
		}
	}
	
	
	void close()
	{
		show(false);
	}
	
	
	void show(bool shown)
	{
		crossPromotionCurrentlyDisplayed = shown;
		foreach (AdUnit unit in adUnits)
		{
			unit.gameObject.SetActive(shown);
		}
		closeButton.gameObject.SetActive(shown);
	}
}
