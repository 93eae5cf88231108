using UnityEngine;
using System.Collections.Generic;

public class StorePopup : PopupWindow 
{
	public enum RETURN_TO {JUST_CLOSE, CONTINUE_POPUP};
	
	public static Dictionary<string, string> tierPrices = new Dictionary<string, string>();
	public static Dictionary<string, int> tierQuantities = new Dictionary<string, int>() {{"coins_tier_1", 150}, {"coins_tier_2", 400}, {"coins_tier_3", 1000}};
	
	public RETURN_TO returnTo;
}
