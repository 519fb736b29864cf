/*
 * Keeps the HUD level and score text current every frame and scores each goal reported through
 * But. Goals within one second of the previous one build a combo that doubles the points each
 * time. Every fifth combo goal either flags the first fire ball or sets a ballon on fire. Each
 * goal spawns a points popup that rises, fades and is destroyed. OnEnable builds one indicator
 * image per fired ballon, and OnDisable destroys them and clears combo state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InfosLevelController : MonoBehaviour
{
    [SerializeField]
    private Text level = null;
    [SerializeField]
    private Text score = null;
    [SerializeField]
    private GameObject butScore = null;

    [SerializeField]
    private GameObject ballonsEnumerator = null;
    [SerializeField]
    private GameObject infoFireBall = null;

    public Material ballonOnFireMat;
    public GameObject ballonFireFx;
    public Image baseImage;

    public Image[] ballonsState;
    public int firedBallons;

    private float timeAtBut;

    /// <summary>
    /// addedScore is the value of the latest goal and oldAddedScore the one before it. The score
    /// gains only their difference, so at level 2 three quick goals add 2, then 4 − 2, then 8 − 4,
    /// for a total of 8.
    /// </summary>
    private int addedScore;
    private int counterButsCombo;
    private int oldAddedScore;

    private void Awake()
    {
        timeAtBut = Time.time;
        addedScore = 1;
        counterButsCombo = 0;
        oldAddedScore = 0;
    }

    public void But(int bonusBallonFire)
    {
        if (Time.time - timeAtBut <= 1f)
        {
            counterButsCombo++;
            oldAddedScore = addedScore;
            addedScore = addedScore * 2;
        }
        else
        {
            oldAddedScore = 0;
            counterButsCombo = 1;
            // A combo restarts from the current level's value, with no previous value to subtract.
            addedScore = GameManager.env.currentLevel;
        }

        // Fires on combo counts 5, 10 and so on. The ballon set on fire is the one at index
        // counterButsCombo, for example ballons[5].
        if (counterButsCombo % 5 == 0)
        {
            if (firedBallons == 0)
                GameManager.env.firstOnFire = true;
            else
            {
                infoFireBall.transform.DOScale(1, 0.205f).SetEase(Ease.OutBack).OnComplete(() => {
                    infoFireBall.transform.DOScale(3, 0.15f).SetEase(Ease.InBack).SetDelay(0.95f);
                });
                GameManager.env.ballons[counterButsCombo].tag = "BallonOnFire";
                GameManager.env.ballons[counterButsCombo].GetComponent<Renderer>().material = ballonOnFireMat;
                Instantiate(ballonFireFx, GameManager.env.ballons[counterButsCombo].transform);
            }
        }

        GameObject pop = Instantiate(butScore);
        TextMesh popText = pop.GetComponent<TextMesh>();

        if (bonusBallonFire > 0)
        {
            // A fire bonus multiplies by 5 and by bonusBallonFire. With addedScore 3 and a bonus
            // of 2, the popup shows 30 and the score gains 30 minus oldAddedScore.
            popText.text = "+ " + addedScore * 5 * bonusBallonFire;
            popText.color = new Color(1, 0.26f, 0.16f);

            GameManager.env.score += (addedScore * 5 * bonusBallonFire) - oldAddedScore;
        }
        else
        {
            popText.text = "+ " + addedScore;

            if (counterButsCombo > 1)
                popText.color = new Color(1, (1 - (0.09f * counterButsCombo)), (1 - (0.1f * counterButsCombo)));
            else
                popText.color = Color.white;

            GameManager.env.score += addedScore - oldAddedScore;
        }

        // The popup waits 0.3 s, fades over 0.7 s and is then destroyed, while rising 25 local
        // units over 1 s.
        pop.GetComponent<MeshRenderer>().material.DOFade(0, 0.7f).SetDelay(0.3f).OnComplete(() => {
            Destroy(pop);
        }).SetEase(Ease.OutCirc);

        pop.transform.DOLocalMoveY(25, 1, false);
        timeAtBut = Time.time;
    }

    private void Update()
    {
        level.text = "LEVEL " + GameManager.env.currentLevel;
        score.text = string.Empty + GameManager.env.score;
    }

	public void PopInfos() {
		// Same grow-then-burst popup used on a fire combo: it scales to 1, then after 0.95 s
		// shoots to 3.
		infoFireBall.transform.DOScale(1, 0.205f).SetEase(Ease.OutBack).OnComplete(() => {
			infoFireBall.transform.DOScale(3, 0.15f).SetEase(Ease.InBack).SetDelay(0.95f);
		});
	}

    private void OnEnable()
    {
        ballonsState = new Image[firedBallons];

        for (int i = 0; i < firedBallons; i++)
        {
            ballonsState[i] = Instantiate(baseImage, ballonsEnumerator.transform);

            RectTransform rt = ballonsState[i].GetComponent<RectTransform>();
            // Each indicator is shifted up by 100 × i, so the third one sits 200 units above the
            // first.
            rt.offsetMin = new Vector2(rt.offsetMin.x, rt.offsetMin.y + (100 * i));
            rt.offsetMax = new Vector2(rt.offsetMax.x, rt.offsetMax.y + (100 * i));
        }
    }

    private void OnDisable()
    {
        oldAddedScore = 0;
        counterButsCombo = 0;

        // Destroys the indicator images that OnEnable created.
        for (int i = 0; i < ballonsState.Length; i++)
            Destroy(ballonsState[i].gameObject);
    }
}
