using UnityEngine;

/// <summary>
/// Opened when a level is started with no lives left, from level selection or from the game's
/// try-again popup. Coins buy the lives back up to STARTING_LIVES, then the attempted level
/// starts; short of coins, the store opens over it.
/// </summary>
public class OutOfLivesPopup : PopupWindow 
{
	public SimpleButton refillButton;
	public SimpleButton closeButton;
	public TextComponent costText;
	
	public int refillCost = 50;
	
	
	public override void Update()
	{
		base.Update();
		
		// The store opened from here takes the touches until it closes.
		if (getStorePopup().gameObject.activeInHierarchy)
			return;
		
		if (refillButton.isPressed())
		{
			if (GlobalSettings.instance.totalCoins >= refillCost)
			{
				refill();
			}
			else
			{
				getStorePopup().open(true);
				getStorePopup().returnTo = StorePopup.RETURN_TO.JUST_CLOSE;
			}
		}
		
		if (closeButton.isPressed() || Input.GetKeyDown(KeyCode.Escape))
		{
			close();
			
			// in the game, back to the try-again popup it was opened from
			if (GameController.instance != null)
				GameController.instance.tryAgainPopup.open(true);
		}
	}
	
	
	public override void open(bool _overlay = true)
	{
		base.open(_overlay);
		costText.setStringValue("A" + refillCost.ToString());
		
		GameServices.TrackScreenView("Out Of Lives Popup");
	}
	
	
	void refill()
	{
		GlobalSettings.instance.addCoinCollected(-refillCost, false);
		GlobalSettings.instance.addLifeCollected(GlobalSettings.STARTING_LIVES - GlobalSettings.instance.totalLives);
		SoundManager.instance.playSound("pickup_life");
		GameServices.TrackEvent("Lives", "Refilled", refillCost.ToString());
		close();
		
		if (GameController.instance != null)
		{
			GameController.instance.updateCoinCounter();
			GameController.instance.updateLifeCounter();
			
			// the same restart as the try-again popup's
			GameController.instance.finishGame(true);
			TransitionController.instance.fadeIn(TransitionController.GAME);
		}
		else
		{
			LevelSelection.instance.coinText.setStringValue(GlobalSettings.instance.totalCoins.ToString());
			LevelSelection.instance.lifeText.setStringValue(GlobalSettings.instance.totalLives.ToString());
			
			// start the level the player tried to open, as a level button does
			GlobalSettings.instance.endlessMode = false;
			PlayerPrefs.SetInt("endless mode", 0);
			GlobalSettings.instance.levelSelected = LevelSelection.instance.attemptedLevelSelection;
			PlayerPrefs.SetInt("level selected", GlobalSettings.instance.levelSelected);
			PlayerPrefs.Save();
			TransitionController.instance.fadeIn(TransitionController.GAME);
		}
	}
	
	
	StorePopup getStorePopup()
	{
		if (GameController.instance != null)
			return GameController.instance.storePopup;
		return LevelSelection.instance.storePopup;
	}
}
