/*
 * Parses tagged story text into words and shows it in one of two modes: narrated, where the whole
 * text is laid out, the clip plays and Update moves a highlight box from word to word by timing,
 * scrolling as lines change; or unnarrated, where the text is split into chunks that begin at
 * tagged words and the next button pages through them. Each word's tags go to OnTag once, when the
 * word is highlighted or its chunk is shown. SetData must run before display, and SetText before
 * highlighting, since highlights read the generator it fills.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lantevan {
	/**
	StoryView presents text one word at a time along with narration. 
	Text is parsed with any occurrence of [tag], and the words descending that tag will have the tag information attached.
	For each word that gets narrated, a tag event is fired, so the script can respond accordingly. eg: [tag firework]
	**/

	[RequireComponent(typeof(AudioSource))]
	public class StoryView: MonoBehaviour, IDragHandler {

		const char _tagOpenChar = '[';
		const char _tagCloseChar = ']';
		const char _spaceChar = ' ';
		const char _newLineChar = '\n';
		public Font font;
		public Color textColor = Color.black;
		public int fontSize = 15;
		public float lineSpacing = 1f;
		public Sprite highlightSprite;
		public bool autoAdjustHeight = true;
		public int autoAdjustMaxLines = 3;
		public Vector2 textInset;
        public bool interactionEnabled = true;

		public Action<string> OnTag;
		public Button nextButton;

		bool _narrated;
		RectTransform _rect;
		AudioSource _audio;
		Text _text;
		RectTransform _viewRect;
		RectTransform _contentRect;
		RectTransform _textRect;
		RectTransform _highlightRect;
		RectTransform _nextRect;
		TextGenerator _generator;
        Canvas _canvas;
		int _currentHighlightedWordIndex;
		float _lastHighlightedLineYPosition;
		string _strippedText;
		TweenedVec2 _scrollAnim = new TweenedVec2();
		List<WordInfo> _wordInfo = new List<WordInfo>();

		StringBuilder _builder = new StringBuilder();
		/// <summary>
		/// Words end at a space, a newline or a tag opener; the tag closer is searched for
		/// separately while parsing.
		/// </summary>
		static readonly char[] _textDividerChars = new char[] { _tagOpenChar, _spaceChar, _newLineChar };

		/// <summary>
		/// A chunk starts at word 0 and at every later tagged word; _currentChunkIndex is -1 while
		/// narrating or before any chunk is shown, and equals _chunkCount once the reader steps
		/// past the last chunk.
		/// </summary>
		int _chunkCount = 1;
		int _currentChunkIndex = -1;
		/// <summary>
		/// Offset of the displayed text within _strippedText, subtracted from word positions to
		/// index the generator's characters.
		/// </summary>
		int _currentChunkStartCharacterIndex;
		/// <summary>
		/// Highest word whose tags were fired; only words beyond it fire, so revisiting a chunk or
		/// word never repeats its tags.
		/// </summary>
		int _tagsProcessedUpToWordIndex = -1;

		public Vector2 size {
			get { return _rect.sizeDelta; }
		}

		public bool narrated {
			get { return _narrated; }
		}

		public bool complete {
			// Narrated playback is complete once the audio is stopped with its time at zero;
			// otherwise completion needs the next button to step past the last chunk.
			get { return narrated ? !(_audio.isPlaying || _audio.time > 0) : _currentChunkIndex >= _chunkCount; }
		}

		public void Awake() {
			_generator = new TextGenerator();
			if (nextButton != null) 
				nextButton.onClick.AddListener(NextButtonActivated);
			_audio = GetComponent<AudioSource>();
			if (_audio == null) _audio = gameObject.AddComponent<AudioSource>();
			if (font == null) font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			
			_rect = GetComponent<RectTransform>();

			GameObject viewGO = new GameObject("View");
			_viewRect = viewGO.AddComponent<RectTransform>();
			viewGO.AddComponent<RectMask2D>();
			viewGO.transform.SetParent(transform, false);
			_viewRect.anchorMin = new Vector2(0, 0);
			_viewRect.anchorMax = new Vector2(1, 1);
			_viewRect.offsetMin = textInset;
			_viewRect.offsetMax = -textInset;
			
			GameObject contentGO = new GameObject("Content");
			contentGO.transform.SetParent(_viewRect.transform, false);
			_contentRect = contentGO.AddComponent<RectTransform>();
			_contentRect.pivot = new Vector2(0, 1);
			_contentRect.anchorMin = _contentRect.anchorMax = new Vector2(0, 1);
			_contentRect.anchoredPosition = new Vector2(0, 0);
			// Content starts at the outer size minus the inset on both sides, matching the View it
			// sits in.
			_contentRect.sizeDelta = _rect.sizeDelta - new Vector2(textInset.x * 2, textInset.y * 2);
			
			GameObject highlightGO = new GameObject("Highlight");
			highlightGO.AddComponent<Image>().sprite = highlightSprite;
			_highlightRect = highlightGO.GetComponent<RectTransform>();
			_highlightRect.pivot = new Vector2(0, 1);
			_highlightRect.anchorMin = _highlightRect.anchorMax = new Vector2(0, 1);
			_highlightRect.SetParent(_contentRect, false);
			_highlightRect.sizeDelta = new Vector2(0, 0);
			// Parked out of sight with zero size until a word is highlighted.
			_highlightRect.anchoredPosition = new Vector2(-1000, -1000);
			
			var textGO = new GameObject("StoryText");
			textGO.transform.SetParent(_contentRect, false);
			_text = textGO.AddComponent<Text>();
			_text.font = font;
			_text.lineSpacing = lineSpacing;
			_text.color = textColor;
			_text.fontSize = fontSize;
			// Overflow lets text run below its rect; SetText sizes the rects from the generator's
			// lines instead.
			_text.verticalOverflow = VerticalWrapMode.Overflow;
			_textRect = _text.rectTransform;
			_textRect.pivot = new Vector2(0, 1);
			_textRect.anchorMin = _textRect.anchorMax = new Vector2(0, 1);
			_textRect.sizeDelta = _viewRect.sizeDelta;
			_textRect.anchoredPosition = Vector2.zero;

            _canvas = GetComponentInParent<Canvas>();
            if (nextButton != null)
            {
				// As the last sibling it draws above the siblings before it.
				nextButton.transform.SetAsLastSibling();
                _nextRect = nextButton.GetComponent<RectTransform>();
            }
		}

		public bool HitTest(Vector2 screenPoint) {
			// Counts the next button as part of the view even where it lies outside the main rect.
			return RectTransformUtility.RectangleContainsScreenPoint(_rect, screenPoint) ||
				_nextRect != null && RectTransformUtility.RectangleContainsScreenPoint(_nextRect, screenPoint);
		}

		public void NextButtonActivated() {
            if (!interactionEnabled) return;
            EvdavioWorldApp.PlayTapSound();
            // A negative chunk index means narrated or not yet paged, so the button stops playback
            // instead of paging.
            if (_currentChunkIndex < 0) {
				Stop();
			} else {
				int nextIndex = _currentChunkIndex + 1;
				if (nextIndex < _chunkCount) {
					DisplayChunk(nextIndex);
				} else {
					// Past the last chunk the text stays as it is; only complete turns true.
					_currentChunkIndex = _chunkCount;
				}
			}
		}

		public void OnDrag(PointerEventData data) {
            
            if (!interactionEnabled) return;
            // Manual scrolling is ignored while the clip is playing or paused partway through.
            if (_audio.time == 0 && !_audio.isPlaying) {
				RectTransform cr = _contentRect;
				// Example: view height 100, content 250 and a drag to 180 clamp to 250-100 = 150.
				float moveY = cr.anchoredPosition.y + data.delta.y;
				float vh = _viewRect.rect.height;
				float ch = cr.sizeDelta.y;
				// Clamp between the top and the bottom of the content. When the content is shorter
				// than the view, it stays at the top.
				moveY = moveY < 0 || ch < vh ? 0 : moveY + vh > ch ? ch - vh : moveY;
				cr.anchoredPosition = new Vector2(cr.anchoredPosition.x, moveY);
			}
		}

		void DisplayChunk(int index) {
			// Counts chunk starts until the requested one, fires that word's tags, then ends the
			// chunk at the word before the next start; e.g. words a, b, [t]c, d give chunk 0 =
			// a..b and chunk 1 = c..d.
			int wordIndex = -1;
			int startCharacterIndex = -1;
			int endCharacterIndex = -1;
			for (int i = 0; i < _wordInfo.Count; i++) {
				if (i == 0 || _wordInfo[i].tags != null) {
					if (startCharacterIndex == -1) {
						wordIndex++;
						if (wordIndex == index) {
							ProcessTagsForWordWithIndex(i);
							startCharacterIndex = _wordInfo[i].start;
						}
					} else {
						endCharacterIndex = _wordInfo[i - 1].end;
						break;
					}
				}
			}
			if (startCharacterIndex == -1) {
				// There was a single or no tag
				startCharacterIndex = 0;
				endCharacterIndex = _strippedText.Length - 1;
			} else if (startCharacterIndex > -1 && endCharacterIndex == -1) {
				// The last chunk runs to the end of the final word.
				endCharacterIndex = _wordInfo[_wordInfo.Count - 1].end;
			}
			_currentChunkIndex = index;
			_currentChunkStartCharacterIndex = startCharacterIndex;
			// Both ends are inclusive, so a chunk bounded by words leaves out whitespace after its
			// last word.
			SetText(_strippedText.Substring(startCharacterIndex, endCharacterIndex - startCharacterIndex + 1));
		}

		int GetChunkIndexForWordIndex(int wordIndex) {
			// Equals the number of tagged words after word 0 up to wordIndex, the same boundaries
			// DisplayChunk and GetChunkCount use.
			int chunkIndex = 0;
			// A word index past the end yields chunk 0.
			if (wordIndex < _wordInfo.Count) {
				for (int i = 1; i <= wordIndex; i++) {
					if (_wordInfo[i].tags != null) chunkIndex++;
				}
			}
			return chunkIndex;
		}

		int GetChunkCount() {
			int cnt = 1;
			for (int i = 1; i < _wordInfo.Count; i++) {
				if (_wordInfo[i].tags != null) cnt++;
			}
			return cnt;
		}

		void ProcessTagsForWordWithIndex(int index) {
			// An index at or below the last processed one, or past the word list, does nothing.
			if (_tagsProcessedUpToWordIndex < index && _wordInfo.Count > index) {
				_tagsProcessedUpToWordIndex = index;
				string[] tags = _wordInfo[index].tags;
				if (tags != null && OnTag != null) {
					foreach (string tag in tags) {
						Debug.Log("Reached tag: " + tag);
						OnTag(tag);
					}
				}
			}
		}

		void SetText(string text) {
			_text.text = text;
			// A height of 100000 leaves the generator unconstrained vertically, so it lays out
			// every line at the content width.
			_generator.Populate(_text.text, _text.GetGenerationSettings(new Vector2(_contentRect.sizeDelta.x, 100000)));
            float scale = _canvas != null ? _canvas.scaleFactor : 1;
            // Generator figures are in scaled canvas pixels, hence the division by scaleFactor;
            // the bottom of the last line gives the content height.
            float sizeY = (-_generator.lines[_generator.lineCount - 1].topY + _generator.lines[_generator.lineCount - 1].height) / scale;
			_contentRect.sizeDelta = new Vector2(_contentRect.sizeDelta.x, sizeY);
			_textRect.sizeDelta = new Vector2(_contentRect.sizeDelta.x, sizeY);
			_contentRect.anchoredPosition = Vector2.zero;
			
			if (autoAdjustHeight) {
				// Zero is replaced by the line count of the text laid out at that call and kept
				// for later calls.
				if (autoAdjustMaxLines == 0) autoAdjustMaxLines = _generator.lineCount;
				float diff = 0;
				float textHeight = 0;
				for (int i = 0; i < _generator.lineCount; i++) {
					// From line maxLines on, heights are measured from the top of the line
					// maxLines-1 above, giving the tallest run of maxLines lines; e.g. max 3 with
					// 20-unit lines gives 60 for any count of three or more.
					if (i >= autoAdjustMaxLines) {
						diff = -_generator.lines[i - autoAdjustMaxLines + 1].topY;
					}
					float lineHeight = -_generator.lines[i].topY + _generator.lines[i].height - diff;
					if (lineHeight > textHeight) textHeight = lineHeight;
				}
                textHeight /= scale;
                float height = textHeight + textInset.y * 2;
                // Rounded up plus one unit; the next button is then placed at minus half the new
                // height.
                _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, Mathf.Ceil(height) + 1);
                if (_nextRect != null)
                    _nextRect.anchoredPosition = new Vector2(_nextRect.anchoredPosition.x, -_rect.sizeDelta.y * 0.5f);
            }
		}

		public void Update() {
			if (_audio.isPlaying) {
				// At most one word advances per frame, once audio time reaches its timing; a
				// timing of -1 halts highlighting at that word.
				int nextWordIndex = _currentHighlightedWordIndex + 1;
				if (_wordInfo != null && _wordInfo.Count > nextWordIndex && _wordInfo[nextWordIndex].time > -1 &&
					_audio.time >= _wordInfo[nextWordIndex].time) {
					HighlightWordAtIndex(nextWordIndex);
				}
			} else {
				// Whenever the audio is not playing, this keeps the highlight box hidden.
				if (_currentHighlightedWordIndex > -1)
					HighlightWordAtIndex(-1);
			}
            // The scroll tween started by HighlightWordAtIndex keeps running here until complete,
            // even after the audio stops.
            if (!_scrollAnim.complete)
            {
                _scrollAnim.Update(Time.deltaTime);
                _contentRect.anchoredPosition = _scrollAnim.current;
            }
		}

        public void SetData(StoryData data, bool narrated) {
			// Stop resets playback and chunk state before the old words are discarded.
			Stop();

			_tagsProcessedUpToWordIndex = -1;
			// Null text returns before clearing, leaving the previous words and stripped text in
			// place.
			if (data.text == null) return;
			string text = data.text.Trim();
			int dividerIndex;
			int currPos = 0;
			int strippedCharsUntilNow = 0;
			_builder.Length = 0;
			_wordInfo.Clear();
			List<string> pendingTags = new List<string>();
			while (currPos < text.Length) {
				dividerIndex = text.IndexOfAny(_textDividerChars, currPos);
				if (dividerIndex == -1) dividerIndex = text.Length;
				// Copies the word plus the space or newline that ended it, but never a tag opener,
				// so "a [boom] b" becomes "a b".
				_builder.Append(text, currPos, dividerIndex - currPos + (dividerIndex < text.Length && text[dividerIndex] != _tagOpenChar ? 1 : 0));
				
				// If there were any characters until this starting position
				if (dividerIndex - currPos > 0) {
					WordInfo info = new WordInfo();
					info.word = text.Substring(currPos, dividerIndex - currPos);
					// Positions are shifted by the characters stripped so far, so they index
					// _strippedText: in "a [boom] b" the word b at raw index 9 gets start and end
					// 2 after 7 stripped characters, carrying tag boom.
					info.start = currPos - strippedCharsUntilNow;
					info.end = dividerIndex - strippedCharsUntilNow - 1;
					// Tags attach to the next word; tags after the last word are dropped.
					if (pendingTags.Count > 0) {
						info.tags = pendingTags.ToArray();
						pendingTags.Clear();
					}
					int wordIndex = _wordInfo.Count;
					// Timings are matched by word order; words past the end of the array get -1.
					if (data.timings != null) info.time = data.timings.Length > wordIndex ? data.timings[wordIndex] : -1;
					_wordInfo.Add(info);
				}

				if (dividerIndex < text.Length) {

					if (text[dividerIndex] == _tagOpenChar) {
						int closingTagIndex = text.IndexOf(_tagCloseChar, dividerIndex);
						// An empty tag "[]" or an opener with no closer adds no tag, but its
						// characters are still stripped; with no closer only the opener is.
						if (closingTagIndex == -1) closingTagIndex = dividerIndex;
						if (closingTagIndex > -1 && closingTagIndex - dividerIndex > 1) {
							string tag = text.Substring(dividerIndex + 1, closingTagIndex - dividerIndex - 1).Trim();
							if (tag != null && tag.Length > 0) pendingTags.Add(tag);
						}
						closingTagIndex++;
						// Spaces after the closer are stripped too, so "a [t] b" yields "a b"
						// rather than two spaces.
						while (closingTagIndex < text.Length && text[closingTagIndex] == _spaceChar) {
							closingTagIndex++;
						}
						strippedCharsUntilNow += closingTagIndex - dividerIndex;
						dividerIndex = closingTagIndex;
					} else {
						dividerIndex++;
					}
				}
				
				currPos = dividerIndex;
			}
			_chunkCount = GetChunkCount();
			_strippedText = _builder.ToString();
			_builder.Length = 0;
			// Without a new clip the previous narration clip stays assigned.
			if (data.narration != null) _audio.clip = data.narration;
			HighlightWordAtIndex(-1);
			SetNarrationEnabled(narrated);
		}

		public void SetNarrationEnabled(bool narrated) {
			_narrated = narrated;
			if (_strippedText == null) return;
			if (narrated) {
				SetText(_strippedText);
                Play();
			} else {
				// Computed before Stop, because Reset sets the highlighted index back to 0;
				// turning narration off mid-play then shows the chunk holding the last highlighted
				// word.
				int chunkIndex = _currentHighlightedWordIndex > 0 ? GetChunkIndexForWordIndex(_currentHighlightedWordIndex) : 0;
				Stop();
				HighlightWordAtIndex(-1);
				DisplayChunk(chunkIndex);
			}
		}

		void Reset() {
			_contentRect.anchoredPosition = new Vector2(0, 0);
			_currentHighlightedWordIndex = 0;
			_lastHighlightedLineYPosition = 0;
			// -1 marks that no chunk is shown, which NextButtonActivated reads as narrated mode;
			// offset 0 matches the full text SetText receives when narrating.
			_currentChunkIndex = -1;
			_currentChunkStartCharacterIndex = 0;
		}

		public void Play() {
			Reset();
			// Word 0 is highlighted at once regardless of its timing; Update then moves on from
			// word 1.
			HighlightWordAtIndex(0);
			_audio.Play();
		}

		public void Stop() {
			Reset();
			_audio.Stop();
		}
		
		void HighlightWordAtIndex(int index) {
			if (index > -1 && _wordInfo.Count > index) {
				_currentHighlightedWordIndex = index;
				WordInfo info = _wordInfo[index];
				ProcessTagsForWordWithIndex(index);
				// Word positions refer to _strippedText; subtracting the chunk offset indexes the
				// generator characters of the text now shown, and words outside that range get no
				// box.
				int startCharIndex = info.start - _currentChunkStartCharacterIndex;
				if (startCharIndex > -1 && _generator.characters.Count > startCharIndex) {
                    float scale = _canvas != null ? _canvas.scaleFactor : 1;
                    UICharInfo charInfo = _generator.characters[startCharIndex];
					// cursorPos is the character's top-left in scaled pixels, which the
					// highlight's top-left pivot can take directly after dividing by scale.
					_highlightRect.anchoredPosition = charInfo.cursorPos / scale;
                    _highlightRect.sizeDelta = GetSizeOfWordAtIndex(index) / scale;
					if (_highlightRect.anchoredPosition.y != _lastHighlightedLineYPosition) {
						// Scrolls only when the line changes and the content below the current
						// scroll extends past the view height; the tween brings the highlighted
						// line's top to the view's top over 0.5 seconds.
						if (_contentRect.sizeDelta.y - _contentRect.anchoredPosition.y > Mathf.Ceil(_viewRect.rect.height)) {
							_lastHighlightedLineYPosition = _highlightRect.anchoredPosition.y;
							_scrollAnim.Init(_contentRect.anchoredPosition, new Vector2(_contentRect.anchoredPosition.x, Mathf.Ceil(-_highlightRect.anchoredPosition.y)),
								.5f, Ease.InOut);
						}
					}
				}
			} else {
				_highlightRect.sizeDelta = Vector2.zero;
			}
		}
		
		Vector2 GetSizeOfWordAtIndex(int index) {
  			float charWidth = 0;
  			if (_wordInfo.Count > index) {
	  			WordInfo info = _wordInfo[index];
				int startCharIndex = info.start - _currentChunkStartCharacterIndex;
				int endCharIndex = info.end - _currentChunkStartCharacterIndex;
				// Sums character widths across the word, skipping indices past what the generator
				// laid out; the height is the first line's, or 10 with no lines.
				for (int i = startCharIndex; i <= endCharIndex; i++) {
					if (_generator.characters.Count > i)
						charWidth += _generator.characters[i].charWidth;
				}
			}
  			return new Vector2(charWidth, _generator.lines.Count > 0 ? _generator.lines[0].height : 10);
		}

		void MovePivotInPlace(RectTransform rect, Vector2 pivot) {
			// Keeps the rect in place by shifting anchoredPosition by the pivot change times size;
			// e.g. size (200,100) going from pivot (0,1) to (0.5,0.5) adds (100,-50).
			Vector2 offset = rect.pivot - pivot;
			offset.Set(offset.x * rect.sizeDelta.x, offset.y * rect.sizeDelta.y);
			rect.pivot = pivot;
			rect.anchoredPosition -= offset;
		}
	}
}
