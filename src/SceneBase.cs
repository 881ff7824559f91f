/*
 * Serves as the base for game scenes. Awake loads the UI sub-scene and collects characters; Start
 * makes the camera follow mainCharacter, binds the UI and subscribes to "speak" messages. Input
 * flows as follows: InputShouldStart drops touches on UI, and InputDown either tries to activate
 * the touched entity or starts following the finger. Update then walks the main character toward
 * that point, and InputUp ends with a walk for taps or a stop for holds. Also provides story,
 * fade, sound, script and vehicle boarding helpers, with virtual hooks that subclasses override.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using Lantevan;

public abstract class SceneBase : Scene, IUIDelegate {
    
    protected float SCENE_CHARACTER_SCALE = 0.1585f;

    const float TIME_BEFORE_STORY_BOX_DISAPPEARS = 2;

    /// <summary>
    /// Index of the input the main character follows; -1 means none, and Update walks only when it
    /// is 0 or more.
    /// </summary>
    int _followingInputIndex = -1;
    /// <summary>
    /// Entity to activate once the walk started by TryActivate arrives.
    /// </summary>
    Entity _currentTarget;
    public Character mainCharacter;
    /// <summary>
    /// Filled in Awake from every Character found; GetCharacter searches it.
    /// </summary>
    internal Character[] _characters;
    /// <summary>
    /// Floor-clamped target of the followed input, refreshed on down and move.
    /// </summary>
    Vector2 _followingInputWorldPosition;

    protected UI _ui;
    EventSystem _eventSystem;

    public EvdavioWorldSave save {
        // Null when no app exists; the cast also yields null if the app is not a EvdavioWorldApp.
        get { return app ? (app as EvdavioWorldApp).save : null; }
    }

    public override void Awake() {
        base.Awake();

        // The UI sub-scene is requested here, and Start later looks up its UI component.
        app.LoadSubScene("ui");

        _characters = FindObjectsOfType<Character>();
    }

    public override void Start() {
        base.Start();

        if (mainCharacter != null) {
            camera2d.SetFollowTarget(mainCharacter.transform, 0.2f);
        }

        _ui = FindObjectOfType<UI>();
        // Assumes the app's save already exists, which EvdavioWorldApp.Awake ensures by creating it
        // first.
        _ui.narrationEnabled = save.narrationEnabled;
        _ui.uiDelegate = this;

        _eventSystem = FindObjectOfType<EventSystem>();

        // A "speak" message carries a character name, and that character plays its talk animation.
        Listen("speak", HandleSpeakMessage);
    }

    #region Characters

    /// <summary>
    /// Dresses the character in the saved outfit and returns it, so a call can wrap an assignment;
    /// null passes through unchanged.
    /// </summary>
    public Character SetEvdavio(Character c) {
        if (c != null) {
            c.Wear(save.evdavioOutfit, true);
        }
        return c;
    }

    public void CharacterSnort(Character c) {
        // Skips while a snort is already playing, so the sound isn't retriggered; when the snort
        // ends, the arms-down animation follows.
        if (c.currentAnimation == "snort") {
            return;
        }
        
        c.PlaySound(EvdavioWorldApp.audio.snortClip, 1, false);
        c.PlayAnim(CharacterAnim.Snort, false, (animName) => {
            c.PlayAnim(CharacterAnim.ArmsDown, false);
        });
    }

    public void CharacterLaugh(Character c) {
        c.PlaySound(EvdavioWorldApp.audio.laughEvdavioClip, 1, false);
        c.PlayAnim(CharacterAnim.Giggle, false);
    }

    public void NarrationToggled(bool value) {
        save.narrationEnabled = value;
    }

    #endregion Characters

    #region UI Delegate

    public void MenuExpanded(bool expanded) {
        // An expanded menu pauses the app, and collapsing it resumes.
        app.paused = expanded;
    }
    
    public void HomeButtonActivated() {
        FadeToScene("garden");
    }

    public virtual void BackButtonActivated() {}

    #endregion UI Delegate

    private void HandleSpeakMessage(Entity sender, object characterName) {
        // Lookup is case-insensitive; unknown names are ignored.
        Character c = GetCharacter((string)characterName);
        if (c != null) {
            CharacterSpeak(c);
        }
    }

    public virtual void CharacterSpeak(Character c) {
        c.PlayAnim(CharacterAnim.Talk, false);
    }

    public virtual void StoryTagReached(string tag) {
        string audioName = null;
        // Splits at the first colon: "abc:xyz" broadcasts "abc" with payload "xyz". A tag with no
        // colon, or one ending in a colon such as "abc:", is broadcast whole with a null payload.
        int i = tag.IndexOf(":");
        if (i > -1 && i < tag.Length - 1) {
            audioName = tag.Substring(i + 1);
            tag = tag.Substring(0, i);
        }
        Broadcast(tag, audioName, null);
    }

    public void FadeToMap() {
        FadeToScene("map");
    }

    #region Game Logic

    public void RandomCharacterBlink(Character[] characters) {
        CharacterBlink(characters[Lantevan.Math.RandIndex(characters.Length)]);
    }

    public void CharacterBlink(Character c) {
        c.PlayAnim(CharacterAnim.Blink, false);
    }

    #endregion Game Logic

    #region Story

    protected void SetStoryBoxVisible(bool visible = true, bool animated = true) {
        _ui.SetStoryBoxVisible(visible, animated);
    }

    protected float PresentStory(StoryData data) {
        _ui.PresentStory(data, save.narrationEnabled);
        // Returns the narration clip length in seconds, or 0 without narration, so callers can
        // time follow-ups.
        return data.narration != null ? data.narration.length : 0;
    }

    protected Promise<StoryData> PresentStoryPromise(StoryData data, Action<StoryData> onComplete = null) {
        Promise<StoryData> p = _ui.PresentStory(data, save.narrationEnabled);
        if (onComplete != null) {
            // BedroomScene relies on onComplete receiving the StoryData so it can compare it with
            // a known story.
            p.Then(onComplete);
        }
        return p;
    }

    #endregion Story

    public Character GetCharacter(string name) {
        // Both sides are lowercased, so "Evdavio" matches an object named "evdavio".
        name = name.ToLower();
        for (int i = 0; i < _characters.Length; i++) {
            if (_characters[i].name.ToLower() == name) {
                return _characters [i];
            }
        }
        return null;
    }

    #region Time-saving functions

    public void FadeToScene(string scene) {
        if (_eventSystem != null) {
            // Input is turned off during the fade. The screen fades to black over 0.5 s, the scene
            // loads, and the new scene's camera fades in over 0.5 s.
            _eventSystem.enabled = false;
        }
        camera2d.FadeOut(0.5f, Color.black, () => {
            LoadSceneAndFadeIn(scene);
        });
    }

    void LoadSceneAndFadeIn(string scene) {
        app.LoadScene(scene, FadeInScene);
    }

    void FadeInScene(Scene scene) {
        scene.camera2d.FadeIn(0.5f, Color.black);
    }

    public void PlaySound(AudioClip clip, float volume = 1) {
        audio.Play(clip, volume, false, false);
    }

    public void WaitAndRun(Action func, float time) {
        Script s = new Script();
        // Waits time seconds, then calls func, inside a script run by this scene.
        s.Wait(time).Run(func);
        Run(s);
    }

    public void FollowOtherCharacter(Character character, Character target, float walkSpeed, float deadZone, float evadeDistance) {
        // Beyond evadeDistance the character approaches the target. Inside that distance it moves
        // only when the target is standing still; if the target is moving, nothing happens.
        if (character.DistanceTo(target) > evadeDistance) {
            character.WalkTowards(target.position, walkSpeed, deadZone);
        }
        else if (target.velocity.sqrMagnitude == 0) {
            // Other character not moving, walk to a free spot beside it
            int dir = target.position.x > character.position.x ? -1 : 1;
            for (int i = 0; i < 2; i++) {
                Vector2 p = target.position + new Vector2(evadeDistance * dir, 0);
                Vector2 p2 = GetFloorPointUnderPoint(p);
                // A spot is accepted only when the floor point under it keeps the same x. Setting
                // i to 2 ends the loop; otherwise the other side is tried. If neither side
                // qualifies, the character does not move.
                if (p2.x == p.x) {
                    character.WalkTowards(p, walkSpeed * 1.2f, 0.2f);
                    i = 2;
                } else {
                    dir *= -1;
                }
            }
        }
    }

    protected void BoardVehicle(Character c, Entity plane, Action<Character, Entity> onComplete = null, bool rightFacing = false) {
        Script s = EnterVehicle(c, plane, onComplete, rightFacing);
        Run(s);
    }

    /// <summary>
    /// Defaults used when a vehicle has no PassengerInfo for the character; subclasses override
    /// them.
    /// </summary>
    protected virtual Vector2 GetVehiclePositionOfCharacter(Character c, Entity vehicle=null) {
        return new Vector3(0, 0);
    }

    protected virtual int GetVehicleDepthOfCharacter(Character c, Entity vehicle=null) {
        return 0;
    }

    protected virtual int GetWorldDepthOfCharacter(Character c) {
        return 0;
    }

    protected Script EnterVehicle(Character c, Entity vehicle, Action<Character, Entity> onComplete = null, bool rightFacing = false) {
        // Clearing mainCharacter stops input from steering the character while it boards.
        if (c == mainCharacter) {
            mainCharacter = null;
        }

        Vehicle v = vehicle.GetComponent<Vehicle>();
        PassengerInfo pi = v != null ? v.GetPassengerInfoForCharacter(c) : null;

        Vector2 vehiclePos = pi != null ? pi.position : GetVehiclePositionOfCharacter(c, vehicle);
        int vehicleDepth = pi != null ? pi.depth : GetVehicleDepthOfCharacter(c, vehicle);

        // The walk target is the floor point under the seat in world space.
        Vector2 walkPos = GetFloorPointUnderPoint(vehicle.LocalToWorld(vehiclePos));

        if (vehicle.rotation != 0) {
            // Rotation is treated as radians. The line runs 10 units from the seat along rotation
            // minus π/2 (straight down at rotation 0), and a floor hit replaces walkPos.
            float r = vehicle.rotation - Mathf.PI / 2;
            Vector2 p1 = vehicle.LocalToWorld(vehiclePos);
            Vector2 p2 = p1 + new Vector2(Mathf.Cos(r) * 10, Mathf.Sin(r) * 10);
            Vector2 intersection;
            if (GetFloorPointIntersectingLine(p1, p2, true, out intersection)) {
                walkPos = intersection;
            }
        }

        float boardY = 1;

        if (vehicle.collider2d != null && vehicle.collider2d is BoxCollider2D) {
            BoxCollider2D bc = vehicle.collider2d as BoxCollider2D;
            // The top edge of a box collider becomes the board height, for example offset.y 0.2
            // and size.y 1.6 give 1.0; other colliders keep the default of 1.
            boardY = bc.offset.y + bc.size.y * 0.5f;
        }

        Vector2 jumpPos = vehicle.LocalToWorld(new Vector2(vehiclePos.x, boardY));

        Script s = new Script();

        // Walks first only when more than 0.5 units away horizontally.
        if (Mathf.Abs(walkPos.x - c.position.x) > 0.5f) {
            s.RunWaitable(() => {
                return c.WalkToPromise(walkPos);
            }).Wait(0);
        }
        s.Run(() => {
            // Physics, dragging and auto-walk are switched off, and the character jumps to the top
            // of the vehicle over 0.2 s.
            c.collides = false;
            c.gravity = false;
            mainCharacter = null;
            c.draggable = false;
            c.autoWalk = false;
            c.shadow.enabled = false;
            c.SetPosition(jumpPos, 0.2f, Ease.In);
        }).Wait(0.25f).Run(() => {
                c.WearSeatBelt();
                // Parenting keeps the world position, then the character slides to the local seat
                // position; depth and facing come from the passenger data or the hooks.
                c.transform.SetParent(vehicle.transform, true);
                c.transform.localRotation = Quaternion.identity;
                c.depth = vehicleDepth;
                c.flipX = rightFacing;
                c.SetPosition(vehiclePos, 0.2f);
                if (onComplete != null) {
                    onComplete(c, vehicle);
                }
            });
        // The caller must run the returned script; BoardVehicle does this.
        return s;
    }

    protected void ExitVehicle(Character c, float delayRange = 0) {
        c.RemoveSeatbelt();

        // Waits a random time between 0 and delayRange seconds, then hops up by three times the
        // local y scale before landing.
        Run(new Script().Wait(UnityEngine.Random.Range(0, delayRange)).Run(() => {
            c.SetPosition(c.x, c.y + c.transform.localScale.y * 3, 0.2f, Ease.Out, 0, () => {
                ExitVehicleLand(c);
            });
        }));
    }

    void ExitVehicleLand(Character c) {
        c.collides = true;
        c.gravity = true;
        c.shadow.enabled = true;

        // Detaching keeps the world position, and depth then comes from the
        // GetWorldDepthOfCharacter hook.
        c.transform.SetParent(null, true);

        c.depth = GetWorldDepthOfCharacter(c);
    }

    public override void Update() {
        base.Update();

        if (_followingInputIndex > -1 && mainCharacter != null) {
            // Speed is the horizontal gap divided by 1.5, capped at 1, then squared. A gap of 0.75
            // gives 0.25 of default speed, and 1.5 or more gives full speed, so the walk eases in
            // near the finger.
            float d = Mathf.Abs(_followingInputWorldPosition.x - mainCharacter.position.x) / 1.5f;
            if (d > 1) {
                d = 1;
            }
            d *= d;
            mainCharacter.WalkTo(_followingInputWorldPosition, mainCharacter.defaultWalkSpeed * d, 0.2f);
        }
    }

    protected override bool InputShouldStart(InputState input) {
        bool shouldStart = base.InputShouldStart(input);
        // && binds tighter than ||, so input is refused when an EventSystem object is selected or
        // when the UI hit test succeeds.
        if (_eventSystem != null && _eventSystem.currentSelectedGameObject != null || _ui != null && _ui.HitTest(input.screenPosition)) {
            shouldStart = false;
        }
        return shouldStart;
    }

    protected override void InputDown(InputState input) {
        base.InputDown(input);

        // An idle, activatable entity under the touch is activated; otherwise an idle main
        // character starts following this input.
        if (input.entity != null && !input.entity.busy && input.entity.activatable) {
            TryActivate(input.entity, mainCharacter);
        } else if (mainCharacter != null && !mainCharacter.busy) {
            _followingInputIndex = input.index;
            _followingInputWorldPosition = GetSafeWalkPosition(input.worldPosition);
        }
    }

    protected override void InputMove(InputState input) {
        base.InputMove(input);

        if (input.index == _followingInputIndex) {
            _followingInputWorldPosition = GetSafeWalkPosition(input.worldPosition);
        }
    }

    protected override void InputUp(InputState input) {
        base.InputUp(input);

        if (mainCharacter != null && _followingInputIndex == input.index) {
            _followingInputIndex = -1;
            // A release under 1 counts as a tap and walks to the point with a tiny dead zone; a
            // longer hold stops wherever the following walk has brought the character.
            if (input.duration < 1) {
                mainCharacter.WalkTo(GetSafeWalkPosition(input.worldPosition), mainCharacter.defaultWalkSpeed, 0.0005f);
            } else {
                mainCharacter.StopWalking();
            }
        }
    }

    private Vector2 GetSafeWalkPosition(Vector2 point) {
        // Clamps targets to the nearest floor point so the character never aims at empty space.
        return GetFloorPointClosestToPoint(point);
    }

    protected void TryActivate(Entity entity, Character character) {
        if (entity != null && entity.activatable) {
            Vector2 walkTo = entity.GetActivatePosition();
            float distance = 0.3f;
            // Positive infinity in x means the entity has no activation point; if activateRange is
            // positive, the entity's own position is used with that range as the arrival distance.
            // If x is still infinite, the entity activates at once without walking.
            if (float.IsPositiveInfinity(walkTo.x) && entity.activateRange > 0) {
                walkTo = entity.position;
                distance = entity.activateRange;
            }
            if (!float.IsPositiveInfinity(walkTo.x)) {
                // With a null or busy character nothing happens, and the entity is not activated.
                if (character != null && !character.busy) {
                    _currentTarget = entity;
                    character.WalkTo(walkTo, character.defaultWalkSpeed, distance, ActivateCurrentTarget);
                }
            } else {
                ActivateEntity(entity, character);
            }
        }
    }

    void ActivateCurrentTarget(Character character) {
        // Called when the walk arrives; the target is cleared after activation, so a later arrival
        // does nothing.
        character.PlayAnim(CharacterAnim.Idle, false);
        if (_currentTarget != null) {
            ActivateEntity(_currentTarget, character);
            _currentTarget = null;
        }
    }

    protected virtual void ActivateEntity(Entity entity, Character character) {
        entity.Activate(character);
    }

    #endregion Time-saving functions
}
