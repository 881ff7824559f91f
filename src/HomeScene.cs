/*
 * Runs a short car scene. Start runs the first narration, and when it ends the state goes from 0
 * to 1. While the state is 0 or 1, Update keeps george following the main character, and in state
 * 1 it also makes the car wobble. Activating the car boards both characters and sets state 2,
 * which stops both behaviours. The second narration then plays, the car drives off, and the scene
 * fades to "road".
 */
using UnityEngine;
using Lantevan;

public class HomeScene : SceneBase
{
    public Character george;
    public Character evdavio;

    public Entity car;
    public StoryData narrIntoCar;
    public StoryData narrToThePark;
    public AudioClip CarDriveOff;

    /// <summary>
    /// Captured once in Start, so the wobble oscillates around the original scale instead of
    /// building on itself.
    /// </summary>
    Vector2 _carBaseScale;

    public override void Start()
    {
        base.Start();
        SCENE_CHARACTER_SCALE = 0.225f;
        _carBaseScale = car.scale;
        SetEvdavio(mainCharacter);

        Introduction();
    }
    void Introduction()
    {
		busy = true;

		var script = new Script()
		.RunWaitable(()=>PresentStoryPromise(narrIntoCar))
		.DeferWait()
		.WaitAll()

		.Run(()=>{
            busy = false;
            state = 1;
		});
		Run(script);
    }

    public override void Update()
    {
        base.Update();

        if(state == 0 || state == 1)
        {
            FollowOtherCharacter(george, mainCharacter, mainCharacter.defaultWalkSpeed -1, 5, 4);

            if(state == 1)
            {
                // t stays between -0.01 and 0.01, and the width shrinks as the height grows: at t
                // = 0.01 the scale is (x - 0.01, y + 0.01).
                float t = Lantevan.Math.Osc(-0.01f,0.01f, Time.time * 2f);
                car.scale = new Vector2(_carBaseScale.x - t, _carBaseScale.y + t);
            }
        }
        
    }
    protected override Vector2 GetVehiclePositionOfCharacter(Character c, Entity vehicle = null) //for each scene the location of passengers may be different
    {
        if(c == evdavio)
        {
            // The Vector3 converts implicitly to Vector2, so the 0.2 z value is dropped.
            return new Vector3(1.46f, -0.03f, 0.2f);
        }
        else if(c == george)
        {
            return new Vector3(1f, 0.15f, 0.2f);
        }
        else
        {
            return new Vector2(0,0);
        }
    }

    
    protected override void ActivateEntity(Entity e, Character c)
    {
        base.ActivateEntity(e,c);

        if(e == car)
        {
            Outro(e, c);
        }

        
    }
    void Outro(Entity e, Character c)
    {
        george.velocity = Vector2.zero;
        BoardVehicle(c, car, null, false);
        BoardVehicle(george, car, null, false);

        state = 2;
        busy = true;

        var script = new Script()
		.RunWaitable(()=>PresentStoryPromise(narrToThePark))
		.DeferWait()
		.WaitAll()

		.Run(()=>{
            //make car drive away and play its sound
            car.PlayAnim("drive-away", false);
            // The 1.2 s wait here plus LeaveScene's own 2 s delay means the fade starts about 3.2
            // s after the car starts driving away.
            WaitAndRun(LeaveScene, 1.2f);
            PlaySound(CarDriveOff);
		});
		Run(script);
    }

    private void LeaveScene()
    {
        WaitAndRun(()=>{
            FadeToScene("road");
        }, 2f);
    }


}
