/*
 * Starts the Facebook SDK when its object wakes and offers static helpers that log named app
 * events, some carrying a level string and a game duration.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    private void Awake()
    {
        FBInit();
    }

    public void FBInit()
    {
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(() =>
            {
                // Runs only once initialization completes, so activation is never logged before
                // the SDK is ready.
                FB.ActivateApp();
            });
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    #region Default Events

    public static void Banner_Shown()
    {
        FB.LogAppEvent("banner_shown");
    }

    public static void Level_Achieved(string level)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_level"] = level;

        // The null argument means the event carries no value to sum, only its parameters.
        FB.LogAppEvent("fb_mobile_level_achieved", null, parameters);
    }

    public static void Game_Start()
    {
        FB.LogAppEvent("game_start");
    }

    #endregion

    #region Custom Events

    public static void Ad_Shown_Interstitial()
    {
        FB.LogAppEvent("ad_shown_interstitial");
    }

    public static void OneMoreChance_Shown()
    {
        FB.LogAppEvent("omc_shown");
    }

    public static void Game_Over(string level, float time)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_level"] = level;
        // Duration is sent as a float under a custom parameter name.
        parameters["game_duration"] = time;

        FB.LogAppEvent("game_over", null, parameters);
    }

    #endregion
}
