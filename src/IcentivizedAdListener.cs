using UnityEngine;

/// <summary>
/// Receives the video service's answer that a rewarded video was watched, and gives what reward
/// says.
/// </summary>
public class IcentivizedAdListener : MonoBehaviour 
{
	public enum REWARD {CONTINUE};
	
	public static REWARD reward;
	
	
	public void VideoAdWatched(string msg)
	{
		if (reward == REWARD.CONTINUE && GameController.instance != null)
		{
			// Only one ad continue per run: the continue popup greys its watch button from now on.
			GameController.instance.hasWatchedVideoAd = true;
			GameController.instance.continueGame();
		}
	}
}
