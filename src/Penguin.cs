/*
 * Runs a penguin through a small integer state machine held in the inherited state field. The
 * public calls set a state and an animation, and Update then moves the penguin each frame by that
 * state. A jump switches gravity off and applies its own pull, and it hands depth back to the
 * required EntityAutoDepthSort once the penguin starts to come down. Wandering keeps a home point
 * and keeps picking new waypoints around it.
 */
using System;
using UnityEngine;
using Spine.Unity.Modules;
using Spine.Unity;
using Lantevan;
using Spine;

[RequireComponent(typeof(EntityAutoDepthSort))]
class Penguin : Entity
{
    public const int STATE_IDLE = 0;
    const int STATE_JUMPING = 1;
    public const int STATE_WANDERING = 2;
    const int STATE_NUDGED = 3;
    const int STATE_SQUAWKING = 4;
    const int STATE_FALL_OVER = 5;
    const int STATE_FALLING = 6;

    /// <summary>
    /// Landing height for a jump. Once the penguin is descending, it stops as soon as its y drops
    /// below this value, and the value is then reset to 0.
    /// </summary>
    float _targetY;
    public AudioClip squawkSFX;
    Vector2 _wanderOrigin = new Vector2(Mathf.Infinity, Mathf.Infinity);
    Vector2 _waypoint;

    EntityAutoDepthSort _depthSort;

    public bool isJumping
    {
        get
        {
            return state == STATE_JUMPING;
        }
    }

    public bool isFalling
    {
        get
        {
            return state == STATE_FALLING;
        }
    }

    public override void Awake()
    {
        base.Awake();
        _depthSort = GetComponent<EntityAutoDepthSort>();
    }

    /// <summary>
    /// Launches the penguin with the given velocity and no gravity, and Update handles the fall and
    /// the landing. Depth sorting is switched off here, so a forced depth holds while the penguin
    /// rises. flipX is set for motion toward positive x, the same rule Update uses for waypoints.
    /// </summary>
    public void Jump(Vector2 velocity, float targetY, int forceDepthTo = int.MaxValue)
    {
        state = STATE_JUMPING;

        // PlaySquawk plays the cry in any state. Squawk only plays it while the penguin is wandering.
        PlaySquawk();
        gravity = false;

        this.velocity = velocity;
        _depthSort.enabled = false;

        // int.MaxValue is the default and leaves depth unchanged.
        if (forceDepthTo != int.MaxValue)
            depth = forceDepthTo;

        _targetY = targetY;
        flipX = velocity.x > 0;
    }

    public void Fall(int forceDepthTo = int.MaxValue)
    {
        PlaySquawk();

        // The lambda given to SetPosition turns gravity on and stops depth sorting. The shadow and
        // state changes below take effect at once in this call, so isFalling is already true on
        // return.
        SetPosition(_waypoint + new Vector2(0, 0.5f), 0.25f, null, 0, () =>
        {
            gravity = true;
            _depthSort.enabled = false;

            if (forceDepthTo != int.MaxValue)
                depth = forceDepthTo;
        }
        );

        shadow.enabled = false;

        state = STATE_FALLING;
    }

    public void Squawk()
    {
        if (state == STATE_WANDERING)
        {
            // busy stays raised until FinishedSquawk, the animation callback, puts the penguin
            // back to waddling.
            busy = true;
            PlayAnim("squawk", false, FinishedSquawk);
            if (squawkSFX != null)
            {
                PlaySound(squawkSFX);
            }
            state = STATE_SQUAWKING;
        }
    }

    void FinishedSquawk(string s)
    {
        busy = false;

        PlayAnim("waddle", true);
        state = STATE_WANDERING;
    }

    public void PlaySquawk()
    {
        PlayAnim("squawk");
        if (squawkSFX != null)
        {
            PlaySound(squawkSFX);
        }
    }

    public void Wander()
    {
        _wanderOrigin = position;
        // The first waypoint is the origin itself, so a real waypoint is chosen the first time
        // MoveTowards reports success.
        _waypoint = _wanderOrigin;
        state = STATE_WANDERING;

        PlayAnim("waddle", true);
    }

    public void Nudge(Vector2 goal)
    {
        state = STATE_NUDGED;
        busy = true;
        PlayAnim("waddle", true);

        _waypoint = goal;
    }

    public void FallOver()
    {
        state = STATE_FALL_OVER;

        PlayAnim("fallover", false, (string animName) =>
            {
                PlayAnim("wiggle", true);
            }
        );
    }

    public override void Update()
    {
        base.Update();

        if (state == STATE_JUMPING)
        {
            // Applies gravity of 25 units per second squared. An upward speed of 5 turns negative
            // after 0.2 s.
            velocity.y -= 25 * Time.deltaTime;

            if (velocity.y < 0)
            {
                _depthSort.enabled = true;

                // From the top of the arc on, sorting is told to treat the penguin as if it were
                // already at the landing height.
                _depthSort.ForceYForNextUpdate(_targetY);

                if (position.y < _targetY)
                {
                    velocity = Vector2.zero;
                    _targetY = 0;
                    state = STATE_IDLE;
                    busy = false;
                    shadow.enabled = true;
                }
            }
        }
        else if (state == STATE_WANDERING)
        {
            flipX = position.x < _waypoint.x;

            if (MoveTowards(_waypoint, 1))
            {
                // Each new waypoint lies on the opposite side of the origin from the current x:
                // between 0.375 and 0.75 away horizontally, and within ±0.225 vertically. For
                // example, at origin.x + 0.5 the next x falls between origin.x − 0.75 and origin.x
                // − 0.375.
                _waypoint.Set
                (
                    // horizontal
                    _wanderOrigin.x + 0.75f * UnityEngine.Random.Range(0.5f, 1f) * (position.x > _wanderOrigin.x ? -1 : 1),

                    // vertical
                    _wanderOrigin.y + UnityEngine.Random.Range(-0.75f, 0.75f) * 0.3f
                );
            }
        }
        else if (state == STATE_NUDGED)
        {
            flipX = position.x < _waypoint.x;

            // A nudge moves at speed 5 instead of 1. On arrival only the velocity is zeroed, so
            // the state stays nudged and busy stays set.
            if (MoveTowards(_waypoint, 5))
            {
                velocity = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Clears the headwear slot first, so a null sprite just removes the hat. Without a renderer, a
    /// skeleton or the slot, nothing changes.
    /// </summary>
    public void WearHat(Sprite sprite)
    {
        var renderer = GetComponent<SkeletonRenderer>();
        if (renderer == null || renderer.skeleton == null)
            return;

        const string slotName = "headwear";
        Slot hats = renderer.skeleton.FindSlot(slotName);

        if (hats != null)
        {
            hats.attachment = null;

            if (sprite != null)
            {
                renderer.skeleton.AttachUnitySprite(slotName, sprite, "Spine/Skeleton", true);
            }
        }
    }
}
