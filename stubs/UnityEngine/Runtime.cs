// Stand-in for the Unity engine (UnityEngine): time, logging, keyboard input, resources, scenes,
// application, player prefs and the inspector attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Time steps by a fixed 1/60 s frame scaled by timeScale, unlike Unity's measured frame time,
	/// and the host drives Advance and Reset. Input keeps held keys across frames but clears the
	/// down and up sets in NextFrame, so a press reads as down for one frame. Quit and LoadScene
	/// only set Engine fields.
	/// </summary>
	public static class Time
	{
		public const float FrameSeconds = 1f / 60f;
		public static float timeScale = 1f;
		public static float unscaledDeltaTime => FrameSeconds;
		public static float deltaTime => FrameSeconds * timeScale;
		public static float fixedDeltaTime => FrameSeconds * timeScale;
		// Summed in double, as Unity keeps its clock: float sums drift a frame behind within a minute.
		static double time_, unscaledTime_;
		public static float time => (float)time_;
		public static float unscaledTime => (float)unscaledTime_;
		public static float realtimeSinceStartup => unscaledTime;
		public static int frameCount { get; private set; }
		internal static void Advance() { frameCount++; time_ += deltaTime; unscaledTime_ += unscaledDeltaTime; }
		internal static void Reset() { timeScale = 1f; time_ = unscaledTime_ = 0; frameCount = 0; }
	}

	public static class Debug
	{
		/// <summary>Every line logged goes here; the host prints them as they come.</summary>
		public static Action<string> Logged = Console.WriteLine;
		public static void Log(object message) => Logged?.Invoke(message?.ToString());
		public static void LogError(object message) => Logged?.Invoke("Error: " + message);
		public static void LogException(Exception e) => Logged?.Invoke("Exception: " + e);
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, LeftArrow, RightArrow, UpArrow, DownArrow,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Delete, Home, End, PageUp, PageDown
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode k) => held.Contains(k);
		public static bool GetKeyDown(KeyCode k) => down.Contains(k);
		public static bool GetKeyUp(KeyCode k) => up.Contains(k);
		/// <summary>Host side: presses or releases a key for the coming frame.</summary>
		public static void SetKey(KeyCode k, bool pressed)
		{
			if (pressed && held.Add(k)) down.Add(k);
			if (!pressed && held.Remove(k)) up.Add(k);
		}
		internal static void NextFrame() { down.Clear(); up.Clear(); Rewired.ReInput.NextFrame(); }
		internal static void Reset() { held.Clear(); NextFrame(); Rewired.ReInput.Reset(); }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		/// <summary>Host side: registers what Resources.Load gives for a path.</summary>
		public static void Register(string path, Object asset) => prefabs[path] = asset;
		public static Object Load(string path) => prefabs.TryGetValue(path, out var o) ? o : null;
	}

	public static class Application
	{
		public static string persistentDataPath = ".", dataPath = ".";
		public static void Quit() => Engine.QuitRequested = true;
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? (int)v : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		/// <summary>
		/// Empty here, so values stay in memory only, while Unity writes them to disk.
		/// </summary>
		public static void Save() { }
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Loads at the end of the frame, as Unity does.</summary>
		public static void LoadScene(string name) => Engine.pendingScene = name;
	}
}
