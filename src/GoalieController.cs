/*
 * Moves a goalkeeper along x between LEFT and RIGHT, a lane 11 units wide, using one of six
 * patterns picked by typeMove. Awake fills the move list in order: hide, Simple, HalfTurnRandom,
 * FastHalfTurn, Jerky and Accelerate. Simple, FastHalfTurn and Jerky are DOTween chains that start
 * their next leg from OnComplete. Accelerate and HalfTurnRandom only set a flag that FixedUpdate
 * checks each physics step. Every reversal calls RotateAnim, which turns the three child goalies
 * to face the new way. Awake must run before DoMovement, because it collects the children and
 * builds the list.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class GoalieController : MonoBehaviour
{
    public int typeMove;
    public GameObject goalie1;
    public GameObject goalie2;
    public GameObject goalie3;
    public GameObject gem;

    /// <summary>
    /// Indexed by typeMove; the order of the Add calls in Awake fixes which number picks which
    /// pattern.
    /// </summary>
    List<Action> move = new List<Action>();

    public bool accelerate;
    /// <summary>
    /// Speed for the accelerate pattern; FixedUpdate swings it between about 1.8 and 5.
    /// </summary>
    private float accelerateSpeed = 5f;
    private int sign = 1;

    private Vector3 dir = Vector3.left;
    public const float LEFT = -5.5f;
    public const float RIGHT = 5.5f;
    public const float LANDLENGTH = 11;
    public bool halfTurnRandom;
    private float halfTurnSpeed = 5f;

    /// <summary>
    /// Yaw for the next turn. RotateAnim alternates it between 180 and 0.
    /// </summary>
    private float alpha = 180f;

    private float jerkySpeed = 0.25f;
    private float jerkyPause = 0.75f;

    private bool halfTurn = false;

    /// <summary>
    /// x position where a random half turn reverses. Once reversed, it holds the edge the goalie is
    /// heading to.
    /// </summary>
    private float returnPoint;
    private float dist;
    private float fastSpeed = 1.6f;

    private float simpleSpeed = 2f;

    /// <summary>
    /// Position captured in Awake and restored whenever the object is disabled.
    /// </summary>
    private Vector3 disabledPosition;


    private void Awake()
    {
        disabledPosition = transform.position;
        // The first three children are taken as the goalies and the fourth as the gem.
        goalie1 = transform.GetChild(0).gameObject;
        goalie2 = transform.GetChild(1).gameObject;
        goalie3 = transform.GetChild(2).gameObject;
        gem = transform.GetChild(3).gameObject;

        move.Add(() => { StandUp(); });
        move.Add(() => { Simple(); });
        move.Add(() => { HalfTurnRandom(); });
        move.Add(() => { FastHalfTurn(); });
        move.Add(() => { Jerky(); });
        move.Add(() => { Accelerate(); });
    }

    private void RotateAnim()
    {
        goalie1.transform.DORotate(new Vector3(0f, alpha, 0f), 0.2f).SetEase(Ease.OutQuad).SetId("RotationKeeper");
        goalie2.transform.DORotate(new Vector3(0f, alpha, 0f), 0.2f).SetEase(Ease.OutQuad).SetId("RotationKeeper");
        goalie3.transform.DORotate(new Vector3(0f, alpha, 0f), 0.2f).SetEase(Ease.OutQuad).SetId("RotationKeeper");
        // Tracing from 180: adding 180 gives 360, which is over 180 and resets to 0; from 0 it
        // becomes 180.
        alpha += 180f; 
        alpha = alpha > 180f ? 0f : alpha;
    }

    private void FixedUpdate()
    {
        if (accelerate)
        {
            // Changes by 0.035 per physics step, so going from 5 down to 1.8 takes about 91 steps
            // before the sign flips.
            accelerateSpeed += 0.035f * sign;

            if (accelerateSpeed <= 1.8f)
                sign = 1;
            if (accelerateSpeed >= 5f)
                sign = -1;

            if (transform.position.x <= LEFT)
            {
                RotateAnim();
                dir = -Vector3.left;
            }
            else if (transform.position.x >= RIGHT)
            {
                RotateAnim();
                dir = Vector3.left;
            }

            transform.Translate(dir * Time.deltaTime * accelerateSpeed);
        }

        if (halfTurnRandom)
        {
            if (transform.position.x <= LEFT)
            {
                // Reaching the edge stored in returnPoint ends the half turn, so a new random one
                // may start.
                if (returnPoint == LEFT)
                    halfTurn = false;

                RotateAnim();
                
                dir = -Vector3.left;
            }
            else if (transform.position.x >= RIGHT)
            {
                if (returnPoint == RIGHT)
                    halfTurn = false;

                RotateAnim();
                dir = Vector3.left;
            }

            // Random.Range(0, 500) on ints returns 0 to 499, so there is a 1-in-500 chance per
            // step while no half turn is pending.
            if (UnityEngine.Random.Range(0, 500) == 1 && !halfTurn)
            {
                halfTurn = true;

                // Targets about 3.67 when on the right half, otherwise its mirror, about -3.67.
                returnPoint = transform.position.x > 0f ? 3f + 2f / 3f : -(3f + 2f / 3f);
            }

            if (halfTurn && returnPoint != LEFT && returnPoint != RIGHT)
            {
                // Within 0.01 of the turn point, the goalie reverses and aims returnPoint at the
                // edge ahead. That edge value makes the outer test false, so full speed resumes.
                if (Mathf.Abs(returnPoint - transform.position.x) < 0.01f)
                {
                    RotateAnim();
                    dir = dir == Vector3.left ? -Vector3.left : Vector3.left;
                    returnPoint = dir == Vector3.left ? LEFT : RIGHT;
                }
                dist = Mathf.Abs(returnPoint - transform.position.x);
                // The remaining distance, capped at 1, scales speed so the goalie eases into the
                // turn point. At 0.5 away it moves at half of halfTurnSpeed.
                dist = dist < 1f ? dist : 1f;
            }
            else
                dist = 1f;

            transform.Translate(dir * Time.deltaTime * halfTurnSpeed * dist);
        }
    }

    private void OnEnable()
    {
        transform.DORotate(Quaternion.identity.eulerAngles, 0.2f, RotateMode.Fast);
    }

    private void OnDisable()
    {
        transform.position = disabledPosition;
        // Restores the Awake position and tweens to a tilt built from the quaternion (1, 0, 0, 1).
        transform.DORotate(new Quaternion(1f, 0f, 0f, 1f).eulerAngles, 0.2f, RotateMode.Fast);
    }

    public void DisableAll()
    {
        goalie1.SetActive(false);
        goalie2.SetActive(false);
        goalie3.SetActive(false);
        gem.SetActive(false);
    }

    public void DoMovement()
    {
        // typeMove must be 0 to 5, matching the six entries added in Awake.
        move[typeMove]();
    }

    private void Accelerate()
    {
       accelerate = true;
    }

    private void HalfTurnRandom()
    {
        halfTurnRandom = true;
    }

    /// <summary>
    /// dir names the edge being walked toward, not a vector. Each call moves one step in 0.25 s,
    /// then waits 0.75 s by tweening to the current position, then calls itself again. At the edge
    /// it turns and continues toward the other side.
    /// </summary>
    private void MoveByStep(float dir,float step)
    {
        if (dir == LEFT)
        {
            if (transform.position.x <= LEFT)
            {
                RotateAnim();
                MoveByStep(RIGHT, step);
            }
            else
            {
                transform.DOMove(new Vector3(transform.position.x - step, transform.position.y, transform.position.z), jerkySpeed, false).SetId(4).OnComplete(() =>
                {
                    transform.DOMove(transform.position, jerkyPause, false).SetId(4).OnComplete(() =>
                    {
                        MoveByStep(dir, step);
                    });
                });
            }
        }
        else if (dir == RIGHT)
        {
            if (transform.position.x >= RIGHT)
            {
                RotateAnim();
                MoveByStep(LEFT, step);
            }
            else
            {
                transform.DOMove(new Vector3(transform.position.x + step, transform.position.y, transform.position.z), jerkySpeed, false).SetId(4).OnComplete(() =>
                {
                    transform.DOMove(transform.position, jerkyPause, false).SetId(4).OnComplete(() =>
                    {
                        MoveByStep(dir, step);
                    });
                });
            }
        }
    }

    private void Jerky()
    {
        // Random.Range(1, 5) on ints gives 1 to 4, so step is 11/2, 11/4, 11/6 or 11/8: 5.5, 2.75,
        // about 1.83 or 1.375.
        step = LANDLENGTH / (UnityEngine.Random.Range(1, 5) * 2);
        // Starting one step in from LEFT puts every stop on a multiple of step from the left edge.
        transform.position = new Vector3(LEFT + step, transform.position.y, transform.position.z);

        if (RandomDirection())
        {
            MoveByStep(LEFT, step);
        }
        else
            MoveByStep(RIGHT, step);
    }

    private float step;
    
    /// <summary>
    /// From an edge, it turns, runs to centre in 0.8 s, turns again and returns to the same edge in
    /// 0.8 s, then repeats. Away from an edge, it first runs to a random edge in a time scaled by
    /// distance.
    /// </summary>
    private void FastHalfTurn()
    {
        if (transform.position.x == LEFT)
        {
            RotateAnim();
            transform.DOMove(new Vector3(0, transform.position.y, transform.position.z), fastSpeed / 2, false).SetId(3).OnComplete(() =>
            {
                RotateAnim();
                transform.DOMove(new Vector3(LEFT, transform.position.y, transform.position.z), fastSpeed / 2, false).SetId(3).OnComplete(FastHalfTurn);
            });
        }
        else if (transform.position.x == RIGHT)
        {
            RotateAnim();
            transform.DOMove(new Vector3(0, transform.position.y, transform.position.z), fastSpeed / 2, false).SetId(3).OnComplete(() =>
            {
                RotateAnim();
                transform.DOMove(new Vector3(RIGHT, transform.position.y, transform.position.z), fastSpeed / 2, false).SetId(3).OnComplete(FastHalfTurn);
            });
        }
        else if (RandomDirection())
        {
            transform.DOMove(new Vector3(LEFT, transform.position.y, transform.position.z), RatioTimeAtPosition(fastSpeed, LEFT), false).SetId(3).OnComplete(FastHalfTurn);
        }
        else
            transform.DOMove(new Vector3(RIGHT, transform.position.y, transform.position.z), RatioTimeAtPosition(fastSpeed, RIGHT), false).SetId(3).OnComplete(FastHalfTurn);
    }

    private void StandUp()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs edge to edge linearly in 2 s per crossing. The exact equality checks depend on x
    /// landing exactly on LEFT or RIGHT when the tween ends.
    /// </summary>
    private void Simple()
    {
        if (transform.position.x == LEFT)
        {
            RotateAnim();
            transform.DOMove(new Vector3(RIGHT, transform.position.y, transform.position.z), simpleSpeed, false).OnComplete(Simple).SetId(1).SetEase(Ease.Linear);
        }
        else if (transform.position.x == RIGHT)
        {
            RotateAnim();
            transform.DOMove(new Vector3(LEFT, transform.position.y, transform.position.z), simpleSpeed, false).OnComplete(Simple).SetId(1).SetEase(Ease.Linear);
        }
        else if (RandomDirection())
        {
            transform.DOMove(new Vector3(LEFT, transform.position.y, transform.position.z), RatioTimeAtPosition(simpleSpeed, LEFT), false).OnComplete(Simple).SetId(1).SetEase(Ease.Linear);
        }
        else
            transform.DOMove(new Vector3(RIGHT, transform.position.y, transform.position.z), RatioTimeAtPosition(simpleSpeed, RIGHT), false).OnComplete(Simple).SetId(1).SetEase(Ease.Linear);
    }

    private float RatioTimeAtPosition(float speedBase, float dir)
    {
        // ratio is the fraction of the lane already covered from LEFT. At x 0 it is 0.5, so
        // heading left with a base of 2 takes 1 s. At x 3.3 it is 0.8, so heading right takes 2 ×
        // 0.2 = 0.4 s.
        float ratio = (transform.position.x - LEFT) / LANDLENGTH;

        if (dir == LEFT)
        {
            return speedBase * ratio;
        }
        else
            return speedBase * (1-ratio);
        
    }

    public void RandomStart()
    {
        transform.position = new Vector3(UnityEngine.Random.Range(LEFT, RIGHT), transform.position.y, transform.position.z);

        // Rerolls, by calling itself, whenever another enemy among indices 1 to nbRank − 1 is
        // within 0.5 on x. Index 0 and this object itself are not compared.
        for (int i = 0; i < GameManager.env.level.nbRank; i++)
        {
            if (i > 0 && !object.ReferenceEquals(gameObject, GameManager.env.enemies[i]))
            {
                if (Mathf.Abs(transform.position.x - GameManager.env.enemies[i].transform.position.x) < 0.5f)
                    RandomStart();
            }
        }
    }

    private bool RandomDirection()
    {
        // Random.Range(0, 2) on ints gives 0 or 1, a 50/50 choice where true means head left.
        if (UnityEngine.Random.Range(0, 2) == 0)
            return true;
        else return false;
    }
}
