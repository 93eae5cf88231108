using UnityEngine;

public class CrossPromotion : MonoBehaviour 
{
	public static CrossPromotion instance;
	
	public bool crossPromotionCurrentlyDisplayed;
	
	
	public void OpenMoreRalnozo()
	{
	}
}
