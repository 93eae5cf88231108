/*
 * Animates a pogo-riding character on a menu. A landing starts a squash phase, counted by
 * prepareJumpTimer over 15 physics steps, which ends by launching a vertical jump. The jump phase,
 * counted by jumpTimer, stretches the parts back and shows a dust puff. prepareJumpTimer returns
 * to 0 when idle, but jumpTimer keeps counting up until prepareJump zeroes it, which is what lets
 * jump fire. scaleObject halves every scale change while the character is locked, and a locked
 * character jumps at 0.6 speed.
 */
using UnityEngine;

public class UICharacter : MonoBehaviour
{
    private Rigidbody2D body;
    public GameObject puffAnim;
    public Sprite[] puffSprites;

    public GameObject characterBody;
    public GameObject pogoStick;
    public GameObject pogoStopper;
    public GameObject limbs;

    public Transform topOfStopper;
    public Transform tip;

    int prepareJumpTimer;
    /// <summary>
    /// Starting at 30 skips the puff frames, though steps 30 to 32 still apply the stretch pose.
    /// </summary>
    int jumpTimer = 30;

    float yStart;

    public bool unlocked = false;

    void Start()
    {
        body = GetComponent<Rigidbody2D>();
        yStart = transform.position.y;
    }

    void FixedUpdate()
    {
        if (prepareJumpTimer > 0)
        {
            float xScale = 1;
            float yScale = 1;

            if (prepareJumpTimer <= 11)
            {
                // xScale grows from 105 at step 1 to 130 at step 11, then stays at 125 for steps
                // 12 to 15.
                xScale = 105 + (prepareJumpTimer - 1) * 2.5f;


                if (prepareJumpTimer >= 1 && prepareJumpTimer <= 3)
                {
                    // The body sinks 6 a step over steps 1 to 3 and 1.2 a step over steps 4 to 9,
                    // 25.2 in all. It then rises 1 a step over steps 12 to 15.
                    characterBody.transform.localPosition += new Vector3(0, -0.6f * 10, 0);
                }
                else if (prepareJumpTimer <= 9)
                {
                    characterBody.transform.localPosition += new Vector3(0, -0.6f / 5f * 10f, 0);
                }

                // The stick and limbs shorten as the timer grows; at step 11 the y factor is 1 -
                // 11/30, about 0.63, before any locked halving.
                float percentageOfStopper = 1 - prepareJumpTimer / 30f;

                scaleObject(pogoStick, 1, percentageOfStopper);
                scaleObject(limbs, 1, percentageOfStopper, true);
            }
            else
            {
                xScale = 125;
                characterBody.transform.localPosition += new Vector3(0, 0.1f * 10, 0);
            }
            // The body is squashed to 75% height on step 1 and to 60% after that.
            if (prepareJumpTimer == 1)
            {
                yScale = 75;
            }
            else
            {
                yScale = 60;
            }
            scaleObject(characterBody, xScale / 100f, yScale / 100f);

            float factor = 1 + prepareJumpTimer / 17f;
            // The stopper widens by 1 + t/17 and flattens to half the reciprocal; at step 15 that
            // is about 1.88 wide and 0.27 tall.
            scaleObject(pogoStopper, factor, (1 / factor) * (0.5f));

            // Keeps the stick attached to the top of the squashed stopper.
            pogoStick.transform.position = topOfStopper.transform.position;

            prepareJumpTimer++;

            // The timer reads 16 after step 15's increment. jump succeeds here because prepareJump
            // set jumpTimer to 0.
            if (prepareJumpTimer == 16)
            {
                jump(unlocked ? 1f : 0.6f);
                prepareJumpTimer = 0;
            }
        }

        if (jumpTimer > 0)
        {
            if (jumpTimer <= 13)
            {
                if (puffAnim)
                {
                    // The puff is switched on only on jump step 1, and only within 50 units of the
                    // starting height. Steps 1 to 13 use puffSprites[t/2], so 7 entries are
                    // needed.
                    if (jumpTimer == 1)
                    {
                        if (Mathf.Abs(yStart - transform.position.y) < 50)
                        {
                            puffAnim.SetActive(true);
                        }
                    }

                    SpriteRenderer sr = puffAnim.GetComponent<SpriteRenderer>();
                    sr.sprite = puffSprites[jumpTimer / 2];
                }
            }
            else
            {
                if (puffAnim)
                {
                    puffAnim.SetActive(false);
                }
            }

            if (jumpTimer <= 32)
            {
                // Over steps 1 to 32 the stick's y factor eases from about 1.19 down to 1.0.
                float yScale = 1.2f - jumpTimer / 160f;
                scaleObject(pogoStick, 1, yScale);
                scaleObject(limbs, 1, yScale, true);

                if (jumpTimer <= 12)
                {
                    // For steps 1 to 12 the body is placed 14 to 25 units up. It then rises 0.15 a
                    // step through step 32, and steps 38 to 49 lower it by the same amount.
                    characterBody.transform.localPosition = new Vector3(0, 13 + jumpTimer * 1.0f, 0.4f);
                }
                else
                {
                    characterBody.transform.localPosition += new Vector3(0, 0.15f, 0);
                }

                // Body width recovers from 75% and hits the 100 cap at step 16, since 75 + 15 ×
                // 1.78 = 101.7.
                float xScale = 75 + ((jumpTimer - 1) * 1.78f);
                if (xScale > 100) xScale = 100;
                scaleObject(characterBody, xScale / 100f, 1);

                scaleObject(pogoStopper, 1, 1);

                pogoStick.transform.localPosition = new Vector3(0, -3, 0);
            }
            else if (jumpTimer >= 38 && jumpTimer < 50)
            {
                characterBody.transform.localPosition += new Vector3(0, -0.15f, 0);
            }

            jumpTimer++;
        }
        else
        {
            if (puffAnim)
            {
                puffAnim.SetActive(false);
            }
        }
    }

    public void prepareJump()
    {
        if (prepareJumpTimer == 0)
        {
            prepareJumpTimer = 1;
            jumpTimer = 0;
        }
    }

    public void jump(float fixedFactor = 1)
    {
        if (jumpTimer == 0)
        {
            // Horizontal speed is zeroed and the new velocity points straight up. cos(π/2) is near
            // 0, and y is 270 × fixedFactor, for example 162 when locked.
            body.velocity = new Vector2(0, body.velocity.y);

            jumpTimer = 1;

            float force = 270;
            float factor = 1;

            body.velocity = new Vector2(Mathf.Cos(Mathf.PI / 2) * force * factor * fixedFactor, Mathf.Sin(Mathf.PI / 2) * force * fixedFactor);
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Only contacts from jump step 10 onward restart the cycle, so touches right after
        // take-off do not re-trigger it.
        if (jumpTimer >= 10)
        {
            prepareJump();
        }

    }


    void scaleObject(GameObject go, float sx, float sy, bool inverse = false)
    {
        float factor = 1;

        if (!unlocked)
        {
            factor = 0.5f;
        }

        // A locked character gets half the deviation from 1, so a requested 0.6 becomes 0.8.
        sx = 1 + (sx - 1) * factor;
        sy = 1 + (sy - 1) * factor;

        Vector3 scale = go.transform.localScale;
        scale.x = sx;

        if (inverse)
        {
            // inverse applies the reciprocal height, so the limbs grow as the stick shortens: 0.8
            // becomes 1.25.
            scale.y = 1 / sy;
        }
        else
        {
            scale.y = sy;
        }
        go.transform.localScale = scale;
    }
}
