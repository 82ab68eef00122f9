// Stand-ins for Unity's runtime services: Application (scene loading, quit), Time, Input (state
// the host sets), Screen, QualitySettings, PlayerPrefs (one plain file), Debug (to the console)
// and Gizmos (editor drawing, never called in play).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static bool runInBackground;
		/// <summary>
		/// Always false in this stub, unlike Unity, which gives true when the game runs inside the
		/// editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always false in this stub, unlike Unity, which gives true when the game runs in the web
		/// player.
		/// </summary>
		public static bool isWebPlayer { get { return false; } }
		public static bool isLoadingLevel { get { return Engine.pendingLoad != null; } }

		public static void LoadLevel(string name) { Engine.RequestLoad(Engine.SceneIndex(name), false); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(Engine.SceneIndex(name), true); }

		public static void Quit()
		{
			Engine.Print("[application] quit");
			Engine.quitRequested = true;
		}
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.frameStep; } }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>Input as the host set it for this frame: a press or release lasts one frame.</summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
		/// <summary>
		/// An axis name that was not set this frame gives 0 in this stub, unlike Unity, which
		/// throws for a name not set up in its input settings.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }

		/// <summary>The host presses or releases a key or mouse button (Mouse0..Mouse2).</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key)) down.Add(key);
			else if (!pressed && held.Remove(key)) up.Add(key);
		}

		/// <summary>The host sets an axis ("Mouse X", "Mouse Y", "Mouse ScrollWheel") for the next frame.</summary>
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
			axes.Clear();
		}

		internal static void Reset()
		{
			held.Clear();
			EndFrame();
			mousePosition = Vector3.zero;
		}
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static bool fullScreen { get; set; }

		public static Resolution[] resolutions
		{
			get
			{
				// A fixed list of six modes at 60 Hz in this stub, unlike Unity, which reports the
				// modes the monitor supports.
				int[,] modes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1600, 900 }, { 1920, 1080 } };
				Resolution[] r = new Resolution[modes.GetLength(0)];
				for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRate = 60 };
				return r;
			}
		}

		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
			Engine.Print("[screen] " + w + "x" + h + (full ? " fullscreen" : " windowed"));
		}

		internal static void Reset() { width = 1024; height = 768; fullScreen = false; }
	}

	public static class QualitySettings
	{
		static int level = 3;
		static int aa;
		public static string[] names { get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, names.Length - 1); Engine.Print("[quality] " + names[level]); }
		public static int antiAliasing { get { return aa; } set { aa = value; Engine.Print("[antialiasing] " + value + "x"); } }
		internal static void Reset() { level = 3; aa = 0; }
	}

	/// <summary>Kept in one plain file of "key=type:value" lines; FilePath is the setting.</summary>
	public static class PlayerPrefs
	{
		public static string FilePath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";
		static Dictionary<string, string> values;
		static string loadedFrom;

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					values = new Dictionary<string, string>();
					loadedFrom = FilePath;
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int i = line.IndexOf('=');
							if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = line.Substring(i + 1);
						}
				}
				return values;
			}
		}

		/// <summary>
		/// Every set writes the whole file at once in this stub, unlike Unity, which keeps prefs in
		/// the platform's own store and writes them on Save or on quit.
		/// </summary>
		static void Set(string key, string typed)
		{
			Values[key] = typed;
			Save();
		}

		static string Get(string key, char type)
		{
			string v;
			return Values.TryGetValue(key, out v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null;
		}

		public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s:" + Uri.EscapeDataString(value ?? string.Empty)); }

		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue) { string v = Get(key, 's'); return v == null ? defaultValue : Uri.UnescapeDataString(v); }

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (var kv in Values) lines.Add(Uri.EscapeDataString(kv.Key) + "=" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Print("[log] " + message); }
		public static void LogWarning(object message) { Engine.Print("[warning] " + message); }

		public static void LogError(object message)
		{
			Engine.errors.Add(message == null ? "null" : message.ToString());
			Engine.Print("[error] " + message);
		}
	}

	/// <summary>Editor-only drawing; the engine never calls OnDrawGizmos in play, so nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
