/*
 * Offers a paused player a continue: pay coins, watch a video ad, or close and go to the score
 * screen. open pauses the game, shows the last score, enables the watch option only when an ad is
 * available and none was watched this run, and prices the continue by how many have been used.
 * Every exit from Update unpauses before the popup closes, except the store branch.
 */
using UnityEngine;

public class ContinuePopup : PopupWindow
{
    public SimpleButton payButton;
    public SimpleButton watchButton;
    public SimpleButton closeButton;

    public TextComponent costText;

    int cost;

    /// <summary>
    /// Price by continue count: 0 → 25, 1 → 50, 2 → 100.
    /// </summary>
    int[] costs = new int[3] { 25, 50, 100 };

    public GameObject watchGreyedOut;

    public TextComponent scoreText;


    public override void Update()
    {
        base.Update();

        if (payButton.isPressed())
        {
            // If coins are short, the store opens and returns to this popup afterwards, and the
            // game stays paused.
            if (GlobalSettings.instance.totalCoins >= cost)
            {
                GlobalSettings.instance.addCoinCollected(-cost, false);
                GameController.instance.updateCoinCounter();
                GameController.instance.unpauseGame();
                close();
                GameController.instance.continueGame(true);

                GameServices.TrackEvent("Continue System", "Paid for Continue", string.Empty);
            }
            else
            {
                GameController.instance.storePopup.open(true);
                GameController.instance.storePopup.returnTo = StorePopup.RETURN_TO.CONTINUE_POPUP;
                close();
            }
        }

        if (watchButton.isPressed())
        {
            GameController.instance.unpauseGame();
            close();
            // The button is disabled before the ad starts. The reward kind is recorded as CONTINUE
            // in IcentivizedAdListener before ShowVideoAd is called.
            watchButton.setClickable(false);
            IcentivizedAdListener.reward = IcentivizedAdListener.REWARD.CONTINUE;
            GameServices.ShowVideoAd();
        }

        // Escape behaves like the close button.
        if ((closeButton.isPressed()) || (Input.GetKeyDown(KeyCode.Escape)))
        {
            GameController.instance.unpauseGame();
            GameController.instance.exitToScoreScreen();
            close();
            //show your score, but no coin bonnus.. back to level 1
        }

    }

    public override void open(bool _overlay = true)
    {
        base.open(_overlay);

        GameController.instance.pauseGame();
        scoreText.setStringValue(GlobalSettings.instance.lastScore.ToString());
        watchButton.setClickable(true);

        if ((GameServices.IsVideoAdAvailable()) && (!GameController.instance.hasWatchedVideoAd))
        {
            watchGreyedOut.SetActive(false);


        }
        else
        {
            watchButton.setClickable(false);
            watchGreyedOut.SetActive(true);
        }

        // Counts above 2 stay at the top price of 100.
        if (GameController.instance.nContinue <= 2)
        {
            cost = costs[GameController.instance.nContinue];
        }
        else
        {
            cost = costs[2];
        }

        costText.setStringValue("A" + cost.ToString());

        GameServices.TrackScreenView("Continue Popup");

    }


}
