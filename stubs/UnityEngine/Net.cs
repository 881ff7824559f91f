// Stand-in for UnityEngine (Unity's engine API): JsonUtility and the legacy WWW download.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
	public static class JsonUtility {
		static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, _options); }
	}

	/// <summary>Fetches an http(s) or file:// URL in the background; polled through isDone.</summary>
	public class WWW {
		static readonly HttpClient _client = new HttpClient();
		readonly Task<byte[]> _task;

		public WWW(string url) {
			_task = Task.Run(async () => url.StartsWith("file://") ? File.ReadAllBytes(new Uri(url).LocalPath)
				: await _client.GetByteArrayAsync(url));
		}

		// Frames here take no time: a poll gives the download a frame's time (1/60 s) first.
		public bool isDone { get { return ((IAsyncResult)_task).AsyncWaitHandle.WaitOne(16); } }
		public string error { get { return _task.IsFaulted ? _task.Exception.InnerException.Message : _task.IsCanceled ? "canceled" : null; } }
		public byte[] bytes { get { return _task.IsCompletedSuccessfully ? _task.Result : null; } }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

		// A PNG gives a texture of the size in its IHDR header; other data gives none.
		public Texture2D texture {
			get {
				var b = bytes;
				if (b == null || b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G' || Encoding.ASCII.GetString(b, 12, 4) != "IHDR") return null;
				return new Texture2D(BigEndian(b, 16), BigEndian(b, 20));
			}
		}

		static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
	}
}
