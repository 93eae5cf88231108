using UnityEngine;

/// <summary>
/// The title screen's settings: music and sound switches, kept in the prefs that SoundManager
/// reads at start, and the way to the clear-data popup.
/// </summary>
public class Settings : PopupWindow 
{
	public SimpleButton musicButton;
	public SimpleButton sfxButton;
	public SimpleButton clearDataButton;
	public Sprite switchOnSprite;
	public Sprite switchOffSprite;
	
	public ClearDataPopup clearDataPopup;
	
	
	public override void Update()
	{
		base.Update();
		
		if (musicButton.isPressed())
		{
			if (SoundManager.instance.musicEnabled == 1)
			{
				// stopMusic does nothing once music is disabled, so it comes first.
				SoundManager.instance.stopMusic();
				SoundManager.instance.musicEnabled = 0;
			}
			else
			{
				// Settings open only on the title screen, so its track starts again.
				SoundManager.instance.musicEnabled = 1;
				SoundManager.instance.playMusic("gopogo_title");
			}
			PlayerPrefs.SetInt("music enabled", SoundManager.instance.musicEnabled);
			PlayerPrefs.Save();
			updateSwitches();
		}
		
		if (sfxButton.isPressed())
		{
			SoundManager.instance.sfxEnabled = 1 - SoundManager.instance.sfxEnabled;
			PlayerPrefs.SetInt("sfx enabled", SoundManager.instance.sfxEnabled);
			PlayerPrefs.Save();
			updateSwitches();
		}
		
		if (clearDataButton.isPressed())
		{
			close();
			clearDataPopup.open(true);
		}
	}
	
	
	public override void open(bool _overlay = true)
	{
		base.open(_overlay);
		updateSwitches();
		
		GameServices.TrackScreenView("Settings");
	}
	
	
	void updateSwitches()
	{
		setSwitch(musicButton, SoundManager.instance.musicEnabled == 1);
		setSwitch(sfxButton, SoundManager.instance.sfxEnabled == 1);
	}
	
	
	void setSwitch(SimpleButton button, bool on)
	{
		// The held sprite previews the state a release switches to.
		button.spriteUp = on ? switchOnSprite : switchOffSprite;
		button.spriteDown = on ? switchOffSprite : switchOnSprite;
		button.GetComponent<SpriteRenderer>().sprite = button.spriteUp;
	}
}
