using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Coin packs for real money. A tier's button asks the billing service for the product; the coins
/// come only with its answer, InAppPurchaseListener.PurchaseCompleted. Tier i's id is
/// "coins_tier_" + (i + 1).
/// </summary>
public class StorePopup : PopupWindow 
{
	public enum RETURN_TO {JUST_CLOSE, CONTINUE_POPUP};
	
	public static Dictionary<string, string> tierPrices = new Dictionary<string, string>();
	public static Dictionary<string, int> tierQuantities = new Dictionary<string, int>() {{"coins_tier_1", 150}, {"coins_tier_2", 400}, {"coins_tier_3", 1000}};
	
	public RETURN_TO returnTo;
	
	public SimpleButton[] tierButtons;
	public TextComponent[] priceTexts;
	public TextComponent[] quantityTexts;
	public SimpleButton closeButton;
	
	private bool closing;
	
	
	public override void Update()
	{
		base.Update();
		
		// The store closes a frame after it is asked to, so the screen or popup beneath it does not
		// take the same Escape or release as its own.
		if (closing)
		{
			close();
			
			if (returnTo == RETURN_TO.CONTINUE_POPUP)
			{
				GameController.instance.continuePopup.open(true);
			}
			return;
		}
		
		for (int i = 0; i < tierButtons.Length; i++)
		{
			if (tierButtons[i].isPressed())
			{
				GameServices.BuyInApp(tierId(i));
			}
		}
		
		if (closeButton.isPressed() || Input.GetKeyDown(KeyCode.Escape))
		{
			closing = true;
		}
	}
	
	
	public override void open(bool _overlay = true)
	{
		base.open(_overlay);
		closing = false;
		
		// Prices are known only once the billing service has sent them.
		for (int i = 0; i < tierButtons.Length; i++)
		{
			string price;
			priceTexts[i].setStringValue(tierPrices.TryGetValue(tierId(i), out price) ? price : string.Empty);
			quantityTexts[i].setStringValue("A" + tierQuantities[tierId(i)].ToString());
		}
		
		GameServices.TrackScreenView("Store");
	}
	
	
	string tierId(int i)
	{
		return "coins_tier_" + (i + 1);
	}
}
