/*
 * Each test starts the game afresh with Launch.Start, which clears the static GameManager,
 * MenuManager and BackupManager instances and builds the scene with its save in a temporary
 * folder. The test then drives the game with text commands and checks Game.Screen, the live
 * GameManager state and the console output captured by Launch.Printed. All tests share these
 * static instances, so the assembly turns off parallel test runs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// One test a job of the game, played through the example's scene and commands.
public class JobTests
{
    /// <summary>
    /// This reads GameManager.env on every use, so it follows the new instance that each
    /// Launch.Start creates; a cached field would keep the old one after a relaunch.
    /// </summary>
    static GameManager game => GameManager.env;

    [Fact]
    public void Launch_writes_a_fresh_save_and_sets_up_the_scene()
    {
        var folder = Launch.Folder();
        // The startup output goes to a captured writer, so the log lines from the first frame can
        // be checked below.
        var printed = Launch.Printed(() => Launch.Start(folder));

        // The save file exists straight after the first launch, even though the folder started
        // empty.
        Assert.True(File.Exists(Path.Combine(folder, "gamesave.dat")));
        // The player object is named after the selected character index, which is 0 on a fresh
        // save and 3 in the quit test.
        Assert.Equal("Player0", game.player.name);
        Assert.False(game.player.activeSelf || game.cageGoal.activeSelf);
        Assert.All(game.enemies, row => Assert.False(row.activeSelf));
        Assert.Contains("Facebook: app activated", printed);
        Assert.Contains("silent sign-in failed", printed);
        Assert.Contains("Ads: initialised", printed);
        // The screen text is the active menu, its buttons, then the diamond count.
        Assert.Equal("Start: [Play] | diamonds 0", Game.Screen());
    }

    [Fact]
    public void Play_starts_level_one_with_an_icon_a_ball()
    {
        Launch.Start();
        var printed = Launch.Printed(() => Game.Command("play"));

        Assert.Contains("Facebook event: game_start", printed);
        // Level 1 has five balls, and each waiting ball shows as one "o".
        Assert.Equal("HUD: Level=LEVEL 1 Score=0 o o o o o | diamonds 0", Game.Screen());
        Assert.True(game.player.activeSelf && game.cageGoal.activeSelf && MenuManager.env.canPlay);
        Assert.Equal(5, game.ballons.Length);
        // Exactly level.nbRank rows are active, counted from the front of the enemies array.
        Assert.Equal(game.level.nbRank, game.enemies.Count(row => row.activeSelf));
    }

    [Fact]
    public void A_tap_kicks_only_the_ball_at_the_foot_and_the_queue_rolls_forward()
    {
        Launch.Start();
        Game.Command("play");
        // With every row put away, nothing stands between the first ball and the cage.
        Launch.Rows();
        var balls = game.ballons;
        Game.Command("tap");

        Assert.True(balls[0].transform.position.z > 10);
        // Only the kicked ball leaves z -8; the other four keep their depth.
        Assert.All(balls.Skip(1), ball => Assert.Equal(-8, ball.transform.position.z));
        // Ball 1 has slid to x 0 to within three decimals, so it is now at the foot.
        Assert.Equal(0, balls[1].transform.position.x, 3);
        // After one kick, four balls still wait and one is shown as spent.
        Assert.Contains("o o o o x", Game.Screen());
    }

    [Fact]
    public void A_ball_in_the_cage_scores_and_a_gem_hit_gives_a_diamond()
    {
        Launch.Start();
        Game.Command("play");
        // Only the gem is up on row 0, so the shot hits it and still reaches the cage.
        Launch.Rows("gem");
        Game.Command("wait 1");
        Game.Command("tap");

        // At level 1 a goal is worth 1, and it counts toward both the level score and the total.
        Assert.Equal(1, game.level.score);
        Assert.Equal(1, game.score);
        Assert.Equal(1, game.diamonds);
        // A gem that has been hit is switched off, so it can give only one diamond.
        Assert.False(game.enemies[0].GetComponent<GoalieController>().gem.activeSelf);
    }

    [Fact]
    public void A_blocked_shot_bounces_back_and_only_then_ends_the_game()
    {
        Launch.Start();
        Game.Command("play");
        Launch.Rows();
        Game.Command("tap");
        Launch.Rows("goalie");
        // The tap goes to Host directly rather than through a command, so the test can step time
        // in parts and look between them.
        Host.Tap();
        Host.Frames(0.4f);

        // After 0.4 s the blocked ball has come back past its start at z -8, but the game-over
        // menu is not up yet.
        Assert.True(game.ballons[1].transform.position.z < -8);
        Assert.False(MenuManager.env.gameOverMenu.activeSelf);
        var printed = Launch.Printed(() => Host.Frames(0.3f));
        Game.Command("wait 1");

        Assert.Contains("Facebook event: game_over fb_level=1 game_duration=", printed);
        // The one goal before the block gives score 1 and highScore 1, and highLevel stays 0
        // because no level was won. Chance is offered because 1 is at least 60% of the best score
        // of 1.
        Assert.Equal("GameOver: level=LEVEL 1 score=1 highScore=1 highLevel=0 [Chance] [Leaderboard] [Restart] [Home] | diamonds 0", Game.Screen());
        Assert.False(MenuManager.env.canPlay);
    }

    [Fact]
    public void Scoring_every_ball_wins_the_level_and_play_resumes_on_the_next()
    {
        Launch.Start();
        Game.Command("play");
        Launch.Rows();
        // Five kicks with no rows in the way score all five balls of level 1.
        for (int i = 0; i < 5; i++)
            Game.Command("tap");

        // Winning the level adds one diamond and shows the next level's name.
        Assert.Equal("LevelWon: LevelUp=LEVEL 2 Shadow=LEVEL 2 | diamonds 1", Game.Screen());
        Assert.Equal(1, game.highLevel);
        Game.Command("wait 1.5");
        // The running total carries over while level.score starts again from 0.
        Assert.Equal("HUD: Level=LEVEL 2 Score=" + game.score + " o o o o o | diamonds 1", Game.Screen());
        Assert.True(MenuManager.env.canPlay);
        Assert.Equal(0, game.level.score);
    }

    [Fact]
    public void Rows_move_by_their_type_and_CleanScene_stops_and_resets_them()
    {
        Launch.Start();
        Game.Command("play");
        // Cleaning first removes the rows that play set up, so each row below moves only by the
        // type it is given.
        game.CleanScene();
        var rows = game.enemies.Select(row => row.GetComponent<GoalieController>()).ToArray();
        for (int type = 1; type <= 5; type++)
        {
            // Row i gets type i+1, which is why early[typeMove - 1] picks that row's own first
            // position.
            rows[type - 1].typeMove = type;
            rows[type - 1].gameObject.SetActive(true);
            rows[type - 1].DoMovement();
        }
        Host.Frames(0.1f);
        var early = rows.Select(row => row.transform.position.x).ToArray();
        Host.Frames(1.5f);
        // Every type from 1 to 5 changes x between 0.1 s and 1.6 s.
        Assert.All(rows, row => Assert.NotEqual(early[row.typeMove - 1], row.transform.position.x));

        game.CleanScene();
        Host.Frames(2);
        // Two seconds after CleanScene every row is still at x 0, so its movement was stopped and
        // not just paused.
        Assert.All(rows, row => Assert.Equal(0, row.transform.position.x));
        Assert.All(rows, row => Assert.False(row.gameObject.activeSelf || row.accelerate || row.halfTurnRandom));

        rows[0].typeMove = 0;
        rows[0].gameObject.SetActive(true);
        rows[0].DoMovement();
        // Type 0 is not a movement, and DoMovement switches the row off.
        Assert.False(rows[0].gameObject.activeSelf);
    }

    [Fact]
    public void A_second_chance_reloads_the_level_and_a_skipped_ad_closes_the_offer()
    {
        Launch.Start();
        // With score 0 and best 0, the 60% rule holds, so the chance is on offer.
        Launch.Lose();
        var printed = Launch.Printed(() => Game.Command("chance"));

        Assert.Contains("Facebook event: omc_shown", printed);
        Assert.Equal("HUD: Level=LEVEL 1 Score=0 o o o o o | diamonds 0", Game.Screen());
        Assert.True(MenuManager.env.canPlay && game.useSecondChance);

        Launch.Start();
        Launch.Lose();
        // A skipped ad does not give the chance. The game-over menu stays up and no longer shows
        // [Chance].
        Advertisement.result = ShowResult.Skipped;
        Game.Command("chance");
        Assert.Equal("GameOver: level=LEVEL 1 score=0 highScore=0 highLevel=0 [Leaderboard] [Restart] [Home] | diamonds 0", Game.Screen());
    }

    [Fact]
    public void Restart_starts_a_new_game_at_level_one()
    {
        Launch.Start();
        Launch.Lose(goalFirst: true);
        Game.Command("restart");

        Assert.Equal("HUD: Level=LEVEL 1 Score=0 o o o o o | diamonds 0", Game.Screen());
        Assert.True(MenuManager.env.canPlay);
        // A restart that skips the chance adds one to the count of rounds without it.
        Assert.Equal(1, game.notUseSecondChance);
    }

    [Fact]
    public void Home_goes_back_to_the_start_menu_with_the_scene_cleaned()
    {
        Launch.Start();
        Launch.Lose();
        var balls = game.ballons;
        // This flag is set only to show that going home clears it.
        game.useSecondChance = true;
        Game.Command("home");

        Assert.Equal("Start: [Play] | diamonds 0", Game.Screen());
        Assert.False(game.player.activeSelf || game.cageGoal.activeSelf);
        Assert.All(balls, ball => Assert.False(ball.activeInHierarchy));
        Assert.All(game.enemies, row => Assert.False(row.activeSelf));
        Assert.False(game.useSecondChance);
        Assert.Equal(0, game.notUseSecondChance);
    }

    [Fact]
    public void Leaderboard_signs_in_with_consent_and_reports_then_only_shows()
    {
        Launch.Start();
        Launch.Lose(goalFirst: true);
        var first = Launch.Printed(() => Game.Command("leaderboard"));
        var second = Launch.Printed(() => Game.Command("leaderboard"));

        Assert.Contains("Play Games: sign-in succeeded", first);
        // Once signed in, the second call reports and shows without signing in again.
        Assert.DoesNotContain("sign-in", second);
        Assert.Contains("Leaderboards: YOUR_TOP_SCORES_LEADERBOARD_ID 1, YOUR_TOP_LEVELS_LEADERBOARD_ID 0", second);
    }

    [Fact]
    public void Quitting_saves_what_the_next_launch_reads()
    {
        var folder = Launch.Folder();
        Launch.Start(folder);
        game.highScore = 42;
        game.highLevel = 7;
        game.diamonds = 9;
        game.characterSelected = 3;
        game.infosCharacters[3] = true;
        // Quitting writes the save that the next Start reads from the same folder.
        Host.Quit();
        Launch.Start(folder);

        Assert.Equal((42, 7, 9, 3), (game.highScore, game.highLevel, game.diamonds, game.characterSelected));
        Assert.True(game.infosCharacters[3]);
        Assert.Equal("Player3", game.player.name);

        // An empty save leaves the defaults, a level 1 start, and the quit writes a good save again.
        File.WriteAllBytes(Path.Combine(folder, "gamesave.dat"), new byte[0]);
        // The empty file is captured on the error stream so that the load failure stays out of the
        // test output.
        Launch.Printed(() => Launch.Start(folder), errors: true);
        // The defaults stay: best score 0 and a start at level 1.
        Assert.Equal((0, 1), (game.highScore, game.currentLevel));
        game.highScore = 5;
        Host.Quit();
        Launch.Start(folder);
        // The next launch reads 5, so the quit after a failed load wrote a save that loads
        // correctly.
        Assert.Equal(5, game.highScore);
    }

    [Fact]
    public void The_analytics_events_are_logged_with_their_parameters()
    {
        var printed = Launch.Printed(() =>
        {
            // These static calls need no scene. Each one prints the line checked below.
            FacebookManager.Banner_Shown();
            FacebookManager.Level_Achieved("4");
            FacebookManager.Ad_Shown_Interstitial();
            UnityManager.AdvertShow();
        });

        Assert.Contains("Facebook event: banner_shown", printed);
        Assert.Contains("Facebook event: fb_mobile_level_achieved fb_level=4", printed);
        Assert.Contains("Facebook event: ad_shown_interstitial", printed);
        Assert.Contains("Ads: interstitial shown", printed);
    }
}
