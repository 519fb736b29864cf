/*
 * Runs the game-over panel. On enable it fades in the background, decides whether to offer a
 * rewarded-video second chance, fills in the score and level texts, reports the game over, and
 * then pops in the leaderboard, restart and home buttons after a delay. Whether the offer appears
 * depends on two counters shared through GameManager.env: useSecondChance and notUseSecondChance.
 * The restart and home handlers update these before tearing down the scene. OnDisable hides the
 * buttons and switches the second-chance button back on, so each showing starts from the same
 * layout.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using DG.Tweening;

public class GameOverMenuController : MonoBehaviour
{
    [SerializeField]
    private Text level = null;
    [SerializeField]
    private Text highLevel = null;
    [SerializeField]
    private Text score = null;
    [SerializeField]
    private Text highScore = null;
    [SerializeField]
    private Image counter = null;
    [SerializeField]
    private GameObject buttonSecondChance = null;
    [SerializeField]
    private GameObject buttonLeaderBoard = null;
    [SerializeField]
    private GameObject buttonRestart = null;
    [SerializeField]
    private GameObject buttonHome = null;

    /// <summary>
    /// Image on this same object. It is faded to 0.45 alpha on enable and snapped back to
    /// transparent on disable.
    /// </summary>
    private Image background;

    private void Awake()
    {
        background = gameObject.GetComponent<Image>();
    }

    public void SecondChance()
    {
        UnityManager.ShowRewardedVideo();

        // Setting useSecondChance keeps OnEnable from offering the button again until restart or
        // home clears it. Zeroing the refusal counter restarts the three-game count.
        GameManager.env.useSecondChance = true;
        GameManager.env.notUseSecondChance = 0;
    }

    public void ClickOnRestart()
    {
        // A game that used its second chance clears both values. Otherwise this ending counts as
        // one more refusal toward the three that force an offer in OnEnable.
        if (GameManager.env.useSecondChance)
        {
            GameManager.env.notUseSecondChance = 0;
            GameManager.env.useSecondChance = false;
        }
        else
            GameManager.env.notUseSecondChance++;

        // The old scene is cleaned before score and level are reset, so LoadScene builds level 1
        // from scratch. canPlay then lets input through again.
        GameManager.env.CleanScene();
        GameManager.env.score = 0;
        GameManager.env.currentLevel = 1;
        GameManager.env.LoadScene();
        MenuManager.env.canPlay = true;
        gameObject.SetActive(false);
    }

    public void ClickOnHome()
    {
        // Same second-chance bookkeeping as restart. Instead of loading a level, it hides the
        // player and goal and shows the start menu.
        if (GameManager.env.useSecondChance)
        {
            GameManager.env.notUseSecondChance = 0;
            GameManager.env.useSecondChance = false;
        }else
            GameManager.env.notUseSecondChance++;

        GameManager.env.CleanScene();
        GameManager.env.player.SetActive(false);
        GameManager.env.cageGoal.SetActive(false);
        GameManager.env.currentLevel = 1;

        MenuManager.env.startMenu.SetActive(true);
        gameObject.SetActive(false);
    }

    public void ClickOnLeaderBoard()
    {
        GooglePlayServiceManager.SignIn();
    }

    private void OnEnable()
    {
        background.DOFade(0.45f, 0.5f).SetId("fadeGameOverMenuController");

        float delayButtons = 0.5f;
       
        if (Advertisement.IsReady("rewardedVideo"))
        {
            // The offer needs an unused second chance plus either at least three refusals or a
            // score of at least 60% of the high score. For example, a high score of 200 needs a
            // score of 120 or more.
            if (!GameManager.env.useSecondChance && (GameManager.env.notUseSecondChance >= 3 || GameManager.env.score >= (GameManager.env.highScore * 0.60f)))
            {
                // The longer button delay leaves room for the second-chance countdown to be seen
                // first.
                delayButtons = 0.8f;
                counter.fillAmount = 1;
                // The ring drains from 1 to 0 over 10 seconds, then hides the offer. The id lets
                // OnDisable end it early.
                DOTween.To(() => counter.fillAmount, x => counter.fillAmount = x, 0, 10f).SetId("delayReward").OnComplete(() =>
                {
                    buttonSecondChance.SetActive(false);
                });
            }else
                buttonSecondChance.SetActive(false);
        }
        else
            buttonSecondChance.SetActive(false);

        score.text = string.Empty + GameManager.env.score;
        level.text = "LEVEL " + GameManager.env.currentLevel;
        highScore.text = string.Empty + GameManager.env.highScore;
        highLevel.text = string.Empty + GameManager.env.highLevel;

        // Time.time minus gameDuration gives the elapsed play time, so gameDuration is used here
        // as the game's start time.
        FacebookManager.Game_Over(GameManager.env.currentLevel.ToString(), Time.time - GameManager.env.gameDuration);

        // Moving the button to its own position is a pure timer of delayButtons seconds. The
        // button then appears, grows to 1.2 and settles back to 1.
        buttonLeaderBoard.transform.DOMove(buttonLeaderBoard.transform.position, delayButtons, false).SetId("WaitButton").OnComplete(() => {
            buttonLeaderBoard.SetActive(true);
            buttonLeaderBoard.transform.DOScale(1.2f, 0.2f).OnComplete(() => {
                buttonLeaderBoard.transform.DOScale(1, 0.2f);
            });
        });

        buttonRestart.transform.DOMove(buttonRestart.transform.position, delayButtons, false).SetId("WaitButton").OnComplete(() => {
            buttonRestart.SetActive(true);
            buttonRestart.transform.DOScale(1.2f, 0.2f).OnComplete(() => {
                buttonRestart.transform.DOScale(1, 0.2f);
            });
        });

        buttonHome.transform.DOMove(buttonHome.transform.position, delayButtons, false).SetId("WaitButton").OnComplete(() => {
            buttonHome.SetActive(true);
            buttonHome.transform.DOScale(1.2f, 0.2f).OnComplete(() => {
                buttonHome.transform.DOScale(1, 0.2f);
            });
        });
    }

    private void OnDisable()
    {
        // Finishes any pending button-delay tweens before the buttons are hidden.
        DOTween.Complete("WaitButton");

        buttonLeaderBoard.SetActive(false);
        buttonRestart.SetActive(false);
        buttonHome.SetActive(false);
        // The countdown is completed before the button is re-enabled, so its hide cannot run after
        // the re-enable.
        DOTween.Complete("delayReward");
        buttonSecondChance.SetActive(true);

        // The zero-length fade resets alpha to 0, and its start ends the fade-in tween so the two
        // do not fight.
        background.DOFade(0, 0).OnStart(()=> 
        {
            DOTween.Complete("fadeGameOverMenuController");
        });
    }
}
