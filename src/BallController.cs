/*
 * Drives one ball through a shot. On a click, the ball at the kick spot jumps toward the goal cage
 * under a DOTween jump tagged with its own GameObject, and its counter icon is marked fired. The
 * other balls waiting in line then roll one slot forward. Collisions decide the outcome: a goalie
 * blocks a plain ball and the game ends, a fire ball destroys goalies, gems add diamonds, and
 * entering the cage scores and chains a tumble onto the jump's completion. Score, diamonds, the
 * ball list and the camera live on the GameManager and MenuManager singletons.
 */
using System;

using DG.Tweening;

using UnityEngine;

public class BallController : MonoBehaviour
{
    Collider coll;
    Rigidbody rb;
    Animator animator;
    public Sprite firedBallonSprite;

    InfosLevelController infosScript;
    public GameObject ballBlockedFx;
    public GameObject goalFx;
    public GameObject goalWinFx;
    public GameObject goalieExplosionFx;
    public GameObject gemCollisionFx;

    /// <summary>
    /// Goalies destroyed by this fire ball during its current shot. It is reset when the ball is
    /// fired and handed to the level display when it scores.
    /// </summary>
    int nbGoalieKilled;

    void Start()
    {
        infosScript = MenuManager.env.infosLevel.GetComponent<InfosLevelController>();
        animator = GameManager.env.Player.GetComponentInChildren<Animator>();

        coll = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();

        RollsToFoot();
    }

    void Update()
    {
        if (MenuManager.env.canPlay)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Every ball runs this Update, so only the ball that has rolled into the kick spot
                // reacts; the others in line ignore the same click.
                if (transform.position.x < 0.15 && transform.position.z < -7)
                {
                    if (transform.tag == "BallonOnFire")
                        nbGoalieKilled = 0;

                    var pos = GameManager.env.cageGoal.transform.position;
                    // Tagged with its own ball so a blocked shot can kill it and a goal can chain
                    // onto its completion, leaving the other balls' shots alone.
                    transform.DOJump(new Vector3(pos.x, transform.position.y, pos.z), 1.9f, 1, 0.5f).OnStart(() => 
                    { animator.SetTrigger("shoot"); }).SetId(gameObject).SetEase(Ease.Linear);
                    transform.DORotate(new Vector3(transform.eulerAngles.x + UnityEngine.Random.Range(-90, 90), transform.eulerAngles.y + UnityEngine.Random.Range(-90, 90), transform.eulerAngles.z + UnityEngine.Random.Range(250, 555)), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.OutCirc);

                    // firedBallons starts at the level's ball count, so it is decremented before
                    // it is used as an index. With 5 balls, the first shot marks icon 4 and the
                    // last marks icon 0.
                    infosScript.firedBallons--;
                    if (infosScript.ballonsState[infosScript.firedBallons] != null)
                        infosScript.ballonsState[infosScript.firedBallons].sprite = firedBallonSprite;

                    BallonRoll();
                }
            }

            // Every ball checks this each frame, but LevelUp clears canPlay, so only the first
            // ball to see the final goal triggers the win. Removing this component then stops its
            // own Update.
            if (GameManager.env.level.score == GameManager.env.level.nbBallons)
            {
                Instantiate(goalWinFx);
                GameManager.env.diamonds++;
                GameManager.env.LevelUp();
                Destroy(gameObject.GetComponent<BallController>());
            }
        }
    }
    /// <summary>
    /// Moves a waiting ball 6 units along negative x, but only if it is behind z -7. Balls spawn at
    /// offsets +6, +12, +18… from the prefab position. The call in Start brings them to +0, +6,
    /// +12…, and each shot rolls them one slot more, so the next ball lands on the prefab position.
    /// </summary>
    void RollsToFoot()
    {
        if (transform.position.z < -7)
        {
            transform.DORotate(new Vector3(0, 0, transform.eulerAngles.z + UnityEngine.Random.Range(190, 360)), 0.3f, RotateMode.FastBeyond360).SetEase(Ease.OutCirc);
            transform.DOMove(transform.position + Vector3.left * 6, 0.2f).SetEase(Ease.OutCirc).OnUpdate(() => { });
        }
    }
    void BallonRoll()
    {
        Array.ForEach(GameManager.env.ballons, (ball) =>
        {
            if (!ReferenceEquals(gameObject, ball))
            {
                BallController script = ball.GetComponent<BallController>();
                script.RollsToFoot();
            }
        });
    }

    void OnCollisionEnter(Collision other)
    {
        if (other.collider.tag == "Goalie")
        {
            if (gameObject.tag == "BallonOnFire")
            {
                // Counted per shot and passed to But when this ball scores.
                nbGoalieKilled++;

                Instantiate(goalieExplosionFx, other.collider.transform.position, Quaternion.identity);
                other.collider.gameObject.SetActive(false);

                // Killing any running shake with completion first returns the camera to its rest
                // rotation, so overlapping hits do not stack their shakes.
                DOTween.Kill("Shake", true);
                GameManager.env.gameCamera.transform.DOShakeRotation(0.22f, 2.2f, 10, 90, true).SetId("Shake");
            }
            else
            {
                Instantiate(ballBlockedFx, other.collider.transform);

                // The bounce pushes the ball 15 units along the contact normal. Its start kills
                // the jump tween tagged with this ball so the two moves do not fight, and its end
                // calls GameOver.
                transform.DOMove(other.contacts[0].point + other.contacts[0].normal * 15, 0.3f).OnStart(() => 
                { DOTween.Kill(gameObject); })
                .OnComplete(() => 
                { GameManager.env.GameOver(); });

                DOTween.Kill("Shake", true);
                GameManager.env.gameCamera.transform.DOShakeRotation(0.22f, 2.2f, 10, 90, true).SetId("Shake");
            }
        }
        else if (other.collider.tag == "Gem")
        {
            Instantiate(gemCollisionFx, other.collider.transform.position, Quaternion.identity);
            GameManager.env.diamonds++;
            other.collider.gameObject.SetActive(false);
        }
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Cage")
        {
            Instantiate(goalFx);
            DOTween.Kill("Shake", true);
            GameManager.env.gameCamera.transform.DOShakeRotation(0.15f, 2.2f, 20, 90, true).SetId("Shake");

            GameManager.env.level.score++;

            MenuManager.env.infosLevel.GetComponent<InfosLevelController>().But(nbGoalieKilled);

            // With the collider off, goalies and gems no longer react to the ball while it
            // finishes its arc.
            coll.enabled = false;

            // The first tween with this ball's id is the shot's jump, so the tumble to a random
            // resting spot starts only once the ball has landed. Freezing position afterwards
            // keeps physics from moving it.
            DOTween.TweensById(gameObject)[0].OnComplete(() => 
            {
                var durTime = UnityEngine.Random.Range(0.25f, 0.75f);
                transform.DORotate(new Vector3(transform.eulerAngles.x + UnityEngine.Random.Range(-90, 90), transform.eulerAngles.y + UnityEngine.Random.Range(-90, 90), transform.eulerAngles.z + UnityEngine.Random.Range(-90, 90)), durTime, RotateMode.FastBeyond360).SetEase(Ease.OutCirc);
                transform.DOMove(RandomPos(), durTime).OnComplete(() => 
                { rb.constraints = RigidbodyConstraints.FreezePosition; });
            });
        }
    }

    /// <summary>
    /// Picks a resting spot near the current position at a fixed height of 0.35, with x within ±2.5
    /// and z within ±0.5. For example, from (1, y, 20) the ball lands anywhere between x -1.5 and
    /// 3.5.
    /// </summary>
    Vector3 RandomPos()
    {
        var sideways = UnityEngine.Random.Range(-2.5f, 2.5f);
        var depth = UnityEngine.Random.Range(-0.5f, 0.5f);
        return new Vector3(transform.position.x + sideways, 0.35F, transform.position.z + depth);
    }
}
