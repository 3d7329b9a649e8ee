/*
 * Runs the login, the facilitator's bonus screen and the bar in the room, and owns the SmartFox
 * connection. Entrar calls Connect, which creates the client, registers the listeners and pumps
 * its events in Update until login. A user then joins the typed room. A facilitator asks
 * GameManager to open the program or to use bonuses, and the join event sets inRoom. OnGUI shows
 * the room bar while in a room, the bonus screen once a facilitator has AuthPassed, and the login
 * screen otherwise.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Util;

// Login screens, the bonus screen and the bar in the room. The same build runs as facilitator or as user.
public class ConnectionGUI : MonoBehaviour
{
	public bool				Facilitator			= false;
	public bool				GuestMode			= false;
	public string			ServerIP			= string.Empty;
	public int				ServerPort			= 9933;
	public string			Terapeuta			= string.Empty;
	public string			myName				= string.Empty;
	public string			AuthMessage			= string.Empty;
	public bool				AuthPassed			{ get; set; }
	public bool				TarifaPlana			{ get; set; }
	public bool				ClosedRoom			{ get; private set; }

	private GameManager		gameManager;
	private SmartFox		smartFox;
	private string			clave				= string.Empty;
	private string			room				= string.Empty;
	private bool			inRoom				= false;
	private bool			synchToys			= false;
	private bool			showOptions			= false;
	private bool			pumpEvents			= false;	// until GameManager takes the connection over
	private int				pendingBonus		= -1;		// -1: open the program, else the bonus to use

	void Awake()
	{
		gameManager = GetComponent<GameManager>();
	}

	public string getClave() { return clave; }
	/// <summary>
	/// A facilitator's room is named after the facilitator, while a user's is the room typed at
	/// login.
	/// </summary>
	public string getRoom() { return Facilitator ? Terapeuta : room; }
	/// <summary>
	/// A dropped connection counts as out of the room even while inRoom is still true.
	/// </summary>
	public bool isInRoom() { return inRoom && isConnected(); }
	public bool isConnected() { return smartFox != null && smartFox.IsConnected; }
	public bool isToySynchNeeded() { return synchToys; }
	public void resetSynchToys() { synchToys = false; }
	public bool IsOptionsShowing() { return showOptions; }
	public void SetClosedRoom(bool closed) { ClosedRoom = closed; }

	// Every rect is laid out for 1024x768.
	public void SetGUIScaling()
	{
		// Scales the 1024x768 layout to the screen. A 2048x1536 screen gives a scale of 2 on both
		// axes.
		GUI.matrix = Matrix4x4.Scale(new Vector3(Screen.width / 1024f, Screen.height / 768f, 1f));
	}

	public void ShowLogin()
	{
		// Clears the key and AuthPassed, so a facilitator has to log in again. Disconnect is
		// called only when a connection exists.
		AuthPassed = false;
		inRoom = false;
		showOptions = false;
		clave = string.Empty;
		if (isConnected()) smartFox.Disconnect();
	}

	public void ShowUserLogin()
	{
		// The name and room fields are kept, so a user can press Entrar again without retyping
		// them.
		inRoom = false;
	}

	public void Kick()
	{
		gameManager.Disconnect();
		ShowUserLogin();
	}

	public void JoinRoom()
	{
		smartFox.Send(new JoinRoomRequest(getRoom()));
	}

	void Connect(int bonus)
	{
		// -1 opens the program, 0 uses a mini bonus, 1 to 5 use that many bonuses, and 99 is the
		// flat rate, as BonusWindow passes them. When already connected, as on the bonus screen
		// after login, Request runs at once with no new login.
		pendingBonus = bonus;
		if (isConnected())
		{
			Request();
			return;
		}
		smartFox = new SmartFox();
		// Shares the new client through SmartFoxConnection so that GameManager uses the same one.
		SmartFoxConnection.Connection = smartFox;
		smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
		smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnJoinRoomError);
		// Pumping starts before Connect, so the CONNECTION event is delivered by Update. Whenever
		// pumpEvents is true, smartFox has already been created.
		pumpEvents = true;
		AuthMessage = I18n.i18n.tr("Conectando...");
		smartFox.Connect(new ConfigData { Host = ServerIP, Port = ServerPort });
	}

	void Update()
	{
		if (pumpEvents) smartFox.ProcessEvents();
	}

	void OnConnection(BaseEvent evt)
	{
		if ((bool)evt.Params["success"])
		{
			Debug.Log("ConnectionGUI: connected, logging in as " + myName);
			// Logs in under myName, which for a facilitator is the Terapeuta name set by
			// LoginWindow.
			smartFox.Send(new LoginRequest(myName));
		}
		else
		{
			pumpEvents = false;
			AuthMessage = I18n.i18n.tr("No se puede conectar con el servidor");
		}
	}

	void OnLogin(BaseEvent evt)
	{
		Debug.Log("ConnectionGUI: logged in as " + myName);
		pumpEvents = false;
		AuthMessage = string.Empty;
		// GameManager is set up on the logged-in connection before the first room or program
		// request goes out.
		gameManager.SetupConnection();
		Request();
	}

	void Request()
	{
		// Users join their room at once. A facilitator's room join comes later, after the program
		// or bonus request.
		if (!Facilitator) JoinRoom();
		else if (pendingBonus < 0) gameManager.RequestOpenProgram();
		else gameManager.RequestUseBonus(pendingBonus);
	}

	void OnLoginError(BaseEvent evt)
	{
		pumpEvents = false;
		AuthMessage = I18n.i18n.tr("No se ha podido entrar: {0}", evt.Params["errorMessage"]);
		// Disconnects after a failed login, so the next Entrar goes through Connect with a new
		// client.
		smartFox.Disconnect();
	}

	void OnJoinRoom(BaseEvent evt)
	{
		Debug.Log("ConnectionGUI: joined room " + evt.Params["room"]);
		inRoom = true;
		if (Facilitator)
		{
			// The pending toy sync is read through isToySynchNeeded and cleared by resetSynchToys.
			synchToys = true;
			gameManager.SendRPC("Presentations");
		}
	}

	void OnJoinRoomError(BaseEvent evt)
	{
		Debug.Log("ConnectionGUI: " + evt.Params["errorMessage"]);
		gameManager.Disconnect();
		AuthMessage = I18n.i18n.tr("Sala no encontrada. Verifica el Nombre");
	}

	void OnGUI()
	{
		SetGUIScaling();
		// Drawn before the branches, so the Opciones toggle appears both on the bonus screen and
		// in the room.
		if (Facilitator && AuthPassed && GUI.Button(new Rect(2, 180, 120, 30), I18n.i18n.tr("Opciones")))
			showOptions = !showOptions;

		if (isInRoom())
			RoomBar();
		else if (Facilitator && AuthPassed)
			BonusWindow();
		else
			LoginWindow();
	}

	void LoginWindow()
	{
		GUI.Box(new Rect(312, 200, 400, 260), Facilitator ? I18n.i18n.tr("Entrada del Terapeuta") : I18n.i18n.tr("Entrada de Usuario"));
		GUI.Label(new Rect(332, 240, 110, 27), Facilitator ? I18n.i18n.tr("Terapeuta") : I18n.i18n.tr("Nombre"));
		GUI.SetNextControlName("inputName");
		// One field edits Terapeuta for a facilitator and myName for a user.
		string name = GUI.TextField(new Rect(452, 240, 240, 27), Facilitator ? Terapeuta : myName);
		GUI.Label(new Rect(332, 280, 110, 27), Facilitator ? I18n.i18n.tr("Clave") : I18n.i18n.tr("Sala"));
		// The control name lets the field be reached by name, as the start's click command does.
		GUI.SetNextControlName(Facilitator ? "inputClave" : "inputSala");
		if (Facilitator)
		{
			Terapeuta = name;
			clave = GUI.PasswordField(new Rect(452, 280, 240, 27), clave, '*');
		}
		else
		{
			myName = name;
			room = GUI.TextField(new Rect(452, 280, 240, 27), room);
		}
		GUI.Label(new Rect(332, 320, 360, 60), AuthMessage);
		if (GUI.Button(new Rect(437, 400, 150, 30), I18n.i18n.tr("Entrar")))
		{
			Terapeuta = Terapeuta.Trim();
			// A facilitator logs in under the Terapeuta name, which is also the room's name
			// through getRoom.
			myName = Facilitator ? Terapeuta : myName.Trim();
			room = room.Trim();
			// A facilitator needs a name and a key, and a user needs a name and a room.
			if (myName == string.Empty || (Facilitator ? clave : room) == string.Empty)
				AuthMessage = Facilitator ? I18n.i18n.tr("Escribe tu nombre y tu clave") : I18n.i18n.tr("Escribe tu nombre y el de la sala");
			else
				Connect(-1);
		}
	}

	// One button for each use of the account that its counts allow.
	void BonusWindow()
	{
		int bonus = gameManager.getBonus(), miniBonus = gameManager.getMiniBonus(), y = 300;
		GUI.Box(new Rect(312, 200, 400, 360), I18n.i18n.tr("Iniciar una sesión"));
		GUI.Label(new Rect(332, 235, 360, 27), I18n.i18n.tr("Bonos: {0}   Mini bonos: {1}", bonus, miniBonus));
		GUI.Label(new Rect(332, 265, 360, 30), AuthMessage);
		if (miniBonus > 0 && GUI.Button(new Rect(362, y, 300, 30), I18n.i18n.tr("Mini bono")))
			Connect(0);
		// Shows one button for each n from 1 to the smaller of 5 and the bonus count. With 3
		// bonuses, Usar 1, 2 and 3 appear at y 335, 370 and 405, and Tarifa plana then sits at
		// 440.
		for (int n = 1; n <= 5 && n <= bonus; n++)
		{
			y += 35;
			if (GUI.Button(new Rect(362, y, 300, 30), I18n.i18n.tr("Usar {0} bonos", n)))
				Connect(n);
		}
		if (TarifaPlana && GUI.Button(new Rect(362, y + 35, 300, 30), I18n.i18n.tr("Tarifa plana")))
			Connect(99);
	}

	void RoomBar()
	{
		GUI.Box(new Rect(0, 728, 1024, 40), string.Empty);
		if (Facilitator)
			GUI.Label(new Rect(10, 735, 400, 27), I18n.i18n.tr("Usuarios en la sala: {0}", gameManager.UsersOnline()));
		else
			GUI.Label(new Rect(10, 735, 400, 27), gameManager.getMyRole());
		if (GUI.Button(new Rect(904, 733, 110, 30), I18n.i18n.tr("Salir")))
		{
			gameManager.Disconnect();
			// After leaving, a facilitator goes back to a full login, while a user keeps the name
			// and room.
			if (Facilitator) ShowLogin();
			else ShowUserLogin();
		}
	}
}
