using UnityEngine;

public class PauseMenu : PopupWindow 
{
}
