// Stand-in for Unity's UI components (UnityEngine.UI.Text, Button) and UnityEngine.Events.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = string.Empty;
	}

	public class Button : MonoBehaviour
	{
		/// <summary>
		/// Nothing in this stub invokes onClick, whereas Unity's Button does when it is clicked.
		/// </summary>
		public Events.UnityEvent onClick = new Events.UnityEvent();
	}
}
