using UnityEngine;

/// <summary>
/// Sizes the camera from the screen: the view is 320 units wide on any phone, so the half height,
/// cameraZoomNormalSize, grows with screenRatio (height / width).
/// </summary>
public class CameraScaleController : MonoBehaviour 
{
	private const float HALF_WIDTH = 160;
	
	public static CameraScaleController instance;
	
	public float cameraZoomNormalSize;
	public float screenRatio;
	
	
	private void Awake()
	{
		instance = this;
		screenRatio = (float)Screen.height / Screen.width;
		cameraZoomNormalSize = HALF_WIDTH * screenRatio;
		GetComponent<Camera>().orthographicSize = cameraZoomNormalSize;
	}
}
