// The game's side of the platform services: achievements, purchases, sign-in, rewarded video and
// the remote ads config.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ServicesTests : Stage
{
    /// <summary>
    /// Sign-in state and the recorded achievement list are statics, so each test starts with no
    /// sign-in call made and nothing recorded.
    /// </summary>
    public ServicesTests()
    {
        GoogleSignoutListener.hasCalledSignIn = false;
        GameServices.achievements.Clear();
    }

    /// <summary>
    /// Counts only lines printed exactly as "services: " plus the given text; a line with more
    /// after it is not counted.
    /// </summary>
    int Shown(string line) { return printed.Count(l => l == "services: " + line); }

    /// <summary>
    /// Adds the component to a new object inside EngineLoop.Build and hands back the instance
    /// captured in the callback, which is set only once Build has run it.
    /// </summary>
    static T Make<T>(string name) where T : Component
    {
        T made = null;
        EngineLoop.Build(() => made = new GameObject(name).AddComponent<T>());
        return made;
    }

    [Fact]
    public void AchievementsReachTheServicesOnlyWhenSignedIn()
    {
        // Reported while signed out, none of the four are recorded; once signed in, all four
        // arrive in the order reported.
        Achievements.ACHIEVEMENTS[] some = { Achievements.ACHIEVEMENTS.GOPOGO_SCORE_25, Achievements.ACHIEVEMENTS.GOPOGO_LEVEL_10,
            Achievements.ACHIEVEMENTS.GOPOGO_STOMP_100_ENEMIES, Achievements.ACHIEVEMENTS.GOPOGO_UNLOCK_A_CHARACTER };
        foreach (Achievements.ACHIEVEMENTS a in some) Achievements.report(a);
        Assert.Empty(GameServices.achievements);

        GameServices.signedIn = true;
        foreach (Achievements.ACHIEVEMENTS a in some) Achievements.report(a);
        Assert.Equal(some.Select(a => a.ToString()), GameServices.achievements);
    }

    [Fact]
    public void CoinAchievementOnlyOnceEveryLevelCoinIsCollected()
    {
        GlobalSettings gs = Make<GlobalSettings>("GlobalSettings");
        GameServices.signedIn = true;
        // Every level's collected count is set to its total, then level 39's to one short, so the
        // check fails with a single coin missing.
        for (int i = 0; i < GlobalSettings.TOTAL_LEVELS; i++) PlayerPrefs.SetInt("coins collected lvl" + i, gs.getTotalCoinsInLevel(i));
        PlayerPrefs.SetInt("coins collected lvl39", gs.getTotalCoinsInLevel(39) - 1);
        Achievements.checkCoinsAchievements();
        Assert.Empty(GameServices.achievements);

        gs.levelSelected = 39;
        // One coin collected in level 39 completes its count, and the next check reports
        // ALL_LEVEL_COINS.
        gs.addCoinCollected(1, true, 2, 3);
        Achievements.checkCoinsAchievements();
        Assert.Equal(new[] { "ALL_LEVEL_COINS" }, GameServices.achievements);
    }

    [Fact]
    public void PromotionOpensItsUnitsAndTheTitleWaitsUntilItCloses()
    {
        Program.Start("title screen");
        Program.Run("wait 10");
        CrossPromotion.instance.OpenMoreRalnozo();
        // Escape leaves the promotion open, since the tap that follows still reaches promotion 2,
        // and no exit is sent to the services.
        Program.Run("key escape");
        Program.Run("tap promotion 2");
        Assert.Contains("open url: http://www.games-studio.example/promotion/promotion-2", printed);

        // The close button lies over tap-to-start, which must not take the same tap.
        Program.Run("tap promotion close");
        Assert.False(CrossPromotion.instance.crossPromotionCurrentlyDisplayed);
        Assert.Null(GameObject.Find("promotion 1"));
        // After 60 frames the scene is still the title, so the closing tap did not also start the
        // game.
        Program.Run("wait 60");
        Assert.Equal("title screen", Application.loadedLevelName);
        Assert.DoesNotContain(printed, l => l.StartsWith("services: exit"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void PromotionUnitOverALevelButtonOnlyOpensItsPage()
    {
        Program.Start("level selection");
        // No server: the image requests fail at once, on this machine.
        foreach (AdUnit unit in CrossPromotion.instance.adUnits) unit.imageUrl = "http://127.0.0.1:9/";
        // Promotion 1 lies over the first level's button.
        foreach (string line in new[] { "wait 10", "tap more games", "touch 100 648", "release", "wait 60" }) Program.Run(line);
        // The touch lands on promotion 1, so its page opens and the level button beneath it starts
        // no game.
        Assert.Contains("open url: http://www.games-studio.example/promotion/promotion-1", printed);
        Assert.DoesNotContain("scene: game", printed);
        Assert.Empty(EngineLoop.errors);
    }

    static void FallOffTheFirstPlatform()
    {
        // Touch, drag 300 left, hold 300 frames, then release; in these tests this ends with the
        // continue popup open.
        foreach (string line in new[] { "touch 320 568", "drag -300 10", "wait 300", "release", "wait 60" }) Program.Run(line);
    }

    [Fact]
    public void WatchedVideoContinuesTheRunOnce()
    {
        PlayerPrefs.SetInt("endless mode", 1);
        PlayerPrefs.SetInt("has seen tutorial", 1);
        // A fixed seed makes every run of this test play the same.
        UnityEngine.Random.InitState(1);
        Program.Start("game");
        // Loads a video ad so the watch button has one to play.
        GameServices.LoadVideoAd("zone");
        Program.Run("wait 60");
        FallOffTheFirstPlatform();
        Assert.NotNull(GameObject.Find("continue popup"));

        Program.Run("tap continue watch");
        Assert.Equal(1, Shown("show video ad: watched"));
        Assert.True(GameController.instance.hasWatchedVideoAd);
        // The video gives the continue on its own: nContinue stays 0, the popup closes and
        // deadTimer is back to 0.
        Assert.Equal(0, GameController.instance.nContinue);
        Assert.Null(GameObject.Find("continue popup"));
        Assert.Equal(0, GameController.instance.character.deadTimer);

        // The second fall offers only the greyed-out watch button; tapping it plays no second
        // video and the popup stays.
        FallOffTheFirstPlatform();
        Assert.NotNull(GameObject.Find("watch greyed out"));
        Program.Run("tap continue watch");
        Assert.Equal(1, Shown("show video ad: watched"));
        Assert.NotNull(GameObject.Find("continue popup"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void FetchedPricesAreFormattedIntoTheStoreTiers()
    {
        Make<InAppPurchaseListener>("InAppPurchaseListener");
        // The three prices cover a currency code before the number, a sign before it and a sign
        // after it.
        GameServices.storeProducts = new Dictionary<string, string>() { { "coins_tier_1", "USD0.99" }, { "coins_tier_2", "£1.99" }, { "coins_tier_3", "2,99€" } };
        GameServices.FetchInAppProducts();
        // A currency code becomes its sign as it stands; a sign gets a space before the number.
        Assert.Equal("$0.99", StorePopup.tierPrices["coins_tier_1"]);
        Assert.Equal("£ 1.99", StorePopup.tierPrices["coins_tier_2"]);
        Assert.Equal("2,99 €", StorePopup.tierPrices["coins_tier_3"]);
    }

    [Fact]
    public void PaidAnswerAddsCoinsAndRemovesAds()
    {
        Program.Start("level selection");
        Frames(2);
        Program.Run("tap remove ads");
        Assert.Equal(1, Shown("buy remove ads: unpaid"));
        // The request is unpaid, so AdsRemoved keeps its false until billing answers.
        Assert.Equal("false", PlayerPrefs.GetString("AdsRemoved", "false"));
        InAppPurchaseListener listener = GameObject.Find("InAppPurchaseListener").GetComponent<InAppPurchaseListener>();
        // Calling the listener directly plays billing's answers: ads removed, and tier 2 brings
        // the total to 400.
        listener.RemoveAds();
        listener.PurchaseCompleted("coins_tier_2");
        Assert.Equal(400, GlobalSettings.instance.totalCoins);
        Program.Run("text coins");
        Assert.Contains("text coins: 400", printed);

        GameServices.LoadAd("unit");
        // Six restarts with an ad loaded still show none, since ads are removed.
        for (int i = 0; i < 6; i++) AdsManager.instance.RestartPressed();
        Frames(1);
        Assert.Equal(0, Shown("show ad"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void SignOutTurnsAutoSignInOffForTheNextStart()
    {
        Program.Start("intro");
        // 400 frames run the intro long enough for its automatic sign-in, which saves auto sign in
        // as 1.
        Program.Run("wait 400");
        Assert.Equal(1, Shown("sign in"));
        Assert.Equal(1, PlayerPrefs.GetInt("auto sign in"));

        Program.Run("tap google play");
        Assert.Equal(1, Shown("sign out"));
        Assert.Equal(0, PlayerPrefs.GetInt("auto sign in"));

        // The next start of the app.
        EngineLoop.Reset();
        GlobalSettings.instance = null;
        SoundManager.instance = null;
        // Prices are cleared so the next start has to fetch them again.
        StorePopup.tierPrices.Clear();
        PlayerPrefs.path = PlayerPrefs.path;
        Program.Start("intro");
        Frames(2);
        Assert.Contains("services: fetch in-app products", printed);
        Assert.Equal(1, Shown("sign in"));
        Assert.Empty(EngineLoop.errors);
    }

    /// <summary>Starts AdsManager with the process's proxy at a one-answer server on this machine.</summary>
    void FetchConfig(string status, string config)
    {
        // Port 0 takes any free port; it is read back from LocalEndpoint for the proxy address.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        // The default proxy is global to the process, so it is saved and put back in finally even
        // if an assert fails.
        IWebProxy before = HttpClient.DefaultProxy;
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
        // Serves exactly one connection; every request goes through the proxy, so this answers
        // whatever URL AdsManager asks for with the given status and body.
        Task serving = Task.Run(() =>
        {
            using (TcpClient c = server.AcceptTcpClient())
            {
                NetworkStream s = c.GetStream();
                StreamReader request = new StreamReader(s);
                // ReadLine returns empty at the blank line ending the headers, or null if the
                // client closes; either ends the loop.
                while (!string.IsNullOrEmpty(request.ReadLine())) { }
                byte[] body = Encoding.UTF8.GetBytes(config);
                // Content-Length counts the UTF-8 bytes of the body, not its characters.
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                s.Write(head, 0, head.Length);
                s.Write(body, 0, body.Length);
            }
        });
        try
        {
            Make<AdsManager>("AdsManager");
            // Waits up to 5 seconds for the request to be served; false fails the test.
            Assert.True(serving.Wait(5000));
            // The coroutine goes on once the request is done.
            for (int i = 0; i < 50; i++) { Frames(1); Thread.Sleep(10); }
        }
        finally
        {
            HttpClient.DefaultProxy = before;
            server.Stop();
        }
    }

    /// <summary>
    /// The android config sets time mode, a 1000-second frequency, a start of 0 for session 0 and
    /// 1000 for session 1, an end-screen display after a 0.5 delay, and Apple ads on.
    /// </summary>
    const string TimeConfig = "<ads><config platform=\"ios\"><mode>game</mode></config><config platform=\"android\"><mode>time</mode>"
        + "<frequency>1000</frequency><start>0</start><start session=\"1\">1000</start><display delay=\"0.5\">onEndScreen</display>"
        + "<enabled>true</enabled><useAppleAds>true</useAppleAds></config></ads>";

    [Fact]
    public void FetchedConfigSwitchesToTimeModeShownOnTheEndScreen()
    {
        // The phone's locale writes decimals with a comma; the config's delay keeps its dot.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { FetchConfig("200 OK", TimeConfig); }
        finally { CultureInfo.CurrentCulture = culture; }
        // use apple ads printed once shows the fetched config was applied.
        Assert.Equal(1, Shown("use apple ads"));
        GameServices.LoadAd("unit");
        // Session 0 takes the start of 0 seconds; the whole second after the start must pass.
        Thread.Sleep(1000);
        // In this mode a restart is not where ads are shown.
        AdsManager.instance.RestartPressed();
        Frames(1);
        Assert.Equal(0, Shown("show ad"));

        // The end-screen ad waits for its delay: none after 25 frames, one after 35.
        AdsManager.instance.EndOfGame();
        Frames(25);
        Assert.Equal(0, Shown("show ad"));
        Frames(10);
        Assert.Equal(1, Shown("show ad"));
        // The next one waits for the frequency's 1000 seconds.
        GameServices.LoadAd("unit");
        // A freshly loaded ad at the next end of game is held back by the frequency.
        AdsManager.instance.EndOfGame();
        Frames(35);
        Assert.Equal(1, Shown("show ad"));
    }

    [Fact]
    public void FailedFetchKeepsTheDefaultsAndRestartsShowTheAd()
    {
        FetchConfig("404 Not Found", TimeConfig);
        // A 404 leaves the defaults in place, so Apple ads are not turned on.
        Assert.Equal(0, Shown("use apple ads"));
        GameServices.LoadAd("unit");
        // Game based, after two games, shown on restart: the try-again popup's yes, the score screen's play.
        Program.Start("game");
        for (int i = 0; i < 2; i++)
        {
            Frames(5);
            GameController.instance.tryAgainPopup.open(true);
            Program.Run("tap try again yes");
            Frames(100);
        }
        Assert.Equal(0, Shown("show ad"));
        // In endless mode the third game ends on the score screen, whose play button is the
        // restart that shows the ad.
        GlobalSettings.instance.endlessMode = true;
        GameController.instance.exitToScoreScreen();
        Frames(200);
        Program.Run("tap play");
        Frames(1);
        Assert.Equal(1, Shown("show ad"));
        Assert.Empty(EngineLoop.errors);
    }
}
