using UnityEngine;

/// <summary>
/// A window shown over the screen, with a dark overlay behind it that fades in to overlayOpacity.
/// Subclasses read their buttons in Update, which also runs while the game is paused.
/// </summary>
public class PopupWindow : MonoBehaviour 
{
	private const float OVERLAY_FADE_SPEED = 0.1f;
	
	public float overlayOpacity = 0.5f;
	public SpriteRenderer overlay;
	
	
	public virtual void Update()
	{
		if (overlay != null && overlay.color.a < overlayOpacity)
		{
			overlay.color = new Color(0, 0, 0, Mathf.Min(overlay.color.a + OVERLAY_FADE_SPEED, overlayOpacity));
		}
	}
	
	
	public virtual void open(bool _overlay = true)
	{
		gameObject.SetActive(true);
		
		if (overlay != null)
		{
			overlay.enabled = _overlay;
			overlay.color = new Color(0, 0, 0, 0);
		}
	}
	
	
	public virtual void close()
	{
		gameObject.SetActive(false);
	}
}
