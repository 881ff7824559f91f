/*
 * Plays the end of the road. The plane lands, the family gets out, and taps lead them through two
 * narrations to the car, which they board and drive away in before the muddy scene loads. Progress
 * runs through a forward-only state machine, and Update wobbles the car while it waits to be
 * boarded, then speeds it away after boarding. Control passes through callbacks: the plane_landed
 * event starts PlaneLanded, and walk arrivals unlock the next tap. car.Board starts the boarding,
 * and each EnterCar call counts one boarded character until all four are in.
 */
using UnityEngine;
using Lantevan;

// Pigs arrive at the end of the road.
public class RoadEndScene : SceneBase
{
    // constants
    
    private const int STATE_INTRODUCTION = 1;
    /// <summary>
    /// STATE_INTRODUCTION lasts until Evdavio or the rabbit is tapped, and STATE_QUESTION until
    /// Mummy is activated. STATE_COMPLETE stops Update from starting the fade again.
    /// </summary>
    private const int STATE_QUESTION = 2;
    private const int STATE_READY_TO_BOARD = 3;
    private const int STATE_BOARDING = 4;
    private const int STATE_DRIVING_OFF = 5;
    private const int STATE_COMPLETE = 6;
    
    /// <summary>
    /// Speed added per second while driving off, so over the 4 s before the fade car.speed grows by
    /// 8.
    /// </summary>
    private const float ACCELERATION_RATE = 2f;
    
    private const string ANIM_TAKE_OFF = "plane-takeoff";
    
    private const string EVENT_PLANE_LANDED = "plane_landed";
    
    // exported state

    public StoryData narrAroundTheWorld;
    public StoryData narrFixed;

    public AudioClip carRunning;
    public AudioClip planeLanding;
    public AudioClip carPings;
    public AudioClip bye;
    public AudioClip birdSong;

    public GameObject background;
    public GameObject foreground;

    public Car car;
    public Entity plane;
    public Character daddy;
    public Character mummy;
    public Character evdavio;
    public Character george;
    public Character rabbit;

    // state
    
    private Animation _planeAnim;
    /// <summary>
    /// The scale is captured in Start so the wobble oscillates around it instead of drifting.
    /// </summary>
    private Vector2 _carBaseScale;
    private Character[] _family;
    /// <summary>
    /// Counts EnterCar callbacks; it is never reset within the scene.
    /// </summary>
    private int _pigsBoardedCount;
    
    // methods

    public override void Start()
    {
        base.Start();

        if (birdSong != null)
            audio.Play(birdSong, 1f, true);

        SetEvdavio(evdavio);
        
		SCENE_CHARACTER_SCALE = 0.1585f;
        
        camera2d.bounds = camera2d.worldRect;
        
        _planeAnim = plane.GetComponent<Animation>();
        _carBaseScale = car.scale;
        
        // EvdavioBoardsCar is handed to the car as its Board callback; isReadyToBoard is set only
        // once CarFixed finishes.
        car.Board = EvdavioBoardsCar;
        
        _family = new [] { george, daddy, mummy, evdavio };
        
        // PlaneLanded runs when the plane_landed event is heard, after Introduction has started
        // the landing animation.
        Listen( EVENT_PLANE_LANDED, PlaneLanded );

        Introduction();
    }
    
    public override void Update()
    {
        base.Update();

        // Width shrinks as height grows by the same offset. At an offset of 0.01, for example, the
        // car is 0.01 narrower and 0.01 taller than its base scale.
        if (state == STATE_READY_TO_BOARD)
        {
            // make the car wobble up and down
            var offset = Math.Osc(-0.01f, 0.01f, Time.time);
            car.scale = new Vector2(_carBaseScale.x - offset, _carBaseScale.y + offset);
        }
        else if (state == STATE_DRIVING_OFF)
        {
            // move the car off the screen
            car.speed += Time.deltaTime * ACCELERATION_RATE;
            car.Move(car.speed * Time.deltaTime, 0, 0);

            // After 4 s in this state the fade starts, and STATE_COMPLETE stops this branch from
            // starting it again.
            if (timeInState >= 4)
            {
                TransitionToNextScene();
                state = STATE_COMPLETE;
            }
        }
    }
    
    private void Introduction()
    {
        state = STATE_INTRODUCTION;
        busy = true;
        
        // The camera follows the plane at zoom 2 during the landing, and PlaneLanded later moves
        // it to a fixed position.
        camera2d.SetFollowTarget(plane.transform, 0, float.PositiveInfinity);
        camera2d.SetZoom(2, 0);
        PlaySound(planeLanding);
        _planeAnim.Play();
    }

    // Plane landed
    private void PlaneLanded(Entity sender, object data)
    {
        var s = new Script()
            
            .Run(() =>
            {
                // Exiting all the family from their plane.
                foreach (var c in _family)
                    ExitVehicle(c);
            })
            
             // Wait for the family to exit
            .Wait(1)
            .Run(() =>
            {
                // Evdavio's arrival callback clears busy and unlocks the rabbit and Evdavio taps.
                evdavio.WalkTo(new Vector2(-0.5f, evdavio.position.y), 0, 0, EvdavioArrivedNextToRabbit);
            })
            
            .Wait(0.5f)
            .Run(() => 
            {
                camera2d.SetPosition(-2.55f, -0.73f, 0);
            });

        Run(s);
    }
    
    private void EvdavioArrivedNextToRabbit(Character c)
    {
        rabbit.flipX = true;
        rabbit.PlayAnim(CharacterAnim.Attention, true);
        busy = false;
    }

    // Vehicle stuffs
    protected override Vector2 GetVehiclePositionOfCharacter( Character c, Entity vehicle = null )
    {
        // Each Vector3 converts implicitly to a Vector2 on return, which drops the 0.2 z value;
        // any other character gets the origin.
        if (c == evdavio)
            return new Vector3(0.95f, 0f, 0.2f);
		if (c == george)
			return new Vector3(0.58f, 0.15f, 0.2f);
        if (c == daddy)
            return new Vector3(-0.14f, -0.42f, 0.2f);
        if( c == mummy )
            return new Vector3( -0.91f, -0.15f, 0.2f );
        return new Vector3(0, 0, 0);
    }

    protected override int GetVehicleDepthOfCharacter(Character c, Entity vehicle = null)
    {
        // Daddy and Evdavio get vehicle depth 1, Mummy and George 0.
        if( c == daddy )
            return 1;
        if( c == mummy )
            return 0;
        if (c == evdavio)
            return 1;
		if (c == george)
			return 0;

        return 0;
    }
    
    protected override int GetWorldDepthOfCharacter( Character c )
    {
        // The rabbit's 5 is below all four family values, which run from 7 to 10.
        if (c == rabbit)
            return 5;

        // characters
        if( c == daddy )
            return 7;
        if( c == mummy )
            return 8;
		if( c == george )
			return 9;
        if( c == evdavio )
            return 10;

        return 0;
    }
    
    // Input
    protected override void InputDown( InputState input )
    {
        base.InputDown( input );
        
        if( input.entity == evdavio )
        {
            if( state == STATE_INTRODUCTION )
            {
                // Tapping Evdavio moves the story on just as activating the rabbit does. The state
                // check runs each only once, since PigsArrived leaves the introduction state.
                PigsArrived(rabbit);
            }
        }
    }
    
    protected override void ActivateEntity( Entity e, Character c )
    {
        base.ActivateEntity( e, c );
        
        // Activating the rabbit or Mummy counts only in the matching state, so repeat activations
        // after the story moves on do nothing.
        if( e == rabbit )
        {
            if( state == STATE_INTRODUCTION )
                PigsArrived(rabbit);
        }
        else
        if( e == mummy )
        {
            if( state == STATE_QUESTION )
                CarFixed(rabbit);
        }
	}

    private void PigsArrived(Character c )
    {

        // Locks input. After the narration and a 0.8 s eased zoom to 2, the state moves to
        // STATE_QUESTION and the family is sent walking.
        busy = true;

        evdavio.PlayAnim(CharacterAnim.Jump, false, null);
        rabbit.PlayAnim(CharacterAnim.Idle, false, null);
        
        var s = new Script()
        
            .RunWaitable(() =>
            {
                return PresentStoryPromise(narrAroundTheWorld);
            })
        
            .DeferWait()
            .Anim(0.8f, Ease.InOut)
            .CamZoom(2f)
            .WaitAll()
            .Run(() =>
            {
                state = STATE_QUESTION;
                // walk to car.
                var x = -2f;
                // Gives cars slots at -2, -1, 0 and +1. Evdavio's slot is skipped, and she walks up
                // later in CarFixed.
                foreach (var member in _family)
                {
                    if (member != evdavio)
                        member.WalkTo(car.position + new Vector2(x, 0), 0, 0, ArrivedAtCar);
                    x += 1f;
                }
            });
        
        Run(s);
    }
    
    private void ArrivedAtCar(Character c)
    {
        // Every arrival turns to face the rabbit. Only Mummy's arrival unlocks input and makes her
        // activatable, which lets ActivateEntity reach CarFixed; Evdavio's later arrival only
        // turns her.
        c.Face(rabbit.x);
        if (c == mummy)
        {
            mummy.activatable = true;
            mummy.PlayAnim(CharacterAnim.Attention, true);
            busy = false;
        }
    }

    private void CarFixed(Character c)
    {
        // Clearing mummy.activatable first stops Mummy from starting this twice. The narration is
        // deferred, Evdavio sets off 2.5 s in, and the last step waits for the narration before
        // marking the car ready to board.
        mummy.activatable = false;
        busy = true;
        
        mummy.PlayAnim( CharacterAnim.Jump );
        rabbit.Face( car.x );
        
        camera2d.SetFollowTarget(mummy.transform, 0);
        camera2d.SetPosition(-2.55f, -0.73f, 2f);
        
        busy = true;
        
        var s = new Script()
            
            .RunWaitable(() =>
            {
                return PresentStoryPromise( narrFixed );
            })
            
            .DeferWait()
            .Wait(2.5f)
            .Run(() =>
            {
                mainCharacter = null;
                // Clearing mainCharacter stops taps from steering Evdavio while she walks to the
                // car.
                evdavio.WalkTo(car.position + new Vector2(-0.5f, 0), 0, 0, ArrivedAtCar);
                rabbit.PlayAnim(CharacterAnim.Jump, false, null);
            })
            
            .WaitAll()
            .Run(() =>
            {
                state = STATE_READY_TO_BOARD;
                busy = false;
                car.isReadyToBoard = true;
            });
        
        Run(s);
    }
    
    private void EvdavioBoardsCar()
    {
        busy = true;
        // isReadyToBoard is cleared and the state changes before boarding starts, which ends the
        // wobble in Update and stops the car from offering boarding again.
        car.isReadyToBoard = false;
        state = STATE_BOARDING;

        foreach (var c in _family)
            BoardVehicle(c, car, EnterCar, false);
    }

    private void EnterCar( Character c, Entity vehicle )
    {
        // Each boarded character adds one. When the count reaches _family.Length, which is 4, the
        // rabbit faces x 50 and waves, both sounds play, and Update starts driving the car away.
        _pigsBoardedCount++;
        if (_pigsBoardedCount >= _family.Length)
        {
            rabbit.Face(50f);
            rabbit.PlayAnim(CharacterAnim.Wave, true);
            state = STATE_DRIVING_OFF;
            PlaySound( bye );
            PlaySound(carRunning);
        }
    }
    
    private void TransitionToNextScene()
    {
        FadeToScene("muddy");
    }
}
