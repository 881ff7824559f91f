/*
 * Runs the closing puddle scene as a forward-only state machine. Update brakes the car until its
 * speed reaches zero, then StartIntro unloads the family and plays the opening narration, and taps
 * on Daddy and then Evdavio walk everyone into the first puddle. From then on JumpInPuddle is the
 * hub. Each tapped puddle makes Evdavio jump, the rest of the family follows after random delays,
 * and the first jump into a puddle may bring on its matching animal. AllInPuddle then moves the
 * camera and unlocks the next puddle. When camPlaceIndex reaches the number of camera positions,
 * FallDownLaughing fades in the end canvas and returns home.
 */
using Lantevan;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Final scene. The car brakes to a stop, the family gets out, and then tapping Evdavio, a family
/// member, a puddle or an animal moves the story on until every camera position has been visited.
/// </summary>
public class MuddyScene : SceneBase
{
    // Constants

    private const int STATE_CAR_STOPPING = 0;
    /// <summary>
    /// These values are kept in the base class's state field, and Update and InputDown branch on
    /// them. This class only ever moves the state forward: stopping, then introduction, then
    /// puddling.
    /// </summary>
    private const int STATE_INTRODUCTION = 1;
    private const int STATE_MUDDY_PUDDLING = 2;

    // intro
    public StoryData intro;
    public Lantevan.Character _evdavio;
    /// <summary>
    /// Each character has a splat entity, and JumpInPuddle plays its "splat" animation when that
    /// character lands.
    /// </summary>
    public Entity _evdavioSplat;
    public Lantevan.Character _daddy;
    public Entity _daddySplat;
    public Lantevan.Character _mummy;
    public Entity _mummySplat;
    public Lantevan.Character _george;
    public Entity _georgeSplat;

    public Bird bird;
    public Entity monkey;
    public Entity lizard;
    public Entity penguin;
    public GameObject birdPerch;
    
    public AudioClip lizardSFX;
    public AudioClip monkeySFX;
    public AudioClip penguinSFX;
    public AudioClip georgeGiggle;
    public AudioClip daddyGiggle;
    public AudioClip mummyGiggle;
    public AudioClip musicShort;
    
    /// <summary>
    /// The matching Appears method sets each flag, so each entrance plays at most once. This sits
    /// on top of the state 100 marker that JumpInPuddle writes on the animal.
    /// </summary>
    private bool lizardAppeared = false;
    private bool monkeyAppeared = false;
    private bool birdAppeared = false;
    private bool penguinAppeared = false;

    public StoryData SomethingMissing;
    public StoryData WhatsThat;
    public StoryData MuddyPuddles;
    public StoryData EveryoneLoves;

    // state storage
    public List<Entity> _puddles = new List<Entity>();
    public List<Entity> _puddleJumpInPuddles = new List<Entity>();

    // audio
    public AudioClip carStops;
    public AudioClip muddyPuddlesSong;
    public AudioClip splatSFX;
    public AudioClip birdSong;
    public AudioClip giggling;
    public AudioClip theEnd;

    public Car _car;

    public CanvasGroup endCanvasGroup;

    private EntityAutoDepthSort _evdavioSorting;
    private EntityAutoDepthSort _georgeSorting;
    private EntityAutoDepthSort _daddySorting;
    private EntityAutoDepthSort _mummySorting;

    /// <summary>
    /// Indexed in step with _puddles. Slot 0 is null, so the first puddle brings no animal; puddles
    /// 1 to 4 bring the lizard, bird, monkey and penguin.
    /// </summary>
    private List<Entity> animals = new List<Entity>();
    /// <summary>
    /// Counts AllInPuddle calls. It picks the next camera position and the next puddle to unlock,
    /// and reaching camPositions.Count starts the ending.
    /// </summary>
    private int camPlaceIndex = 0;

    /// <summary>
    /// The number of entries sets how many of Evdavio's puddle jumps end the scene, and AllInPuddle
    /// indexes it directly.
    /// </summary>
    public List<Transform> camPositions = new List<Transform>();

    /// <summary>
    /// This fixed order is used for getting out of the car, for the follow-up jumps and for the
    /// final laugh.
    /// </summary>
    private Character[] _family;

    // methods

    public override void Start()
    {
        base.Start();

        // Looped background sound; it is skipped when no clip is assigned.
        if (birdSong != null)
            audio.Play(birdSong, 1f, true);

		SCENE_CHARACTER_SCALE = 0.5f;
        _evdavio = SetEvdavio(GetCharacter("evdavio"));
        _george = GetCharacter("george");
        _daddy = GetCharacter("daddy");
        _mummy = GetCharacter("mummy");

        // These depth sorters are cached here and switched on only by JumpInPuddle, as each
        // character moves into a puddle.
        _evdavioSorting = _evdavio.GetComponent<EntityAutoDepthSort>();
        _georgeSorting = _george.GetComponent<EntityAutoDepthSort>();
        _daddySorting = _daddy.GetComponent<EntityAutoDepthSort>();
        _mummySorting = _mummy.GetComponent<EntityAutoDepthSort>();

        // The end canvas stays hidden until FallDownLaughing shows it at alpha 0 for Update to
        // fade in.
        if (endCanvasGroup != null)
            endCanvasGroup.gameObject.SetActive(false);

        // set up variables for monkeying around
        animals.Add(null);
        animals.Add(lizard);
        animals.Add(bird);
        animals.Add(monkey);
        animals.Add(penguin);

        // The lizard starts busy, so TapLizard ignores it until the end of LizardAppears clears
        // the flag.
        lizard.busy = true;

        // Every object tagged Puddle must carry an Entity, because each result is used without a
        // null check.
        var puddleObjects = GameObject.FindGameObjectsWithTag("Puddle");
        foreach (var puddleObject in puddleObjects)
        {
            var puddle = puddleObject.GetComponent<Entity>();
            _puddles.Add(puddle);
            puddle.busy = true;
        }

        // Only the first puddle starts unlocked; AllInPuddle clears busy on the next one after
        // each of Evdavio's jumps. This line needs at least one puddle. The scene itself stays
        // busy until the introduction script ends.
        _puddles[0].busy = false;
        busy = true;
        
        _family = new[] { _daddy, _mummy, _evdavio, _george };
        
        // The camera starts at x -21, and the introduction script later moves it to -17.5.
        camera2d.position = new Vector2( -21, 0 );
        PlaySound( carStops );
    }
    public override void Awake()
    {
        base.Awake();
    }

    public override void Update()
    {
        base.Update();
        
        // The car loses 4 units of speed per second and moves by speed times frame time; a speed
        // of 6, for example, reaches zero after 1.5 s. StartIntro changes the state, so it is
        // called only once.
        if (state == STATE_CAR_STOPPING)
        {
            _car.speed += Time.deltaTime * -4f;
            _car.Move(_car.speed * Time.deltaTime, 0, 0);

            if (_car.speed <= 0)
                StartIntro();
        }

        // Alpha rises by 2 per second and is clamped at 1, so the end card fades in over about
        // half a second.
        if (endCanvasGroup != null && endCanvasGroup.gameObject.activeSelf)
        {
            var nextAlpha = endCanvasGroup.alpha + Time.deltaTime * 2f;
            endCanvasGroup.alpha = nextAlpha < 1 ? nextAlpha : 1;
        }
    }
    
    private void StartIntro()
    {
        state = STATE_INTRODUCTION;
        mainCharacter = null;
        busy = true;
        
        // Every family member is told to leave the car straight away, before the script below
        // begins.
        foreach (var c in _family)
            ExitVehicle(c);
        
        var introDuration = SomethingMissing.narration.length;
        
        // The script waits, pans the camera and lines the characters up, then starts the
        // SomethingMissing narration. The step after WaitAll runs only once that deferred
        // narration promise is done, and only then are taps allowed again.
        Run(new Script()

            .Wait(1.5f)
            .Run(() =>
            {
                // Setting cameras to create an entrance
                camera2d.SetPosition(-17.5f, _mummy.y, 1f);
                // All three walk to Evdavio's y, at x -13, -15.5 and -18.5, which spaces them
                // along one line with Evdavio rightmost; Daddy is not moved here.
                _evdavio.WalkTo(new Vector2(-13, _evdavio.position.y), 0, 0);
                _mummy.WalkTo(new Vector2(-15.5f, _evdavio.position.y), 0, 0);
                _george.WalkTo(new Vector2(-18.5f, _evdavio.position.y), 0, 0);
            })
            .Wait(1.5f)
            .RunWaitable(() =>
            {
                _evdavio.Face(_mummy.x);
                return PresentStoryPromise(SomethingMissing);
            })
            .DeferWait()
            .WaitAll()
            .Run(() =>
            {
                _evdavio.PlayAnim(CharacterAnim.LookDownGlumly, false);
                _daddy.PlayAnim(CharacterAnim.Attention, true);
                busy = false;
                // Evdavio stays untappable until Daddy has been tapped, which fixes the order: first
                // Daddy, then Evdavio.
                _evdavio.busy = true;
            })
        );
    }
    
    /// <summary>
    /// Each family member walks to a fixed x offset around the puddle. Each arrival calls
    /// ArrivedAtPuddle, which jumps into _puddles[0], the only puddle this method is called with.
    /// </summary>
    private void GoToPuddle(Entity puddle)
    {
        _evdavio.WalkTo(new Vector2(puddle.x + 0.5f, puddle.y), 0, 0, ArrivedAtPuddle);
        _mummy.WalkTo(new Vector2(puddle.x + -2f, puddle.y), 0, 0, ArrivedAtPuddle);
        _daddy.WalkTo(new Vector2(puddle.x + 1.7f, puddle.y), 0, 0, ArrivedAtPuddle);
        _george.WalkTo(new Vector2(puddle.x + -2.5f, puddle.y), 0, 0, ArrivedAtPuddle);
    }
    
    private void ArrivedAtPuddle(Character c)
    {
        JumpInPuddle(c, _puddles[0]);
    }
    
    /// <summary>
    /// Timeline from the call: the end card appears at once; giggling, music and the falls start at
    /// 1.5 s; the end sound plays at 4.5 s; and the home button action runs at 6.1 s.
    /// </summary>
    private void FallDownLaughing()
    {
        if (endCanvasGroup != null)
        {
            endCanvasGroup.gameObject.SetActive(true);
            endCanvasGroup.alpha = 0;
        }
        
        var s = new Script()
        
        .Wait(1.5f)
        .PlaySound(giggling)
        .PlaySound(musicShort)
        .Run( () =>
        {
            foreach(var c in _family)
            {
                // Daddy and George have flipX cleared before they fall, while Mummy and Evdavio
                // keep their current facing.
                if( c == _daddy || c == _george )
                {
                    c.flipX = false;
                }
                FallAndLaugh(c);
            }
        })
        .Wait(3f)
        .PlaySound(theEnd)
        .Wait(1.6f)
        .Run(() =>
        {
            HomeButtonActivated();
        });
        
        Run(s);
    }
    
    private void FallAndLaugh( Character c )
    {
        // The fall plays once, and its completion callback switches to the looping laugh. Setting
        // busy makes JumpInPuddle ignore the character from then on.
        c.PlayAnim(CharacterAnim.LaughFall, false, (string animName) =>
        {                
            c.PlayAnim(CharacterAnim.LaughLoop, true);
        });
        c.busy = true;
    }

    // input

    protected override void InputDown(InputState input)
    {
        base.InputDown(input);

        if (state == STATE_INTRODUCTION)
        {
            if( input.entity != null )
            {
                if( input.entity == _daddy && !_daddy.busy )
                {
                    // Blocks the scene until the WhatsThat narration ends. Afterwards Daddy
                    // becomes busy and Evdavio tappable.
                    busy = true;
                    
                    _daddy.PlayAnim(CharacterAnim.Jump, false);
                    
                    // The value PresentStory returns is passed to WaitAndRun as its delay, so the
                    // unlock step lines up with the narration.
                    var wait = PresentStory(WhatsThat);
                    
                    WaitAndRun(() =>
                    {
                        busy = false;
                        _daddy.busy = true;
                        _evdavio.busy = false;
                        _evdavio.PlayAnim(CharacterAnim.Attention, true);
                    }, wait);
                }
                else if( input.entity == _evdavio && !_evdavio.busy )
                {
                    // The state switches right away so that a second tap on Evdavio during the 2 s
                    // delay does not start another walk.
                    state = STATE_MUDDY_PUDDLING;
                    // The walk ends in the first puddle, so a tap on it can't jump in early.
                    _puddles[0].inputEnabled = false;

                    // Daddy is unlocked again here. Without this, JumpInPuddle's busy check would
                    // skip his own jump into the first puddle.
                    _daddy.busy = false;
                    
                    var wait = PresentStory(MuddyPuddles);
                    
                    // The camera follows Evdavio, zoomed to 1.5, while the narration starts; 2 s
                    // later the walk begins and the zoom returns to 1.
                    camera2d.SetFollowTarget(_evdavio.transform, 0.2f);
                    camera2d.SetZoom( 1.5f, 0.5f );
                        
                    WaitAndRun(() =>
                    {
                        GoToPuddle(_puddles[0]);
                        camera2d.SetZoom( 1f, 0.5f );
                    }, 2);
                }
            }
        }
        else if (state == STATE_MUDDY_PUDDLING)
        {
            // The scene's busy flag blocks all puddling input.
            if (busy)
                return;

            var entity = input.entity;
            // Puddles are recognised by name. A busy puddle is one AllInPuddle has not unlocked
            // yet, so tapping it does nothing.
            if (entity != null && entity.name.Contains("muddy"))
            {
                if (!entity.busy)
                    JumpInPuddle(_evdavio, entity);
            }

            // Tapping a family member makes that character jump on the spot, since no puddle is
            // passed; busy characters are skipped inside JumpInPuddle.
            if (entity is Character)
                JumpInPuddle(entity as Character);
            
            // A null entity matches the list's null slot but none of the branches below, so it has
            // no effect.
            if (animals.Contains(entity))
            {
                if (entity == lizard)
                    TapLizard();
                if (entity == monkey)
                    TapMonkey();
                if (entity == bird)
                    TapBird();
                if (entity == penguin)
                    TapPenguin();
            }
        }
    }

    private void WaitThenJumpInPuddle(Character c, Entity puddle, float delay)
    {
        // Used for the family's follow-up jumps; the jump is still dropped if the character is
        // busy when the delay ends.
        WaitAndRun(() =>
        {
            JumpInPuddle(c, puddle);
        }, delay);
    }

    /// <summary>
    /// Plays the lizard's entrance once. The lizard stays busy through the 2.1 s script, slightly
    /// longer than the 2 passed to Move, and finishes on the attention animation, after which
    /// TapLizard responds.
    /// </summary>
    private void LizardAppears()
    {
        if (lizardAppeared)
            return;

        lizardAppeared = true;
        lizard.busy = true;

        var s = new Script().Run(() =>
        {
            lizard.Move(5, 0, 2, null, 0, null);
            lizard.PlayAnim("run", true, null);
        }).Wait(2.1f) .Run(() => 
        {
            lizard.busy = false;
            lizard.PlayAnim("attention", false, null);
        });
        lizard.Run(s);
    }
    private void TapLizard()
    {
        // Taps are ignored while the lizard is busy, and the animation's completion callback
        // clears busy, so each tap plays one sound and one animation without overlap.
        if (lizard.busy)
            return;

        lizard.busy = true;
        lizard.PlaySound(lizardSFX, 1f, false);
        lizard.PlayAnim("attention", false, (string animName) =>
        {
            lizard.busy = false;
        });
    }
    
    private void MonkeyAppears()
    {
        if (monkeyAppeared)
            return;
        
        monkey.busy = true;
        monkeyAppeared = true;
        // The monkey stays busy until Move's completion callback clears it; Move is called with 0,
        // -2 and timings of 1.
        monkey.Move(0, -2, 1.0f, null, 1.0f, () =>
        {
            monkey.busy = false;
        });
    }
    private void TapMonkey()
    {
        // Uses the same busy guard as TapLizard, with the tapped animation.
        if (monkey.busy)
            return;

        monkey.busy = true;
        monkey.PlaySound(monkeySFX, 1f, false);
        monkey.PlayAnim("tapped", false, (string animName) =>
        {
            monkey.busy = false;
        });
    }
    
    private void BirdAppears()
    {
        if (birdAppeared)
            return;

        birdAppeared = true;
        bird.busy = true;
        
        // Sends the bird to birdPerch through Bird.FlyToPerch and marks it busy, which blocks
        // TapBird.
        bird.FlyToPerch(birdPerch);
    }
    private void TapBird()
    {
        if (bird.busy)
            return;

        bird.busy = true;
        bird.Squawk(bird, null);
    }
    
    private void PenguinAppears()
    {
        if (penguinAppeared)
            return;

        penguinAppeared = true;
        penguin.busy = true;
        

        // The penguin waddles for the 4 s passed to Move, turns via flipX and becomes free. It is
        // then tapped in code straight away, so it squawks as it arrives.
        var s = new Script().Run(() =>
        {
            penguin.Move(-11.5f, 0, 4, null, 0, null);
            penguin.PlayAnim("waddle", true, null);
        })
        .Wait(4f)
        .Run(() =>
        {
            penguin.PlayAnim("idle", true, null);
            penguin.busy = false;
            penguin.flipX = true;
            TapPenguin();
        });
        penguin.Run(s);
    }
    private void TapPenguin()
    {
        // Uses the same busy guard as the other animals, with the squawk animation.
        if (penguin.busy)
            return;

        penguin.busy = true;
        penguin.PlaySound(penguinSFX, 1f, false);
        penguin.PlayAnim("squawk", false, (string animName) =>
        {
            penguin.busy = false;
        });
    }

    /// <summary>
    /// With a puddle given, the character jumps into it at a fixed per-character offset. Only Evdavio
    /// landing in a puddle makes the others follow and moves the camera on.
    /// </summary>
    private void JumpInPuddle(Character c, Entity puddle = null)
    {
        // A busy character is mid-jump, has fallen laughing, or is still locked by the
        // introduction, so the call is dropped. This also keeps the random follow-up jumps from
        // doubling up.
        if (c.busy)
            return;
        
        // The index is -1 when the puddle is not in _puddles, and the animal check below then
        // fails its range test.
        var puddleIndex = _puddles.IndexOf(puddle);
        if (puddle != null)
        {
            // The puddle stops taking input once anyone jumps in, so each puddle can be tapped
            // into only once.
            puddle.inputEnabled = false;
        }

        // The puddle index picks the animal from the aligned animals list, and state 100 marks an
        // animal whose entrance has already been started. For example, the first jump into
        // _puddles[1] brings on the lizard, and later jumps there add nothing.
        if (animals.Count > puddleIndex && puddleIndex > -1 && animals[puddleIndex] != null)
        {
            var animal = animals[puddleIndex];
            if (animal.state != 100)
            {
                animal.state = 100;
                if (animal == lizard)
                    LizardAppears();
                if (animal == monkey)
                    MonkeyAppears();
                if (animal == bird)
                    BirdAppears();
                if (animal == penguin)
                    PenguinAppears();
            }
        }

        // From here on the character has no gravity, collisions or shadow; nothing in this class
        // turns them back on.
        c.busy = true;
        c.gravity = false;
        c.collides = false;
        c.shadow.enabled = false;

        if (puddle != null)
            c.Face(puddle.x);

        // Timeline: the jump animation plays at once. At 0.5 s the character moves to its puddle
        // offset over 0.3 and its depth sorting is enabled. At 1 s the splat plays, a giggle may
        // follow, and busy is cleared.
        c.Run(new Script()
            .Run(() =>
                {
                    c.PlayAnim(CharacterAnim.Jump, false, null);
                })
            .Wait(0.5f)
            .Run(() =>
                {
                    // Each character gets its own spot around the puddle centre. A puddle at (4,
                    // -1), for example, puts Evdavio at (3.2, -1.4) and Daddy at (5.5, -0.6).
                    var offset = new Vector2(0, 0);
            
                    if (c == _evdavio)
                    {
                        offset.Set(-0.8f, -0.4f);
                        _evdavioSorting.enabled = true;
                    }
            
                    if (c == _daddy)
                    {
                        offset.Set(1.5f, 0.4f);
                        _daddySorting.enabled = true;
                    }
            
                    if (c == _mummy)
                    {
                        offset.Set(-1.5f, 0.4f);
                        _mummySorting.enabled = true;
                    }
            
                    if (c == _george)
                    {
                        offset.Set(1.5f, -0.3f);
                        _georgeSorting.enabled = true;
                    }
            
                    if (puddle != null)
                        c.SetPosition(puddle.x + offset.x, puddle.y + offset.y, 0.3f);
                })
            .Wait(0.5f)
            .Run(() =>
                {
                    PlaySound(splatSFX, 1f);
            
                    if (c == _evdavio)
                       _evdavioSplat.PlayAnim("splat", false, null);
            
                    if (c == _daddy)
                    {
                        _daddySplat.PlayAnim("splat", false, null);
                        // Daddy and George giggle on about half their landings, Mummy on about one
                        // in ten.
                        if (Random.Range(0f, 1f) > 0.5f)
                        {
                            _daddy.PlayAnim(CharacterAnim.Giggle, false, null);
                            _daddy.PlaySound(daddyGiggle, 1f, false);
                        }
                    }
                    if (c == _mummy)
                    {
                        _mummySplat.PlayAnim("splat", false, null);
                        if (Random.Range(0f, 1f) > 0.9f)
                        {
                            _mummy.PlayAnim(CharacterAnim.Giggle, false, null);
                            _mummy.PlaySound(mummyGiggle, 1f, false);
                        }
                    }
                    if (c == _george)
                    {
                        _georgeSplat.PlayAnim("splat", false, null);
                        if (Random.Range(0f, 1f) > 0.5f)
                        {
                            _george.PlayAnim(CharacterAnim.Giggle, false, null);
                            _george.PlaySound(georgeGiggle, 1f, false);
                        }
                    }

                    c.busy = false;
            
                    // Evdavio laughs on about half these landings. The others' follow-up jumps use
                    // random delays of up to 1 s, well before AllInPuddle runs 2 s after she
                    // lands.
                    if (c == _evdavio && puddle != null)
                    {
                        if (c == _evdavio)
                        {
                            camera2d.SetFollowTarget(_evdavio.transform, 0.2f);
                        }
                        
                        if (Random.Range(0f, 1f) > 0.5f)
                            CharacterLaugh(_evdavio);
                        foreach (var ch in _family)
                        {
                            if (ch != _evdavio)
                                WaitThenJumpInPuddle(ch, puddle, Random.Range(0f, 1f));
                        }

                        // Runs once for each Evdavio puddle jump and moves the camera to the next
                        // place.
                        WaitAndRun(AllInPuddle, 2f);
                    }
                })
            );
    }

    private void AllInPuddle()
    {
        // Trace with three camera positions and five puddles. The first call narrates
        // EveryoneLoves, moves to position 0 and unlocks puddle 1. The second moves to position 1
        // and unlocks puddle 2. The third moves to position 2 and unlocks puddle 3, and with the
        // index now at 3 it starts the ending.
        if (camPlaceIndex == 0)
            PresentStory(EveryoneLoves);

        camera2d.SetPosition(camPositions[camPlaceIndex].position, 0.5f);
        camPlaceIndex++;

        // The count check keeps the unlock from indexing past the last puddle.
        if (camPlaceIndex < _puddles.Count)
            _puddles[camPlaceIndex].busy = false;

        // The ending starts after the last camera position. With three positions, that is Evdavio's
        // third puddle jump.
        if (camPlaceIndex >= camPositions.Count)
            FallDownLaughing();
    }

    /// <summary>
    /// Higher values presumably draw in front, which would put Evdavio in front of George, then
    /// Daddy, then Mummy.
    /// </summary>
    protected override int GetWorldDepthOfCharacter(Character c)
    {
        if (c == _daddy)
            return 3;
		if (c == _mummy)
			return 1;
		if (c == _george)
			return 5;
        if (c == _evdavio)
            return 7;

        // Any character other than these four gets depth 0.
        return 0;
    }

    private void EndIntro()
    {
        FadeToScene("home");
    }
}
