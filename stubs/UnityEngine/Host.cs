// Not a Unity class: the host side of the Unity stand-in. It plays the engine's part: holds the scene,
// runs the frame life cycle (Awake, Start, FixedUpdate, Update, Invoke and coroutines, LateUpdate, OnGUI,
// end of frame), takes one input event a frame and records what the GUI showed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		public class GuiItem { public string kind, name, text, value; }
		internal class Pending { public MonoBehaviour target; public string method; public float due; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Pending> invokes = new List<Pending>();
		static List<(MonoBehaviour, IEnumerator)> routines = new List<(MonoBehaviour, IEnumerator)>(), endOfFrame = new List<(MonoBehaviour, IEnumerator)>();
		static readonly Queue<(string kind, string arg)> input = new Queue<(string, string)>();
		internal static List<GuiItem> shown = new List<GuiItem>();
		internal static string click, typed;

		// What the GUI showed in the last whole frame.
		public static List<GuiItem> Screen { get; private set; } = new List<GuiItem>();

		// Starts from an empty world, with its own data folder.
		public static void Clear(string persistentDataPath)
		{
			objects.Clear();
			invokes.Clear();
			routines.Clear();
			endOfFrame.Clear();
			input.Clear();
			Input.axes.Clear();
			Screen = new List<GuiItem>();
			GUI.focused = string.Empty;
			Time.time = 0;
			Application.persistentDataPath = persistentDataPath;
		}

		public static void Click(string textOrName) { input.Enqueue(("click", textOrName)); }
		public static void Type(string text) { input.Enqueue(("type", text)); }
		public static void Enter() { input.Enqueue(("enter", null)); }
		public static void ClickObject(string objectName) { input.Enqueue(("object", objectName)); }
		public static void SetAxis(string axisName, float value) { Input.axes[axisName] = value; }
		public static int PendingInput { get { return input.Count; } }

		static List<MonoBehaviour> Live(bool all = false)
		{
			return objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
				.Where(b => all || b.enabled && b.awoken).ToList();
		}

		static void Each(string method, bool all = false)
		{
			foreach (MonoBehaviour b in Live(all))
				if (!b.destroyed && b.gameObject.activeInHierarchy && (all || b.enabled)) Call(b, method);
		}

		internal static void Call(MonoBehaviour b, string method)
		{
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (m != null) Call(b, m, null);
		}

		internal static void Call(MonoBehaviour b, MethodInfo m, object[] args)
		{
			try { m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogError(b.GetType().Name + "." + m.Name + ": " + e.InnerException); }
		}

		internal static void Step(MonoBehaviour b, IEnumerator routine)
		{
			try { if (!routine.MoveNext()) return; }
			catch (Exception e) { Debug.LogError(e); return; }
			(routine.Current is WaitForEndOfFrame ? endOfFrame : routines).Add((b, routine));
		}

		static void StepAll(ref List<(MonoBehaviour, IEnumerator)> list)
		{
			var now = list;
			list = new List<(MonoBehaviour, IEnumerator)>();
			foreach (var (b, r) in now) if (!b.destroyed) Step(b, r);
		}

		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			var ev = input.Count > 0 ? input.Dequeue() : (null, null);
			// Awake runs at the start of the next frame here. Unity calls it as soon as the
			// component is added or its object becomes active.
			foreach (MonoBehaviour b in Live(true).Where(b => !b.awoken)) { b.awoken = true; Call(b, "Awake"); }
			foreach (MonoBehaviour b in Live().Where(b => !b.started)) { b.started = true; Call(b, "Start"); }

			GameObject target = ev.kind == "click" || ev.kind == "object" ? GameObject.Find(ev.arg) : null;
			if (ev.kind == "click" && target?.GetComponent<UI.Button>() is UI.Button button) button.onClick.Invoke();
			else if (ev.kind == "object" && target != null) target.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
			else if (ev.kind == "click") click = ev.arg;
			typed = ev.kind == "type" ? ev.arg : null;

			// FixedUpdate runs once a frame with the frame's delta here. Unity runs it on a fixed
			// timestep, zero or more times a frame.
			Each("FixedUpdate");
			Each("Update");
			foreach (Pending p in invokes.Where(p => p.due <= Time.time).OrderBy(p => p.due).ToList())
			{
				if (!invokes.Remove(p) || p.target.destroyed) continue;
				Call(p.target, p.method);
			}
			StepAll(ref routines);
			Each("LateUpdate");

			shown = new List<GuiItem>();
			Event.current = new Event { type = ev.kind == "enter" ? EventType.KeyDown : EventType.Repaint, character = ev.kind == "enter" ? '\n' : '\0' };
			// OnGUI is called once a frame with one event here. Unity calls it once for each GUI
			// event, such as layout, repaint and input.
			foreach (MonoBehaviour b in Live()) { GUI.skin = GUI.defaultSkin; Call(b, "OnGUI"); }
			Event.current = new Event();
			if (click != null) Debug.Log("Host: nothing on screen answers the click on '" + click + "'");
			click = typed = null;
			Screen = shown;
			StepAll(ref endOfFrame);
		}

		// Unity's OnApplicationQuit, sent to every behaviour.
		public static void Quit() { Each("OnApplicationQuit", true); }
	}
}
