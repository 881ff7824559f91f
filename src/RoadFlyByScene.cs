/*
 * Plays the plane fly-by. The narration starts, the plane animates past with its sound at low
 * volume, and the rabbit turns toward the plane every frame and jumps halfway through the
 * narration; when the narration ends, the scene fades to the map.
 */
using Lantevan;
using UnityEngine;

// Pigs drive past aeroplane.
public class RoadFlyByScene : SceneBase
{
    // exported state
    public StoryData	narrFlyBy;
    public AudioClip	planePassing;
    public Entity 		plane;
    public Character	rabbit;

    // state
    private Animation _planeAnim;

    // methods

    public override void Start()
    {
        base.Start();

		SCENE_CHARACTER_SCALE = 0.1585f;

        SetEvdavio(GetCharacter("evdavio"));

        var wait = PresentStory( narrFlyBy );

        PlaySound( planePassing, 0.1f );

        plane.PlayAnim( "fly-by" );

        // The returned narration length is split into two equal waits around the rabbit's jump.
        Run(new Script()
            .Wait( wait*0.5f )
            .Target( rabbit )
            .PlayAnim( CharacterAnim.Jump, false )
            .Wait( wait*0.5f )
            .Run(TransitionToNextScene));
    }
    
    public override void Update()
    {
        base.Update();
        
        rabbit.Face( plane.x );
    }

    private void TransitionToNextScene()
    {
        FadeToScene("map");
    }
}
