using UnityEngine;

public class ClearDataPopup : PopupWindow
{
    public SimpleButton yesButton;
    public SimpleButton noButton;

    // Update is called once per frame
    public override void Update()
    {
        base.Update();

        //so no double tap when the crosspromotion window appear just after the user press on reset(
        if (CrossPromotion.instance != null)
        {
            if (CrossPromotion.instance.crossPromotionCurrentlyDisplayed == true)
                return;
        }

        if (yesButton.isPressed())
        {

            // Data is cleared before the popup closes and before anything else reads the settings.
            GlobalSettings.instance.clearData();

            SoundManager.instance.playSound("reset_data", 1f);

            close();
        }

        if (noButton.isPressed())
        {
            close();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            close();
        }
    }

}
