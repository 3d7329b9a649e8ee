// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, MonoBehaviour).
// Plain replacement so that the project's scripts run outside Unity: no rendering, no physics.
// SendMessage and BroadcastMessage reach the behaviours by reflection, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		/// <summary>
		/// Unity also overloads == so that a destroyed object equals null. Here only this bool
		/// conversion sees destruction, and == compares references.
		/// </summary>
		public static implicit operator bool(Object o) { return o != null && !o.destroyed; }

		/// <summary>
		/// Acts at once and calls no OnDestroy, and the children stay in the scene with their
		/// components unmarked. Unity destroys after the current frame's update loop, together with
		/// the object's children and components.
		/// </summary>
		public static void Destroy(Object o)
		{
			o.destroyed = true;
			if (o is GameObject go)
			{
				go.transform.parent = null;
				Host.objects.Remove(go);
			}
			else if (o is Component c) c.gameObject.components.Remove(c);
		}

		public override string ToString() { return name; }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool activeSelf = true;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Host.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Sets the flag only, with no OnEnable or OnDisable sent as Unity would.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
		/// <summary>
		/// Includes inactive children here. Unity's GetComponentsInChildren skips them unless
		/// includeInactive is true.
		/// </summary>
		public T[] GetComponentsInChildren<T>() { return Tree().SelectMany(g => g.components.OfType<T>()).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		internal IEnumerable<GameObject> Tree()
		{
			yield return this;
			foreach (Transform child in transform)
				foreach (GameObject g in child.gameObject.Tree()) yield return g;
		}

		public static GameObject Find(string name) { return Host.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			foreach (GameObject g in Tree().ToList()) found |= g.Deliver(methodName, value);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// Calls the method on every MonoBehaviour of an active object; a method with no parameter is called whatever the value.
		internal bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy || destroyed) return false;
			bool found = false;
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList())
			{
				MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(x => x.Name == methodName && x.GetParameters().Length <= 1)
					.OrderByDescending(x => x.GetParameters().Length == 1 && (value == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
					.FirstOrDefault();
				if (m == null) continue;
				found = true;
				Host.Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return found;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public static void print(object message) { Debug.Log(message); }

		public void Invoke(string methodName, float time) { Host.invokes.Add(new Host.Pending { target = this, method = methodName, due = Time.time + time }); }
		public void CancelInvoke() { Host.invokes.RemoveAll(p => p.target == this); }

		// Runs the routine at once up to its first yield, then once a frame (or at the frame's end for WaitForEndOfFrame).
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Host.Step(this, routine);
			return new Coroutine();
		}
	}

	public class Coroutine { }
	public class YieldInstruction { }
	public class WaitForEndOfFrame : YieldInstruction { }
}
