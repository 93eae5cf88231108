// A fresh start for each test: the engine stand-in is static, so tests run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Stage : IDisposable
{
    /// <summary>
    /// Every line the engine prints is collected here for the tests to search for scene loads,
    /// sounds and service calls.
    /// </summary>
    protected readonly List<string> printed = new List<string>();
    /// <summary>
    /// A unique temp file per test, so no test reads another's prefs; Dispose deletes it.
    /// </summary>
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

    protected Stage()
    {
        EngineLoop.Reset();
        GlobalSettings.instance = null;
        SoundManager.instance = null;
        GameServices.recordingSupported = true;
        GameServices.signedIn = GameServices.adLoaded = GameServices.videoAdLoaded = false;
        StorePopup.tierPrices.Clear();
        PlayerPrefs.path = prefsFile;
        // The output delegate is static, so Dispose points it back at the console once the test is
        // over.
        EngineLoop.output = printed.Add;
    }

    protected static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

    public void Dispose()
    {
        EngineLoop.Reset();
        EngineLoop.output = Console.WriteLine;
        if (File.Exists(prefsFile)) File.Delete(prefsFile);
    }
}
