// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi): no server. A silent
// sign-in succeeds only after a sign-in with consent, which the player always gives; the leaderboards
// keep the best score each while signed in and are printed when shown.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class LocalUser
    {
        public bool authenticated;
    }

    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; private set; }

        public readonly LocalUser localUser = new LocalUser();
        readonly Dictionary<string, long> leaderboards = new Dictionary<string, long>();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Instance = new PlayGamesPlatform();

        // On a device this makes the platform the social one; here Instance is all there is.
        public static void Activate() { }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (!silent)
                localUser.authenticated = true;
            if (DebugLogEnabled)
                Debug.Log("Play Games: " + (silent ? "silent " : "") + "sign-in " + (localUser.authenticated ? "succeeded" : "failed"));
            callback(localUser.authenticated);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (localUser.authenticated && (!leaderboards.TryGetValue(board, out var best) || score > best))
                leaderboards[board] = score;
            callback(localUser.authenticated);
        }

        public void ShowLeaderboardUI() =>
            Debug.Log("Leaderboards: " + string.Join(", ", leaderboards.Select(b => b.Key + " " + b.Value)));
    }
}
