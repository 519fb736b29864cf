/*
 * Keeps the game's persistent state and builds each level. A single instance survives scene loads,
 * and Start spawns the player, the cage and five goalies once. LoadScene then sizes a level by its
 * number, configures and starts the needed goalies, and spawns the balls in a line. BallController
 * calls LevelUp or GameOver to end a round; these report to leaderboards and switch menus.
 * CleanScene destroys the balls and resets every goalie so the next LoadScene starts fresh.
 */
using System;

using GooglePlayGames.BasicApi;
using GooglePlayGames;

using DG.Tweening;

using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Singleton that the other scripts reach as GameManager.env.
    /// </summary>
    public static GameManager env;
    public GameObject[] fireworksFx = new GameObject[2];

    public Level level = new Level();
    public GameObject[] enemies = new GameObject[5];
    public GameObject ball, ballOnFire;

    public bool firstOnFire;

    public int indexBallon;
    public GameObject[] ballons;

    public GameObject gameCamera;
    public GameObject BallonMenu;
    public GameObject player, cageGoal, goalie;

    public bool useSecondChance;
    public int notUseSecondChance;

    public bool[] infosCharacters;
    public int characterSelected;

    public int currentLevel, highLevel;
    public int score, diamonds, highScore;
    public float gameDuration;


    public GameObject Player { get => player; }
    void Awake()
    {
        // A second instance destroys itself, so the first one's state stays in use.
        if (env != null && env != this)
            Destroy(gameObject);
        else
            env = this;

        DontDestroyOnLoad(gameObject);

        /* Load data */
        BackupManager.env.LoadData();

        // Set after LoadData, so each run starts at level 1 with a zero score and a plain first
        // ball.
        score = 0;
        currentLevel = 1;
        firstOnFire = false;
    }
    void Start()
    {
        SetUpScene();

        useSecondChance = false;
        notUseSecondChance = 0;
    }
    /// <summary>
    /// Pool built once: the goalies sit at z 3, 5, 7, 9 and 11, one per possible rank, and stay
    /// inactive until a level uses them.
    /// </summary>
    void SetUpScene()
    {
        var z = 3;
        SkinChoiceMenuController skinChoiceScript = MenuManager.env.choiceOfSkinMenu.GetComponent<SkinChoiceMenuController>();
        player = Instantiate(skinChoiceScript.allOtherCharacter[characterSelected], transform);
        player.SetActive(false);
        cageGoal = Instantiate(cageGoal, transform);
        cageGoal.SetActive(false);
        for (int i = 0; i < 5; i++)
        {
            enemies[i] = Instantiate(goalie, new Vector3(0, transform.position.y, z), Quaternion.identity, transform);
            enemies[i].GetComponent<GoalieController>().DisableAll();
            enemies[i].SetActive(false);
            z += 2;
        }
    }
    /// <summary>
    /// Random.Range on ints excludes its upper bound. The tiers therefore give 5, 6, 7, 8 or 10
    /// balls with 1-2, 1-3, 2-4, 1-4 and 2-5 ranks, never exceeding the five pooled goalies.
    /// </summary>
    void CreateLevel(int currentLevel)
    {
        switch (currentLevel)
        {
            case 1: case 2: case 3: case 4: case 5:
                level.SetData(5, UnityEngine.Random.Range(1, 3));
                break;
            case 6: case 7: case 8: case 9: case 10:
                level.SetData(6, UnityEngine.Random.Range(1, 4));
                break;
            case 11: case 12: case 13: case 14: case 15:
                level.SetData(7, UnityEngine.Random.Range(2, 5));
                break;
            case 16: case 17: case 18: case 19: case 20:
                level.SetData(8, UnityEngine.Random.Range(1, 5));
                break;
            default:
                level.SetData(10, UnityEngine.Random.Range(2, 6));
                break;
        }

        // Only the first nbRank goalies are configured, and the typeMove range widens with the
        // level. For example, level 8 draws 1-3 and may get the bonus layout.
        for (int i = 0; i < level.nbRank; i++)
        {
            var scriptByEnemy = enemies[i].GetComponent<GoalieController>();
            switch (currentLevel)
            {
                case 1: case 2: case 3:
                    scriptByEnemy.typeMove = 1; scriptByEnemy.goalie2.SetActive(true);
                    break;
                case 4: case 5: case 6:
                    scriptByEnemy.typeMove = UnityEngine.Random.Range(1, 3); scriptByEnemy.goalie2.SetActive(true);
                    break;
                case 7: case 8: case 9:
                    scriptByEnemy.typeMove = UnityEngine.Random.Range(1, 4); BonusOrNot(scriptByEnemy);
                    break;
                case 10: case 11: case 12:
                    scriptByEnemy.typeMove = UnityEngine.Random.Range(1, 5); BonusOrNot(scriptByEnemy);
                    break;
                default:
                    scriptByEnemy.typeMove = UnityEngine.Random.Range(1, 6); BonusOrNot(scriptByEnemy);
                    break;
            }
        }
    }
    void BonusOrNot(GoalieController scriptByEnemy)
    {
        // One chance in three (value 1 out of 0-2) shows goalie1, goalie3 and the gem; otherwise
        // only goalie2 is shown.
        if (UnityEngine.Random.Range(0, 3) == 1)
        { scriptByEnemy.goalie1.SetActive(true); scriptByEnemy.gem.SetActive(true); scriptByEnemy.goalie3.SetActive(true); }
        else
            scriptByEnemy.goalie2.SetActive(true);
    }

    public void LoadScene()
    {
        CamToPlay();
        CreateLevel(currentLevel);

        Array.Clear(ballons, 0, ballons.Length);
        ballons = new GameObject[level.nbBallons];
        // Ball i is placed (i + 1) * 6 units along positive x from the prefab position, because
        // Vector3.left is subtracted. Five balls therefore sit at +6 to +30 before Start rolls
        // those in the lineup back a slot.
        ballons[0] = firstOnFire ? Instantiate(ballOnFire, ballOnFire.transform.position - Vector3.left * 6, Quaternion.identity, transform) : Instantiate(ball, ball.transform.position - Vector3.left * 6, Quaternion.identity, transform);
        for (int i = 1; i < level.nbBallons; i++)
        {
            ballons[i] = Instantiate(ball, ball.transform.position - Vector3.left * ((i + 1) * 6), Quaternion.identity, transform);
        }

        for (int i = 0; i < level.nbRank; i++)
        {
            var scriptByEnemy = enemies[i].GetComponent<GoalieController>();
            if (scriptByEnemy.typeMove != 4)
                scriptByEnemy.RandomStart();
            enemies[i].SetActive(true);
            scriptByEnemy.DoMovement();
        }

        /* Infos */
        MenuManager.env.infosLevel.GetComponent<InfosLevelController>().firedBallons = level.nbBallons;
        // firedBallons must equal the ball count, because BallController decrements it before
        // indexing the icons.
        MenuManager.env.infosLevel.SetActive(true);

        if (firstOnFire)
            MenuManager.env.infosLevel.GetComponent<InfosLevelController>().PopInfos();
        // The fire ball applies to this level only.
        firstOnFire = false;
    }
    public void CleanScene()
    {
        // All five goalies are reset, not only the ranks used, so a later level with fewer ranks
        // finds none still active.
        for (int i = 0; i < ballons.Length; i++)
            Destroy(ballons[i]);

        for (int i = 0; i < enemies.Length; i++)
        {
            var scriptByEnemy = enemies[i].GetComponent<GoalieController>();
            // For types other than 2 and 5, the tweens whose id equals the type number are killed.
            // Types 2 and 5 instead have their accelerate and halfTurnRandom flags cleared.
            if (scriptByEnemy.typeMove != 2 && scriptByEnemy.typeMove != 5)
                DOTween.Kill(scriptByEnemy.typeMove);
            else
            { scriptByEnemy.accelerate = false; scriptByEnemy.halfTurnRandom = false; }
            scriptByEnemy.DisableAll();
            enemies[i].SetActive(false);
        }
    }

    /// <summary>
    /// Level is a struct stored in a field, so writes such as GameManager.env.level.score++ change
    /// the stored value in place.
    /// </summary>
    public struct Level
    {
        public int nbBallons, nbRank;
        public int goalMovement;
        public int score;

        /// <summary>
        /// Resets score so each level counts goals from zero up to nbBallons.
        /// </summary>
        public void SetData(int ballons, int ranks)
        {
            score = 0;
            nbBallons = ballons; nbRank = ranks;
        }
    }



    /* Score and levels display */

    public void LevelUp()
    {
        Instantiate(fireworksFx[0]);
        Instantiate(fireworksFx[1]);
        // highLevel is updated before currentLevel advances, so it records the level just cleared.
        if (currentLevel > highLevel)
            highLevel = currentLevel;
        PlayGamesPlatform.Instance.ReportScore(highLevel, "LEADERBOARD_LEVEL_ID", b => { });
        MenuManager.env.canPlay = false;
        MenuManager.env.infosLevel.SetActive(false);
        currentLevel += 1;
        MenuManager.env.levelWon.SetActive(true);
    }

    public void GameOver() 
    {
        // Uses the manager's own score field, not the per-level goal count.
        if (score > highScore)
            highScore = score;
        PlayGamesPlatform.Instance.ReportScore(highScore, "LEADERBOARD_SCORE_ID", b => { });
        MenuManager.env.canPlay = false;
        MenuManager.env.infosLevel.SetActive(false);
        MenuManager.env.gameOverMenu.SetActive(true);
        CamToMenu();
    }

    void OnApplicationQuit()
    {
        BackupManager.env.SaveByVersion();
    }

    /// <summary>
    /// Pitches the camera to 12 degrees for play; CamToMenu turns it back to -35. Each turn takes
    /// 0.85 seconds.
    /// </summary>
    public void CamToPlay()
    {
        gameCamera.transform.DORotate(new Vector3(12, 0, 0), 0.85f).SetEase(Ease.InOutBack);
    }

    public void CamToMenu()
    {
        gameCamera.transform.DORotate(new Vector3(-35, 0, 0), 0.85f).SetEase(Ease.InOutBack);
    }

}
