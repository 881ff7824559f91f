/*
 * Runs the title screen: a bouncing logo and growing start button on entry, and an info panel with
 * three pages that slides down from above. Dismissing it shrinks the title, fades its music and
 * deactivates the object. Input is blocked by disabling the scene's EventSystem in BeginTransition
 * until the tween that calls EndTransition finishes. The public methods named with Activated are
 * button handlers; StartActivated also notifies onStartActivated.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Lantevan;

class Title : MonoBehaviour
{
    const float TRANSITION_DURATION = 0.3f;

    enum InfoPage
    {
        /// <summary>
        /// These values are child indices under infoPanelPages, so the pages' order must match.
        /// </summary>
        About = 0,
        Unlock = 1,
        HowToUse = 2,
    }

    public EntityUI logo;
    public EntityUI startButton;
    public AudioClip titleMusic;
    public EntityUI infoButton;
    public EntityUI backButton;
    public EntityUI infoPanel;
    public Transform infoPanelPages;

    Vector2 _infoPanelStartPosition;
    /// <summary>
    /// The canvas reference size, or 1024x768 without a CanvasScaler; its height is how far the
    /// hidden info panel is pushed up.
    /// </summary>
    Vector2 _size;
    EventSystem _eventSystem;
    public Action onStartActivated;
    AudioSource _titleMusicSource;
    bool _fadingMusic = false;
    InfoPage _currentInfoPage;

    public void Start()
    {
        CanvasScaler canvasScaler = GetComponent<CanvasScaler>();

        if (canvasScaler != null)
        {
            _size = canvasScaler.referenceResolution;
        }
        else
        {
            _size = new Vector2(1024, 768);
        }

        _eventSystem = FindObjectOfType<EventSystem>();
        
        if (infoPanel != null)
        {
            _infoPanelStartPosition = infoPanel.position;
        }

        // Hides the panel at once, before the intro starts.
        SetInfoPanelVisible(false, false);

        PlayIntro();
    }

    void PlayIntro()
    {
        BeginTransition();

        if (titleMusic != null)
        {
            _titleMusicSource = App.scene.audio.Play(titleMusic);
        }

        Vector2 position = logo.position;
        // The logo starts 400 units up and bounces onto its placed position over 1.5 seconds;
        // input stays off until it lands. The start button grows from zero over 0.5 seconds after
        // a 0.5-second delay.
        logo.position = new Vector2(0, 400);
        logo.SetPosition(position, 1.5f, Ease.BounceOut, 0.0f, EndTransition);

        Vector2 scale = startButton.scale;
        startButton.SetScale(0, 0);
        startButton.SetScale(scale, 0.5f, Ease.In, 0.5f);
    }

    public void SetInfoPanelVisible(bool visible, bool animated = false)
    {
        // Every show or hide returns to the About page.
        SetInfoPanelPage(InfoPage.About);

        if (animated)
        {
            BeginTransition();
        }

        if (infoPanel != null)
        {
            // Hidden means the start position moved up by one full canvas height, above the view.
            Vector2 position = visible ? _infoPanelStartPosition : new Vector2(_infoPanelStartPosition.x, _infoPanelStartPosition.y + _size.y);
            infoPanel.SetPosition(position, animated ? TRANSITION_DURATION : 0, null, 0, EndTransition);
        }

        if(backButton != null)
        {
            backButton.SetScale(visible ? Vector2.one : Vector2.zero, animated ? TRANSITION_DURATION : 0);
        }

        if (infoButton != null)
        {
            infoButton.SetScale(visible ? Vector2.zero : Vector2.one, animated ? TRANSITION_DURATION : 0);
        }
    }

    void SetInfoPanelPage(InfoPage page)
    {
        _currentInfoPage = page;

        int count = infoPanelPages.transform.childCount;
        int index = (int)page;

        for (int i = 0; i < count; i++)
        {
            infoPanelPages.transform.GetChild(i).gameObject.SetActive(i == index);
        }
    }

    void Dismiss()
    {
        if (logo != null)
        {
            // The end of the logo's shrink deactivates the whole title object.
            logo.SetScale(0, 0, TRANSITION_DURATION, null, 0, RemoveFromScene);
        }

        if (startButton != null)
        {
            startButton.SetScale(0, 0, TRANSITION_DURATION);
        }

        if (infoButton != null)
        {
            infoButton.SetScale(0, 0, TRANSITION_DURATION);
        }

        if (_titleMusicSource != null)
        {
            _fadingMusic = true;
        }
    }

    void RemoveFromScene()
    {
        gameObject.active = false;
    }

    void Update()
    {
        if (_fadingMusic)
        {
            // Stops if the source is gone or now plays another clip, so a reused source is not
            // faded.
            if (_titleMusicSource == null || _titleMusicSource.clip != titleMusic)
            {
                _fadingMusic = false;
            }
            else
            {
                // Volume drops one unit per second, so full volume reaches zero in about a second.
                _titleMusicSource.volume -= Time.deltaTime;

                if (_titleMusicSource.volume <= 0)
                {
                    _fadingMusic = false;
                }
            }
        }
    }

    void BeginTransition()
    {
        if(_eventSystem != null)
        {
            _eventSystem.enabled = false;
        }
    }

    void EndTransition()
    {
        if (_eventSystem != null)
        {
            _eventSystem.enabled = true;
        }
    }
    
    public void StartActivated()
    {
        EvdavioWorldApp.PlayTapSound();

        Dismiss();
        
        if (onStartActivated != null)
        {
            onStartActivated.Invoke();
        }
    }

    public void InfoActivated()
    {
        EvdavioWorldApp.PlayTapSound();

        SetInfoPanelVisible(true, true);
    }

    public void BackActivated()
    {
        EvdavioWorldApp.PlayTapSound();

        // On a sub-page, back returns to About; only on About does it close the panel.
        if (_currentInfoPage == InfoPage.About)
        {
            SetInfoPanelVisible(false, true);
        }
        else
        {
            SetInfoPanelPage(InfoPage.About);
        }
    }

    public void MoreAppsActivated()
    {
        EvdavioWorldApp.PlayTapSound();

        SetInfoPanelPage(InfoPage.Unlock);
    }

    public void HowToUseActivated()
    {
        EvdavioWorldApp.PlayTapSound();

        SetInfoPanelPage(InfoPage.HowToUse);
    }

    public void UnlockSuccess()
    {
        SceneBase scene = FindObjectOfType<SceneBase>();
        
        if (scene != null)
        {
            scene.FadeToScene("ui-more-apps");
        }
    }
}
