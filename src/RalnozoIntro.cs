using UnityEngine;

/// <summary>
/// Studio intro. It starts the platform services once, plays sounds timed in fixed steps, and
/// leaves for the title screen on a tap.
/// </summary>
public class RalnozoIntro : MonoBehaviour {
		
	private int timer;

	// Use this for initialization
	void Start()
	{
		// Start services
		if (GameCenterSingleton.Instance != null)
		{
			GameCenterSingleton.Instance.Initialize();
		}
		
		// call the auto-signin for Google Play Games
		GoogleSignoutListener.init();

		// Signs in only when the stored auto-sign-in flag is set, which init reads.
		if (GoogleSignoutListener.autoSignIn)
			GoogleSignoutListener.signIn();
		
		// fetch store products information
		GameServices.FetchInAppProducts();
		
		// load/cache fullscreen ad
		GameServices.LoadVideoAd("YOUR_VIDEO_AD_ZONE_ID");
		
		// init Google Analytics
		GameServices.StartGoogleAnalytics("UA-XXXXXXXX-X");
	}
	
	void FixedUpdate()
	{
		timer++;
		
		// animation sound logic
		if (timer == 44 || timer == 89 || timer == 134)
		{
			SoundManager.instance.playSound("bounce", 0.8f);
		}
		if (timer == 175)
		{
			SoundManager.instance.playSound("pogo_hit_soft", 0.8f);
		}
		if (timer == 202)
		{
			SoundManager.instance.playSound("pogo_hit_soft", 0.4f);
		}
		if (timer == 150)
		{
			SoundManager.instance.playSound("intro_throw_pogo", 0.8f);
		}
		if (timer == 224)
		{
			SoundManager.instance.playSound("ralnozo_sound", 1.0f);
		}
	}
	
	void Update()
	{
		// transition out of this screen on click
		if (Input.GetMouseButtonUp(0))
		{
			TransitionController.seeTransition = false;
			Application.LoadLevel("title screen");
		}
	}
}
