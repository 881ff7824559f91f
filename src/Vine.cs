/*
 * A vine a character can hang from. Mount or Grab parents the character to the vine, tweens it to
 * a hold point on the side it faces, and Hanging starts the swing. Update swings the parent pivot
 * in a sine wave, and after release eases it back toward upright. Dismount and LetGo detach the
 * character. Raise, Lower and RaiseAndRemove slide the vine by 14 or 15 units, with busy set
 * during the move.
 */
using UnityEngine;
using Lantevan;

public class Vine : Entity {
    public Character _activator;
    public GameObject attachedTo;

    public Transform pivotParent;
    Vector2 activateOffset = new Vector2(-1.5f, 0f);
    Vector3 swingAmount = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// Offsets are in vine-local space, since the character is parented before it is positioned. A
    /// flipped character uses the left offset.
    /// </summary>
    Vector2 holdPositionFromLeft = new Vector2(-1.5f, -8.2f);
    Vector2 holdPositionFromRight = new Vector2(1.5f, -8.2f);

    public System.Action<Character> VineMounted;


    /// <summary>
    /// Blend fraction for returning the pivot to upright, where 1 means settled. Hanging resets it
    /// to 0.
    /// </summary>
    float lerpPosition = 1f;

    public bool isLowered = false;


    public override void Start() {
        base.Start();

        activatable = true;
        activateRange = 0.2f;

        pivotParent = gameObject.transform.parent;
    }

    public bool isHoldingCharacter(Character character){
        if(_activator == character){
            return true;
        }
        return false;
    }

    public const int IDLE = 0;
    public const int SWINGING = 1;

    public override void Update() {
        base.Update();

        if (state == SWINGING) {
            // Swings ±20 degrees with a period of π seconds.
            swingAmount.z = Mathf.Sin(timeInState * 2f) * 20f;
            pivotParent.eulerAngles = swingAmount;

        } else if(state == IDLE) {
            if(lerpPosition < 1f) {
                // The blend starts from the current angle each frame, and its fraction grows by
                // 0.001 per frame, so the return speeds up and ends after 1000 frames.
                float newRotation = Mathf.LerpAngle(pivotParent.eulerAngles.z, 0f, lerpPosition);
                swingAmount.z = newRotation;
                pivotParent.eulerAngles = swingAmount;
                lerpPosition += 0.001f;
            }
        }
    }

    public override void Activate(Character character) {
        base.Activate(character);
    }

    public void Mount(Character character) {

        // Without a character nothing mounts, and no character replaces one already on the vine.
        if (_activator != null || character == null) {
            // Vine is already being activated by another character
            return;
        }

        _activator = character;
        // Busy and disabled physics keep the character still during the jump. VineMounted fires
        // before the tween starts.
        _activator.busy = true;

        VineMounted.Invoke(character);

        _activator.rotation = 0f;
        base.Activate(character);

        Vector2 activatorHoldingPosition = _activator.flipX ? holdPositionFromLeft : holdPositionFromRight;

        _activator.gravity = false;
        _activator.collides = false;
        _activator.velocity = Vector2.zero;
        _activator.PlayAnim(CharacterAnim.JumpToVine, false, null);

        // After 0.4s of jump animation the character is reparented, moved to the hold point over
        // 0.2s, and then set hanging.
        Run(new Script()
            .Target(_activator)
            .Wait(0.4f)
                .Run(delegate() {
                    _activator.transform.parent = this.transform;
                })
            .Anim(0.2f, null, 0f)
            .Position(activatorHoldingPosition)
            .Wait(0f)
                .Run(delegate() {
                    Hanging(null);
                })
        );
    }

    public void Grab(Character character) {
        // Unlike Mount, Grab reparents at once and leaves busy, gravity, collision and VineMounted
        // untouched.
        _activator = character;
        _activator.transform.parent = this.transform;
        _activator.rotation = 0f;

        Vector2 activatorHoldingPosition = character.flipX ? holdPositionFromLeft : holdPositionFromRight;

        Run(new Script()
            .Target(_activator)
            .Anim(0.35f, null, 0f)
            .Position(activatorHoldingPosition)
            .Wait(0.2f)
                .Run(delegate() {
                    Hanging(null);
                })
        );
    }

    public void Dismount(Character character, bool enablePhysics = true) {

        if (character == null) {
            return;
        }

        character.rotation = 0f;
        // Without physics the character stays in place with collisions off. With physics, an
        // upward velocity of 1 gives a small hop.
        character.gravity = enablePhysics;
        character.collides = enablePhysics;
        if (enablePhysics) {
            character.velocity.y = 1f;
        }

        LetGo(character);
    }

    public void LetGo(Character character) {
        _activator.transform.parent = null;
        _activator = null;
        state = IDLE;
    }


    public override Vector2 GetActivatePosition() {
        return pivotParent.position;
    }

    public void Hanging(string s) {
        // If the character let go before the scripted tween ended, no swing starts.
        if (_activator == null) {
            return;
        }

        _activator.PlayAnim(CharacterAnim.Hang);
        state = SWINGING;
        lerpPosition = 0f;
    }


    public void RaiseAndRemove() {
        busy = true;
        isLowered = false;

        // busy is never cleared here; the vine is deactivated when the rise ends.
        SetPosition(position + Vector2.up * 15f, 1f, Ease.InOut, 0f, delegate() {
            isLowered = false;
            this.gameObject.SetActive(false);
        });
    }

    public void Raise() {
        busy = true;
        isLowered = false;

        SetPosition(position + Vector2.up * 14f, 1f, Ease.InOut, 0f, delegate() {
            busy = false;
            isLowered = false;
        });
    }

    public void Lower() {
        busy = true;
        SetPosition(position + Vector2.up * -14f, 1f, Ease.InOut, 0f, delegate() {
            busy = false;
            isLowered = true;
        });
    }

}
