using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
/// <summary>
/// Persistent singleton that decides when to show interstitial ads, using game counts or elapsed
/// seconds. Its defaults are replaced by a remote XML config.
/// </summary>
public class AdsManager : MonoBehaviour
{
#region Class Members

// Members
public static AdsManager instance;
// Enum Members
public enum AdsMode { TimeBased, GameBased };
public enum AdsDisplayMode { OnRestart , OnEndScreen}; 

// Default Configuration
protected AdsMode mode = AdsMode.GameBased;        // Game based or time based  
protected int frequency = 3;                       // Displayed every X games
protected int startThreshold = 2;                  // After X games or sessions
protected bool isEnabled = true;                   // Is the ad system enabled
protected string adsConfigURL = "http://www.games-studio.example/dev/gopogo/admob_config.xml"; // URL of XML config file
protected string platformFilter = "android";       // Platform to filter for

// current states
protected int currentSession;
protected AdsDisplayMode displayMode;
protected int endOfGameCount;
protected double startTime;
protected double lastAdDisplayedTime;
protected float delayBeforeDisplayingAd;
protected bool adsDelayedFlag;

#endregion

#region Ad Logic

void Awake()
{
    // Only the first instance survives scene loads, so the session count goes up once per app run.
    if (!instance)
    {
        Init();

        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    else
    {
        Destroy(gameObject);
    }
}

private void Init()
{
    // increment user session tracking
    currentSession = PlayerPrefs.GetInt("sessionNumber", 0);
    PlayerPrefs.SetInt("sessionNumber", currentSession + 1);
    PlayerPrefs.Save();

    // set platform
    if (Application.platform == RuntimePlatform.Android)
    {
        platformFilter = "android";
    }
    else if (Application.platform == RuntimePlatform.IPhonePlayer)
    {
        platformFilter = "ios";
    }

    // Build url with timestamp to avoid caching
    System.DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
    // The timestamp query string makes each request unique, so a cached copy of the config is
    // never returned.
    int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

    // load xml config file
    StartCoroutine(WaitForXMLFileRequest(new WWW(adsConfigURL + "?t=" + cur_time)));

    // setup start time to current time
	startTime = (System.DateTime.UtcNow - epochStart).TotalSeconds;

    // set default ads display count
    endOfGameCount = 0;
}

IEnumerator WaitForXMLFileRequest(WWW www)
{
    yield return www;

    // When the download fails, the defaults stay in place.
    if (www.error == null)
    {
        SetAdsParameters(www.text);     // if successful, apply the response
    }
}

// set ads parameters from config file
private void SetAdsParameters(string data)
{
    SortedDictionary<int, int> frequencyList = new SortedDictionary<int, int>();
    SortedDictionary<int, int> startThresholdList = new SortedDictionary<int, int>();

    XmlDocument reader = new XmlDocument();
    reader.XmlResolver = null;
	// Invalid XML or non-numeric values throw during parsing. Settings read before the error have
	// already been applied.
	reader.LoadXml(data);

	XmlNodeList xmlList = reader.GetElementsByTagName("ads");
    XmlNode adsElement = null;

    // select "ads" node
    if (xmlList.Count > 0)
        adsElement = xmlList.Item(0);

    if (adsElement == null)
        return;

    bool useAppleAds = false;

    // loop through each child of "ads"
	foreach( XmlNode child in adsElement.ChildNodes)            
	{
		 if(child.Name == "config")  
		 {
            // if "platform" is defined check if matches for this platform
             if ( child.Attributes.GetNamedItem("platform") != null )
             {
                  // Config blocks for another platform are skipped. Blocks with no platform
                  // attribute apply everywhere.
                  if ( child.Attributes.GetNamedItem("platform").Value != platformFilter )
                  {
                      continue;
                  }
             }

             // for each child of "config"
		     foreach( XmlNode c in child.ChildNodes)            
		     {
                    // read in config parameters .....
                    if( c.Name == "mode" )
                    {
                        mode = (c.InnerText == "time" ? AdsMode.TimeBased : AdsMode.GameBased );
                    }
                    else
                    if( c.Name == "display" )
                    {
                        displayMode = (c.InnerText == "onRestart" ? AdsDisplayMode.OnRestart : AdsDisplayMode.OnEndScreen);
                        if ( c.Attributes.GetNamedItem("delay") != null )
                        {
                            delayBeforeDisplayingAd = float.Parse(c.Attributes.GetNamedItem("delay").Value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    if( c.Name == "enabled" )
                    {
                        isEnabled = (c.InnerText == "true" ? true : false );
                    }
                    else 
                    if( c.Name == "useAppleAds" )
                    {
                        useAppleAds = (c.InnerText == "true" ? true : false );
                    } 
                    else
                    if( c.Name == "start" )
                    {
                        int s = 0;
                        // support for session based tweaking
                        if ( c.Attributes.GetNamedItem("session") != null )
                        {
                            s = int.Parse(c.Attributes.GetNamedItem("session").Value);
                        }
                        // Keyed by session. A repeated session value throws on Add.
                        startThresholdList.Add(s, int.Parse(c.InnerText));
                    }
                    else 
                    if( c.Name == "frequency" )
                    {
                        int s = 0;
                        // support for session based tweaking
                        if ( c.Attributes.GetNamedItem("session") != null )
                        {
                            s = int.Parse(c.Attributes.GetNamedItem("session").Value);
                        }

                        frequencyList.Add(s, int.Parse(c.InnerText));
                    } 
             }
          }
      }

      // The lists are sorted, so the entry with the highest session key that is still at or below
      // the current session wins. With keys 0 and 5, session 3 takes the value for key 0.
      foreach (KeyValuePair<int, int> entry in frequencyList)
      {
          if ( entry.Key <= currentSession )
          {
              frequency = entry.Value;
          }
      }

      foreach (KeyValuePair<int, int> entry in startThresholdList)
      {
          if ( entry.Key <= currentSession )
          {
              startThreshold = entry.Value;
          }
      }

      if ( useAppleAds )
      {
          GameServices.UseAppleAds();
      }
}

protected void DisplayAdsIfNeeded()
{
    // if ads is disabled or has been removed don't display any ads.
    if ( AreAdsRemoved() )
    {
        return;
    }

    // if based on time based
    if ( mode == AdsMode.TimeBased )
    {
        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);

        // get current time
        int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

        // determine if we past start time and we have pass the frequency requirements
        if (cur_time >= startTime + startThreshold && cur_time > lastAdDisplayedTime + frequency)
        {
            // check if ad is available
            if (GameServices.IsAdLoaded())
            {
                adsDelayedFlag = true;
                Invoke("ShowAd", delayBeforeDisplayingAd);

                lastAdDisplayedTime = cur_time;
            }
        }
    }
    else
    //if based on game count
    if ( mode == AdsMode.GameBased )
    {
        // determine if we have pass the start threshold and the number of games played is a multiple of frequency parameter
        if ( endOfGameCount >= startThreshold && ( endOfGameCount - startThreshold ) % frequency == 0 )
        {
            // check if ad is available
            if ( GameServices.IsAdLoaded() )
            {
                adsDelayedFlag = true;
                Invoke("ShowAd", delayBeforeDisplayingAd);
            }
            else
            {
                // if ad not available decrement current ad count, so we can try again.
                endOfGameCount--; 
            }
        }

        // increment ad count
        endOfGameCount++; 
    }
    else
    {
        adsDelayedFlag = false;
    }
         
}

protected void ShowAd()
{
    GameServices.ShowAd(); 

    // Keeps ShouldWaitForAds true for 0.5 seconds after the ad is shown.
    Invoke("DisableDelayFlag", 0.5f);
}

protected void DisableDelayFlag()
{
    adsDelayedFlag = false;
}


#endregion

#region Public Methods

// called when the player gets to the end of game screen
public void EndOfGame()
{
    // if configured to show ads on end of game then display them
    if (displayMode == AdsDisplayMode.OnEndScreen)
    {
        DisplayAdsIfNeeded();
    }
}

// called when the player restarts a game
public void RestartPressed()
{
    // if configured to display ad on restart, do so.
    if (displayMode == AdsDisplayMode.OnRestart)
    {
        DisplayAdsIfNeeded();
    }
}

public bool AreAdsRemoved()
{
    string adsRemoved = PlayerPrefs.GetString("AdsRemoved", "false");
    // Ads are off if they were bought away or the config disabled them.
    return (adsRemoved == "true" || !isEnabled);
}

public bool ShouldWaitForAds()
{
    return adsDelayedFlag; 
}

public int GetCurrentSession()
{
    return currentSession;
}

/// <summary>
/// Uses the same timing test as DisplayAdsIfNeeded but changes no state.
/// </summary>
protected bool ShouldLoadAd()
{
    // if remove ads unlocked, ads are disabled, then do not show.
    if (AreAdsRemoved())
    {
        return false;
    }

    // if based on time based
    if (mode == AdsMode.TimeBased)
    {
        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);

        // get current time
        int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

        // determine if we past start time and we have pass the frequency requirements
        if (cur_time >= startTime + startThreshold && cur_time > lastAdDisplayedTime + frequency)
        {
            return true; 
        }
    }
    else
    //if based on game count
    if (mode == AdsMode.GameBased)
    {
        if (endOfGameCount >= startThreshold && (endOfGameCount - startThreshold) % frequency == 0)
        {
            return true; 
        }
    }
    return false; 
}

public void LoadAd()
{
    if ( ShouldLoadAd() )
    {
        GameServices.LoadAd("YOUR_ADMOB_FULLSCREEN_AD_UNIT_ID"); 
    }
}

#endregion
}
