// Stand-in for UnityEngine (Unity's engine API): Canvas, canvas groups, screen-point hit tests and text layout.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine {
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public enum VerticalWrapMode { Truncate, Overflow }

	/// <summary>
	/// A root overlay canvas covers the screen: centred, scaled by scaleFactor, sized screen / scaleFactor. A
	/// MonoBehaviour here (a Behaviour in Unity) so that it is fitted in Awake, before any Start reads positions.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : MonoBehaviour {
		public RenderMode renderMode;
		public int sortingOrder;
		public float scaleFactor = 1;

		void Awake() { Fit(); }
		void LateUpdate() { Fit(); }

		void Fit() {
			var parent = transform.parent != null ? transform.parent.GetComponentInParent<Canvas>() : null;
			if (parent != null) { scaleFactor = parent.scaleFactor; return; }
			var scaler = GetComponent<CanvasScaler>();
			if (scaler != null) scaleFactor = scaler.Factor();
			if (renderMode != RenderMode.ScreenSpaceOverlay) return;
			float w = StandIn.Engine.screenWidth, h = StandIn.Engine.screenHeight;
			var rt = (RectTransform)transform;
			rt.position = new Vector3(w / 2, h / 2, 0);
			rt.localScale = new Vector3(scaleFactor, scaleFactor, 1);
			rt.sizeDelta = new Vector2(w / scaleFactor, h / scaleFactor);
		}
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1;
	}

	public static class RectTransformUtility {
		// Inside the rect's corners as placed on screen (strictly inside, so a zero-scaled rect holds nothing).
		public static bool RectangleContainsScreenPoint(RectTransform rt, Vector2 p) {
			if (rt == null || !rt.gameObject.activeInHierarchy) return false;
			Rect r = rt.rect;
			Vector2[] c = { rt.TransformPoint(new Vector3(r.xMin, r.yMin, 0)), rt.TransformPoint(new Vector3(r.xMax, r.yMin, 0)),
				rt.TransformPoint(new Vector3(r.xMax, r.yMax, 0)), rt.TransformPoint(new Vector3(r.xMin, r.yMax, 0)) };
			int pos = 0, neg = 0;
			for (int i = 0; i < 4; i++) {
				Vector2 a = c[i], b = c[(i + 1) % 4];
				float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
				if (cross > 0) pos++; else if (cross < 0) neg++;
			}
			return pos == 4 || neg == 4;
		}
	}

	public struct TextGenerationSettings {
		public Font font;
		public Vector2 generationExtents;
		public int fontSize;
		public float lineSpacing, scaleFactor;
	}

	public struct UILineInfo {
		public float topY, height;
	}

	public struct UICharInfo {
		public Vector2 cursorPos;
		public float charWidth;
	}

	/// <summary>
	/// Fixed-width layout from the top left, y negative going down: each character is 0.5 * fontSize wide, each
	/// line fontSize * lineSpacing high; words wrap at the extents' width. Results are in screen pixels (canvas units
	/// times the settings' scale factor).
	/// </summary>
	public class TextGenerator {
		readonly List<UILineInfo> _lines = new List<UILineInfo>();
		readonly List<UICharInfo> _chars = new List<UICharInfo>();
		public IList<UILineInfo> lines { get { return _lines; } }
		public IList<UICharInfo> characters { get { return _chars; } }
		public int lineCount { get { return _lines.Count; } }

		public bool Populate(string str, TextGenerationSettings s) {
			float k = s.scaleFactor > 0 ? s.scaleFactor : 1, cw = s.fontSize * 0.5f * k, lh = s.fontSize * s.lineSpacing * k;
			float width = s.generationExtents.x * k, x = 0, y = 0;
			_lines.Clear();
			_chars.Clear();
			_lines.Add(new UILineInfo { topY = 0, height = lh });
			str = str ?? "";
			for (int i = 0; i < str.Length; i++) {
				char ch = str[i];
				bool wordStart = ch != ' ' && ch != '\n' && i > 0 && str[i - 1] == ' ';
				if (wordStart && x > 0) {
					int end = i;
					while (end < str.Length && str[end] != ' ' && str[end] != '\n') end++;
					if (x + (end - i) * cw > width) { x = 0; y -= lh; _lines.Add(new UILineInfo { topY = y, height = lh }); }
				}
				_chars.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = ch == '\n' ? 0 : cw });
				if (ch == '\n') { x = 0; y -= lh; _lines.Add(new UILineInfo { topY = y, height = lh }); }
				else x += cw;
			}
			return true;
		}
	}
}
