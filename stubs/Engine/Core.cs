// Stand-in for the Unity engine: math types, time, logging, the application, PlayerPrefs,
// JsonUtility and Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2(0, 0); } }

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
		}

		public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	[Serializable]
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
	}

	public static class Mathf
	{
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		/// <summary>
		/// This never returns max, because NextDouble stays below 1. Unity's float Range can return
		/// either bound.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
	}

	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			timeScale = 1f;
			deltaTime = unscaledDeltaTime = time = 0;
			frameCount = 0;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		static void Write(LogType type, string text)
		{
			Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.Raise(text, type);
		}

		public static void Log(object message) { Write(LogType.Log, message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Write(LogType.Warning, "" + message); }
		public static void LogError(object message) { Write(LogType.Error, "" + message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		internal static void Raise(string text, LogType type)
		{
			// The stack trace passed on is always empty. For an exception, the text from
			// LogException already contains it, while Unity passes the trace separately.
			if (logMessageReceived != null) logMessageReceived(text, "", type);
		}

		public static bool isPlaying { get { return true; } }

		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

		static string Folder(string name)
		{
			return Directory.CreateDirectory(Path.Combine(EngineHost.DataFolder, name)).FullName;
		}

		/// <summary>The language of the machine's UI culture.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				while (!c.IsNeutralCulture && c.Parent != c && c.Parent != CultureInfo.InvariantCulture) c = c.Parent;
				if (c.TwoLetterISOLanguageName == "sr" || c.TwoLetterISOLanguageName == "hr") return SystemLanguage.SerboCroatian;
				if (c.TwoLetterISOLanguageName == "nb" || c.TwoLetterISOLanguageName == "no") return SystemLanguage.Norwegian;
				SystemLanguage language;
				string word = c.EnglishName.Split(' ', '(')[0];
				return Enum.TryParse(word, out language) ? language : SystemLanguage.Unknown;
			}
		}

		/// <summary>There is no browser here: the URL is printed.</summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}

	/// <summary>String preferences kept in a file in persistentDataPath, so they last between runs.</summary>
	public static class PlayerPrefs
	{
		static string loadedFrom;
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (file != loadedFrom)
				{
					values = File.Exists(file)
						? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
						: new Dictionary<string, string>();
					loadedFrom = file;
				}
				return values;
			}
		}

		/// <summary>
		/// Every SetString and every successful DeleteKey writes the file at once, whereas Unity
		/// holds changes until PlayerPrefs.Save is called or the app quits.
		/// </summary>
		static void Save() { File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values)); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
			Save();
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key)) Save();
		}
	}

	public static class JsonUtility
	{
		/// <summary>
		/// This uses Newtonsoft.Json, so public properties, dictionaries and top-level arrays are
		/// written and read too, and private [SerializeField] fields are not. Unity's JsonUtility
		/// does none of that.
		/// </summary>
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture };

		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }

		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; internal set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		/// <summary>A registered prefab, or a file of the Resources folder whose name without its
		/// last extension matches (Unity's text assets), else null.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object prefab = EngineHost.LoadPrefab(path);
			if (prefab != null && systemTypeInstance.IsInstanceOfType(prefab)) return prefab;
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string folder = Path.Combine(EngineHost.ResourcesFolder, Path.GetDirectoryName(path));
			if (!Directory.Exists(folder)) return null;
			// Any file of that folder becomes a TextAsset holding its raw bytes, a .png included,
			// where Unity would import such a file as a texture.
			string file = Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
			if (file == null) return null;
			return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
		}

		/// <summary>
		/// Nothing is unloaded in this stub; the returned operation is already done.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
