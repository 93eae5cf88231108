/*
 * Handles store callbacks: it records the ads-removed purchase, turns fetched price strings into
 * display text kept in StorePopup.tierPrices, and credits bought coins. A known currency code in a
 * price is swapped for its symbol; otherwise a space is inserted where the symbol and the number
 * meet. Coin purchases raise the saved total and refresh whichever coin display is open.
 */
using UnityEngine;
using System.Collections.Generic;

using MiniJSON;

public class InAppPurchaseListener : MonoBehaviour {

	public void RemoveAds ()
	{
		PlayerPrefs.SetString("AdsRemoved", "true");
		PlayerPrefs.Save();
		Debug.Log("In App Purhcase: ads removed");
		GameServices.TrackEvent("Remove Ads", "Purchase completed", string.Empty);
	}

	public void PricesFetched (string msg)
	{
		// msg is read as a JSON object that maps each item key to its price string.
		Dictionary<string, object> itemPrices = Json.Deserialize(msg) as Dictionary<string, object> ;
		Debug.Log("Jordan: Prices fetched = " + msg);
		foreach (System.Collections.Generic.KeyValuePair<string, object> itemPrice in itemPrices)
		{
			Debug.Log(itemPrice.Key + " -> " + itemPrice.Value.ToString());
			//price format should be like "£ 0.89"
			string price = itemPrice.Value.ToString();
			bool currencyFormatFound = false;

			//if price contains a letter, assume that it is the currency letter code instead
			if (price.Contains("USD")) {
				price = price.Replace("USD", "$");
				currencyFormatFound = true;
			} else if (price.Contains("GBP")) {
				price = price.Replace("GBP", "£");
				currencyFormatFound = true;
			} else if (price.Contains("EUR")) {
				price = price.Replace("EUR", "€");
				currencyFormatFound = true;
			} else if (price.Contains("JPY")) {
				price = price.Replace("JPY", "¥");
				currencyFormatFound = true;
			}
			
			if (!currencyFormatFound) {
				// With the number first, the space goes after the last numeric character, e.g.
				// "0.89€" becomes "0.89 €"; an all-numeric "0.89" just gains a trailing space.
				if (charIsNumber(price[0])) {
					int count = 0;
					for (; count < price.Length; count++) {
						if (!charIsNumber(price[count])) {
							break;
						}
					}
					
					price = price.Insert(count, " ");
					
				} else {
					// With the symbol first, the space goes before the first numeric character,
					// e.g. "£0.89" becomes "£ 0.89".
					int count = 0;
					for (; count < price.Length; count++) {
						if (charIsNumber(price[count])) {
							break;
						}
					}
					
					price = price.Insert(count, " ");
				}
			}
			
			StorePopup.tierPrices.Add(itemPrice.Key, price);
		}
	}

	private bool charIsNumber (char c)
	{
		// Separators and spaces count too, so "1,29" is treated as one number.
		if (c == '0' || c ==  '1' || c ==  '2' || c ==  '3' || c ==  '4' || c ==  '5' ||
		    c == '6' || c ==  '7' || c ==  '8' || c == '9' || c == '.' || c == ',' || c == ' ') {
			return true;
		}
		return false;
	}

	public void PurchaseCompleted (string product)
	{
		Debug.Log ("PURCHASE COMPLETED: " + product);
		// No level flag is passed, so only the overall coin total rises and no level's count
		// changes.
		GlobalSettings.instance.addCoinCollected( StorePopup.tierQuantities[product] );
		
		//update the GUI if in level
		if (GameController.instance != null) {
			GameController.instance.updateCoinCounter();
		} else if (Application.loadedLevelName == "level selection" && LevelSelection.instance != null) {
			LevelSelection.instance.coinText.setStringValue(GlobalSettings.instance.totalCoins.ToString());
		}
		
		GameServices.TrackEvent("Store", "Purchase completed", product);
	}
}
