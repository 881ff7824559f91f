// AdvertList: URL choice, layout, the downloaded manifest.
using System.IO;
using System.Linq;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static World;
using P = AdvertList.URLPlatform;

public class AdvertListTests {
	/// <summary>
	/// The content is 800 wide and starts 0 high, so every advert is scaled to 800 across and the
	/// list sets the height.
	/// </summary>
	static AdvertList List(out RectTransform content) {
		Make();
		var list = new GameObject("adverts").AddComponent<AdvertList>();
		list.GetComponent<ScrollRect>().content = content = Rect("content", null, 800, 0);
		return list;
	}

	/// <summary>
	/// A width of 0 gives an advert with no texture. Every texture is 200 high.
	/// </summary>
	static AdvertList.Advert Ad(int w, params (P, string)[] urls) => new AdvertList.Advert {
		texture = w > 0 ? new Texture2D(w, 200) : null, urls = urls.Select(u => new AdvertList.URLInfo(u.Item1, u.Item2)).ToArray() };

	static string[] Opened() => lines.Where(l => l.StartsWith("[url]")).ToArray();

	[Fact]
	public void AdvertsStackAtTheContentWidthAndOpenTheAndroidURLElseTheLastAny() {
		var list = List(out var content);
		// The first advert is 400 x 200, the second has no picture, the third is 200 x 200, and
		// the fourth is 100 x 200 with only an iOS URL.
		list.defaultAdverts = new[] {
			Ad(400, (P.Any, "any1"), (P.Android, "droid"), (P.Any, "any2")),
			Ad(0, (P.Any, "no picture")),
			Ad(200, (P.Any, "any1"), (P.IOS, "ios"), (P.Any, "any2")),
			Ad(100, (P.IOS, "ios")) };
		Engine.Frame();
		var images = content.GetComponentsInChildren<Image>();
		// The advert without a texture gets no image, so four adverts give three.
		Assert.Equal(3, images.Length);
		Near(new Vector2(800, 400), images[0].rectTransform.sizeDelta);
		Near(new Vector2(0, -400), images[1].rectTransform.anchoredPosition);
		// Scaled to 800 across, the adverts are 400, 800 and 1600 high. They stack at 0, -400 and
		// -1200, and the content ends up 2800 high.
		Near(new Vector2(0, -1200), images[2].rectTransform.anchoredPosition);
		Assert.Equal(2800, content.sizeDelta.y);
		foreach (var i in images) i.GetComponent<Button>().onClick.Invoke();
		// Three images open two URLs. The first picks its Android URL, the third has none and
		// takes its last Any URL, and the fourth's lone iOS URL opens nothing.
		Assert.Equal(new[] { "[url] droid", "[url] any2" }, Opened());
	}

	[Fact]
	public void ADownloadedManifestReplacesTheDefaultsWhenAnyOfItsImagesArrives() {
		var dir = Directory.CreateTempSubdirectory().FullName;
		var png = new byte[24];
		"\x89PNG\r\n\x1a\n\0\0\0\rIHDR".Select(ch => (byte)ch).ToArray().CopyTo(png, 0);
		png[18] = 1;   // 256 x 256
		png[22] = 1;
		File.WriteAllBytes(dir + "/a.png", png);
		// The first entry points at a file that does not exist, so only the second image can
		// arrive.
		File.WriteAllText(dir + "/m.json", "{\"cross_sell_assets\":[{\"image\":\"file://" + dir + "/missing.png\",\"url\":\"http://b\"}," +
			"{\"image\":\"file://" + dir + "/a.png\",\"url\":\"http://a\"}]}");
		var list = List(out var content);
		// The defaults include one with a texture, so the loop below runs until that image gives
		// way to the 256-wide download.
		list.defaultAdverts = new[] { Ad(0, (P.Any, "no picture")), Ad(100, (P.Any, "default")) };
		list.manifestURL = "file://" + dir + "/m.json";
		Image[] images = null;
		// Up to 200 frames with a 5 ms sleep between them, giving the file reads time to finish.
		for (int i = 0; i < 200 && (images = content.GetComponentsInChildren<Image>()).FirstOrDefault()?.sprite.texture.width != 256; i++) {
			Engine.Frame();
			Thread.Sleep(5);
		}
		Assert.Single(images);
		// Only the image that arrived is shown. It is 256 x 256, scaled to 800 across, so it is
		// 800 x 800.
		Near(new Vector2(800, 800), images[0].rectTransform.sizeDelta);
		images[0].GetComponent<Button>().onClick.Invoke();
		Assert.Equal(new[] { "[url] http://a" }, Opened());
	}
}
