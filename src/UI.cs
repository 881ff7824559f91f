/*
 * Hosts the in-game UI: top-left menu and back buttons, a narration toggle, and a story box that
 * slides down to show a StoryView. UI implements IUIDelegate itself and forwards each event to an
 * optional uiDelegate, playing a tap sound first for button events. PresentStory returns a promise
 * that resolves with the story data when the view reports it complete, when another story replaces
 * it, or at once if there is nothing to show. Update drives the box's slide and that completion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Lantevan;

public interface IUIDelegate
{
    void MenuExpanded(bool value);
    void NarrationToggled(bool value);
    void BackButtonActivated();
    void HomeButtonActivated();
    void StoryTagReached(string tag);
}

public class UI : MonoBehaviour, IUIDelegate
{
    public IUIDelegate uiDelegate;


    public ToggleButton narrationToggleButton;
    public Button backButton;

    public float storyBoxMinTopGap;
    public GameObject menu;
    public StoryView storyView;
    protected RectTransform _storyBox;
    protected StoryData _currentStoryData;
    float _storyBoxDesiredCenterY;
    List<RectTransform> _topLeftButtonTransforms = new List<RectTransform>();
    Vector2 _buttonOffset;
    Promise<StoryData> _storyPromise;
    TweenedVec2 _storyPosTween;

    /// <summary>
    /// Without a toggle button, narration counts as enabled and setting it does nothing.
    /// </summary>
    public bool narrationEnabled { get { return narrationToggleButton != null ? narrationToggleButton.isOn :  true; } set { if (narrationToggleButton != null) { narrationToggleButton.isOn = value; } } }

    private void Awake()
    {
        _storyPosTween = new TweenedVec2();
        
        if(storyView != null)
        {
            storyView.OnTag = StoryTagReached;

            _storyBox = storyView.GetComponent<RectTransform>();

            // The box's top y minus half its height, kept so the box can hold its center there
            // after its height changes.
            _storyBoxDesiredCenterY = _storyBox.anchoredPosition.y - _storyBox.sizeDelta.y * 0.5f;

            SetStoryBoxVisible(false, false);
        }
        
        // This runs before Start fills the button list, so this Layout moves nothing.
        SetBackButtonVisible(false);
    }

    void Start()
    {
        if (menu != null)
        {
            // The menu's position serves both as the first slot and as the gap between buttons in
            // Layout.
            _buttonOffset = menu.GetComponent<RectTransform>().anchoredPosition;
            _topLeftButtonTransforms.Add(menu.GetComponent<RectTransform>());
        }

        if (narrationToggleButton != null)
        {
            narrationToggleButton.onClicked.AddListener(NarrationActivated);
        }

        if (backButton != null)
        {
            _topLeftButtonTransforms.Add(backButton.GetComponent<RectTransform>());
        }
    }

    public bool HitTest(Vector2 screenPoint)
    {
        return storyView.HitTest(screenPoint);
    }

    public void MenuExpanded(bool value)
    {
        EvdavioWorldApp.PlayTapSound();

        // Story taps are off while the menu is open.
        storyView.interactionEnabled = !value;

        if (uiDelegate != null)
        {
            uiDelegate.MenuExpanded(value);
        }
    }

    public void NarrationActivated(PointerEventData value)
    {
        EvdavioWorldApp.PlayTapSound();
    }

    public void NarrationToggled(bool value)
    {
        if(uiDelegate != null)
        {
            uiDelegate.NarrationToggled(value);
        }

        if(storyView != null)
        {
            storyView.SetNarrationEnabled(value);
        }
    }
    
    public void BackButtonActivated()
    {
        EvdavioWorldApp.PlayTapSound();

        if(uiDelegate != null)
        {
            uiDelegate.BackButtonActivated();
        }
    }

    public void HomeButtonActivated()
    {
        EvdavioWorldApp.PlayTapSound();

        if (uiDelegate != null)
        {
            uiDelegate.HomeButtonActivated();
        }
    }

    public void StoryTagReached(string tag)
    {
        if (uiDelegate != null)
        {
            uiDelegate.StoryTagReached(tag);
        }
    }

    public void SetMenuButtonVisible(bool value)
    {
        if(menu != null)
        {
            menu.SetActive(value);
            Layout();
        }
    }

    public void SetBackButtonVisible(bool value)
    {
        if (backButton != null)
        {
            backButton.gameObject.SetActive(value);
            Layout();
        }
    }

    void Layout()
    {
        Vector2 nextPos = _buttonOffset;

        // not the most elegant of layouts but works

        foreach(RectTransform xform in _topLeftButtonTransforms)
        {
            if(xform.gameObject.activeSelf)
            {
                xform.anchoredPosition = nextPos;
                // Active buttons go left to right, and hidden buttons take no slot. With offset
                // (20, -20) and an 80-wide menu, the menu sits at (20, -20) and the back button at
                // (120, -20).
                nextPos.x += xform.sizeDelta.x + _buttonOffset.x;
            }
        }
    }

    public void SetStoryBoxVisible(bool visible, bool animated)
    {
        if (_storyBox != null)
        {
            // Shown, the box's y is the stored center plus half its current height, so a taller
            // box moves up: from y -100 and height 200, growing to 300 gives -50. The y is then
            // capped at -storyBoxMinTopGap; a gap of 80 gives -80. Hidden, y equals the box's
            // height.
            Vector2 desiredPos = new Vector2(_storyBox.anchoredPosition.x, visible ? _storyBoxDesiredCenterY + _storyBox.sizeDelta.y * 0.5f : _storyBox.sizeDelta.y);
            if(visible && desiredPos.y > -storyBoxMinTopGap)
            {
                desiredPos.y = -storyBoxMinTopGap;
            }

            if (animated)
            {
                // Slides from wherever the box is now over 0.3 seconds; Update applies each step.
                _storyPosTween.Init(_storyBox.anchoredPosition, desiredPos, 0.3f);
            }
            else
            {
                _storyBox.anchoredPosition = desiredPos;
            }
        }
    }

    public Promise<StoryData> PresentStory(StoryData data, bool narrate)
    {
        // A story still showing resolves its promise with its own data before the new one replaces
        // it.
        TryResolveStoryPromise();

        _storyPromise = new Promise<StoryData>();

        if(data != null && storyView != null)
        {
            _currentStoryData = data;

            storyView.SetData(data, narrate);

            SetStoryBoxVisible(true, true);
        }
        else
        {
            // With no data or view the promise resolves at once so callers never wait, and a
            // story still showing is hidden.
            _currentStoryData = null;
            SetStoryBoxVisible(false, true);
            _storyPromise.Resolve(data);
        }

        return _storyPromise;
    }

    void TryResolveStoryPromise()
    {
        if(_storyPromise != null && _currentStoryData != null)
        {
            _storyPromise.Resolve(_currentStoryData);
        }

        // Cleared even when nothing was resolved, so this method resolves a given promise at most
        // once.
        _storyPromise = null;
    }

    void Update()
    {
        if(!_storyPosTween.complete)
        {
            _storyPosTween.Update(Time.deltaTime);
            _storyBox.anchoredPosition = _storyPosTween.current;
        }

        // _currentStoryData is set only when storyView exists. Clearing it after resolving keeps
        // this from running again on later frames.
        if(_currentStoryData != null && storyView.complete)
        {
            TryResolveStoryPromise();

            _currentStoryData = null;

            SetStoryBoxVisible(false, true);
        }
    }
}
