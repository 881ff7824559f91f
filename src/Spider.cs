/*
 * A spider hides above the screen, drops to peek, and blinks at random. It rises after 3 seconds
 * and drops again 3 seconds later. Each activation counts as a find. After foundGoal finds it
 * enters IDLE, makes one last rise, and raises Found when that rise ends.
 */
using UnityEngine;
using Lantevan;

class SpiderAnim {
    public static readonly string RUN = "spider run";
    public static readonly string DROP = "spider drop";
    public static readonly string BLINK = "spider blink";
}

public class Spider : Entity {
    public AudioClip eepSFX;
    public System.Action Found;

    /// <summary>
    /// State values compared against Entity.state.
    /// </summary>
    private int IDLE = 0;
    private int HIDING = 1;
    private int PEEKING = 2;
    private int TAPPED = 3;
    private float hidePositionY = 20f;
    private int foundGoal = 3;
    private int foundCount = 0;
    private Character _activator;

    public override void Start() {
        base.Start();
        activatable = true;
        activateRange = 0.3f;

        SetPosition(Random.Range(-10f, 10f), hidePositionY);
    }

    public override void Update() {
        base.Update();

        if (state == PEEKING) {
            // A 1% chance per frame, so blinking depends on frame rate: about 0.6 blinks per
            // second at 60 fps.
            if (Random.Range(0f, 1f) < 0.01) {
                PlayAnim(SpiderAnim.BLINK, false, null);
            }
        }

        if (state == HIDING && timeInState > 3f) {
            Drop();
        }

        if (state == PEEKING && timeInState > 3f) {
            Rise();
        }

    }

	public void Reset() {
        foundCount = 0;
        Drop();
    }

    public void Drop() {
        state = PEEKING;

        // Reset x & y, then move to new y

        float x = Random.Range(10f, 22.5f);
        float y = Random.Range(10f, 2f);

        SetPosition(x, hidePositionY);
        SetPosition(x, y, 1f);

        PlayAnim(SpiderAnim.RUN, true, null);
    }

    public override void InputDown(InputState input) {
        base.InputDown(input);

        state = TAPPED;
    }

    public void Rise() {
        if (state != IDLE) {
            state = HIDING;
        }

        // Found is the completion callback only in IDLE, so it fires after the final rise.
        // Otherwise HIDING starts the 3 second wait before the next drop.
        SetPosition(position.x, hidePositionY, 1f, null, 0f, state == IDLE ? Found : null);

        PlayAnim(SpiderAnim.DROP, false, null);
    }

    public override void Activate(Character character) {
        base.Activate(character);

       PlaySound(eepSFX);


        _activator = character;
        _activator.PlayAnim(CharacterAnim.JumpReachFail, false);

        // With foundGoal 3, the third activation switches to IDLE, so the Rise queued 0.8s later
        // is the last.
        foundCount++;
        if (foundCount >= foundGoal) {
            state = IDLE;
        }

        Run(new Script()

            .Wait(0.8f)
            .Run(Rise)

        );

    }
}
