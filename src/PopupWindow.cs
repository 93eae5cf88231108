using UnityEngine;

public class PopupWindow : MonoBehaviour 
{
	public float overlayOpacity = 0.5f;
	
	
	public virtual void Update()
	{
	}
	
	
	public virtual void open(bool _overlay = true)
	{
		gameObject.SetActive(true);
	}
	
	
	public void close()
	{
		gameObject.SetActive(false);
	}
}
