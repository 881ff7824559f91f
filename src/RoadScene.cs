/*
 * Plays the road episode as a chain of states. The family drives while the scenery scrolls, the
 * car slows and breaks down, a plane lands and the rabbit gets out, and then the family boards the
 * plane and it takes off before the scene fades to the map. Update scrolls the layers, steers or
 * slows the car, runs wobble animations for some states and starts the take-off once everyone has
 * boarded. Script chains sequence the narration by waiting on story promises. Taps, drags and the
 * plane_landed event move the scene from one state to the next.
 */
using System.Collections.Generic;
using Lantevan;
using UnityEngine;

public class RoadScene : SceneBase
{
    /// <summary>
    /// A scrolling scenery strip. tileWidth is the width of its Renderer bounds, or 0 when it has
    /// no Renderer, and it is the distance the strip jumps back when it wraps.
    /// </summary>
    struct SceneryLayer
    {
        public GameObject obj;
        public float speedFactor;
        public float tileWidth;

        public SceneryLayer(GameObject obj, float speedFactor)
        {
            this.obj = obj;
            this.speedFactor = speedFactor;

            var objRenderer = obj.GetComponent<Renderer>();
            this.tileWidth = objRenderer != null ? objRenderer.bounds.size.x : 0.0f;
        }
    }

    /// <summary>
    /// The values run in story order. Each step is entered from the one before it, by Update, an
    /// input handler, an event or a script callback.
    /// </summary>
    const int STATE_DRIVING = 0;
    const int STATE_SLOWING = 1;
    const int STATE_BROKEN_DOWN = 2;
    const int STATE_WAITING_FOR_HELP = 3;
    const int STATE_RABBIT_ARRIVED = 4;
    const int STATE_RABBIT_CHECKING_CAR = 5;
    const int STATE_READY_TO_BOARD = 6;
    const int STATE_BOARDING = 7;
    const int STATE_TAKING_OFF = 8;

    /// <summary>
    /// Speed lost per second while slowing. From the starting speed of 10, the car stops after
    /// about 4.5 s of slowing frames.
    /// </summary>
    const float DECELERATION_RATE = 2.2f;

    const string ANIM_TAKE_OFF = "plane-takeoff";

    const string EVENT_PLANE_LANDED = "plane_landed";
    public StoryData narrBouncedAlong;
    public StoryData narrEmergency;
    public StoryData narrBreakdownService;
    public StoryData narrBreakdownService1;
    public StoryData narrBreakdownService2;
    public StoryData narrBorrowAeroplane;
    public StoryData roadEnding;

    public AudioClip carBreakdown;
    public AudioClip carTurnover;
    public AudioClip planeLanding;
    public AudioClip planeTakingOff;
    public AudioClip carPings;
    public AudioClip uhoMusic;
    public AudioClip birdSong;
    public List<WearableItemData> phoneItem;

    public GameObject background;
    public GameObject foreground;

    public Transform missRabbitFixCarPosition;

    public Car car;
    public Entity plane;

    public Character daddy;
    public Character mummy;
    public Character evdavio;
    public Character george;
    public Character rabbit;

    Animation _planeAnim;
    Vector2 _planeBaseScale;
    Vector2 _carBaseScale;
    float _speed;
    float _carDestinationY;
    SceneryLayer[] _sceneryLayers;

    float TIME_BEFORE_SLOW_DOWN = 4;

    /// <summary>
    /// Index of the touch that steers the car, or -1 when no touch is steering.
    /// </summary>
    int _carControlInputIndex = -1;
    /// <summary>
    /// Vertical limits for steering. TryCarFollowInput clamps the target y into this range.
    /// </summary>
    float _roadBottomY = -1.3f;
    float _roadTopY;
    List<Entity> _smoke = new List<Entity>();
    Character[] _family;
    /// <summary>
    /// Counted up by EnterPlane. When it reaches the family size of 4 while boarding, Update starts
    /// the take-off.
    /// </summary>
    int _pigsBoardedCount = 0;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        Listen("phone", HandleSpeakPhoneMessage);
        Listen("faceEvdavio", HandleFaceEvdavio);
        Listen("speakNeutral", HandleSpeakNeutralMessage);

        if (birdSong != null)
        {
            audio.Play(birdSong, 1, true, false);
        }

        SCENE_CHARACTER_SCALE = 0.13f;

        // The background moves at half the car speed and the foreground at full speed, which gives
        // a parallax effect.
        _sceneryLayers = new SceneryLayer[]
        {
            new SceneryLayer(background, .5f),
            new SceneryLayer(foreground, 1.0f)
        };

        SetSpeed(10);

        // Lock camera to scenery.
        camera2d.bounds = camera2d.worldRect;

        _planeAnim = plane.GetComponent<Animation>();
        _planeBaseScale = plane.scale;
        _carBaseScale = car.scale;

        _family = new[] {daddy, mummy, evdavio, george};

        mummy.Wear(phoneItem, true);

        // The plane's animation raises this event, and PlaneLanded moves the scene on from the
        // landing.
        Listen(EVENT_PLANE_LANDED, PlaneLanded);
        SetEvdavio(evdavio);

        // Play the intro story, then start breaking down.
        Run(new Script()

            // start the scene
            .RunWaitable(() =>
            {
                return PresentStoryPromise(narrBouncedAlong);
            })
            .Wait(0)
            .Run(Breakingdown));

        // hide smoke at the start of the game, but keep a reference to it in order to animate it appearing later
        foreach (var smokeObj in GameObject.FindGameObjectsWithTag("Smoke"))
        {
            // Each entity tagged Smoke is kept in _smoke but starts hidden and inactive, and
            // Update brings it back when the car stops.
            var entity = smokeObj.GetComponent<Entity>();
            _smoke.Add(entity);
            entity.alpha = 0;
            entity.gameObject.SetActive(false);
        }

        // Keeps the rabbit from reacting to taps until RabbitArrived clears this flag.
        rabbit.busy = true;
    }

    public override void CharacterSpeak(Character c)
    {
        base.CharacterSpeak(c);

        if (c == evdavio)
            // always face rabbit
            c.Face(rabbit.x);
    }

    void HandleSpeakPhoneMessage(Entity sender, object characterName)
    {
        // The message payload is a character name. Names that don't match a character are ignored.
        Character character = GetCharacter((string)characterName);
        if (character != null)
        {
            character.PlayAnim(CharacterAnim.BackArmUp, false);
        }
    }

    void HandleFaceEvdavio(Entity sender, object characterName)
    {
        Character character = GetCharacter((string)characterName);
        if (character != null)
        {
            character.Face(evdavio.x);
        }
    }

    void HandleSpeakNeutralMessage(Entity sender, object characterName)
    {
        Character character = GetCharacter((string)characterName);
        if (character != null)
        {
            character.PlayAnim(CharacterAnim.TalkNeutral, false);
        }
    }

    void SetSpeed(float value)
    {
        // Negative values clamp to 0. The car entity always gets the same speed as the scenery.
        _speed = value < 0 ? 0 : value;
        car.speed = _speed;
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();

        var dx = new Vector3(_speed * Time.deltaTime, 0, 0);

        // Each layer moves left by speed × time × factor. Once it has gone a full tile width past
        // the camera's left bound, it jumps right by one tile. For example, with a tileWidth of 20
        // and bounds.x of −10, a layer at x −30.1 moves to −10.1.
        foreach (var layer in _sceneryLayers)
        {
            var objTransform = layer.obj.transform;
            objTransform.position -= dx * layer.speedFactor;

            if (objTransform.position.x < -layer.tileWidth + camera2d.bounds.x)
            {
                objTransform.position += new Vector3(layer.tileWidth, 0, 0);
            }
        }

        // Steering comes first in this else-if chain, so in frames where a touch holds the car,
        // the slowing branch does not run. Each frame the car covers a 5 × deltaTime share of the
        // remaining gap, which is about 0.083 of a 1-unit gap at 60 fps.
        if (_carControlInputIndex > -1 && !car.busy)
        {
            // Now human controlled.
            // This moves the inverse proportion of the way between the top/bottom car bounds.
            car.Move(0,
                (_carDestinationY - car.position.y) * 5 * Time.deltaTime
            );

        }
        else if (state == STATE_SLOWING && _speed > 0)
        {
            // spping engne
            SetSpeed(_speed - Time.deltaTime * DECELERATION_RATE);

            // While slowing, the car drifts the same way toward y = −1.
            car.Move(0,
                (-1f - car.position.y) * 5f * Time.deltaTime
            );


            // SetSpeed clamps to 0, so this exact comparison is met on the frame the speed would
            // go negative.
            if (_speed == 0)
            {
                // Car just stopped. This is when the breakdown should actually occur.
                state = STATE_BROKEN_DOWN;
                daddy.PlayAnim(CharacterAnim.AttentionNeutral, true);
                daddy.PlayAnim(CharacterAnim.Neutral);
                mummy.PlayAnim(CharacterAnim.Neutral);
                george.PlayAnim(CharacterAnim.Neutral);
                evdavio.PlayAnim(CharacterAnim.LookDownGlumly);
                PlaySound(uhoMusic);

                foreach (var smokeEntity in _smoke)
                {
                    smokeEntity.gameObject.SetActive(true);
                    smokeEntity.alpha = 1;
                    // Each puff rises 1 to 2 units, fades to 0 and turns to a random angle within
                    // about ±π, with 2 passed as the last argument to each call.
                    smokeEntity.SetPosition(smokeEntity.x, smokeEntity.y + UnityEngine.Random.Range(1f, 2f), 2);
                    smokeEntity.SetAlpha(0, 2);
                    smokeEntity.SetRotation(UnityEngine.Random.Range(-3.14f, 3.14f), 2);
                }
            }
        }

        else if (state == STATE_BROKEN_DOWN)
        {
            const float magnitude = 0.01f;
            // The x scale shrinks as the y scale grows, within ±0.01 of the stored base scale,
            // which gives an idle squash and stretch.
            float scaleOsc = Math.Osc(-magnitude, magnitude, Time.time);
            car.scale = new Vector2(_carBaseScale.x - scaleOsc, _carBaseScale.y + scaleOsc);
        }
        else if (state == STATE_READY_TO_BOARD)
        {
            // plane pop
            const float magnitude = 0.01f;
            float scaleOsc = Math.Osc(-magnitude, magnitude, Time.time);
            plane.scale = new Vector2(_planeBaseScale.x - scaleOsc, _planeBaseScale.y + scaleOsc);
        }
        else if (state == STATE_BOARDING && _pigsBoardedCount == _family.Length)
        {
            // TakeOff sets a new state, so this branch fires only once.
            TakeOff();
        }
    }

    void Breakingdown()
    {
        // Acts only while the car is still driving.
        if (state != STATE_DRIVING) return;

        // Car has broken down. Actual breakdown occurs in Update()
        state = STATE_SLOWING;
        PlaySound(carBreakdown);
    }

    void EndDaddyJump(string animName)
    {
        daddy.PlayAnim(CharacterAnim.Driving);
    }

    void Brokendown()
    {
        // Moving to STATE_WAITING_FOR_HELP right away means only the first tap after the stop
        // starts this sequence.
        if (state != STATE_BROKEN_DOWN) return;

        state = STATE_WAITING_FOR_HELP;

        PlaySound(carTurnover);

        daddy.PlayAnim(CharacterAnim.Idle, false, EndDaddyJump);

        float timeForEmergencyNarr = narrEmergency.narration.length;

        camera2d.SetZoom(2.5f);
        camera2d.SetPosition(car.position + new Vector2(0, 0.6f));

        RandomCharacterBlink(_family);

        // The chain waits 2, plays the emergency narration, waits for it to finish, and then
        // follows Evdavio with the camera before playing the landing sound.
        var script = new Script()

            .Wait(2)

            // play the help wanted on the phone narration
            .RunWaitable(() =>
            {
                return PresentStoryPromise(narrEmergency);
            })

            // follow evdavio with the camera
            .DeferWait(0)
            .WaitAll()
            .Target(evdavio)
            .CamFollow(1.5f, Mathf.Infinity)
            .CamZoom(1f)
            .PlaySound(planeLanding)


            // then fly a plane in but linger in view after rabbit arrives
            .Run(() =>
            {
                // The camera now follows the plane, and starting the plane's default animation
                // leads to the plane_landed event.
                camera2d.SetFollowTarget(plane.transform, 0, Mathf.Infinity);
                camera2d.SetZoom(2);

                mummy.PlayAnim(CharacterAnim.BackArmDown);
                mummy.RemoveAttachmentFromSlot("holding back arm");

                // plane coming in
                _planeAnim.Play();

                RandomCharacterBlink(_family);
            })
            ;

        Run(script);
    }

    void PlaneLanded(Entity sender, object data)
    {
        // The rabbit leaves the plane during the first narration. After that the family gets out,
        // and the rabbit walks to x −0.86 before the next line.
        state = STATE_RABBIT_ARRIVED;
        evdavio.PlayAnim(CharacterAnim.ArmsDown);

        daddy.PlayAnim(CharacterAnim.Idle);
        mummy.PlayAnim(CharacterAnim.Idle);
        george.PlayAnim(CharacterAnim.Idle);

        var script = new Script()

            .RunWaitable(() =>
            {

                ExitVehicle(rabbit);

                // introduce the rabbit
                return PresentStoryPromise(narrBreakdownService1);
            })

            .DeferWait(0)
            .Wait(2f)

            .RunWaitable(() =>
            {
                PigsGetOutOfCar();

                // the rabbit should now run toward the car. he runs as if it is the middle of the road
                return rabbit.WalkToPromise(new Vector3(-0.86f, rabbit.position.y));
            })

            .Wait(1.5f)

            .WaitAll()

            .RunWaitable(() =>
            {
                // say his usual line
                return PresentStoryPromise(narrBreakdownService2);
            })
            .Wait(0)

            .Run(() =>
            {
                // wait for peepa to listen, and let her walk to mrrabbit
                RabbitArrived();

                // pigs move to the side so I can see the rabbit and evdavio talking
                mainCharacter = evdavio;
                // Moving mummy and Evdavio to the left keeps them clear of the rabbit's spot.
                mummy.WalkTo(new Vector3(-2.5f, mummy.position.y));
                evdavio.WalkTo(new Vector3(-2.02f, evdavio.position.y));
                RandomCharacterBlink(_family);
            })
            ;
        Run(script);
    }

    void PigsGetOutOfCar()
    {
        camera2d.SetPosition(car.position + new Vector2(1, 0.2f));

        foreach (Character c in _family)
        {
            ExitVehicle(c);
        }
    }

    /// <summary>
    /// The z of 0.2 is lost, because Vector3 converts implicitly to Vector2 on return. Characters
    /// not listed get the origin.
    /// </summary>
    protected override Vector2 GetVehiclePositionOfCharacter(Character c, Entity vehicle = null)
    {
        if (c == daddy)
            return new Vector3(0.15f, 0, 0.2f);
        if (c == mummy)
            return new Vector3(1.72f, 0.36f, 0.2f);
        if (c == evdavio)
            return new Vector3(-1.59f, 0.54f, 0.2f);
        if (c == george)
            return new Vector3(-1.09f, 0.81f, 0.2f);

        return new Vector3(0, 0, 0);
    }

    protected override int GetVehicleDepthOfCharacter(Character c, Entity vehicle = null)
    {
        // Mummy and George sit one depth step below daddy and Evdavio inside the car.
        if (c == daddy)
            return 0;
        if (c == mummy)
            return -1;
        if (c == evdavio)
            return 0;
        if (c == george)
            return -1;

        return 0;
    }

    /// <summary>
    /// World depths are fixed, from the rabbit at 5 up to Evdavio at 10. Other characters get 0.
    /// </summary>
    protected override int GetWorldDepthOfCharacter(Character c)
    {
        // fix depth here, and keep  them like that

        if (c == rabbit)
            return 5;


        if (c == daddy)
            return 7;
        if (c == mummy)
            return 8;
        if (c == george)
            return 9;
        if    (c== evdavio)
            return 10; 




        return 0;
    }

    void RabbitArrived()
    {
        rabbit.PlayAnim(CharacterAnim.Attention, true);

        mainCharacter = null;

        // With busy cleared, a tap on the rabbit in STATE_RABBIT_ARRIVED calls
        // MissRabbitGoesToCar.
        rabbit.busy = false;

    }

    void MissRabbitGoesToCar()
    {
        // Raising busy again blocks more taps on the rabbit. MissRabbitChecksCar is called as the
        // walk's callback.
        rabbit.busy = true;
        rabbit.collides = false;
        rabbit.gravity = false;
        rabbit.WalkTo(missRabbitFixCarPosition.position, 0, 0, MissRabbitChecksCar);
    }

    void MissRabbitChecksCar(Character c)
    {
        state = STATE_RABBIT_CHECKING_CAR;

        rabbit.depth = 0;
        rabbit.PlayAnim(CharacterAnim.Idle);
        rabbit.shadow.fixedDistance = true;

        // The bonnet opens while the rabbit checks the car.
        car.OpenBonnet(true, false);

        Run(new Script()
            .PlaySound(carTurnover)
            .Wait(2)
            .RunWaitable(() =>
            {
                return PresentStoryPromise(narrBorrowAeroplane);
            })
            .Wait(0)
            .Run(() =>
            {
                // The plane can be activated from within 0.2, and the scene's busy flag is
                // cleared, which leads to ActivateEntity.
                state = STATE_READY_TO_BOARD;
                plane.activatable = true;
                plane.activateRange = 0.2f;

                busy = false;

                camera2d.SetZoom(1);

                mainCharacter = evdavio;
            })
        );
    }



    protected override void InputDown(InputState input)
    {
        base.InputDown(input);

        var e = input.entity;
        // Tapping the family or the car beeps the car or makes Evdavio snort. Once the car has
        // stopped, the first such tap starts the rescue sequence.
        if (e == evdavio || e == daddy || e == mummy || e == george || e == car)
        {

            if (state == STATE_DRIVING)
            {
                if (e == evdavio)
                    CharacterSnort(evdavio);
                else
                    car.Beep();
            }
            else if (state == STATE_BROKEN_DOWN)
            {
                Brokendown();
            }
            else if (state == STATE_WAITING_FOR_HELP)
            {
                // While waiting for help, taps give the same snort or beep as while driving. Other
                // states ignore these taps here.
                if (e == evdavio)
                    CharacterSnort(evdavio);
                else
                    car.Beep();
            }
        }

        // The first touch while driving becomes the steering touch, whatever it hit, and InputUp
        // releases it.
        if (state == STATE_DRIVING && _carControlInputIndex == -1)
        {
            _carControlInputIndex = input.index;
            TryCarFollowInput(input);
        }

        // The rabbit reacts only after RabbitArrived has cleared its busy flag.
        if (e == rabbit && state == STATE_RABBIT_ARRIVED && !rabbit.busy)
        {
            // run to back of car
            MissRabbitGoesToCar();
        }
    }

    protected override void ActivateEntity(Entity e, Character c)
    {
        base.ActivateEntity(e, c);

        // they are all getting in the plane at once


        if (e == plane)
        {
            mainCharacter = null;
            // All four family members board together, and each boarding calls EnterPlane.
            foreach (var ch in _family)
                BoardVehicle(ch, plane, EnterPlane, false);

            state = STATE_BOARDING;
        }
    }

    void EnterPlane(Character c, Entity vehicle)
    {
        _pigsBoardedCount++;
    }

    void TakeOff()
    {
        // rabbit face plane
        rabbit.Face(plane.x);

        // Moving out of STATE_BOARDING stops Update from calling this again.
        state = STATE_TAKING_OFF;

        // plane
        Run(new Script()
            .RunWaitable(() =>
                {

                    return PresentStoryPromise(roadEnding);

                }
                )

            .Wait(0f)
            .Run(() =>
                {

                    PlaySound(planeTakingOff);
                    _planeAnim.Play(ANIM_TAKE_OFF);

                    rabbit.PlayAnim(CharacterAnim.Wave);
                    // After the take-off starts, the scene changes 5 seconds later.
                    WaitAndRun(TransitionToNextScene, 5f);
                }

                )
        );
    }

    protected override void InputMove(InputState input)
    {
        base.InputMove(input);

        TryCarFollowInput(input);
    }

    protected override void InputUp(InputState input)
    {
        base.InputUp(input);

        // Only releasing the steering touch frees control for a new touch.
        if (input.index == _carControlInputIndex)
        {
            _carControlInputIndex = -1;
        }
    }

    private void TryCarFollowInput(InputState input)
    {
        // Steering works only while the car is moving, and only for the touch that holds control.
        // The target y is clamped: a touch at y −2 gives −1.3, and one above _roadTopY gives
        // _roadTopY.
        if (_speed > 0 && input.index == _carControlInputIndex)
        {
            _carDestinationY = input.worldPosition.y;
            _carDestinationY = _carDestinationY > _roadTopY ? _roadTopY : (_carDestinationY < _roadBottomY ? _roadBottomY : _carDestinationY);
        }
    }

    void TransitionToNextScene()
    {
        FadeToScene("map");
    }
}
