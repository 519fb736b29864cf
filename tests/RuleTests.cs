/*
 * These tests check the rules under the jobs. They cover the level settings by band, goal scoring
 * with combos and fire balls, when the second chance is offered, taking over old preferences,
 * refusing a save of the wrong type, and the turn point of a moving row. Most tests set fields on
 * GameManager.env directly and then reload or redraw the scene, and they do not drive play through
 * commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// <summary>
/// Impostor can be written by BinaryFormatter and has a highScore field set to 5. A 0 after loading
/// it shows that none of its data was taken.
/// </summary>
[Serializable]
public class Impostor
{
    public int highScore = 5;
}

// The rules, branches and error paths that the jobs rest on.
public class RuleTests
{
    /// <summary>
    /// This reads GameManager.env on every use, so each test sees the instance that its own
    /// Launch.Start built.
    /// </summary>
    static GameManager game => GameManager.env;

    [Fact]
    public void CreateLevel_sets_balls_rows_and_move_types_by_level_band()
    {
        Launch.Start();
        Game.Command("play");
        // Each tuple gives a level, its ball count, the range for its row count and the highest
        // move type. For example, level 11 has 7 balls, 2 to 4 rows and types 1 to 4.
        var bands = new[] { (1, 5, 1, 2, 1), (4, 5, 1, 2, 2), (7, 6, 1, 3, 3), (10, 6, 1, 3, 4), (11, 7, 2, 4, 4), (16, 8, 1, 4, 5), (21, 10, 2, 5, 5) };
        foreach (var (level, balls, fewestRows, mostRows, highestType) in bands)
        {
            int gems = 0;
            // The row count, types and gems are checked over 30 loads per band. An InRange check
            // or a single gem on any load needs repeated loads to show up.
            for (int round = 0; round < 30; round++)
            {
                game.CleanScene();
                game.currentLevel = level;
                game.LoadScene();
                Assert.Equal(balls, game.ballons.Length);
                Assert.InRange(game.level.nbRank, fewestRows, mostRows);
                foreach (var row in game.enemies.Take(game.level.nbRank).Select(e => e.GetComponent<GoalieController>()))
                {
                    Assert.InRange(row.typeMove, 1, highestType);
                    // A gem is up exactly when goalies 1 and 3 are up and goalie 2 is down.
                    Assert.Equal(row.gem.activeSelf, row.goalie1.activeSelf && row.goalie3.activeSelf && !row.goalie2.activeSelf);
                    gems += row.gem.activeSelf ? 1 : 0;
                }
            }
            // Gems appear from level 7 on and never below it.
            Assert.Equal(level >= 7, gems > 0);
        }
    }

    [Fact]
    public void But_adds_the_level_value_doubles_in_a_combo_and_sets_balls_on_fire()
    {
        Launch.Start();
        Game.Command("play");
        game.CleanScene();
        // At level 6 a plain goal is worth 6, the level value.
        game.currentLevel = 6;
        game.LoadScene();
        var infos = MenuManager.env.infosLevel.GetComponent<InfosLevelController>();
        Host.Frames(1.1f);
        game.score = 0;

        var scores = Enumerable.Range(0, 5).Select(_ => { infos.But(0); return game.score; }).ToArray();
        // The totals run 6, 12, 24, 48, 96, so each later goal in the run doubles the running
        // total.
        Assert.Equal(new[] { 6, 12, 24, 48, 96 }, scores);
        // After five goals in a row, the next ball (index 5) is tagged as on fire and uses the
        // fire material.
        Assert.Equal("BallonOnFire", game.ballons[5].tag);
        Assert.Same(infos.ballonOnFireMat, game.ballons[5].GetComponent<Renderer>().material);

        Host.Frames(1.1f);
        game.score = 0;
        infos.But(2);
        // After a pause, But(2) gives 60 (6 × 5 × 2), where But(0) gave 6.
        Assert.Equal(6 * 5 * 2, game.score);

        Host.Frames(1.1f);
        infos.firedBallons = 0;
        for (int i = 0; i < 5; i++)
            infos.But(0);
        // Five more goals after the fire count is reset set firstOnFire.
        Assert.True(game.firstOnFire);
        game.CleanScene();
        game.LoadScene();
        Assert.Equal("BallonOnFire", game.ballons[0].tag);
        // The next load of the level lights ball 0 and clears the flag.
        Assert.False(game.firstOnFire);
    }

    [Fact]
    public void The_second_chance_is_offered_after_three_rounds_without_or_at_sixty_percent_of_the_best()
    {
        Launch.Start();
        bool Offered(int score, int highScore, int roundsWithout, bool usedLastRound)
        {
            game.score = score;
            game.highScore = highScore;
            game.notUseSecondChance = roundsWithout;
            game.useSecondChance = usedLastRound;
            // The menu is shown only long enough to read its buttons, then hidden, so each case
            // starts from the same menu state.
            MenuManager.env.gameOverMenu.SetActive(true);
            var offered = Game.Screen().Contains("[Chance]");
            MenuManager.env.gameOverMenu.SetActive(false);
            return offered;
        }

        // 61 of a best of 100 is over 60%, so the chance is offered.
        Assert.True(Offered(61, 100, 0, false));
        Assert.False(Offered(59, 100, 2, false));
        // A score of 0 still gets the offer after three rounds without a chance.
        Assert.True(Offered(0, 100, 3, false));
        // A full score gets no offer when the chance was used in the last round.
        Assert.False(Offered(100, 100, 3, true));
    }

    [Fact]
    public void Old_preferences_are_taken_over_once_and_deleted()
    {
        var folder = Launch.Folder();
        void OldPreferences(int diamonds)
        {
            PlayerPrefs.SetInt("Diamonds", diamonds);
            PlayerPrefs.SetInt("HighScore", 30);
            PlayerPrefs.SetInt("HighLevel", 4);
            PlayerPrefs.SetInt("CharacterSelected", 2);
            PlayerPrefs.SetString("ListCharacters2", "{\"isAcquired\":true}");
            PlayerPrefs.SetString("ListCharacters5", "{\"isAcquired\":false}");
        }
        // The old keys are written before the scene is built, so the first launch finds them.
        Launch.Start(folder, () => OldPreferences(12));

        Assert.Equal((12, 30, 4, 2), (game.diamonds, game.highScore, game.highLevel, game.characterSelected));
        // Of the 60 character slots, only slot 2 is marked acquired, because ListCharacters5 says
        // false.
        Assert.Equal(new[] { 2 }, Enumerable.Range(0, 60).Where(i => game.infosCharacters[i]));
        Assert.False(PlayerPrefs.HasKey("Diamonds"));

        Launch.Start(folder, () => OldPreferences(99));
        // The second launch keeps 12 and ignores the 99 in the preferences.
        Assert.Equal(12, game.diamonds);
    }

    [Fact]
    public void A_save_holding_another_type_is_refused_and_the_defaults_stay()
    {
        var folder = Launch.Folder();
        using (var file = File.Create(Path.Combine(folder, "gamesave.dat")))
        {
            var formatter = new BinaryFormatter();
            formatter.Serialize(file, 1);
            // The file holds an int followed by an Impostor, so its layout fits but its type does
            // not.
            formatter.Serialize(file, new Impostor());
        }
        var errors = Launch.Printed(() => Launch.Start(folder), errors: true);

        Assert.Contains("Unexpected type in save file: Impostor", errors);
        Assert.Equal(0, game.highScore);
    }

    [Fact]
    public void A_half_turn_on_the_left_turns_back_near_minus_3_67_and_later_ones_still_start()
    {
        Launch.Start();
        Game.Command("play");
        game.CleanScene();
        var row = game.enemies[0].GetComponent<GoalieController>();
        row.typeMove = 2;
        row.gameObject.SetActive(true);
        row.DoMovement();

        float last = 0, heading = 0;
        float? leftTurn = null, laterTurn = null;
        // The loop stops at the first turn after the left one, or after 30000 frames.
        for (int frame = 0; frame < 30000 && laterTurn == null; frame++)
        {
            Host.Frame();
            float x = row.transform.position.x, step = x - last;
            // A turn is a step against the last heading while x is within 5 of the centre.
            if (step * heading < 0 && Math.Abs(x) < 5)
            {
                if (leftTurn == null && last < 0)
                    leftTurn = last;
                else if (leftTurn != null)
                    laterTurn = last;
            }
            // Frames with no movement keep the old heading, so a pause is not counted as a turn.
            if (step != 0)
                heading = step;
            last = x;
        }

        // The first left turn is at -3.67 when rounded to one decimal place.
        Assert.Equal(-3.67f, leftTurn.Value, 1);
        Assert.NotNull(laterTurn);
    }
}
