// Stand-in for the Unity engine (UnityEngine): Input (keys, mouse, touches, axes fed by the host), Touch, KeyCode. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A finger on the screen.</summary>
	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	/// <summary>Input state. The host sets it between frames (Set* calls); mouse Down/Up edges are taken at frame start.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly bool[] buttons = new bool[3];
		static readonly bool[] lastButtons = new bool[3];
		static readonly bool[] buttonsDown = new bool[3];
		static readonly bool[] buttonsUp = new bool[3];
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition { get; private set; }
		public static int touchCount { get { return touchList.Length; } }

		public static Touch GetTouch(int index) { return touchList[index]; }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
		public static bool GetMouseButtonUp(int button) { return buttonsUp[button]; }

		/// <summary>Host side: holds or releases a key.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				keys.Add(key);
			}
			else
			{
				keys.Remove(key);
			}
		}

		/// <summary>Host side: holds or releases a mouse button (0 left, 1 right, 2 middle).</summary>
		public static void SetMouseButton(int button, bool down) { buttons[button] = down; }
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }
		public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		internal static void BeginFrame()
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				buttonsDown[i] = buttons[i] && !lastButtons[i];
				buttonsUp[i] = !buttons[i] && lastButtons[i];
				lastButtons[i] = buttons[i];
			}
		}

		internal static void Reset()
		{
			keys.Clear();
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i] = lastButtons[i] = buttonsDown[i] = buttonsUp[i] = false;
			}
			axes.Clear();
			touchList = new Touch[0];
			mousePosition = Vector3.zero;
		}
	}

	/// <summary>Keyboard keys.</summary>
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
	}
}
