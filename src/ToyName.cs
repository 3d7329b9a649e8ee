/*
 * Holds a toy's names and its label text. The label is drawn above the toy only while it is shown
 * and has text. ResetText clears the text and both visibility flags. SendLabel sends the toy's
 * name and text with the SetLabel RPC.
 */
using UnityEngine;

// A toy's names and its label, drawn at the toy while shown.
public class ToyName : MonoBehaviour
{
	public GameObject			netcode;
	public string				Name				= string.Empty;
	public string				ShortName			= string.Empty;
	public bool					AlwaysVisible		{ get; private set; }
	private string				text				= string.Empty;
	private bool				textVisible			= false;

	public string GetName() { return Name; }
	public string GetShortName() { return ShortName; }
	public string GetText() { return text; }

	public void SetText(string label)
	{
		text = label;
	}

	public void ResetText()
	{
		text = string.Empty;
		textVisible = false;
		AlwaysVisible = false;
	}

	void SetTextVisible(bool visible)
	{
		textVisible = visible;
	}

	void SetAlwaysVisible(bool visible)
	{
		AlwaysVisible = visible;
	}

	void SendLabel()
	{
		GameManager gameManager = netcode.GetComponent<GameManager>();
		// The third argument is true when the label is always visible or when GameManager's
		// SynchLabels is on.
		gameManager.SendRPC("SetLabel", name, text, AlwaysVisible || gameManager.SynchLabels);
	}

	// After a scene load: a label that has text is shown.
	void ConfirmLabel()
	{
		if (text != string.Empty) textVisible = true;
	}

	public bool isTextShown() { return textVisible && text != string.Empty; }

	void OnGUI()
	{
		if (!isTextShown()) return;
		Vector3 p = Camera.main.WorldToScreenPoint(transform.position);
		// A point behind the camera has z at or below zero and is not drawn.
		if (p.z <= 0) return;
		// Resets to the identity scale, so the label is placed in real screen pixels rather than
		// the 1024x768 layout that the panels use.
		GUI.matrix = Matrix4x4.Scale(Vector3.one);
		// Screen points count y up from the bottom, while GUI counts down from the top, hence
		// Screen.height - p.y. The label is 120 wide, centred, and 40 pixels above the point.
		GUI.Label(new Rect(p.x - 60, Screen.height - p.y - 40, 120, 25), text);
	}
}
