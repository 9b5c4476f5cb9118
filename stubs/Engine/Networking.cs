// Stand-in for the Unity engine: WWW, WWWForm, UnityWebRequest, textures and asset bundles.
// Requests are made for real over http(s) and file://, in the background; coroutines wait on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		/// <summary>
		/// These sampling settings are only stored and change nothing here, whereas Unity applies
		/// them whenever the texture is drawn.
		/// </summary>
		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel = 1;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public float mipMapBias;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Decodes image bytes; bytes that are no image give Unity's 8x8 question mark.</summary>
		internal static Texture2D Decode(byte[] bytes)
		{
			try
			{
				ImageInfo? info = ImageInfo.FromStream(new MemoryStream(bytes));
				// Only the image header's width and height are read and no pixels are kept, unlike
				// Unity, where the texture holds the decoded image.
				if (info != null) return new Texture2D(info.Value.Width, info.Value.Height);
			}
			catch (Exception) { }
			return new Texture2D(8, 8);
		}
	}

	/// <summary>A loaded bundle; its main asset is an object named after the file it came from.</summary>
	public class AssetBundle : Object
	{
		public Object mainAsset { get; internal set; }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects && mainAsset != null) mainAsset.destroyed = true;
		}
	}

	/// <summary>The result of one request, made on a background task.</summary>
	internal class Transfer
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		public byte[] bytes = new byte[0];
		public string error;
		public Dictionary<string, string> headers = new Dictionary<string, string>();

		public bool isDone { get { return done; } }

		public Transfer(string url, string method, byte[] body, IEnumerable<KeyValuePair<string, string>> requestHeaders)
		{
			var list = requestHeaders == null ? new List<KeyValuePair<string, string>>() : requestHeaders.ToList();
			Task.Run(() => Run(url, method, body, list));
		}

		async Task Run(string url, string method, byte[] body, List<KeyValuePair<string, string>> requestHeaders)
		{
			try
			{
				var uri = new Uri(url);
				if (uri.IsFile)
				{
					bytes = File.ReadAllBytes(uri.LocalPath);
					return;
				}
				var request = new HttpRequestMessage(new HttpMethod(method), uri);
				if (body != null) request.Content = new ByteArrayContent(body);
				foreach (var h in requestHeaders)
				{
					if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
				{
					var received = new Dictionary<string, string>();
					foreach (var h in response.Headers.Concat(response.Content.Headers))
						received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					received["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					headers = received;
					if ((int)response.StatusCode >= 400) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + url : e.Message;
			}
			finally { done = true; }
		}

		public void Cancel() { cancel.Cancel(); }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Transfer transfer;
		Texture2D texture;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			transfer = new Transfer(url, postData == null ? "GET" : "POST", postData, headers);
		}

		public string url { get; private set; }
		public bool isDone { get { return transfer.isDone; } }
		/// <summary>
		/// Progress jumps from 0 straight to 1 when the transfer ends, while Unity's WWW reports
		/// the fraction already downloaded.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		/// <summary>
		/// The priority is stored and has no effect here, unlike Unity, where it sets the priority
		/// of asset bundle decompression.
		/// </summary>
		public ThreadPriority threadPriority { get; set; }
		public override bool keepWaiting { get { return !isDone; } }
		public byte[] bytes { get { return transfer.bytes; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public string error { get { return transfer.error; } }
		public Dictionary<string, string> responseHeaders { get { return transfer.headers; } }

		public Texture2D textureNonReadable
		{
			get { return texture ?? (texture = Texture2D.Decode(bytes)); }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (bytes.Length == 0) return null;
				string file = Path.GetFileNameWithoutExtension(new Uri(url).LocalPath);
				// The bytes are never parsed as a bundle: its main asset is an empty object named
				// after the file, whereas Unity loads the bundle's contents.
				return new AssetBundle { name = file, mainAsset = EngineHost.BuildAsset(() => new GameObject(file)) };
			}
		}

		public void Dispose() { transfer.Cancel(); }
	}

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		readonly string url, method;
		readonly byte[] body;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		Transfer transfer;

		UnityWebRequest(string url, string method, byte[] body)
		{
			this.url = url;
			this.method = method;
			this.body = body;
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var request = new UnityWebRequest(uri, "POST", formData.data);
			request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
			return request;
		}

		public void SetRequestHeader(string name, string value) { headers[name] = value; }

		public AsyncOperation Send()
		{
			transfer = new Transfer(url, method, body, headers);
			return new AsyncOperation { done = () => transfer.isDone };
		}

		public string error { get { return transfer == null ? null : transfer.error; } }

		public void Dispose() { if (transfer != null) transfer.Cancel(); }
	}
}
