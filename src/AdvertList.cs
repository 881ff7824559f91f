/*
 * Shows a vertical, scrollable list of tappable advert images. It first shows the
 * inspector-supplied defaults, then downloads a JSON manifest, fetches every image it lists, and
 * replaces the list once at least one image has arrived. Update polls the manifest request first
 * and turns to the image requests only after the manifest request has been cleared, so the two
 * download phases never overlap. Display rebuilds the Image objects under the scroll content, and
 * Layout stacks them from the top at the full content width.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Lantevan;

[RequireComponent(typeof(ScrollRect))]
public class AdvertList : MonoBehaviour
{
	[Serializable]
	private class AdvertsResourceInfo
	{
		/// <summary>
		/// Field name must match the manifest's JSON key, since JsonUtility maps JSON keys to
		/// fields by name.
		/// </summary>
		public AdvertResourceInfo[] cross_sell_assets;
	}

	[Serializable]
	private class AdvertResourceInfo
	{
		public string image;

		public string url;
	}

	public enum URLPlatform
	{
		Any,
		IOS,
		Android
	}

	[Serializable]
	public class Advert
	{
		public Texture2D texture;

		public URLInfo[] urls;
	}

	[Serializable]
	public class URLInfo
	{
		public URLPlatform platform;

		public string url;

		public URLInfo(URLPlatform platform, string url)
		{
			this.platform = platform;
			this.url = url;
		}
	}

	public string manifestURL;

	public GameObject loading;

	public Advert[] defaultAdverts;

	private ScrollRect _scrollRect;

	private WWW _manifestRequest;

	/// <summary>
	/// One request per manifest entry, in the same order as _downloadedAdverts; a slot is nulled
	/// once handled and the whole array is nulled when every slot is.
	/// </summary>
	private WWW[] _imageRequests;

	private int _imageRequestsSuccessfullyRespondedCount;

	private Advert[] _downloadedAdverts;

	/// <summary>
	/// Parallel to the adverts last displayed; a slot stays null for an advert whose texture or
	/// sprite was missing, and Layout skips those.
	/// </summary>
	private Image[] _images;

	protected void Awake()
	{
		_scrollRect = GetComponent<ScrollRect>();
	}

	protected void Start()
	{
		Display(defaultAdverts);
		LoadManifest(manifestURL);
	}

	private void Display(Advert[] adverts)
	{
		// Previous images are destroyed so that showing downloaded adverts replaces the defaults
		// instead of appending to them.
		if (_images != null)
		{
			foreach (Image image in _images)
			{
				if (image != null)
				{
					UnityEngine.Object.Destroy(image.gameObject);
				}
			}
		}
		_images = new Image[adverts.Length];
		for (int i = 0; i < adverts.Length; i++)
		{
			Advert advert = adverts[i];
			if (advert.texture == null)
			{
				continue;
			}
			Texture2D texture = advert.texture;
			Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f));
			if (sprite == null)
			{
				continue;
			}
			GameObject imageObject = new GameObject();
			RectTransform rectTransform = imageObject.AddComponent<RectTransform>();
			// Top-left anchor and pivot let Layout place each image at a zero or negative y,
			// growing downward from the top of the content.
			rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0f, 1f);
			rectTransform.pivot = new Vector2(0f, 1f);
			rectTransform.SetParent(_scrollRect.content, false);
			Image image = imageObject.AddComponent<Image>();
			image.sprite = sprite;
			image.SetNativeSize();
			Button button = imageObject.AddComponent<Button>();
			if (button != null)
			{
				button.image = image;
				// url is declared inside the loop, so each button's closure keeps its own advert's
				// link.
				string url = getURLForCurrentPlatform(adverts[i]);
				if (url != null)
				{
					button.onClick.AddListener(delegate
					{
						Application.OpenURL(url);
					});
				}
			}
			_images[i] = image;
		}
		if (loading != null && loading.activeSelf)
		{
			loading.SetActive(false);
		}
		Layout();
	}

	private string getURLForCurrentPlatform(Advert ad)
	{
	    // The platform is fixed here, so an Android entry takes precedence over Any. For urls
	    // [Any:a, Android:b] the result is b; for [Any:a, IOS:c] it is a; with no usable entry it
	    // is null and the button gets no listener.
	    const URLPlatform platform = URLPlatform.Android;
		string anyURL = null;
		string platformURL = null;
		if (ad.urls != null)
		{
			foreach (URLInfo urlInfo in ad.urls)
			{
				if (urlInfo.url == null)
				{
					continue;
				}
				if (urlInfo.platform == URLPlatform.Any)
				{
					anyURL = urlInfo.url;
				}
				else if (urlInfo.platform == platform)
				{
					platformURL = urlInfo.url;
					break;
				}
			}
		}
		return (platformURL == null) ? anyURL : platformURL;
	}

	private void LoadManifest(string url)
	{
		// A null or whitespace-only URL skips the download, so the defaults stay on screen.
		if (url == null || url.Trim().Length == 0)
		{
			return;
		}
		_manifestRequest = new WWW(url);
		// The loading object is shown only when no default advert is already on screen.
		if (_images == null || _images.Length == 0)
		{
			if (loading != null)
			{
				loading.SetActive(true);
			}
		}
	}

	protected void Update()
	{
		if (_manifestRequest != null)
		{
			if (_manifestRequest.isDone)
			{
				if (_manifestRequest.error == null)
				{
					string manifestJson = _manifestRequest.text;
					AdvertsResourceInfo advertsResourceInfo = null;
					// Malformed JSON is swallowed and leaves advertsResourceInfo null, so the
					// defaults stay.
					try
					{
						advertsResourceInfo = JsonUtility.FromJson<AdvertsResourceInfo>(manifestJson);
					}
					catch
					{
					}
					if (advertsResourceInfo != null && advertsResourceInfo.cross_sell_assets != null && advertsResourceInfo.cross_sell_assets.Length > 0)
					{
						int count = advertsResourceInfo.cross_sell_assets.Length;
						_downloadedAdverts = new Advert[count];
						_imageRequests = new WWW[count];
						_imageRequestsSuccessfullyRespondedCount = 0;
						for (int i = 0; i < count; i++)
						{
							AdvertResourceInfo advertResourceInfo = advertsResourceInfo.cross_sell_assets[i];
							Advert advert = new Advert();
							// Downloaded adverts get a single Any link, so
							// getURLForCurrentPlatform returns it on every platform.
							advert.urls = new URLInfo[1]
							{
								new URLInfo(URLPlatform.Any, advertResourceInfo.url)
							};
							_downloadedAdverts[i] = advert;
							_imageRequests[i] = new WWW(advertResourceInfo.image);
						}
					}
				}
				_manifestRequest = null;
			}
		}
		else if (_imageRequests != null)
		{
			int finishedCount = 0;
			for (int j = 0; j < _imageRequests.Length; j++)
			{
				WWW request = _imageRequests[j];
				if (request != null && request.isDone)
				{
					// A failed or textureless request is still cleared below and counts as
					// finished; it just doesn't add to the success count.
					if (request.error == null)
					{
						Texture2D texture = request.texture;
						if (texture != null && _downloadedAdverts != null && _downloadedAdverts.Length > j)
						{
							_imageRequestsSuccessfullyRespondedCount++;
							_downloadedAdverts[j].texture = texture;
						}
					}
					_imageRequests[j] = null;
				}
				else if (request == null)
				{
					// Only slots that were cleared earlier are counted, so the final completion is
					// noticed on the frame after it happens.
					finishedCount++;
				}
			}
			if (finishedCount == _imageRequests.Length)
			{
				_imageRequests = null;
				// If every image failed, the downloaded set is dropped and the defaults remain.
				if (_imageRequestsSuccessfullyRespondedCount > 0)
				{
					Display(_downloadedAdverts);
				}
			}
		}
	}

	private void Layout()
	{
		float y = 0f;
		float width = _scrollRect.content.rect.width;
		foreach (Image image in _images)
		{
			if (image != null)
			{
				// Height keeps the texture's aspect ratio at the content width. With a width of
				// 400 and an 800x600 texture, the height is 300, and the next image starts at y =
				// -300.
				float height = image.sprite.texture.height * (width / image.sprite.texture.width);
				image.rectTransform.sizeDelta = new Vector2(width, height);
				image.rectTransform.anchoredPosition = new Vector2(0f, y);
				y -= height;
			}
		}
		// -y is the summed height of all images, so the content becomes exactly tall enough to
		// scroll through them.
		_scrollRect.content.sizeDelta = new Vector2(_scrollRect.content.sizeDelta.x, -y);
	}
}
