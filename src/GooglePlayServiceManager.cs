/*
 * Sets up Google Play Games when its object wakes, tries a silent sign-in at start, and offers a
 * static sign-in that shows leaderboards and reports the stored high score and level.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;

public class GooglePlayServiceManager : MonoBehaviour
{ 
    public void Awake()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
        .Build();

        // Turns on the plugin's debug logging.
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }

    private void Start()
    {
        // Silent attempt with no consent dialog, and its result is ignored.
        PlayGamesPlatform.Instance.Authenticate((success) => { }, true);
    }

    public static void SignInCallback(bool success)
    {
        if (success)
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI();
            // Each score goes to its own leaderboard, and the report callbacks discard the
            // outcome.
            PlayGamesPlatform.Instance.ReportScore(GameManager.env.highScore, "YOUR_TOP_SCORES_LEADERBOARD_ID", (state) => { });
            PlayGamesPlatform.Instance.ReportScore(GameManager.env.highLevel, "YOUR_TOP_LEVELS_LEADERBOARD_ID", (state) => { });
        }
    }

    public static void SignIn()
    {
        if (!PlayGamesPlatform.Instance.localUser.authenticated)
        {
            // Sign in with Play Game Services, showing the consent dialog
            // by setting the second parameter to isSilent=false.
            PlayGamesPlatform.Instance.Authenticate(SignInCallback, false);
        }
        else
        {
            // Show Leaderboard UI
            PlayGamesPlatform.Instance.ShowLeaderboardUI();
        }
    }
}
