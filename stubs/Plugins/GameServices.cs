// Stand-in for the phone's platform services plugin (ads, billing, sign-in, achievements and
// leaderboard, analytics, screen recording, share, exit dialog). Each action prints one line and
// keeps the state the game reads back; answers come the way the services send them, by message
// to the listener objects named after them. Billing always answers unpaid: a purchase never
// completes on its own.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class GameServices
{
    /// <summary>Whether the player is signed in and ads are loaded; tests set them to start afresh.</summary>
    public static bool signedIn;
    public static bool adLoaded;
    public static bool videoAdLoaded;
    public static bool recordingSupported = true;
    /// <summary>The store's products and their prices, as the billing service lists them.</summary>
    public static Dictionary<string, string> storeProducts = new Dictionary<string, string>();
    public static readonly List<string> achievements = new List<string>();
    public static readonly Dictionary<string, int> scores = new Dictionary<string, int>();

    static void Print(string call) { EngineLoop.output("services: " + call); }

    static void Answer(string listener, string method, object value = null)
    {
        GameObject go = GameObject.Find(listener);
        if (go != null) go.SendMessage(method, value);
    }

    public static bool IsPlayerSignedIn() { return signedIn; }
    public static bool IsAdLoaded() { return adLoaded; }
    public static bool IsVideoAdAvailable() { return videoAdLoaded; }
    public static bool recordingIsSupported() { return recordingSupported; }

    public static void GooglePlayServicesUserSignIn() { Print("sign in"); SignIn(); }
    public static void ForceSignIn() { Print("force sign in"); SignIn(); }

    static void SignIn()
    {
        signedIn = true;
        Answer("GoogleSignoutListener", "ActivateAutoSignIn");
    }

    public static void ForceSignOut()
    {
        Print("sign out");
        signedIn = false;
        Answer("GoogleSignoutListener", "CancelAutoSignIn");
    }

    public static void FetchInAppProducts()
    {
        Print("fetch in-app products");
        Answer("InAppPurchaseListener", "PricesFetched", JsonSerializer.Serialize(storeProducts));
    }

    public static void BuyInApp(string product) { Print("buy " + product + ": unpaid"); }
    public static void RemoveAdsInApp() { Print("buy remove ads: unpaid"); }

    public static void LoadAd(string unit) { Print("load ad " + unit); adLoaded = true; }
    public static void ShowAd() { Print("show ad"); adLoaded = false; }
    public static void UseAppleAds() { Print("use apple ads"); }
    public static void LoadVideoAd(string zone) { Print("load video ad " + zone); videoAdLoaded = true; }

    public static void ShowVideoAd()
    {
        if (!videoAdLoaded) { Print("show video ad: none loaded"); return; }
        Print("show video ad: watched");
        Answer("IcentivizedAdListener", "VideoAdWatched");
    }

    public static void UnlockAchievement(string id) { Print("achievement " + id); achievements.Add(id); }
    public static void ShowAchievements() { Print("show achievements"); }
    public static void SubmitScore(string board, int score) { Print("submit score " + score + " to " + board); scores[board] = score; }
    public static void ShowLeaderboard(string board) { Print("show leaderboard " + board); }

    public static void StartGoogleAnalytics(string id) { Print("start analytics " + id); }
    public static void TrackScreenView(string screen) { Print("screen view " + screen); }
    public static void TrackEvent(string category, string action, string label) { Print("event " + category + " / " + action + " / " + label); }

    public static void startNextRecording() { Print("start recording"); }
    public static void stopCurrentRecording() { Print("stop recording"); }
    public static void showPreviewRecording() { Print("show recording preview"); }

    public static void SocialShareWithScreenshot(string kind, string text) { Print("share " + kind + ": " + text); }

    public static void ShowExitConfirm()
    {
        Print("exit dialog: confirmed");
        Answer("TitleScreen", "Quit", "confirmed");
    }
}
