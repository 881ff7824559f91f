/*
 * Turns a panel into a drop-down. A transparent button laid over the panel toggles it, and a
 * 0.3-second tween slides the listed buttons down out of the expand icon's spot, fades them and
 * the close icon in, shifts the panel's color, and grows the panel to fit. Awake caches components
 * and builds the overlay button, and Start records the closed height and draws the closed state.
 * SetExpanded restarts the tween, which Update applies through SetExpandAmount each frame.
 * onExpand reports each new state as soon as it is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Lantevan;

[Serializable]
public class ExpandEvent : UnityEngine.Events.UnityEvent<bool>
{
}

class ExpandableButtonPanel : MonoBehaviour
{
    public float buttonSpacing = 80;
    public bool expanded = false;
    public Image expandIcon;
    public Image closeIcon;
    public GameObject[] buttons;
    public Color expandedColor;
    /// <summary>
    /// When true the tween uses unscaled time, so the panel still animates while Time.timeScale is
    /// 0.
    /// </summary>
    public bool useUnscaledTime;
    public ExpandEvent onExpand;

    Image _panelImage;
    RectTransform _panelTransform;

    // covers whole panel, opens/closes it
    Button _expandButton;

    RectTransform[] _buttonTransforms;
    Image[] _buttonImages;
    float _closedHeight;
    Color _closedColor;
    /// <summary>
    /// The expand icon's position; every button sits here when closed and steps down from it when
    /// open.
    /// </summary>
    Vector2 _closedCenter;
    TweenedFloat _transitionTween;

    public void Awake()
    {
        _buttonTransforms = new RectTransform[buttons.Length];
        _buttonImages = new Image[buttons.Length];
        for(int i = 0; i < buttons.Length; i++)
        {
            _buttonTransforms[i] = buttons[i].GetComponent<RectTransform>();
            _buttonTransforms[i].pivot = new Vector2(0.5f, 0.5f);
            _buttonImages[i] = buttons[i].GetComponent<Image>();
        }

        RectTransform expandIconRectXForm = expandIcon.GetComponent<RectTransform>();
        _closedCenter = expandIconRectXForm.anchoredPosition;

        _panelImage = GetComponent<Image>();
        _panelTransform = GetComponent<RectTransform>();
        _panelTransform.pivot = new Vector2(0, 1);
        _closedColor = _panelImage.color;

        _transitionTween = new TweenedFloat();
        _transitionTween.Init(0, 1, 0.3f, Ease.In);
        // Marks the tween finished so Update does nothing until SetExpanded resets it.
        _transitionTween.progress = 1;

        GameObject expandButtonObj = new GameObject("ExpandButton");
        RectTransform expandButtonTransform = expandButtonObj.AddComponent<RectTransform>();
        expandButtonTransform.SetParent(transform, false);
        // Sized from the panel at Awake and not resized later, so the overlay covers only the
        // panel's area at that time.
        expandButtonTransform.sizeDelta = _panelTransform.sizeDelta;
        expandButtonTransform.anchorMax = expandButtonTransform.anchorMin = new Vector2(0, 1);
        expandButtonTransform.pivot = new Vector2(0, 1);
        expandButtonTransform.anchoredPosition = Vector2.zero;

        Image panelImage = expandButtonObj.AddComponent<Image>();
        panelImage.color = new Color(0, 0, 0, 0);

        _expandButton = expandButtonObj.AddComponent<Button>();
        _expandButton.onClick.AddListener(ExpandActivated);
    }

    public void Start()
    {
        // Read in Start rather than Awake; it is the lower bound on the panel's height in
        // SetExpandAmount.
        _closedHeight = _panelTransform.sizeDelta.y;
        SetExpandAmount(0);
    }

    public void ExpandActivated()
    {
        SetExpanded(!expanded, true);
    }

    void SetExpanded(bool value, bool animated)
    {
        expanded = value;

        if(onExpand != null)
        {
            onExpand.Invoke(expanded);
        }

        if(animated)
        {
            // Opening runs 0 to 1 and closing runs 1 to 0, so a reversal mid-tween restarts from
            // the far end rather than from the current value.
            _transitionTween.start = value ? 0 : 1;
            _transitionTween.end = 1.0f - _transitionTween.start;
            _transitionTween.Reset();
        }
        else
        {
            SetExpandAmount(value ? 1 : 0);
        }
    }
    
    public void Update()
    {
        if(!_transitionTween.complete)
        {
            _transitionTween.Update(useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);

            SetExpandAmount(_transitionTween.current);
        }
    }
    
    void SetExpandAmount(float value)
    {
        SetImageAlpha(expandIcon, Mathf.Lerp(1, 0, value));

        SetImageAlpha(closeIcon, Mathf.Lerp(0, 1, value));

        _panelImage.color = Color.Lerp(_closedColor, expandedColor, value);

        int numButtonsActive = 0;

        // An inactive button adds no step, so it shares the slot of the last active button above
        // it. With spacing 80 and buttons active, inactive, active, the open offsets are -80, -80
        // and -160.
        for(int i = 0; i < buttons.Length; i++)
        {
            if(buttons[i].gameObject.activeSelf)
            {
                numButtonsActive++;
            }

            Vector2 openCenter = _closedCenter - new Vector2(0, buttonSpacing * numButtonsActive);
            Vector2 buttonPos = Vector2.Lerp(_closedCenter, openCenter, value);
            _buttonTransforms[i].anchoredPosition = buttonPos;

            SetImageAlpha(_buttonImages[i], value);
        }

        // Needs at least one entry in buttons. The height reaches the last button's bottom edge,
        // plus, at value 1, half the panel's spare width as a bottom margin: a last button at y
        // -160 and 60 tall, in a 100-wide panel with a 60-wide button, gives 160 + 30 + 20 = 210.
        RectTransform lastButtonRect = _buttonTransforms[_buttonTransforms.Length - 1];
        float newHeight = -lastButtonRect.anchoredPosition.y + lastButtonRect.sizeDelta.y * 0.5f;
        newHeight += Mathf.Lerp(0, (_panelTransform.sizeDelta.x - lastButtonRect.sizeDelta.x) * 0.5f, value);
        _panelTransform.sizeDelta = new Vector2(_panelTransform.sizeDelta.x, newHeight > _closedHeight ? newHeight : _closedHeight); // keep panel fully covered
    }

    void SetImageAlpha(Image image, float a)
    {
        Color c = image.color;
        c.a = a;
        image.color = c;
    }
}
