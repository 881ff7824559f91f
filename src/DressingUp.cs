/*
 * Shows a ring of outfit icons on a scaling canvas for one character, and dresses that character
 * in the outfit whose icon is tapped. Activate marks the character busy, builds the icons the
 * first time, and starts a half-second grow-in tween. Update drives that tween, and Deactivate's
 * shrink-out tween, through a small state number. The end of the shrink-out releases the character
 * and hides the object. Each choice goes out through onOutfitChosen after the character has put
 * the outfit on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Lantevan;

[RequireComponent(typeof(Canvas), typeof(CanvasScaler))]
public class DressingUp : MonoBehaviour
{
    /// <summary>
    /// Invoked with the character and the chosen outfit after Wear has run; it may be null.
    /// </summary>
    public System.Action<Character, OutfitData> onOutfitChosen;

    TweenedFloat _progress = new TweenedFloat();
    Character _character;
    IList<OutfitData> _outfits;
    List<RectTransform> _itemRects;
    /// <summary>
    /// 0 idle, 1 growing in, 2 shown, 3 shrinking out; Update only advances the tween in states 1
    /// and 3.
    /// </summary>
    int _state = 0;
    float _timeInState = 0;
    System.Action _onTransitionComplete;

    public void Activate(Character character, IList<OutfitData> outfits)
    {
        _outfits = outfits;

        // A second call while a character is already dressing only swaps the stored list; the
        // shown icons and the character stay as they are.
        if (_character != null)
        {
            return;
        }

        gameObject.SetActive(true);

        _character = character;
        _character.busy = true;

        GameObject homeObj = gameObject;

        CanvasScaler canvasScaler = GetComponent<CanvasScaler>();

        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        canvasScaler.referenceResolution = new Vector2(1024, 768);

        // Icons are built once, from the first outfit list, and reused on later activations. An
        // outfit with no icon falls back to its first item's sprite and is skipped if it has
        // neither, so an icon's index need not match its outfit's index.
        if(_itemRects == null)
        {
            _itemRects = new List<RectTransform>();

            for(int i = 0; i < outfits.Count; i++)
            {
                OutfitData outfit = outfits[i];
                Sprite sprite = outfit.icon;

                if(sprite == null && outfit.items != null && outfit.items.Length > 0)
                {
                    sprite = outfit.items[0].sprite;
                }

                if(sprite != null)
                {
                    GameObject itemObj = new GameObject("Outfit (" + outfit.name + ")");

                    Image image = itemObj.AddComponent<Image>();
                    image.sprite = sprite;

                    RectTransform rect = itemObj.GetComponent<RectTransform>();
                    rect.SetParent(homeObj.transform, false);
                    rect.localScale = new Vector2(1.0f, 1.0f);
                    rect.anchoredPosition = Vector2.zero;

                    _itemRects.Add(rect);
                    
                    image.SetNativeSize();

                    Button button = itemObj.AddComponent<Button>();
                    // outfit is declared inside the loop, so each button's lambda keeps its own
                    // outfit.
                    button.onClick.AddListener(() => {
                        DressingUpItemActivated(outfit);
                    });
                }
            }
        }
        
        for(int i = 0; i < _itemRects.Count; i++)
        {
            RectTransform rect = _itemRects[i];

            rect.anchoredPosition = GetPosForItem(i, 250, new Vector2(0, -100), 1.0f);
        }

        // Starts every icon at zero scale so nothing shows at full size before the first tween
        // step.
        SetTransitionProgress(0);

        _progress.Init(0, 1, 0.5f, Ease.Out);
        
        _state = 1;
    }
    
    /// <summary>
    /// Spreads icons over a half circle from angle 0 to pi. With 5 icons the step is pi/4, so icon
    /// 2 sits at origin + (0, 250). A single icon sits at angle 0.
    /// </summary>
    Vector2 GetPosForItem(int i, float radius, Vector2 origin, float scaleY)
    {
        float angle = (Mathf.PI / Mathf.Max(1, _itemRects.Count - 1)) * i;

        return origin + new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius * scaleY);
    }


    public void Deactivate()
    {
        // Runs from 1 down to 0; when it completes, Update calls DeactivateComplete.
        _progress.Init(1, 0, 0.3f, Ease.In);
        
        _state = 3;
    }

    void DeactivateComplete()
    {
        // Clearing _character lets the next Activate run its full setup again.
        _character.busy = false;
        _character = null;

        gameObject.SetActive(false);
    }

    void SetTransitionProgress(float progress)
    {
        if(_itemRects == null)
        {
            return;
        }

        for(int i = 0; i < _itemRects.Count; i++)
        {
            RectTransform rect = _itemRects[i];
            
            rect.localScale = new Vector2(progress, progress);
            rect.anchoredPosition = GetPosForItem(i, 250, new Vector2(0, -100), 1.0f);
        }
    }
    
    protected void Update()
    {
        _timeInState += Time.deltaTime;

        if(_state == 1 || _state == 3)
        {
            // Once the tween reports complete, nothing happens here until Activate or Deactivate
            // reinitialises it; the final value is still applied below on the completing frame.
            if(!_progress.complete)
            {
                _progress.Update(Time.deltaTime);

                if(_progress.complete)
                {
                    if(_state == 1)
                    {
                        _state = 2;
                    }
                    else
                    {
                        DeactivateComplete();
                        _state = 0;
                    }
                }

                SetTransitionProgress(_progress.current);
            }
        }
    }
    void DressingUpItemActivated(OutfitData outfit)
    {
        EvdavioWorldApp.audio.Poke();

        _character.PlayAnim(CharacterAnim.Attention);

        _character.Wear(outfit.items);

        if(onOutfitChosen != null)
        {
            onOutfitChosen(_character, outfit);
        }
    }
}
