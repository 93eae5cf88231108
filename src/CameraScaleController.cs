using UnityEngine;

public class CameraScaleController : MonoBehaviour 
{
	public static CameraScaleController instance;
	
	public float cameraZoomNormalSize;
	public float screenRatio;
	
	
	private void Awake()
	{
		instance = this;
	}
}
