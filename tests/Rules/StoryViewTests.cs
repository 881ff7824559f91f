// StoryView: tags, chunks and the next button, narration highlighting, scrolling.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Lantevan;
using Xunit;
using static World;

public class StoryViewTests {
	// A 200 x 60 box; 15-pixel text is 7.5 wide a character and 15 high a line.
	static StoryView View(out Button next) {
		Make();
		var box = Rect("story", null, 200, 60, off: true);
		var v = box.gameObject.AddComponent<StoryView>();
		v.nextButton = next = new GameObject("next").AddComponent<Button>();
		box.gameObject.SetActive(true);
		return v;
	}

	/// <summary>
	/// One channel at 100 samples per second, so the clip's length is the given number of seconds.
	/// </summary>
	static AudioClip Clip(float seconds) => AudioClip.Create("narration", (int)(seconds * 100), 1, 100, false);

	[Fact]
	public void TagsAttachToTheNextWordAndStartItsChunkWhichNextShows() {
		var v = View(out var next);
		var tags = new List<string>();
		v.OnTag = tags.Add;
		// The first chunk runs up to the first tag; "[fire]" attaches to "a" and starts the chunk
		// "a time", and "[rain][wind]" attach to "it".
		v.SetData(StoryData.Create("Once upon [fire] a time [rain][wind] it rained [end]"), false);
		var text = GameObject.Find("StoryText").GetComponent<Text>();
		Assert.Equal("Once upon", text.text);
		// Tags fire only when their chunk is shown, so none have fired for the first chunk.
		Assert.Empty(tags);
		next.onClick.Invoke();
		Assert.Equal("a time", text.text);
		Assert.Equal(new[] { "fire" }, tags);
		next.onClick.Invoke();
		Assert.Equal("it rained", text.text);
		Assert.Equal(new[] { "fire", "rain", "wind" }, tags);
		Assert.False(v.complete);
		// A Next after the last chunk marks the view complete.
		next.onClick.Invoke();
		Assert.True(v.complete);
		v.SetData(StoryData.Create("A [broken tag"), false);   // an opener with no closer: only it is stripped
		Assert.Equal("A broken tag", text.text);
	}

	[Fact]
	public void NarrationHighlightsEachWordAtItsTimeAndFiresItsTags() {
		var v = View(out _);
		var tags = new List<string>();
		v.OnTag = tags.Add;
		// The four words start at 0, .5, 1 and 1.5 s.
		v.SetData(StoryData.Create("Once upon [fire] a time", Clip(3), new[] { 0, .5f, 1, 1.5f }), true);
		var mark = (RectTransform)GameObject.Find("Highlight").transform;
		Near(Vector2.zero, mark.anchoredPosition);
		Run(.9f);
		// At .9 s "upon" is read; "Once " is 5 characters, and 5 × 7.5 = 37.5.
		Near(new Vector2(37.5f, 0), mark.anchoredPosition);   // "upon", 5 characters in
		Assert.Empty(tags);
		Run(.2f);
		// At 1.1 s "a" is read, 10 characters in (75 pixels), and reaching it fires "fire".
		Near(new Vector2(75, 0), mark.anchoredPosition);
		Near(new Vector2(7.5f, 15), mark.sizeDelta);
		Assert.Equal(new[] { "fire" }, tags);
		Run(2);
		// Once the 3 s clip is over, the highlight has zero size.
		Near(Vector2.zero, mark.sizeDelta);
		Assert.True(v.complete);
	}

	[Fact]
	public void TurningNarrationOffShowsTheChunkOfTheWordBeingRead() {
		var v = View(out _);
		v.SetData(StoryData.Create("[start] Once upon [fire] a time", Clip(3), new[] { 0, .5f, 1, 1.5f }), true);   // the first word's tag starts no chunk
		// At 1.6 s the fourth word, "time", is being read.
		Run(1.6f);
		v.SetNarrationEnabled(false);
		Assert.Equal("a time", GameObject.Find("StoryText").GetComponent<Text>().text);
	}

	[Fact]
	public void NarrationScrollsANewLineToTheTopWhileTextRemainsBelowAndDragScrollsWhenIdle() {
		var v = View(out _);
		var words = string.Join(" ", Enumerable.Repeat("word", 25));   // five lines of five; three show
		v.SetData(StoryData.Create(words, Clip(6), Enumerable.Range(0, 25).Select(i => i * .2f).ToArray()), true);
		var content = (RectTransform)GameObject.Find("Content").transform;
		// The drag is ignored because narration is running.
		v.OnDrag(new PointerEventData { delta = new Vector2(0, 20) });
		Assert.Equal(0, content.anchoredPosition.y);   // no dragging while narrating
		Run(1.7f);
		// At 1.7 s word 8, on the second line, is read, so that line is scrolled to the top: 15
		// pixels.
		Assert.Equal(15, content.anchoredPosition.y, .01f);
		Run(5);
		Assert.Equal(30, content.anchoredPosition.y, .01f);   // lines 4 and 5 fit below
		v.OnDrag(new PointerEventData { delta = new Vector2(0, 100) });
		// A large upward drag stops at 75 - 46, where 75 is five 15-pixel lines.
		Assert.Equal(75 - 46, content.anchoredPosition.y);
		v.OnDrag(new PointerEventData { delta = new Vector2(0, -100) });
		Assert.Equal(0, content.anchoredPosition.y);
	}
}
