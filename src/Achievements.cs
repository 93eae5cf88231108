/*
 * Unlocks game-service achievements by their enum names, skipping any report while the player is
 * signed out; the coin check reports ALL_LEVEL_COINS once the player's collected coins reach the
 * game's total.
 */
using UnityEngine;

public class Achievements 
{
	public enum ACHIEVEMENTS {
		GOPOGO_SCORE_10, GOPOGO_SCORE_25, GOPOGO_SCORE_50, GOPOGO_SCORE_100,
		GOPOGO_LEVEL_10, GOPOGO_LEVEL_20, GOPOGO_LEVEL_30, GOPOGO_LEVEL_40,
		GOPOGO_STOMP_100_ENEMIES, GOPOGO_STOMP_YOUR_FRIEND_LEFT, GOPOGO_STOMP_YOUR_FRIEND_RIGHT,
		GOPOGO_UNLOCK_A_CHARACTER, GOPOGO_UNLOCK_30_CHARACTERS, GOPOGO_UNLOCK_9_CAMEOS,
		ALL_LEVEL_COINS
	};
	
	
	// The achievement's id on the services is its name. Nothing is reported while signed out.
	public static void report(ACHIEVEMENTS a)
	{
		if (GameServices.IsPlayerSignedIn())
		{
			GameServices.UnlockAchievement(a.ToString());
		}
	}
	
	
	public static void checkCoinsAchievements()
	{
		// The check uses >= rather than ==, so a collected count that exceeds the total still
		// reports, and each call while it holds reports again.
		if (GlobalSettings.instance.getTotalCoinsCollected() >= GlobalSettings.instance.getTotalCoinsInGame())
		{
			report(ACHIEVEMENTS.ALL_LEVEL_COINS);
		}
	}
}
