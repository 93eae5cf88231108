using UnityEngine;

/// <summary>
/// Shown while the game is paused: the cog or Escape in GameController opens and closes it.
/// </summary>
public class PauseMenu : PopupWindow 
{
	public override void open(bool _overlay = true)
	{
		base.open(_overlay);
		GameController.instance.pauseGame();
	}
	
	
	public override void close()
	{
		base.close();
		GameController.instance.unpauseGame();
	}
}
