/*
 * Runs one client's side of a shared toy scene over a SmartFoxServer connection, covering both the
 * facilitator and the users who join the facilitator's room. Server-extension requests ("open",
 * "use", "enter", "close") fetch account data and report sessions. Room object messages carry toy
 * positions, camera positions or named RPCs with keyed parameters, and OnObjectMessage dispatches
 * them by key. Queued network events reach the handlers only when FixedUpdate calls ProcessEvents,
 * so every handler runs on Unity's main thread. The shared state is toyAllowed (what this client
 * may move), the session and bonus counters, and selectAction, which tells ToySelected what a
 * picked toy means.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Exceptions;
using Sfs2X.Entities;
using Sfs2X.Util;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Core.Sockets;
using Sfs2X.Logging;

/// <summary>
/// Expects ConnectionGUI and UsersGUI on the same GameObject, plus Zones for the zone methods. Most
/// work on other objects goes through SendMessage or BroadcastMessage by method name, and calls
/// without DontRequireReceiver log an error when nothing handles that name.
/// </summary>
public class GameManager : MonoBehaviour {
	public bool inControl { get; set; }
	public GameObject Toys; // Root for idle toys inventory
	public GameObject activeToys; // Root for active toys in the session
	public GameObject timer; // Timer game Object
	/// <summary>
	/// Hidden while a screenshot is being taken; Awake shows it only to the facilitator.
	/// </summary>
	public GameObject PhotoButton;

	public LogLevel logLevel = LogLevel.DEBUG;
	private SmartFox smartFox;
	private ConnectionGUI connectionGUI;
	private UsersGUI usersGUI;
	/// <summary>
	/// The user a pending toy selection is for; set by the selection starters and cleared at the
	/// end of ToySelected.
	/// </summary>
	private string selectUser = string.Empty;
	/// <summary>
	/// Empty means observer, "all" means control of every toy, and any other value is the name of
	/// one toy under Toys or activeToys.
	/// </summary>
	private string toyAllowed = string.Empty;
	/// <summary>
	/// Name of the toy the label dialog is editing; OnGUI uses it when the label is accepted.
	/// </summary>
	private string sToyToLabel = string.Empty;
	private string sToyToLabelName = string.Empty;
	/// <summary>
	/// While true, OnGUI draws the label dialog; the Enter key or the accept button clears it.
	/// </summary>
	private bool bEnteringLabel = false;
	private string sToyLabel = string.Empty;
	bool bAlwaysVisible = false;
	/// <summary>
	/// Set when the label dialog opens so OnGUI focuses the text field once, not on every GUI
	/// event.
	/// </summary>
	bool bneedRefocus = false;
	public bool SynchLabels = false;
	public bool SynchCamera = false;
	public bool SynchZones = false;
	public bool ShowZones = false;
	/// <summary>
	/// Balances parsed from the "open" reply; the "use" reply lowers them.
	/// </summary>
	int nBonus = 0;
	int nMiniBonus = 0;
	/// <summary>
	/// Stored by RequestUseBonus so the later "use" reply knows which package was asked for.
	/// </summary>
	int nBonusRequested = 0;
	/// <summary>
	/// Countdown length handed to the timer by the first user admitted; it is then reset to 0.
	/// </summary>
	int nMinutesAllowed = 0;
	int nUsersAllowed = 0;
	/// <summary>
	/// Filled from the "open" reply and sent back with "close"; isSesionData reports whether it is
	/// set.
	/// </summary>
	string SessionControlNum = string.Empty;
	/// <summary>
	/// Comes from the "use" reply on the facilitator and from the SetSessionID RPC on users.
	/// </summary>
	string SessionID = string.Empty;
	/// <summary>
	/// Random value from 1000 to 9998 (the int upper bound is exclusive), added to screenshot file
	/// names so separate runs do not overwrite each other's files.
	/// </summary>
	int session = 0;
	int screenshotCount = 0;

	/// <summary>
	/// Tells ToySelected what to do with the next toy the player picks.
	/// </summary>
	enum SelectAction
	{
		AssignToy,
		ChooseToy,
		LabelToy,
		FPVToy,
		none
	}
	SelectAction selectAction = SelectAction.none;

	void Awake() 
	{
		Application.targetFrameRate = 60;
		connectionGUI = gameObject.GetComponent<ConnectionGUI>();
		usersGUI = gameObject.GetComponent<UsersGUI>();
		// Keeps FixedUpdate, and with it event processing and the keep-alive Invoke, running while
		// the window is unfocused.
		Application.runInBackground = true;
		// Needs PhotoButton assigned and ConnectionGUI present; the facilitator flag is read only
		// once, here.
		PhotoButton.SetActive(connectionGUI.Facilitator);
		session = UnityEngine.Random.Range(1000, 9999);
		Screen.fullScreen = false;
	}

	// Use this for initialization
	void Start () 
	{
		// Makes every idle inventory toy opaque at start; toys that lack SetTransparent are
		// skipped.
		Toys.BroadcastMessage ("SetTransparent", false, SendMessageOptions.DontRequireReceiver);
	}

	public bool isFacilitator() { return connectionGUI.Facilitator; }

	/// <summary>
	/// Must run after SmartFoxConnection is initialized. Otherwise smartFox stays null and every
	/// send and isConnected check fails quietly. The registered handlers fire only during
	/// ProcessEvents in FixedUpdate.
	/// </summary>
	public void SetupConnection() 
	{
		if (!SmartFoxConnection.IsInitialized)
		{
			Debug.Log("GameManager::SetupConnection: NOT initialized.");
			return;
		}

		smartFox = SmartFoxConnection.Connection;

		// Registers game events
		smartFox.AddEventListener(SFSEvent.OBJECT_MESSAGE, OnObjectMessage);
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
		smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		// Starts the keep-alive chain that SendNOP continues.
		Invoke("SendNOP", 60f);
		Debug.Log("GameManager::SetupConnection:  Initialized!!.");
	}

	/// <summary>
	/// Sends a "NOP" RPC and schedules itself again 60 s later. Once isConnected is false the chain
	/// stops, and only another SetupConnection starts it again.
	/// </summary>
	void SendNOP()
	{
		if(isConnected())
		{
			SendRPC("NOP", string.Empty);
			Debug.Log("SendNOP:   keeping connection alive!");
			Invoke("SendNOP", 60);
		}
	}

	/// <summary>
	/// The count is stored before the send because the "use" reply carries only a session id. When
	/// disconnected it only logs and returns, and nBonusRequested stays unchanged.
	/// </summary>
	public void RequestUseBonus(int bonos) 
	{
		Debug.Log("RequestUseBonus:  requesting bonus session from server,  bonuses=" + bonos);
		if (smartFox == null || !smartFox.IsConnected)
		{
			return;
		}
		nBonusRequested = bonos;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("terapeuta", connectionGUI.Terapeuta);
		obj.PutInt("bonus", bonos);
		smartFox.Send(new ExtensionRequest("use", obj));
	}

	/// <summary>
	/// The reply comes back as cmd "open" in OnExtensionResponse, which parses balances and the
	/// password check.
	/// </summary>
	public void RequestOpenProgram() 
	{
		Debug.Log("RequestOpenProgram:  telling server we're open for business: "+connectionGUI.Terapeuta);
		if (smartFox == null || !smartFox.IsConnected)
		{
			return;
		}
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("terapeuta", connectionGUI.Terapeuta);
		obj.PutUtfString("clave", connectionGUI.getClave());
		smartFox.Send(new ExtensionRequest("open", obj));
	}

	/// <summary>
	/// Reports the end of the session using the control number from "open"; Disconnect and
	/// OnApplicationQuit call it for the facilitator only.
	/// </summary>
	public void ServerCloseProgram() 
	{
		Debug.Log("ServerCloseProgram:  closing down shop");
		if (smartFox == null || !smartFox.IsConnected)
		{
			return;
		}
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("terapeuta", connectionGUI.Terapeuta);
		obj.PutUtfString("controlnum", SessionControlNum);
		smartFox.Send(new ExtensionRequest("close", obj));
	}
	
	/// <summary>
	/// Sends the room name as "terapeuta" along with this user's name and the current SessionID.
	/// </summary>
	public void ServerEnterRoom() 
	{
		Debug.Log("ServerEnterRoom:  enter room notification");
		if (smartFox == null || !smartFox.IsConnected)
		{
			return;
		}
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("terapeuta", connectionGUI.getRoom());
		obj.PutUtfString("usuario", connectionGUI.myName);
		obj.PutUtfString("sessionid", SessionID);
		smartFox.Send(new ExtensionRequest("enter", obj));
	}
	
	/// <summary>
	/// Every extension reply carries its result as the string "res"; only the "open" and "use"
	/// commands are handled, and other commands are only logged.
	/// </summary>
	public void OnExtensionResponse(BaseEvent evt) 
	{
		string cmd = (string)evt.Params["cmd"];
		ISFSObject obj = (SFSObject)evt.Params["params"];
		Debug.Log("[OnExtensionResponse]:  cmd=" + cmd + "    RESPONSE:  " + obj.GetUtfString("res"));
		string response = obj.GetUtfString("res");
		switch (cmd)
		{
			case "open":
				// A result of "0" means the room name was not found, and the login screen is shown
				// again.
				if(response == "0") 
				{
					connectionGUI.AuthMessage = I18n.i18n.tr("Sala no encontrada. Verifica el Nombre");
					connectionGUI.ShowLogin();
				}
				else
				{
					// The result is a comma list of bonus, mini bonus, control number, a "TP" flag
					// and "1" for a correct password. For example, "3,1,ABC,TP,1" gives nBonus 3,
					// nMiniBonus 1, control "ABC", TarifaPlana true and AuthPassed true. A parse
					// error or a short list is swallowed by the empty catch, and fields set before
					// the failure keep their new values.
					string[] parts = response.Split(',');
					try
					{
						nBonus = int.Parse(parts[0]);
						nMiniBonus = int.Parse(parts[1]);
						SessionControlNum = parts[2];
						connectionGUI.TarifaPlana = parts[3]=="TP";
						connectionGUI.AuthPassed = (parts[4] == "1");
						if(!connectionGUI.AuthPassed)
						{
							connectionGUI.AuthMessage = I18n.i18n.tr("Clave Incorrecta");
							connectionGUI.ShowLogin();
						}
					}
					catch {}
				}
				// After successful auth, listeners are removed and the connection is closed.
				// SetupConnection must run again on a new connection before any further events are
				// handled.
				if(connectionGUI.AuthPassed)
				{
					Debug.Log("Disconnecting after room open data arrived, bonus left =" + nBonus);
					smartFox.RemoveAllEventListeners();
					smartFox.Disconnect();
				}
				break;
			case "use":
				// A SessionID of "0" means the room could not be opened.
				SessionID = response;
				if (SessionID != "0")
				{
					connectionGUI.JoinRoom();
					Debug.Log("Setting up room for bonus = " + nBonusRequested);
					// Spends the requested bonus count. A request of 0 spends one mini bonus
					// instead and gives 15 minutes.
					nBonus -= nBonusRequested;
					if (nBonusRequested == 0) nMiniBonus--;
					
					// Set minutes and number of users alowed
					if (nBonusRequested == 0)
						nMinutesAllowed = 15;
					else
						nMinutesAllowed = nBonusRequested * 60;
					// For 99 the minutes become 180, except for one hard-coded therapist name, who
					// keeps 99 × 60 = 5940.
					if(nBonusRequested == 99 && connectionGUI.Terapeuta!="Marina") nMinutesAllowed = 180; // 3 Hours
					
					// Counts other than 0–5 and 99 leave nUsersAllowed at its previous value.
					switch (nBonusRequested)
					{
						case 0: 
						case 1:   //  1 Hour with 1 codependent user
							nUsersAllowed = 1;
							break;
						case 2:   // 2 Hours with 5 codependent users
							nUsersAllowed = 5;
							break;
						case 3:  // 3 Hours with 10 codependent users
							nUsersAllowed = 10;
							break;
						case 4:   // 4 Hours with 15 codependent users
							nUsersAllowed = 15;
							break;
						case 5:   // 5 Hours with 20 codependent users
							nUsersAllowed = 20;
							break;
						case 99: // 3 Hours tarifa plana
							nUsersAllowed = 20;
							break;
					}
				}
				else
				{
					Message(I18n.i18n.tr("La sala no está disponible, por favor contacte con el servicio técnico en soporte.example"));
				}
				break;
		}
	}

	/// <summary>
	/// Every SendRPC overload drops its message silently unless isConnected, which also requires
	/// being in a room. Receivers in OnObjectMessage switch on "RPC" and read the parameters by
	/// these exact keys.
	/// </summary>
	public void SendRPC(string name, string param="") 
	{
		if(!isConnected()) return;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("RPC", name);
		obj.PutUtfString("param", param);
		smartFox.Send(new ObjectMessageRequest(obj));
	}

	/// <summary>
	/// Matches SetToysLine, whose receiver reads the bool "param3" as the look-at flag.
	/// </summary>
	public void SendRPC(string name, string param1, string param2, bool bvalue) 
	{
		if(!isConnected()) return;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("RPC", name);
		obj.PutUtfString("param1", param1);
		obj.PutUtfString("param2", param2);
		obj.PutBool("param3", bvalue);
		smartFox.Send(new ObjectMessageRequest(obj));
	}

	public void SendRPC(string name, string param, Vector3 pos) 
	{
		if(!isConnected()) return;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("RPC", name);
		obj.PutUtfString("param", param);
		obj.PutFloat("x", pos.x);
		obj.PutFloat("y", pos.y);
		obj.PutFloat("z", pos.z);
		smartFox.Send(new ObjectMessageRequest(obj));
	}
	
	/// <summary>
	/// Matches receivers that read a bool "param", such as SetBlockToys and SetHideUnused.
	/// </summary>
	public void SendRPC(string name, bool bvalue) 
	{
		if(!isConnected()) return;
		Debug.Log("[SendRPC bool]  "+name+"  value = "+bvalue);
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("RPC", name);
		obj.PutBool("param", bvalue);
		smartFox.Send(new ObjectMessageRequest(obj));
	}

	public void SendRPC(string name, string param1, string param2) 
	{
		if(!isConnected()) return;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("RPC", name);
		obj.PutUtfString("param1", param1);
		obj.PutUtfString("param2", param2);
		smartFox.Send(new ObjectMessageRequest(obj));
	}

	public void SendRPC(string name, string param1, string param2, string param3) 
	{
		if(!isConnected()) return;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("RPC", name);
		obj.PutUtfString("param1", param1);
		obj.PutUtfString("param2", param2);
		obj.PutUtfString("param3", param3);
		smartFox.Send(new ObjectMessageRequest(obj));
	}
	
	/// <summary>
	/// Key layout matches the ZoneShow receiver: a bool "param" and four strings "param1" to
	/// "param4".
	/// </summary>
	public void SendRPC(string name, bool bvalue, string param1, string param2, string param3, string param4) 
	{
		if(!isConnected()) return;
		Debug.Log("[SendRPC bool]  "+name+"  value = "+bvalue);
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("RPC", name);
		obj.PutBool("param", bvalue);
		obj.PutUtfString("param1", param1);
		obj.PutUtfString("param2", param2);
		obj.PutUtfString("param3", param3);
		obj.PutUtfString("param4", param4);
		smartFox.Send(new ObjectMessageRequest(obj));
	}
	
	public bool isConnected() 
	{
		return (smartFox != null && smartFox.IsConnected && connectionGUI.isInRoom());
	}

	public bool isToyAllowed() { return (toyAllowed != string.Empty); }

	public bool isAllToysAllowed() { return toyAllowed == "all"; }

	/// <summary>
	/// Matches any assigned toy name that contains "lego".
	/// </summary>
	public bool isOneToy() { return toyAllowed.Contains("lego"); }

	/// <summary>
	/// Returns null, after FindToy logs an error, when toyAllowed is empty or "all".
	/// </summary>
	public GameObject getMyToy() 
	{ 
		return FindToy(toyAllowed);
	}

	/// <summary>
	/// Listeners are removed first so no handler runs during shutdown. The facilitator's close
	/// request goes out while still connected. Nulling smartFox stops FixedUpdate processing and
	/// makes later sends return early. A new session needs SetupConnection again.
	/// </summary>
	public void Disconnect() 
	{
		if (smartFox == null) return;
		smartFox.RemoveAllEventListeners();
		if (connectionGUI.Facilitator) ServerCloseProgram();
		if (smartFox.IsConnected)
		{
			smartFox.Disconnect();
		}
		smartFox = null;
		timer.SendMessage("ResetCounter");
	}

	/// <summary>
	/// The only place where queued SmartFox events are dispatched, so handlers run at the physics
	/// rate on the main thread.
	/// </summary>
	void FixedUpdate() 
	{
		if (smartFox != null)
		{
			smartFox.ProcessEvents();
		}
	}

	void OnApplicationQuit() 
	{
		if (smartFox == null) return;
		if (connectionGUI.Facilitator) ServerCloseProgram();
		smartFox.RemoveAllEventListeners();
		if (smartFox.IsConnected)
		{
			smartFox.Disconnect();
		}
	}

	/// <summary>
	/// Only the facilitator tracks users; UserExit is forwarded only when the name was actually in
	/// the list.
	/// </summary>
	public void OnUserExitRoom(BaseEvent evt) 
	{
		if (!connectionGUI.Facilitator) return;
		User user = (User)evt.Params["user"];
		Debug.Log("[OnUserExitRoom]:  <<  "+user.Name+"  left the room");
		bool deleted = false;
		if (connectionGUI.Facilitator)
		{
			deleted = usersGUI.DeleteUser(user.Name);
		}

		if (deleted)
		{
			transform.SendMessage("UserExit", user.Name);
		}
	}

	/// <summary>
	/// Joiners of a closed room are only logged. The facilitator admits them through AddUser's
	/// limits. Other clients forward UserEnter directly.
	/// </summary>
	public void OnUserEnterRoom(BaseEvent evt) 
	{
		User user = (User)evt.Params["user"];
		if (connectionGUI.ClosedRoom)
		{
			Debug.Log("[OnUserEnterRoom]:  >>  "+user.Name+" attempted to join the closed room");
		}
		else if (connectionGUI.Facilitator)
		{
			bool added = AddUser(user.Name);
			if (added)
			{
				Debug.Log("[OnUserEnterRoom]:  >>  "+user.Name+" joined the room");
				transform.SendMessage("UserEnter", user.Name);
			}
			else
			{
				Debug.Log("[OnUserEnterRoom]:  >>  "+user.Name+" attempted to join AGAIN the room");
			}
		}
		else 
		{
			Debug.Log("[OnUserEnterRoom]:  >>  clearing screen");
			transform.SendMessage("UserEnter", user.Name);
		}
	}

	/// <summary>
	/// Returns true only when usersGUI accepts the name. This method is reached from both the
	/// USER_ENTER_ROOM event and the "Join" RPC.
	/// </summary>
	public bool AddUser(string userName) 
	{
		// If not guest mode, count users limit and timer restart
		if(!connectionGUI.GuestMode) 
		{
			// The limit is skipped in guest mode and for one hard-coded name. A rejected user gets
			// a Kick with an empty reason, which their client shows as "room busy".
			if (userName != "Marina" && usersGUI.countAllUsers(userName) > nUsersAllowed)
			{
				Debug.Log("[OnUserEnterRoom]: Max users limit is reached (" + nUsersAllowed + ") cannot allow in: " + userName);
				SendRPC("Kick", userName, string.Empty);
				string mensaje = I18n.i18n.tr("La sala ha alcanzado el límite de {0}.   No ha podido entrar: {1}", nUsersAllowed, userName);
				Message(mensaje);
				transform.SendMessage("ChatMessage", mensaje);
				return false;
			}
			// Set num of minutes for count down, just applied at the first user that enters
			if (nMinutesAllowed > 0)
			{
				timer.SendMessage("SetMinutes", nMinutesAllowed);
				nMinutesAllowed = 0;
			}
		}
		
		bool added = usersGUI.AddUser(userName);
		if (added) 
		{
			// Scene state is pushed to the whole room whenever someone is added. Toys are sent
			// only if any are active. SetSessionID lets each joiner report itself to the server
			// through ServerEnterRoom.
			if (activeToys.transform.childCount > 0)
			{
				SendToysData();
			}
			SendRPC("SetSessionID", SessionID);
			if(SynchZones) GetComponent<Zones>().SynchZones();
		}
		return added;
	}

	/// <summary>
	/// Positions and labels are sent at once; lines are broadcast 0.2 s later by a separate Invoke.
	/// Active toys lacking SendLabel cause a logged error, since that broadcast requires a
	/// receiver.
	/// </summary>
	void SendToysData()
	{
		Debug.Log("SendToysData: sending toys data to new user");
		// toy position
		activeToys.BroadcastMessage("SendPosition", SendMessageOptions.DontRequireReceiver);
		// labels
		activeToys.BroadcastMessage("SendLabel");
		// lines
		Invoke("SendLinesForActiveToys", 0.2f);
	}

	void SendLinesForActiveToys()
	{
		activeToys.BroadcastMessage("SetLines", SendMessageOptions.DontRequireReceiver);
	}

	public void OnConnectionLost(BaseEvent evt) 
	{
		Debug.Log("Connection was lost");
	}

	/// <summary>
	/// Three message kinds are told apart by key, checked in this order: "position" (from
	/// SendPosition), "camposition" (from SendCameraPosition) and "RPC". A message carrying two of
	/// these keys is handled as the first one only.
	/// </summary>
	public void OnObjectMessage(BaseEvent evt) 
	{
		ISFSObject message = (SFSObject)evt.Params["message"];
		User sender = (User)evt.Params["sender"];

		// Positioning messages
		if (message.ContainsKey("position"))
		{
			string toyName = message.GetUtfString("name");
			try
			{
				// Probes x so that a message whose coordinate is not a float has its full contents
				// logged.
				message.GetFloat("x");
			}
			catch (InvalidCastException)
			{
				Debug.Log("[OnObjectMessage] Error, dump=" + message.GetDump(true));
			}
			Vector3 pos = new Vector3
			(
				message.GetFloat("x"),
				message.GetFloat("y"),
				message.GetFloat("z")
			);
			// Rotation is rebuilt from the Euler angles that SendPosition wrote.
			Quaternion rot = Quaternion.identity;
			rot.eulerAngles = new Vector3
			(
				message.GetFloat("rot-x"),
				message.GetFloat("rot-y"),
				message.GetFloat("rot-z")
			);
			// SetToyPosition treats the parent name "_Toys" as the inventory and anything else as
			// active.
			string parent = message.GetUtfString("parent");
			SetToyPosition(toyName, pos, rot, parent);
		}

		// Camera position for global view
		else if (message.ContainsKey("camposition"))
		{
			SetCameraPosition(message.GetFloat("x"), message.GetFloat("y"), message.GetFloat("distance"));
		}
		else if (message.ContainsKey("RPC"))
		{
			switch (message.GetUtfString("RPC")) 
			{
				case "ApplyGlobalChatText":
					// The sender is identified as the facilitator by matching the room name, and
					// that chat goes to a separate handler.
					if(sender.Name == connectionGUI.getRoom())
						transform.SendMessage("ApplyGlobalChatTextFacilitator", message.GetUtfString("param"));
					else
						transform.SendMessage("ApplyGlobalChatText", message.GetUtfString("param"));
					break;
				// Received but deliberately has no effect here.
				case "SetControl":
					break;
				case "SetBlockToys":
					// Only available for Extended Facilitator mode
					Camera.main.gameObject.SendMessage("BlockToysInScene", message.GetBool("param"));
					break;
				case "SetHideUnused":
					// Only available for Extended Facilitator mode
					transform.SendMessage("SetHideUnused", message.GetBool("param"));
					break;

				case "SetSessionID":
					string sessionid = message.GetUtfString("param");
					Debug.Log("Session ID arrived: " + sessionid);
					// Only a changed id notifies the server. AddUser rebroadcasts the id for every
					// joiner, and without this check each user would send "enter" again.
					if(sessionid != SessionID)
					{
						SessionID = sessionid;
						ServerEnterRoom(); // avisa al server del enter
					}
					break;
				case "GameReset":
					// Resets only when the RPC comes from the facilitator; others' requests are
					// ignored.
					if (isSentByFacilitator(sender)) GameReset();
					break;
				case "SetToysLine":
					string ToyOrigin = message.GetUtfString("param1");
					GameObject goToyOrigin = FindToy(ToyOrigin);
					if (goToyOrigin != null)
					{
						goToyOrigin.SendMessage("SetToysLine", message.GetUtfString("param2"));
						// When param3 is true, the origin toy also turns toward the target toy.
						if (message.GetBool("param3"))
						{
							goToyOrigin.SendMessage("LookAt", message.GetUtfString("param2"));
						}
					}
					break;
				case "FPVToy":
					DoFPV(message.GetUtfString("param"));
					break;
				case "ResetFPV":
					DoResetFirstPerson();
					break;
				case "ZoneShow":
					ShowZonesLayer(message.GetBool("param"), message.GetUtfString("param1"), message.GetUtfString("param2"), message.GetUtfString("param3"), message.GetUtfString("param4"));
					break;
				case "ZoneReset":
					// The facilitator ignores ZoneReset, because it is the one that sends it from
					// SetSynchZones.
					if(!isFacilitator()) HideZonesLayer();
					break;

				case "AssignToy":
					//Notice to all: someone has a toy
					string usuario = message.GetUtfString("param1");
					string sToy = message.GetUtfString("param2");
					// Accepted only from the facilitator or from a user announcing their own
					// choice, which is the ChooseToy path in ToySelected.
					if (!isSentByFacilitator(sender) && (sender == null || sender.Name != usuario))
					{
						break;
					}
					if (connectionGUI.Facilitator)
					{
						usersGUI.SetToyForUser(usuario, sToy);
					}
					string chatMessage;
					if (connectionGUI.myName == usuario)
					{
						toyAllowed = sToy;
						if (sToy == "all")
							chatMessage = I18n.i18n.tr("Tienes el control de los muñecos");
						else
						{
							chatMessage =  I18n.i18n.tr("Tienes el control de {0}", GetToyName(sToy));
							GameObject gtoy = FindToy(sToy);
							// A toy with any Rigidbody constraint counts as still frozen in the
							// inventory. It is moved under activeToys at a random x and z in [-1,
							// 1] and a height of 3. The Toys root is raised to y 5 for the move
							// and then set to y 25.
							if (gtoy != null && gtoy.GetComponent<Rigidbody>().constraints != RigidbodyConstraints.None)
							{
								Debug.Log("AssignToy: Liberando al muñeco " + sToy);
								Toys.transform.position = new Vector3(Toys.transform.position.x, 5, Toys.transform.position.z);
								gtoy.transform.parent = activeToys.transform;
								gtoy.transform.position = new Vector3(UnityEngine.Random.Range(-1f, 1f), 3, UnityEngine.Random.Range(-1f, 1f));
								gtoy.GetComponent<ToyControl>().SetUnfreeze();
								Toys.transform.position = new Vector3(Toys.transform.position.x, 25, Toys.transform.position.z);
							}
						}
						Message(chatMessage);
						transform.SendMessage("ChatMessage", chatMessage);
					}
					else
					{
						// Another user now holds the toy this client had, so this client drops to
						// observer. The same applies to "all".
						if (sToy == toyAllowed) // Old Assignment (now revoked)
						{
							toyAllowed = string.Empty;
							if (sToy == "all")
								chatMessage = I18n.i18n.tr("Ya no controlas los muñecos");
							else chatMessage = I18n.i18n.tr("Ya no controlas a {0}", GetToyName(sToy));
							Message(chatMessage);
						}
						else
						{
							if (sToy == "all")
								chatMessage =  I18n.i18n.tr("{0} tiene ahora el control del los muñecos", usuario);
							else chatMessage =  I18n.i18n.tr("{0} controla ahora a {1}", usuario, GetToyName(sToy));
						}
						transform.SendMessage("ChatMessage", chatMessage);
					}
					break;
				case "ChooseToy":
					// assignment to a toy, nned to choose
					string who = message.GetUtfString("param");
					if (connectionGUI.myName == who)
					{
						ChooseToy();
					}
					break;
				case "ResetToysLine":
					string sToyAux = message.GetUtfString("param");
					GameObject goToy = FindToy(sToyAux);
					if (goToy != null)
					{
						// The line reset is passed the toy's own name; toys without that handler
						// are skipped.
						goToy.SendMessage("ResetToysLine", sToyAux, SendMessageOptions.DontRequireReceiver);
					}
					break;
				case "SetLabel":
					DoAssignLabel(message.GetUtfString("param1"), message.GetUtfString("param2"), message.GetBool("param3"));
					break;
				case "ResetLabels":
					activeToys.BroadcastMessage("ResetText");
					break;
				case "Kick":
					string name = message.GetUtfString("param1");
					string reason = message.GetUtfString("param2");
					// Acts only on the facilitator's kick for this client. An empty reason means
					// the room is busy and connectionGUI.Kick is used. Any other reason is shown,
					// followed by a full Disconnect and the user login screen. The toy is cleared
					// in both cases.
					if (connectionGUI.myName == name && isSentByFacilitator(sender))
					{
						if (reason == string.Empty)
						{
							Message(I18n.i18n.tr("La sala está ocupada en estos momentos, contacta con {0} para acordar una cita.", connectionGUI.getRoom()));
							connectionGUI.Kick();						
						}
						else
						{
							Message(reason);
							Disconnect();
							connectionGUI.ShowUserLogin();
						}
						toyAllowed = string.Empty;
					}
					break;
				// Sent by GameOver; from anyone else it is ignored.
				case "RoomClose":
					// Facilitator finished
					if (!isSentByFacilitator(sender)) break;
					string sMessage = I18n.i18n.tr("La sala se ha CERRADO. Gracias por compartir!");
					Message(sMessage);
					transform.SendMessage("ChatMessage", sMessage);
					connectionGUI.Kick();
					toyAllowed = string.Empty;
					break;
				// On failure it returns, skipping UserEnter, which has the same effect as the
				// break.
				case "Join":
					if (connectionGUI.Facilitator)
					{
						bool added = AddUser(message.GetUtfString("param"));
						if (added)
						{
							transform.SendMessage("UserEnter", message.GetUtfString("param"));
						}
						else return;
					}
					break;
				case "Presentations":
					Message(I18n.i18n.tr("El Terapeuta ya ha llegado"));
					// Answers the facilitator's arrival with this user's name and current toy, so
					// the facilitator can rebuild its user data.
					SendRPC("Hello", connectionGUI.myName, toyAllowed);
					break;
				case "Hello":
					if (connectionGUI.Facilitator)
					{
						usersGUI.AddUserData(message.GetUtfString("param1"), message.GetUtfString("param2"));
						// A facilitator with no active toys asks this user to resend the scene,
						// and then clears the flag. Only the first Hello after the flag is set
						// triggers a resync.
						if (connectionGUI.isToySynchNeeded() && activeToys.transform.childCount == 0)
						{
							SendRPC("ReSynchToys", message.GetUtfString("param1"));
						}
						connectionGUI.resetSynchToys();
					}
					break;
				case "ReSynchToys":
					string who2 = message.GetUtfString("param");
					// Unlike SendToysData, lines are broadcast at once instead of after a delay.
					if (connectionGUI.myName == who2)
					{
						activeToys.BroadcastMessage("SendPosition", SendMessageOptions.DontRequireReceiver);
						activeToys.BroadcastMessage("SendLabel");
						activeToys.BroadcastMessage("SetLines", SendMessageOptions.DontRequireReceiver);
					}
					break;
			}
		}
	}

	/// <summary>
	/// The facilitator is the user whose name equals the room name; a null sender is never the
	/// facilitator.
	/// </summary>
	private bool isSentByFacilitator(User sender)
	{
		return sender != null && sender.Name == connectionGUI.getRoom();
	}

	/// <summary>
	/// Transform.Find with a plain name looks only at direct children. The inventory is searched
	/// before the active toys. A miss, including "" or "all", logs an error and returns null.
	/// </summary>
	public GameObject FindToy(string name)
	{
		Transform obj = Toys.transform.Find(name);
		if (obj != null)
		{
			return obj.gameObject;
		}
		else
		{
			obj = activeToys.transform.Find(name);
			if (obj != null)
			{
				return obj.gameObject;
			}
		}
		Debug.LogError("GameMananer: FindToy  Toy not found!:" + name);
		return null;
	}

	/// <summary>
	/// Uses GameObject.Find, which searches the whole scene for active objects, unlike FindToy. All
	/// active toys are made opaque first so only the chosen toy is see-through.
	/// </summary>
	void DoFPV(string sToy)
	{
		Debug.Log("FPV request for toy: " + sToy);
		activeToys.BroadcastMessage("SetTransparent", false, SendMessageOptions.DontRequireReceiver);
		GameObject toy = GameObject.Find(sToy);
		if (toy != null)
		{
			Camera.main.gameObject.SendMessage("SetCameraBehind", toy);
			toy.SendMessage("SetTransparent", true, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Debug.Log("FPV toy not FOUND");
		}
	}

	/// <summary>
	/// The named toy must exist and carry ToyControl. Any parent other than "_Toys", including the
	/// empty default, makes the toy active and unfrozen before its position and rotation are
	/// applied.
	/// </summary>
	void SetToyPosition(string name, Vector3 pos, Quaternion rot, string parent = "")
	{
		GameObject toy = FindToy(name);
		Debug.Log("SetToyPosition for " + toy.name + "  position: " + pos + "  parent=" + parent);
		ToyControl toyControl = toy.GetComponent<ToyControl>();
		if (parent == "_Toys")
		{
			toy.transform.parent = Toys.transform;
			toyControl.SetFreeze();
		}
		else
		{
	    toy.transform.parent = activeToys.transform;
			toyControl.SetUnfreeze();
	  }
		toyControl.SetDirectPosition(pos, rot);
	}

	void SetCameraPosition(float x, float y, float distance)
	{
		Camera.main.gameObject.SendMessage("SetX", x);
		Camera.main.gameObject.SendMessage("SetY", y);
		Camera.main.gameObject.SendMessage("SetDistance", distance);
	}

	/// <summary>
	/// The toy must have a parent, because its name is sent as "parent" and tells receivers whether
	/// the toy is in the inventory or active.
	/// </summary>
	public void SendPosition(Transform toy)
	{
		if (!isConnected()) return;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("position", "1");
		obj.PutUtfString("name", toy.gameObject.name);
		obj.PutFloat("x", toy.position.x);
		obj.PutFloat("y", toy.position.y);
		obj.PutFloat("z", toy.position.z);
		obj.PutFloat("rot-x", toy.rotation.eulerAngles.x);
		obj.PutFloat("rot-y", toy.rotation.eulerAngles.y);
		obj.PutFloat("rot-z", toy.rotation.eulerAngles.z);
		obj.PutUtfString("parent", toy.parent.name);
		if(smartFox==null) {
				smartFox = SmartFoxConnection.Connection;
			}
		smartFox.Send(new ObjectMessageRequest(obj));
	}

	public void SendCameraPosition(float x, float y, float distance)
	{
		if (!isConnected()) return;
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("camposition", "1");
		obj.PutFloat("x", x);
		obj.PutFloat("y", y);
		obj.PutFloat("distance", distance);
		smartFox.Send(new ObjectMessageRequest(obj));
	}

	/// <summary>
	/// Shows the text through the main camera's ShowMessage, which must exist, or an error is
	/// logged.
	/// </summary>
	public void Message(string strmessage)
	{
		Camera.main.gameObject.SendMessage("ShowMessage", strmessage);
	}

	public int UsersOnline()
	{
		return usersGUI.countUsers();
	}

	public void ClearUsersList()
	{
		usersGUI.ClearUsers();
	}

	/// <summary>
	/// Starts a facilitator-side pick; the chosen toy arrives later in ToySelected as AssignToy.
	/// </summary>
	public void AssignToyTo(string strUser)
	{
		Message(I18n.i18n.tr("Elije un Muñeco para {0}", strUser));
		Camera.main.gameObject.SendMessage("SetToySelection", true);
		selectUser = strUser;
		selectAction = SelectAction.AssignToy;
	}

	/// <summary>
	/// Lets the local user pick their own toy, opening the selector instead of the scene pick.
	/// </summary>
	public void ChooseToy()
	{
		string chatMessage = I18n.i18n.tr("Elige un muñeco entre los disponibles");
		Message(chatMessage);
		transform.SendMessage("ChatMessage", chatMessage);
		selectUser = connectionGUI.myName;
		selectAction = SelectAction.ChooseToy;
		Camera.main.gameObject.SendMessage("SetToySelection", false);
		Camera.main.gameObject.SendMessage("ShowToySelector");
	}

	/// <summary>
	/// Called when the player picks a toy. selectUser is cleared, but selectAction is not, so a
	/// further pick repeats the same action until a starter method or GameReset changes it.
	/// </summary>
	public void ToySelected(string toyname)
	{
		Debug.Log("[ToySelected]  was " + toyname + "   for " + selectUser);
		switch (selectAction)
		{
			case SelectAction.AssignToy:
				usersGUI.SetToyForUser(selectUser, toyname);
				SendRPC("AssignToy", selectUser, toyname);
				string chatMessage = I18n.i18n.tr("Asignaste {0} a {1}", GetToyName(toyname), selectUser);
				transform.SendMessage("ChatMessage", chatMessage);
				Camera.main.gameObject.SendMessage("HideToys");
				Message(chatMessage);
				break;
			case SelectAction.ChooseToy:
				// Broadcasts the choice and also sets toyAllowed locally, without waiting for a
				// reply.
				SendRPC("AssignToy", selectUser, toyname);
				toyAllowed = toyname;
				chatMessage = I18n.i18n.tr("Has elegido a {0}", GetToyName(toyname));
				transform.SendMessage("ChatMessage", chatMessage);
				Message(chatMessage);
				break;
			case SelectAction.LabelToy:
				// Opens the OnGUI label dialog, prefilled with the toy's current text and its
				// always-visible flag.
				bEnteringLabel = true;
				bneedRefocus = true;
				GameObject oToy = FindToy(toyname);
				sToyToLabel = toyname;
				sToyToLabelName = I18n.i18n.tr("el muñeco {0}", oToy.GetComponent<ToyName>().GetShortName());
				bAlwaysVisible = oToy.GetComponent<ToyName>().AlwaysVisible;
				sToyLabel = oToy.GetComponent<ToyName>().GetText();
				break;
			case SelectAction.FPVToy:
				SendRPC("FPVToy", toyname);
				DoFPV(toyname);
				break;
		}
		selectUser = string.Empty;
	}

	/// <summary>
	/// Immediate-mode GUI, facilitator only, redrawn for every GUI event. Fixed coordinates place
	/// the dialog in the scaled space set by SetGUIScaling.
	/// </summary>
	void OnGUI() 
	{
		if (!connectionGUI.Facilitator) return;

		connectionGUI.SetGUIScaling();
		
		if(bEnteringLabel) 
		{
			int x = 357, y = 259; // Center the box
			GUIStyle style = new GUIStyle(GUI.skin.label);
			GUIStyle estiloButton = new GUIStyle(GUI.skin.button);
			GUIStyle estiloText = new GUIStyle(GUI.skin.textField);
			GUIStyle estiloToggle = new GUIStyle(GUI.skin.toggle);
			GUIStyle estiloBox = new GUIStyle(GUI.skin.box);
			style.fontSize = 18;
			estiloButton.fontSize = 18;
			estiloText.fontSize = 18;
			estiloToggle.fontSize = 18;
			estiloToggle.normal.textColor = Color.yellow;
			estiloBox.fontSize = 18;

			GUI.Box(new Rect(x, y, 315, 315), I18n.i18n.tr("Etiquetar un Muñeco"), estiloBox);
			GUI.Box(new Rect(x, y, 315, 315), I18n.i18n.tr("Etiquetar un Muñeco"), estiloBox);
			GUI.Label(new Rect(x+15, y+33, 290, 100), I18n.i18n.tr("Etiqueta para: {0}", sToyToLabelName), style);
			GUI.SetNextControlName("inputLabel");
			sToyLabel = GUI.TextField(new Rect(x + 45, y + 90, 187, 27), sToyLabel, estiloText);
			bAlwaysVisible = GUI.Toggle(new Rect(x + 110, y + 135, 167, 27), bAlwaysVisible, "  " + I18n.i18n.tr("Siempre Visible"), estiloToggle);
			// The Enter key and the accept button both apply the trimmed label locally and then
			// ask the toy to send it.
			if (Event.current.type == EventType.KeyDown && Event.current.character == '\n')
			{
				bEnteringLabel = false;
				DoAssignLabel(sToyToLabel, sToyLabel.Trim(), bAlwaysVisible);				
				DoSendLabel(sToyToLabel);
			}
			if (GUI.Button(new Rect(x + 66, y + 180, 150, 30), I18n.i18n.tr("Aceptar"), estiloButton))
			{
				bEnteringLabel = false;
				DoAssignLabel(sToyToLabel, sToyLabel.Trim(), bAlwaysVisible);				
				DoSendLabel(sToyToLabel);
			}
			if (SynchLabels) 
			{
				GUIStyle estiloSynch = new GUIStyle();
				estiloSynch.fontSize = 20;
				estiloSynch.wordWrap = true;
				estiloSynch.normal.textColor = Color.yellow;
				GUI.Label(new Rect(x + 60, y + 225, 250, 100), I18n.i18n.tr("Aviso: Las etiquetas se muestran a los usuarios"), estiloSynch);
			}
			if(bneedRefocus)
			{
				GUI.FocusControl("inputLabel");
				bneedRefocus = false;
			}
		}
	}

	/// <summary>
	/// Clears the dialog buffer. The facilitator always sees the label, while other clients see it
	/// only when it is marked visible. Only the facilitator stores the always-visible flag on the
	/// toy.
	/// </summary>
	void DoAssignLabel(string toyname, string label, bool visible)
	{
		Debug.Log("DoAssignLabel: "+toyname+"  label="+label+" visible="+visible);
		sToyLabel = string.Empty;
		GameObject toy = FindToy(toyname);
		if (toy != null)
		{
			toy.SendMessage("SetText", label);
			toy.SendMessage("SetTextVisible", (isFacilitator() | visible));
			if (isFacilitator())
			{
				toy.SendMessage("SetAlwaysVisible", visible);
			}
		}
	}

	void DoSendLabel(string toyname)
	{
		GameObject toy = FindToy(toyname);
		if (toy != null)
		{
			toy.SendMessage("SendLabel");
		}
	}

	/// <summary>
	/// The selected toy opens the label dialog through ToySelected.
	/// </summary>
	public void AssignLabel()
	{
		Message(I18n.i18n.tr("Elige el muñeco a etiquetar"));
		Camera.main.gameObject.SendMessage("SetToySelection", true);
		selectUser = connectionGUI.myName;
		selectAction = SelectAction.LabelToy;
	}
	
	/// <summary>
	/// Hides the toy picker and starts a pick; ToySelected broadcasts FPVToy and applies it
	/// locally.
	/// </summary>
	public void FirstPerson()
	{
		Camera.main.gameObject.SendMessage("HideToys");
		Message(I18n.i18n.tr("Elige el muñeco para ver en primera persona"));
		Camera.main.gameObject.SendMessage("SetToySelection", true);
		selectUser = connectionGUI.myName;
		selectAction = SelectAction.FPVToy;
	}
	
	/// <summary>
	/// Tells the other clients first, then resets this client's camera and transparency.
	/// </summary>
	public void ResetFirstPerson()
	{
		SendRPC("ResetFPV");
		DoResetFirstPerson();
	}
	
	void DoResetFirstPerson()
	{
		activeToys.BroadcastMessage("SetTransparent", false, SendMessageOptions.DontRequireReceiver);
		Camera.main.gameObject.SendMessage("ResetCameraBehind");
	}
	
	/// <summary>
	/// The facilitator also stops zone sync, which sends ZoneReset. Other clients receive it here
	/// without sending anything back.
	/// </summary>
	public void HideZonesLayer()
	{
		ShowZones = false;
		if(isFacilitator()) SetSynchZones(false);
		GetComponent<Zones>().UnsetZonesLayer();
	}
	
	/// <summary>
	/// Turning sync on pushes the zones at once; turning it off tells the other clients to hide
	/// theirs.
	/// </summary>
	public void SetSynchZones(bool value)
	{
		SynchZones = value;
		if(SynchZones)
		{
			GetComponent<Zones>().SynchZones();
		}
		else
		{
			SendRPC("ZoneReset");
		}
	}
	
	public void ShowZonesLayer(bool isFranja, string l1, string l2, string l3, string l4="")
	{
		GetComponent<Zones>().SetZonesLayer(isFranja, l1, l2, l3, l4);
		ShowZones = true;
	}
	
	void ShowAllToys()
	{
		activeToys.BroadcastMessage("SetVisible", true);
	}

	/// <summary>
	/// Returns a translated role text: the constellation role for "all", observer for none, or the
	/// held toy's name.
	/// </summary>
	public string getMyRole() 
	{
		if (toyAllowed == "all") return I18n.i18n.tr("Constelando");
		else if (toyAllowed == string.Empty) return I18n.i18n.tr("Observador");
		else return I18n.i18n.tr("Eres {0}", GetToyName(toyAllowed));
	}

	/// <summary>
	/// Returns "constelando" for "all", empty for none, otherwise the toy's short name or empty if
	/// it is not found.
	/// </summary>
	public string getMyToyName() 
	{
		if (toyAllowed == "all") return "constelando";
		else if (toyAllowed == string.Empty) return string.Empty;
		else 
		{
			GameObject obj = FindToy(toyAllowed);
			if(obj == null) return string.Empty;
			return obj.GetComponent<ToyName>().GetShortName();
		}
	}

	public string getToyAllowed() { return toyAllowed; }

	public void SetSynchCamera(bool value)
	{
		SynchCamera = value;
	}

	public bool isSesionData() 
	{
		return (SessionControlNum!=string.Empty);
	}

	public int getBonus()
	{
		return nBonus;
	}

	public int getMiniBonus()
	{
		return nMiniBonus;
	}

	/// <summary>
	/// Each active toy is asked to send its label again after the flag changes; toys without
	/// SendLabel log an error.
	/// </summary>
	public void SetSynchLabels(bool value) 
	{
		SynchLabels = value;
		Debug.Log("SynchLabels = " + value);
		activeToys.BroadcastMessage("SendLabel");
	}

	/// <summary>
	/// Returns empty for an unknown toy; a toy that is found must carry ToyName.
	/// </summary>
	public string GetToyName(string sToy) 
	{
		GameObject goToy = FindToy(sToy);
		if(goToy==null) return string.Empty;
		return goToy.GetComponent<ToyName>().GetName();
	}
	
	/// <summary>
	/// Saves to persistentDataPath/capturas/&lt;count&gt;_&lt;session&gt;.png, for example
	/// 3_4821.png. CreateDirectory does nothing if the folder already exists. The button is hidden
	/// so it is not drawn in the frame being captured.
	/// </summary>
	public void TakePicture() 
	{
		Debug.Log("TakePicture: Num="+screenshotCount+"  session="+session);
		PhotoButton.SetActive(false);
		string baseFileName = Application.persistentDataPath + "/capturas/";
		Directory.CreateDirectory(baseFileName);
		screenshotCount++;
		StartCoroutine(captureScreenshot(baseFileName + screenshotCount + "_" + session + ".png"));
	}

	/// <summary>
	/// Waits for the end of the frame, because ReadPixels needs the finished frame. Any exception
	/// replaces the message with a failure notice. The button comes back in both cases.
	/// </summary>
	IEnumerator captureScreenshot(string path)
	{
		yield return new WaitForEndOfFrame();
		string sMessage = I18n.i18n.tr("Captura número {0} guardada en: {1}", screenshotCount, path);
		try
		{
			Texture2D t = new Texture2D(Screen.width, Screen.height);
			t.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			t.Apply();
			byte[] b = t.EncodeToPNG();
			Destroy(t);
			File.WriteAllBytes(path, b);
		}
		catch{ sMessage = I18n.i18n.tr("No se pudo guardar la captura número {0} en: {1}", screenshotCount, path); }
		PhotoButton.SetActive(true);
		Message(sMessage);
	}

	/// <summary>
	/// RoomClose is sent before Disconnect, since sends need the connection. Marking the room
	/// closed makes OnUserEnterRoom ignore later joiners.
	/// </summary>
	public void GameOver() 
	{
		string sMessage = I18n.i18n.tr("El tiempo de uso de la sala ha terminado");
		Message(sMessage);
		transform.SendMessage("ChatMessage", sMessage);
		SendRPC("RoomClose");
		ClearUsersList();
		connectionGUI.SetClosedRoom(true);
		Disconnect();
	}

	/// <summary>
	/// Runs locally; ResetFirstPerson and HideZonesLayer also broadcast their own RPCs while
	/// connected. Only the facilitator clears the user list's toy assignments.
	/// </summary>
	public void GameReset() 
	{
		Debug.Log("GameReset issued by Facilitator");
		ResetFirstPerson();
		HideZonesLayer();
		toyAllowed = string.Empty;
		selectUser = null;
		selectAction = SelectAction.none;
		Toys.SetActive(true);
		if (connectionGUI.Facilitator)
		{
			usersGUI.ResetToys();
		}
		Camera.main.gameObject.SendMessage("ResetToySelection");
		Camera.main.gameObject.SendMessage("Reset");
		Camera.main.gameObject.SendMessage("ResetCamera");
		Camera.main.gameObject.SendMessage("ResetPositions");
	}
}
