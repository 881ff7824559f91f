// Stand-in for UnityEngine.UI (Unity's uGUI): graphics, buttons, toggles and the canvas scaler.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour {
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Image : Graphic {
		public Sprite sprite;

		/// <summary>
		/// Unity also sets anchorMax to anchorMin, and it divides the size by the sprite's pixels
		/// per unit relative to the canvas's reference.
		/// </summary>
		public void SetNativeSize() {
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class Text : Graphic {
		string _text = "";
		public Font font;
		public int fontSize = 14;
		public float lineSpacing = 1;
		public VerticalWrapMode verticalOverflow;

		public string text {
			get { return _text; }
			set {
				if (value == _text) return;
				_text = value;
				if (!string.IsNullOrEmpty(value)) StandIn.Engine.Print("[text] " + name + ": " + value.Replace('\n', ' '));
			}
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents) {
			var canvas = GetComponentInParent<Canvas>();
			return new TextGenerationSettings { font = font, generationExtents = extents, fontSize = fontSize,
				lineSpacing = lineSpacing, scaleFactor = canvas != null ? canvas.scaleFactor : 1 };
		}
	}

	public struct ColorBlock {
		public Color normalColor, pressedColor;
	}

	public struct SpriteState {
		public Sprite pressedSprite;
	}

	public class Selectable : UIBehaviour {
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public Transition transition = Transition.ColorTint;
		public ColorBlock colors = new ColorBlock { normalColor = Color.white, pressedColor = new Color(0.78f, 0.78f, 0.78f, 1) };
		public SpriteState spriteState;
		public Graphic targetGraphic;
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable, IPointerClickHandler {
		public class ToggleEvent : UnityEvent<bool> {}
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool _isOn;

		public bool isOn {
			get { return _isOn; }
			set { if (value != _isOn) { _isOn = value; onValueChanged.Invoke(value); } }
		}

		/// <summary>
		/// Flips isOn on any click, whereas Unity ignores clicks that are not the left button or
		/// that come while the toggle is inactive or not interactable.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { isOn = !isOn; }
	}

	public class ScrollRect : UIBehaviour {
		public RectTransform content;
	}

	public class RectMask2D : UIBehaviour {}

	/// <summary>Sets the scale factor of the Canvas on its GameObject (read by Canvas.Fit).</summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour {
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
		public enum ScreenMatchMode { MatchWidthOrHeight }
		public ScaleMode uiScaleMode;
		public ScreenMatchMode screenMatchMode;
		public Vector2 referenceResolution = new Vector2(800, 600);
		public float matchWidthOrHeight;

		// Logarithmic blend of the width and height ratios: match 0 is the width ratio, 1 the height's.
		internal float Factor() {
			if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return 1;
			double w = Math.Log((double)StandIn.Engine.screenWidth / referenceResolution.x, 2);
			double h = Math.Log((double)StandIn.Engine.screenHeight / referenceResolution.y, 2);
			return (float)Math.Pow(2, w + (h - w) * matchWidthOrHeight);
		}
	}
}
