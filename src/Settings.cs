using UnityEngine;

public class Settings : PopupWindow 
{
	public ClearDataPopup clearDataPopup;
}
