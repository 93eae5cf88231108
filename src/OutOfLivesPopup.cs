using UnityEngine;

public class OutOfLivesPopup : PopupWindow 
{
}
