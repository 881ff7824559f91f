/*
 * A Toggle that shows its on state with the pressed color or pressed sprite, and raises onClicked
 * with the pointer data after the base click handling.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleButton : Toggle
{
    [Serializable]
    public class ClickEvent : UnityEngine.Events.UnityEvent<PointerEventData>
    {
    }

    public ClickEvent onClicked;

    Sprite _offSprite;

    protected override void Start()
    {
        base.Start();

        onValueChanged.AddListener(ToggleButtonValueChanged);

        // targetGraphic must be an Image; its sprite at Start is what the off state shows under
        // SpriteSwap.
        _offSprite = ((Image)targetGraphic).sprite;

        // Applies the starting state, since the listener only reacts to later changes.
        ToggleButtonValueChanged(isOn);
    }

    void ToggleButtonValueChanged(bool value)
    {
        if(Application.isPlaying)
        {
            // Other transition modes leave the image unchanged.
            switch (transition)
            {
                case Selectable.Transition.ColorTint:
                    image.color = isOn ? colors.pressedColor : colors.normalColor;
                    break;
                case Selectable.Transition.SpriteSwap:
                    image.sprite = isOn ? spriteState.pressedSprite : _offSprite;
                    break;
            }
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);

        if(onClicked != null)
        {
            onClicked.Invoke(eventData);
        }
    }
}
