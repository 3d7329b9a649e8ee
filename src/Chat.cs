/*
 * Keeps the room's recent chat lines and draws them with an input field, only while ConnectionGUI
 * reports the client in a room. Lines that come from the others or from room events all pass
 * through AddLine. A line typed here is sent to the others as the ApplyGlobalChatText RPC and also
 * added locally, in yellow when this client is the facilitator.
 */
using System.Collections.Generic;
using UnityEngine;

// The room's chat: the log of lines and the field that sends a line to the others.
public class Chat : MonoBehaviour
{
	public int							MaxLines			= 8;
	private List<string>				lines				= new List<string>();
	private string						text				= string.Empty;
	private GameManager					gameManager;
	private ConnectionGUI				connectionGUI;

	void Awake()
	{
		gameManager = GetComponent<GameManager>();
		connectionGUI = GetComponent<ConnectionGUI>();
	}

	void AddLine(string line)
	{
		Debug.Log("Chat: " + line);
		lines.Add(line);
		// Keeps at most MaxLines lines. With 8, the ninth line drops the oldest one.
		if (lines.Count > MaxLines) lines.RemoveAt(0);
	}

	public void ChatMessage(string message) { AddLine(message); }
	public void UserEnter(string name) { AddLine(I18n.i18n.tr("{0} ha entrado en la sala", name)); }
	public void UserExit(string name) { AddLine(I18n.i18n.tr("{0} ha salido de la sala", name)); }
	public void ApplyGlobalChatText(string message) { AddLine(message); }
	public void ApplyGlobalChatTextFacilitator(string message) { AddLine("<color=yellow>" + message + "</color>"); }

	void OnGUI()
	{
		if (!connectionGUI.isInRoom()) return;
		connectionGUI.SetGUIScaling();
		GUI.Box(new Rect(240, 480, 420, 240), I18n.i18n.tr("Chat"));
		for (int i = 0; i < lines.Count; i++)
		{
			// Rows are 22 apart starting at 505, so eight lines end at 659, above the input at
			// 685.
			GUI.Label(new Rect(250, 505 + i * 22, 400, 22), lines[i]);
		}
		GUI.SetNextControlName("inputChat");
		text = GUI.TextField(new Rect(250, 685, 300, 27), text);
		// Blank or whitespace-only text is not sent, and the field keeps its contents.
		if (GUI.Button(new Rect(555, 685, 95, 27), I18n.i18n.tr("Enviar")) && text.Trim() != string.Empty)
		{
			string line = connectionGUI.myName + ": " + text.Trim();
			gameManager.SendRPC("ApplyGlobalChatText", line);
			// The local copy is added directly, with the same line that the RPC carries.
			if (connectionGUI.Facilitator) ApplyGlobalChatTextFacilitator(line);
			else ApplyGlobalChatText(line);
			text = string.Empty;
		}
	}
}
