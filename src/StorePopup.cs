using UnityEngine;
using System.Collections.Generic;

public class StorePopup : PopupWindow 
{
	public enum RETURN_TO {JUST_CLOSE, CONTINUE_POPUP};
	
	public static Dictionary<string, string> tierPrices = new Dictionary<string, string>();
	public static Dictionary<string, int> tierQuantities = new Dictionary<string, int>();
	
	public RETURN_TO returnTo;
}
