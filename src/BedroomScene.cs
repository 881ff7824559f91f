/*
 * Runs the bedroom step of the story. On start it narrates pickClothes and keeps the wardrobe
 * inert until that narration resolves; state then becomes 1, and the wardrobe pulses while state
 * is 1. Tapping the wardrobe so that it opens starts dressing-up and zooms the camera. Either an
 * outfit choice or the back button goes through CloseDressingUp, which saves the worn items and
 * restores the camera. On the first close it plays the outfit story and letsGo, then reveals the
 * door to "home".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lantevan;

public class BedroomScene : SceneBase {
    public Wardrobe wardrobe;
    public DressingUp dressingUp;
    public GameObject doorOpen;
    public GameObject bed;
    public AudioClip doorOpenSound;
    public StoryData pickClothes, letsGo, notBedTime;
    public StoryData yellowDress, redDress, explorerDress, warmDress;
    public AudioClip beepBeep;

    float _cameraZoomBeforeDressingUp;
    StoryData _selectedOutfitStory;

    public override void Awake () {
        base.Awake();

        // Falls back to a scene lookup when nothing was assigned; onOutfitChosen is how outfit
        // picks come back to this scene.
        if (dressingUp == null) {
            dressingUp = FindObjectOfType<DressingUp>();
        }
        dressingUp.onOutfitChosen = OutfitChosen;

        // The door stays hidden until dressing-up ends, and CloseDressingUp reads its active flag
        // to decide whether to run the exit sequence.
        doorOpen.SetActive(false);
    }

    public override void Start() {
        base.Start();

        if (pickClothes != null) {
            PresentStoryPromise(pickClothes, NarrationComplete);
        }

        wardrobe.activatable = false;
    }

    /// <summary>
    /// Called when the pickClothes promise resolves; state 1 means the player is waiting to use the
    /// wardrobe.
    /// </summary>
    void NarrationComplete(StoryData data) { 
        if (data == pickClothes) {
            state = 1;
            wardrobe.activatable = true;
        }
    }

    protected override void ActivateEntity(Entity e, Character c) {
        base.ActivateEntity(e, c);

        if (e == wardrobe) {
            // The base call has already toggled the wardrobe doors, so open is true here exactly
            // when this tap opened them.
            if (wardrobe.open && c != null) {
                if (state == 1) {
                    state = 2;
                }
                EvdavioWorldApp.audio.Tap();
                dressingUp.Activate(c, wardrobe.outfits);
                _ui.SetMenuButtonVisible(false);
                _ui.SetBackButtonVisible(true);
                camera2d.followTarget = null;
                // Zoom is stored for CloseDressingUp to restore, and following is cleared so the
                // camera holds a point 3 units above the character.
                _cameraZoomBeforeDressingUp = camera2d.zoom;
                camera2d.SetPosition(c.position + new Vector2(0, 3));
                camera2d.SetZoom(1.5f, 1, Ease.InOut);
            }
        }
        else if (e.gameObject == doorOpen) {
            FadeToScene("home");
        }
        else if (e.gameObject == bed) {
            PresentStory(notBedTime);
        }
    }
                
    /// <summary>
    /// Both "outfit-jungle" and "outfit-desert" map to explorerDress; any other unmatched name
    /// yields null, so no outfit story plays.
    /// </summary>
    void OutfitChosen(Character c, OutfitData d) {
        switch(d.name) {
        case "outfit-jungle":
            _selectedOutfitStory = explorerDress;
            break;
        case "outfit-snow":
            _selectedOutfitStory = warmDress;
            break;
        case  "outfit-desert":
            _selectedOutfitStory = explorerDress;
            break;
        case "outfit-basic":
            _selectedOutfitStory = redDress;
            break;
        default:
            _selectedOutfitStory = null;
            break;
        }
        CloseDressingUp(c);
    }

    public override void BackButtonActivated() {
        base.BackButtonActivated();

        // No outfit is chosen here, so _selectedOutfitStory keeps whatever an earlier choice set,
        // or null.
        CloseDressingUp(mainCharacter);
    }

    public override void Update () {
        base.Update();

        if (state == 1 && wardrobe != null) {
            // While state is 1 the wardrobe's scale follows a time-driven value between 1 and 1.03
            // to draw attention; once state is 2 it is no longer updated.
            float s = Lantevan.Math.Osc(1, 1.03f, Time.time * 2);
            wardrobe.SetScale(s, s);
        }
    }

    /// <summary>
    /// With a null character the outfit is not saved and the camera is not told to follow anyone.
    /// </summary>
    void CloseDressingUp(Character c = null) {
        if (c != null) {
            save.evdavioOutfit = c.wornItems;
        }
        camera2d.SetZoom(_cameraZoomBeforeDressingUp, 0.7f, Ease.InOut);
        if (c != null) {
            camera2d.followTarget = c.transform;
        }

        Wardrobe ward = FindObjectOfType<Wardrobe>();
        if (ward) {
            ward.open = false;
        }

        dressingUp.Deactivate();
        _ui.SetMenuButtonVisible(true);
        _ui.SetBackButtonVisible(false);

        // Copied to a local so the lambdas capture the story chosen at close time.
        StoryData outfitStory = _selectedOutfitStory;
        // Door still hidden: the wardrobe is locked while the optional outfit story and then
        // letsGo play. After that the door appears with its sound, the wardrobe reactivates, and
        // beepBeep plays one second later.
        if (!doorOpen.activeSelf) {
            wardrobe.activatable = false;
            Script s = new Script();

            if (_selectedOutfitStory != null) {
                s.RunWaitable(() => {
                    return PresentStoryPromise(outfitStory);
                }).Wait(0);
            }

            s.RunWaitable(() => {
                return PresentStoryPromise(letsGo);
            }).Wait(0).Run(() => {
                doorOpen.SetActive(true);
                PlaySound(doorOpenSound);
                wardrobe.activatable = true;
            }).Wait(1).PlaySound(beepBeep, 1, false);
            
            Run(s);
        } else {
            PresentStoryPromise(outfitStory);
        }
    }
}
