// Stand-in for the Unity player (not Unity's code): the frame loop that the host starts, input
// fed by the host or a test, the console log, Application, Screen, Time and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>The folder "&lt;program name&gt;_Data" beside the running program.</summary>
		public static string dataPath = Path.Combine(AppContext.BaseDirectory,
			Assembly.GetEntryAssembly()?.GetName().Name + "_Data");
		public static int targetFrameRate = -1;
		static volatile bool quitting;

		/// <summary>The loop ends after the current frame.</summary>
		public static void Quit()
		{
			quitting = true;
		}

		/// <summary>There is no browser here: the URL is printed as handed on.</summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("system browser: " + url);
		}

		/// <summary>
		/// The player's loop: everyFrame, then a frame, paced by targetFrameRate, until Quit; then
		/// OnApplicationQuit.
		/// </summary>
		public static void Run(Action everyFrame)
		{
			while (!quitting)
			{
				DateTime begin = DateTime.UtcNow;
				everyFrame();
				Frame();
				TimeSpan left = TimeSpan.FromSeconds(Time.deltaTime) - (DateTime.UtcNow - begin);
				if (left > TimeSpan.Zero)
					Thread.Sleep(left);
			}
			foreach (GameObject go in Scene())
				go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
		}

		static GameObject[] Scene()
		{
			lock (GameObject.all)
				return GameObject.all.ToArray();
		}

		/// <summary>
		/// One frame: OnEnable then Start for behaviours that have not run yet, then Update and
		/// LateUpdate on enabled behaviours of active objects.
		/// </summary>
		public static void Frame()
		{
			List<Behaviour> running = new List<Behaviour>();
			foreach (GameObject go in Scene())
				if (go.activeInHierarchy)
					running.AddRange(go.GetComponents<Behaviour>().Where(b => b.enabled));
			List<Behaviour> fresh = running.Where(b => !b.started).ToList();
			foreach (Behaviour b in fresh)
			{
				b.started = true;
				b.Call("OnEnable", null);
			}
			foreach (Behaviour b in fresh)
				b.Call("Start", null);
			foreach (Behaviour b in running)
				if (b.enabled)
					b.Call("Update", null);
			foreach (Behaviour b in running)
				if (b.enabled)
					b.Call("LateUpdate", null);
			Input.EndFrame();
		}
	}

	public static class Time
	{
		/// <summary>The length of a frame at the target frame rate (60 when none is set).</summary>
		public static float deltaTime
		{
			get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); }
		}
	}

	public static class Screen
	{
		public static int width = 800;
		public static int height = 600;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	}

	/// <summary>Answers from what the host or a test fed for the current frame.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

		public static float GetAxis(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static void FeedKeyDown(KeyCode key) { down.Add(key); }
		public static void FeedKeyUp(KeyCode key) { up.Add(key); }
		public static void FeedAxis(string axisName, float value) { axes[axisName] = value; }

		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
			axes.Clear();
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	/// <summary>Keys live in PlayerPrefs.txt beside the data folder, written by Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> keys;

		static string FilePath
		{
			get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Application.dataPath)), "PlayerPrefs.txt"); }
		}

		static Dictionary<string, string> Keys
		{
			get
			{
				if (keys == null)
				{
					keys = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
							if (line.Contains('='))
								keys[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
				}
				return keys;
			}
		}

		public static bool HasKey(string key) { return Keys.ContainsKey(key); }
		public static string GetString(string key) { return HasKey(key) ? Keys[key] : string.Empty; }
		public static void SetString(string key, string value) { Keys[key] = value; }

		public static void Save()
		{
			File.WriteAllLines(FilePath, Keys.Select(k => k.Key + "=" + k.Value));
		}
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
	}

	public class ExecuteInEditMode : Attribute
	{
	}
}
