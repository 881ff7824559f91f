/*
 * Runs the garden scene: a title screen, an intro story, then a round in which children are tapped
 * in turn to tell their stories, and an ending walk-off that fades to the bedroom. Start gathers
 * the characters and builds the narration sequence. A tap on the title walks Evdavio and George
 * back to their places and starts the intro. _remainingSpeakers controls who may be tapped: Speak
 * adds the next stage and removes the speaker, and after each story only the first remaining
 * speaker is freed. When none remain, everyone oohs and EndIntro follows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lantevan;

/// <summary>
/// Pairs a character with the story told when they are tapped.
/// </summary>
public struct Narration
{
    public Character character;
    public StoryData story;
    public Narration(Character character, StoryData story) { this.character = character; this.story = story; }
}

public class GardenScene : SceneBase
{
    // Public
    public StoryData intro;
    public StoryData wendyData01;
    public StoryData evdavioData01;
    public StoryData pedroData01;
    public StoryData emilyData01;
    public StoryData dannyData01;
    public StoryData suzyData01;
    public StoryData ending;
    public AudioClip OoohAudio;
    public AudioClip wowAudio;
    public AudioClip birdSong;

    /// <summary>
    /// Entries are looked up by character, not by position, when a speaker is tapped.
    /// </summary>
    private Narration[] sequence;
    private int sequenceIndex = 0;
    private bool sequenceEnded = false;
    private Character _evdavio;
    private Character _george;
    private Character _pedro;
    private Character _emily;
    private Character _danny;
    private Character _suzy;
    private Character _wendy;
    private Character _edward;
    Vector2 _evdavioStartPosition;
    Vector2 _georgeStartPosition;
    /// <summary>
    /// Characters who may currently be tapped to speak; the list starts with Wendy only.
    /// </summary>
    List<Character> _remainingSpeakers = new List<Character>();
    
    Title _title;
    float _titleEvdavioTimeSinceWave = 0.0f;

    public override void Awake()
    {
        base.Awake();
        ((EvdavioWorldApp)app).CreateNewSave();
        app.LoadSubScene("ui-title");
    }

    public override void Start()
    {
        base.Start();

        Listen("snort", EvdavioSnort);

        _evdavio = SetEvdavio(GetCharacter("evdavio"));
        _george = GetCharacter("george");
        _pedro = GetCharacter("pedro");
        _emily = GetCharacter("emily");
        _danny = GetCharacter("danny");
        _suzy = GetCharacter("suzy");
        _wendy = GetCharacter("wendy");
        _edward = GetCharacter("edward");

        _remainingSpeakers.Add(_wendy);

        if (birdSong != null)
        {
            audio.Play(birdSong,1,true);
        }


        sequence = new Narration[]{
            new Narration(_wendy, wendyData01),
            new Narration(_evdavio, evdavioData01),
            new Narration(_pedro, pedroData01),
            new Narration(_emily, emilyData01),
            new Narration(_danny, dannyData01),
            new Narration(_suzy, suzyData01),
        };

        // The camera starts on Evdavio, and PresentTitleScreen then moves it to (-26, 0) for the
        // title.
        camera2d.position = _evdavio.position;
        PresentTitleScreen();
    }

    public override void Update()
    {
        base.Update();

        // While the title is showing, Evdavio waves and George jumps every 2 seconds, then the timer
        // restarts from zero.
        if (_title != null && _title.gameObject.active)
        {
            _titleEvdavioTimeSinceWave += Time.deltaTime;
            if (_titleEvdavioTimeSinceWave > 2f)
            {
                _evdavio.PlayAnim(CharacterAnim.Attention, false);
                _george.PlayAnim("jump", false);
                _titleEvdavioTimeSinceWave = 0;
            }
        }
    }

    // ---- Enter

    void PresentTitleScreen()
    {
        _ui.SetMenuButtonVisible(false);
        camera2d.followTarget = null;
        camera2d.SetPosition(-26,0);
        _title = FindObjectOfType<Title>();
        _title.onStartActivated = TitleStartActivated;
        // Remember where Evdavio and George stand in the garden so TitleStartActivated can walk them
        // back there.
        _evdavioStartPosition = _evdavio.worldPosition;
        Vector2 offset = new Vector2(4,-4);
        _evdavio.position = camera2d.position+offset;
        _georgeStartPosition = _george.worldPosition;
        // George mirrors Evdavio's offset: Evdavio sits at camera +(4,-4), George at camera +(-4,-4),
        // flipped to face her.
        _george.position = camera2d.position+new Vector2(-offset.x,offset.y);
        _george.flipX = true;
    }

    void TitleStartActivated()
    {
        _ui.SetMenuButtonVisible(true);
        // Everyone is made busy so nobody can be tapped while the two walk back and the intro
        // plays.
        SetBusyForAll(true);
        camera2d.followTarget = _evdavio.transform;
        _title = null;
        // Only Evdavio's arrival starts the intro; George just turns to face her when he arrives.
        _evdavio.WalkTo(_evdavioStartPosition, 6f, 0.2f, c => {
            StartIntro();
        });
        
        _george.WalkTo(_georgeStartPosition, 7.5f, 0.2f, c => {
            c.Face(_evdavio.x);
        });

        EvdavioWorldApp.audio.GiggleGroup();
    }

    void StartIntro()
    {
        Run(GardenAnimationIntro());
    }

    // ---- Inputs

    protected override void InputDown(InputState input)
    {
        base.InputDown(input);
        if (input.entity != null)
        {
            // While the title shows, a tap on any entity starts the game.
            if (_title != null && _title.gameObject.active)
            {
                _title.StartActivated();
            }
            else if (_remainingSpeakers.Contains(input.entity as Character) && input.entity.busy == false)
            {
                // Busy speakers are ignored, which is how AttentionRemainingSpeakers leaves a
                // single tappable one.
                Speak(GetSequenceIndexOfCharacter(input.entity as Character));
            }
        }        
    }

    int GetSequenceIndexOfCharacter(Character character)
    {
        int narrationIndex = 0;
        foreach (Narration narrationData in sequence)
        {
            if (narrationData.character == character)
            {
                return narrationIndex;
            }

            narrationIndex++;
        }
        // A character missing from the sequence falls back to index 0, which is Wendy's entry.
        return 0;
    }

    // ---- Scripted animation

    public Script GardenAnimationIntro()
    {
        return new Script().RunWaitable(() =>
        {
            // The camera eases to half a unit left of Evdavio while the intro story plays.
            camera2d.SetPosition(_evdavio.x - 0.5f, _evdavio.y, 1, Ease.Out);
            SetBusyForAll(true);

            return PresentStoryPromise(intro);
        }).DeferWait().WaitAll().Target(_wendy).PlayAnim(CharacterAnim.Attention, true).Run(() =>
        {
            // After the intro, Wendy is freed and put into her attention animation, making her the
            // first and only tappable speaker.
            _wendy.busy = false;
            SetStoryBoxVisible(false);
        });
    }

    // ---- 
    void Speak(int narrationIndex)
    {
        SetStoryBoxVisible();
        Narration narrationData = sequence[narrationIndex];
        // Everyone still waiting is made busy and idled before the next stage is added, so nobody
        // else can be tapped during this story.
        IdleRemainingSpeakers();
        SetFacingDirectionForAll(narrationData.character.position.x);

        // Speakers unlock in stages: Wendy alone, then Evdavio, then Pedro, Emily, Danny and Suzy
        // together. Each stage is added before the current speaker is removed, so the count test
        // sees only the speaker being tapped.
        if (_remainingSpeakers.Count == 1 && narrationData.character == _wendy)
        {
            _remainingSpeakers.Add(_evdavio);
        }

        if (_remainingSpeakers.Count == 1 && narrationData.character == _evdavio)
        {
            _remainingSpeakers.Add(_pedro);
            _remainingSpeakers.Add(_emily);
            _remainingSpeakers.Add(_danny);
            _remainingSpeakers.Add(_suzy);
        }
        
        _remainingSpeakers.Remove(narrationData.character);

        float len = narrationData.story.narration.length;

        Run(new Script().RunWaitable(() =>
        {
            return PresentStoryPromise(narrationData.story);
        }).DeferWait().WaitAll().Run(() =>
        {
            // After the story, the next speaker is called; when the list is empty the round ends
            // with an ooh and, three seconds later, EndIntro.
            if (_remainingSpeakers.Count > 0)
            {
                AttentionRemainingSpeakers();
            }
            else
            {
                Oooh(narrationData.character);
                Run(new Script().Wait(3f).Run(EndIntro));
            }
        }));
    }

    void EvdavioSnort (Entity sender, object characterName)
    {
        var character = GetCharacter((string)characterName);
        if (character == _evdavio) {
            character.PlayAnim(CharacterAnim.Snort, false);
        }
    }

    void AttentionRemainingSpeakers()
    {
        // The loop breaks after the first entry, so only the earliest-added remaining speaker is
        // freed. After Evdavio, Pedro goes first, then Emily, Danny and Suzy, in the order they
        // were added.
        foreach (Character character in _remainingSpeakers)
        {
            character.busy = false;
            character.PlayAnim (CharacterAnim.Attention, true);
            break;
        }
    }

    void IdleRemainingSpeakers()
    {
        foreach (Character character in _remainingSpeakers)
        {
            character.busy = true;

            // Pedro idles with his on-swing animation instead of the normal idle.
            if (character != _pedro)
            {
                character.PlayAnim(CharacterAnim.Idle, false);
            }
            else
            {
                character.PlayAnim("on-swing", false);
            }
        }
    }

    void Oooh(Character character)
    {
        PlaySound(OoohAudio,1);

        DoOnAllCharacters(otherCharacter => {
            // Pedro and the speaker stay out of the ooh. Each other character is made busy and
            // plays it, using the boots version when wearing shoes, with EndAnimation as the
            // completion callback.
            if (otherCharacter != _pedro && otherCharacter != character) {
                otherCharacter.busy = true;

                string anim = otherCharacter.IsWearingShoes() ? CharacterAnim.OoohInBoots : CharacterAnim.Oooh;

                otherCharacter.PlayAnim(anim, false, otherCharacter.EndAnimation);
            }
        });
    }
    // ----

    public override void CharacterSpeak(Character c)
    {
        if (c == _pedro)
        {
            // Pedro goes back to his on-swing animation when his talk ends.
            c.PlayAnim(CharacterAnim.Talk,false,(string animName) =>
                {
                    c.PlayAnim("on-swing", false);
                }
            );
        }
        else
        {
            base.CharacterSpeak(c);
        }
        // Everyone turns toward whoever speaks.
        SetFacingDirectionForAll(c.x);
    }

    // ---- 

    void EndIntro()
    {
        // Releasing the follow target leaves the camera still while Evdavio walks off.
        camera2d.followTarget = null;
        sequenceEnded = true;

        Run(new Script().RunWaitable(() => {
            return PresentStoryPromise(ending);
        }).Wait(0).Run(() =>
        {
            // Everyone faces x = 50, the point Evdavio and George walk to before the scene fades to
            // the bedroom.
            SetFacingDirectionForAll(50);
            _wendy.PlayAnim(CharacterAnim.Jump, false);
            _suzy.PlayAnim(CharacterAnim.Jump, false);
            _emily.PlayAnim(CharacterAnim.Jump, false);
            _pedro.PlayAnim(CharacterAnim.Jump, false);
            _danny.PlayAnim(CharacterAnim.Jump, false);
            _evdavio.WalkTo(new Vector2(50,0), 5f, 0);
            _george.WalkTo(new Vector2(50,0), 4f, 0);
        }).WaitAll().Wait(1).Run(() => {
            // Fades once WaitAll has passed and one more second has elapsed.
            FadeToScene("bedroom");
        }));
    }


    // ---- 
    void SetFacingDirectionForAll (float x)
    {
        DoOnAllCharacters(character => {
            if (character == _pedro)
            {
                // Pedro is left facing the way he already is.
                return;
            }
            character.Face(x);
        });
    }

    void SetBusyForAll(bool value)
    {
        DoOnAllCharacters(character => {
            character.busy = value;
        });
    }

    void DoOnAllCharacters(Action<Character> d)
    {
        // SetBusyForAll, SetFacingDirectionForAll and Oooh all go through this loop.
        foreach (Character c in _characters)
        {
            d(c);
        }
    }
}
