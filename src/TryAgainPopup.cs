/*
 * Handles a retry prompt. Yes with lives left calls finishGame(true) and fades to the game, while
 * Yes with no lives swaps to the out-of-lives popup. No or Escape calls finishGame(false) and
 * fades to level selection. Opening sets a 0.3 overlay opacity first.
 */
using UnityEngine;

public class TryAgainPopup : PopupWindow
{
	public SimpleButton yesButton;
	public SimpleButton noButton;
	
	public override void Update()
	{
		base.Update();

        if ((yesButton.isPressed()))
        {
            if (GlobalSettings.instance.totalLives > 0)
            {
                GameController.instance.finishGame(true);
                TransitionController.instance.fadeIn(TransitionController.GAME);
            }
            else
            {
                GameController.instance.outOfLivesPopup.open(true);
                close();
            }
		}
        if ((noButton.isPressed() || Input.GetKeyDown(KeyCode.Escape)))
        {
            GameController.instance.finishGame(false);
            TransitionController.instance.fadeIn(TransitionController.LEVEL_SELECT);
        }
	}
	
	public override void open(bool _overlay = true)
	{
		overlayOpacity = 0.3f;
		base.open(_overlay);
	}

}
