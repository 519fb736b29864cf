/*
 * Starts Unity Ads and shows plain or rewarded video ads; a finished rewarded video reloads the
 * level and hides the game-over menu.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using DG.Tweening;

public class UnityManager : MonoBehaviour
{
    #region Awake
    private void Awake()
    {
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
    }
    #endregion

    #region Ad Section

    public static void AdvertShow()
    {
        Advertisement.Show();
    }

    public static void ShowRewardedVideo()
    {
        var options = new ShowOptions();
        options.resultCallback = HandleShowResult;

        Advertisement.Show("rewardedVideo", options);
    }

    /// <summary>
    /// Only a finished video grants the extra chance.
    /// </summary>
    private static void HandleShowResult(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            FacebookManager.OneMoreChance_Shown();

            GameManager.env.CleanScene();
            GameManager.env.LoadScene();

            MenuManager.env.canPlay = true;
            MenuManager.env.gameOverMenu.SetActive(false);
        }
        else if (result == ShowResult.Skipped || result == ShowResult.Failed)
        {
            // Completes the "delayReward" tween without firing its callbacks.
            DOTween.Complete("delayReward", false);
        }
    }

    #endregion
}
