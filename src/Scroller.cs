using UnityEngine;

/// <summary>
/// Moves a row of elements, its children placed step apart from x 0, sideways under a touch that
/// begins in its band: a strip band high, centred on the row. The row stops with its first element
/// at left and with the element at index "elements" (one past the last when given a count) at
/// right. A released row glides to a stop or, with snapping, settles with an element at the centre.
/// </summary>
public class Scroller : MonoBehaviour 
{
	private const float DRAG_THRESHOLD = 4;
	private const float GLIDE_FRICTION = 0.9f;
	private const float MIN_GLIDE_SPEED = 0.5f;
	private const float SNAP_EASING = 0.25f;
	
	public bool hasScrolled;
	
	private float minX;
	private float maxX;
	private float step = 1;
	private float band;
	private bool snap;
	private bool wide;
	private float left;
	private float right;
	
	private bool touchElement = true;
	private bool touching;
	private float touchStartX;
	private float rowStartX;
	private float speed;
	
	
	/// <summary>
	/// A wide row takes touches across the whole screen; a narrow one only from the left edge of its
	/// first element at its limit to the right edge of its last element at its limit.
	/// </summary>
	public void setLimits(float left, float right, int elements, float step, float band, bool snap, bool wide = false)
	{
		this.left = left;
		this.right = right;
		this.step = step;
		this.band = band;
		this.snap = snap;
		this.wide = wide;
		maxX = left;
		minX = right - elements * step;
		setX(transform.localPosition.x);
	}
	
	
	public void setPosition(int element, float offset)
	{
		speed = 0;
		setX(-element * step + offset);
	}
	
	
	public int getSelectedElement()
	{
		return (int)(-transform.localPosition.x / step + 0.5f);
	}
	
	
	public void setTouchElement(bool touch)
	{
		touchElement = touch;
		if (!touch)
			touching = false;
	}
	
	
	void Update()
	{
		if (Input.touchCount > 0)
		{
			Touch t = Input.GetTouch(0);
			Vector3 p = Camera.main.ScreenToWorldPoint(t.position);
			
			if (t.phase == TouchPhase.Began)
			{
				hasScrolled = false;
				touching = touchElement && isInBand(p);
				if (touching)
				{
					touchStartX = p.x;
					rowStartX = transform.localPosition.x;
					speed = 0;
				}
			}
			else if (touching)
			{
				if (Mathf.Abs(p.x - touchStartX) > DRAG_THRESHOLD)
					hasScrolled = true;
				
				float x = transform.localPosition.x;
				setX(rowStartX + p.x - touchStartX);
				
				// The speed of the last move is kept for the glide after the release.
				if (t.phase == TouchPhase.Moved)
					speed = transform.localPosition.x - x;
				else if (t.phase == TouchPhase.Stationary)
					speed = 0;
				
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					touching = false;
			}
		}
		else
		{
			touching = false;
		}
		
		if (touching)
			return;
		
		if (speed != 0)
		{
			float x = transform.localPosition.x + speed;
			setX(x);
			speed *= GLIDE_FRICTION;
			// the glide stops at a limit or once it has slowed down
			if (transform.localPosition.x != x || Mathf.Abs(speed) < MIN_GLIDE_SPEED)
				speed = 0;
		}
		else if (snap)
		{
			float target = clampX(-getSelectedElement() * step);
			float x = transform.localPosition.x;
			setX(Mathf.Abs(target - x) < MIN_GLIDE_SPEED ? target : x + (target - x) * SNAP_EASING);
		}
	}
	
	
	bool isInBand(Vector3 p)
	{
		if (Mathf.Abs(p.y - transform.position.y) > band / 2)
			return false;
		
		if (wide)
			return true;
		
		float centre = transform.position.x - transform.localPosition.x;
		return p.x >= centre + left - step / 2 && p.x <= centre + right - step / 2;
	}
	
	
	float clampX(float x)
	{
		return Mathf.Clamp(x, minX, maxX);
	}
	
	
	void setX(float x)
	{
		Vector3 pos = transform.localPosition;
		pos.x = clampX(x);
		transform.localPosition = pos;
	}
}
