/*
 * Plays the level-up wipe: on enable it sets the level texts, slides the panel in to x 0, and
 * rebuilds the scene while the panel covers it. After 0.45 s it slides out to x 1500, then hides
 * itself and allows play again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LevelWonController : MonoBehaviour
{
    [SerializeField]
    private RectTransform leftToRightAnim = null;
    [SerializeField]
    private RectTransform levelUpBg = null;
    [SerializeField]
    private RectTransform levelUpTxt = null;
    [SerializeField]
    private Text levelUp = null;
    [SerializeField]
    private Text levelUpShadow = null;

    private void OnDisable()
    {
        // Snaps back offscreen left so the next wipe enters from −1500.
        leftToRightAnim.DOAnchorPosX(-1500, 0);
    }

    private void OnEnable()
    {
        levelUp.text = "LEVEL " + GameManager.env.currentLevel;
        levelUpShadow.text = levelUp.text;

        leftToRightAnim.DOAnchorPosX(0, 0.35f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            GameManager.env.CleanScene();
            GameManager.env.LoadScene();

            leftToRightAnim.DOAnchorPosX(1500, 0.35f).SetDelay(0.45f).SetEase(Ease.InSine).OnComplete(() =>
            {
                gameObject.SetActive(false);
                MenuManager.env.canPlay = true;
            });
        });
    }
}
