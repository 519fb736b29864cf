/*
 * Awake publishes the instance in env. ClickOnPlay shows the player and the goal, zeroes the score
 * and stores the start time in gameDuration. It then calls GameManager's LoadScene, sets canPlay
 * and hides the start panel.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static MenuManager env;

    public GameObject startMenu, choiceOfSkinMenu, infosLevel, gameOverMenu, levelWon;
    public bool canPlay;

    void Awake()
    {
        env = this;
    }

    public void ClickOnPlay()
    {
        GameManager.env.player.SetActive(true);
        GameManager.env.cageGoal.SetActive(true);
        GameManager.env.score = 0;
        GameManager.env.gameDuration = Time.time;
        FacebookManager.Game_Start();
        GameManager.env.LoadScene();
        canPlay = true;
        startMenu.SetActive(false);
    }
}
