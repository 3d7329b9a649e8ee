// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, Event).
// Nothing is drawn: every call records what it shows for the frame, and a button, toggle or text field
// answers the host's pending input (a click matched by the control's text or its SetNextControlName name).
using System;
using System.Linq;

namespace UnityEngine
{
	public enum EventType { KeyDown, Repaint }

	public class Event
	{
		public EventType type = EventType.Repaint;
		public char character;
		public static Event current = new Event();
	}

	public class GUIStyleState
	{
		public Color textColor = Color.white;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public string name = string.Empty;
		public int fontSize;
		public bool wordWrap;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
		}

		public static implicit operator GUIStyle(string styleName) { return GUI.skin.GetStyle(styleName); }
	}

	public class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle(), label = new GUIStyle(), textField = new GUIStyle(), window = new GUIStyle();
		public GUIStyle[] customStyles = new GUIStyle[0];

		/// <summary>
		/// Searches customStyles only, so built-in names such as "button" or "box" are not found
		/// here. Unity's skin looks those up too.
		/// </summary>
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = customStyles.FirstOrDefault(c => c.name == styleName);
			if (s == null) Debug.LogError("Unable to find style '" + styleName + "' in skin");
			return s ?? new GUIStyle();
		}
	}

	public class GUILayoutOption { }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		internal static readonly GUISkin defaultSkin = new GUISkin();
		public static GUISkin skin = defaultSkin;
		public static Matrix4x4 matrix;
		internal static string nextName = string.Empty, focused = string.Empty;

		internal static string Control(string kind, string text, string value)
		{
			string controlName = nextName;
			nextName = string.Empty;
			Host.shown.Add(new Host.GuiItem { kind = kind, name = controlName, text = text, value = value });
			return controlName;
		}

		internal static bool Clicked(string controlName, string text, GUIStyle style)
		{
			string c = Host.click;
			if (c == null || !(c == text.Trim() || c == controlName && c != string.Empty || text == string.Empty && style != null && c == style.name)) return false;
			Host.click = null;
			return true;
		}

		public static void Box(Rect position, string text, GUIStyle style = null) { Control("Box", text, null); }
		public static void Label(Rect position, string text, GUIStyle style = null) { Control("Label", text, null); }

		public static bool Button(Rect position, string text, GUIStyle style = null) { return Clicked(Control("Button", text, null), text, style); }

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style = null)
		{
			return Clicked(Control("Toggle", text, value ? "on" : "off"), text, style) ? !value : value;
		}

		/// <summary>
		/// Only a field named with SetNextControlName can take focus and typing here, and typed
		/// text replaces the whole value. In Unity any text field takes focus when clicked, and
		/// keys edit at the cursor.
		/// </summary>
		public static string TextField(Rect position, string text, GUIStyle style = null)
		{
			string controlName = nextName;
			if (controlName != string.Empty && Clicked(controlName, string.Empty, null)) focused = controlName;
			if (controlName != string.Empty && focused == controlName && Host.typed != null)
			{
				text = Host.typed;
				Host.typed = null;
			}
			Control("TextField", string.Empty, text);
			return text;
		}

		public static string PasswordField(Rect position, string password, char maskChar)
		{
			string text = TextField(position, password);
			Host.shown[Host.shown.Count - 1].value = new string(maskChar, text.Length);
			return text;
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style = null)
		{
			Control("Window", text, null);
			func(id);
			return clientRect;
		}

		public static void DragWindow() { }
		public static void SetNextControlName(string name) { nextName = name; }
		public static void FocusControl(string name) { focused = name; }
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect, string text = "", GUIStyle style = null) { if (text != string.Empty) GUI.Control("Area", text, null); }
		public static void EndArea() { }
		public static void Label(string text, GUIStyle style = null) { GUI.Label(new Rect(), text, style); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(new Rect(), text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Button(new Rect(), text, style); }
		public static bool Toggle(bool value, string text, GUIStyle style) { return GUI.Toggle(new Rect(), value, text, style); }
		public static void Space(float pixels) { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition) { return scrollPosition; }
		public static void EndScrollView() { }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
	}
}
