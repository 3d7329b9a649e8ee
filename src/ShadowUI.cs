using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShadowUI : MonoBehaviour
{
	private Dictionary<string, ToyData> oToys = new Dictionary<string, ToyData>();
    
	private GameManager gameManager;
	private ConnectionGUI conGUI;
	
	public GameObject Toys;
	public GameObject netcode;
	public GUISkin sfsSkin;
	public Transform[] placementPrefabs;
	private Rect window = new Rect(250, 50, 400, 300);

	private string sceneName = string.Empty;
	
	private bool bneedRefocus = true; // Position keyboard in multiple textfield that open at the same time

	//Save items
	private bool showSaved = false;
    private bool bAskDescription = false;
	private string sDescription = string.Empty;

	// Display zones
	private bool bShowZonesWindow = false;
	private List<Transform> freeToys = new List<Transform>();
	public GameObject ActiveToys;
	private bool bFrameLayout = true;
	private string sFranja1 = string.Empty;
	private string sFranja2 = string.Empty;
	private string sFranja3 = string.Empty;
	private string sCuadrante1 = string.Empty;
	private string sCuadrante2 = string.Empty;
	private string sCuadrante3 = string.Empty;
	private string sCuadrante4 = string.Empty;
    
	private string[] infoArray = new string[540];
	private int[] slotArray = new int[540];
	private int numSaves = 0;
	private Vector2 scrollPosition;
	
	
	public class ToyData
	{
		public Vector3 pos;
		public Quaternion rot;
		public Color color;
 
		public ToyData(Vector3 _pos, Quaternion _rot, Color _color)
		{
			pos = _pos;
			rot = _rot;
			color = _color;
		}
	}
	
	private void Awake()
    {
		gameManager = netcode.GetComponent<GameManager>();
		conGUI = netcode.GetComponent<ConnectionGUI>();
    }
	
	private void Start()
	{
		// Origins must be recorded before FreeWilly moves the free toys, or the random positions
		// would be stored as their origins.
		getOrigins();
		FreeWilly();
        HideToys();
	}

	/*** 
	* At the start of the scene we need to record the initial position of each toy so we can reset it.
	* Initialized the variables to their default values.
	*/
	public void getOrigins()
	{	
		// Children without SetToyColor are skipped and get no ToyData, so any lookup in oToys by
		// their name will throw.
		foreach(Transform toy in Toys.transform)
        {
			SetToyColor setToyColor = toy.GetComponent<SetToyColor>();
			if (setToyColor == null)
                continue;
			
			ToyControl toyControl = toy.GetComponent<ToyControl>();
			oToys.Add(toy.name, new ToyData(toyControl.GetOrigPos(), toyControl.GetOrigRot(), setToyColor.mainColor));
			
			// Visibility is read before SetVisible(true) below. Only toys that were already
			// visible become free toys for guests.
			if (!conGUI.Facilitator && toyControl.Visible) // Build list of free toys
				freeToys.Add(toy);
			
			toyControl.SetVisible(true); // If first time that lights go on, will unlock all toys
        }
	}

	/*
	* Only on GuestMode, Un-Hide all free toys and set them free in the wide world
	*/
	private void FreeWilly()
	{
		foreach(Transform toy in freeToys)
        {
			ToyControl toyControl = toy.GetComponent<ToyControl>();
			if (!conGUI.Facilitator && toyControl.Visible)
			{
				Debug.Log("FreeWilly: toy="+toy.name); 
				toyControl.SetUnfreeze();
				toy.transform.parent = ActiveToys.transform; 
				// Guest toys are scattered at random integer positions in x -3..2, y -1..9 and z
				// -5..4, because Random.Range with ints excludes the upper bound.
				toy.transform.position = new Vector3( Random.Range(-3,3), Random.Range(-1, 10), Random.Range(-5,5));
				toy.transform.rotation = Quaternion.Euler(Random.Range(11,11), Random.Range(-180,180), Random.Range(11,11));   
			}
        }
	}
	
	/*
	* This function does a complete reset of all toys moving them back to the Toys container. 
	* Will undo any physics effect and set correct scale in case any toy is in scaling mode
	*/
	public void ResetPositions()
	{	
		Toys.transform.position  = new Vector3(Toys.transform.position.x, 20f, Toys.transform.position.z);
		Toys.transform.rotation  = Quaternion.identity;
		
		// whatever was in the ActiveToys queue, put it back where it came from
		List<Transform> aList = new List<Transform>();
		foreach(Transform toy in ActiveToys.transform)
		{
			aList.Add(toy);
		}
		foreach(Transform toy in aList)
		{
			toy.parent = Toys.transform;
		}
		
		// Reset all toys now in Toys
		foreach(Transform toy in Toys.transform)
        {
			// The selector label lives in the Toys container but has no ToyControl, so it must be
			// skipped.
			if (toy.name == "lblSelecciona")
				continue;

			toy.GetComponent<ToyControl>().ResetToy();
        }
		
		HideToys();
	}

	/*
	* Hide the Toys item container
	*/
	public void HideToys()
	{
		Toys.transform.position = new Vector3(Toys.transform.position.x, 20f, Toys.transform.position.z);
		Toys.SetActive(false);
	}

	/*
	* Toggle the Toys item container
	*/
	public void ShowToySelector()
	{
		// The selector counts as shown only at exactly y = 4. HideToys always moves it to y = 20,
		// so the toggle stays consistent.
		if(Toys.transform.position.y == 4f)
		{
			HideToys();
		}
		else
		{
			Toys.transform.position = new Vector3(Toys.transform.position.x, 4f, Toys.transform.position.z);
			Toys.SetActive(true);
			Camera.main.gameObject.SendMessage("SoftResetCamera");
		}
	}
	
	/*
	* Get the expert toys active in scene (not stored)
	*/
	public GameObject getActiveToys()
	{
		return ActiveToys;
	}

	/*
	* Main GUI layout routine.
	* Depending on participant kind (Facilitator/Guest) and app state shows a different user interface and corresponding functions
	*/
	private void OnGUI()
	{
		conGUI.SetGUIScaling();
		bool bFacilitatorMode = conGUI.Facilitator;
		bool bGUIOn = conGUI.IsOptionsShowing();

		// A facilitator who has not passed authentication sees none of this GUI, including the
		// load, save and zones windows.
		if (bFacilitatorMode && !conGUI.AuthPassed)		// No password yet... don't show yourself
			return;

		var buttonStyle = new GUIStyle(sfsSkin.button) { fontSize = 16 }; // Style for standard buttons
		if (bFacilitatorMode && bGUIOn)  // We are showing the options of the facilitator user interface
		{
			bool bRoomClosed = this.conGUI.ClosedRoom;
			bool bSynchLabels = this.gameManager.SynchLabels;
			bool bSynchCamera = this.gameManager.SynchCamera;
			bool bSynchZones = this.gameManager.SynchZones;

			var windowStyle = new GUIStyle(GUI.skin.window) {fontSize = 16}; // Style for the main window title 'Opciones' and background
			var toggleStyle = new GUIStyle(sfsSkin.toggle) {fontSize = 16}; // Style for all toggles

			GUILayout.BeginArea(new Rect(2, 218, 230, 300), I18n.i18n.tr("Opciones"), windowStyle);
				GUILayout.Space(10);		
                if (!conGUI.GuestMode) // Facilitators only, not in sandbox mode
                {
                    // The previous value is kept so SetClosedRoom runs only on the frame the
                    // toggle flips.
                    bool bsRoomClosed = bRoomClosed;
                    bRoomClosed = GUILayout.Toggle(bRoomClosed, I18n.i18n.tr("Cerrar puerta de la sala"), toggleStyle);
                    bSynchLabels = GUILayout.Toggle(bSynchLabels, I18n.i18n.tr("Mostrar etiquetas"), toggleStyle);
                    // The setters are called only when a toggle changes. Calling them on every
                    // OnGUI pass would repeat them several times per frame.
                    if (bSynchLabels != this.gameManager.SynchLabels)
						this.gameManager.SetSynchLabels(bSynchLabels);
                    if (bRoomClosed != bsRoomClosed)
                        this.conGUI.SetClosedRoom(bRoomClosed);
                }

				bSynchCamera = GUILayout.Toggle(bSynchCamera, I18n.i18n.tr("Sincronizar cámara"), toggleStyle);
				GUILayout.Space(5);		

				if (bSynchCamera != this.gameManager.SynchCamera)
					this.gameManager.SetSynchCamera(bSynchCamera);

				// Etiquetar Muñeco
				if (GUILayout.Button(I18n.i18n.tr("Etiquetar Muñeco"), buttonStyle))  
				{
					gameManager.AssignLabel();
				}

				GUILayout.Space(6);		

				// Guardar Escena
				if (GUILayout.Button(I18n.i18n.tr("Guardar Escena"), buttonStyle))
				{
					SaveToys();
				}

				GUILayout.Space(4);

				// Cargar Escena
				if (GUILayout.Button(I18n.i18n.tr("Cargar Escena"), buttonStyle))
				{
					LoadToys();
					gameManager.ResetFirstPerson();
				}

				GUILayout.Space(6);

				// Reiniciar viñeta
				if (GUILayout.Button(I18n.i18n.tr("Reiniciar viñeta"), buttonStyle))
				{
					// The scene name is cleared so the label of a previously loaded scene
					// disappears after the reset.
					sceneName = string.Empty;
					ResetGame();
				}

				GUILayout.Space(4);
				// Primera persona
				GUILayout.BeginHorizontal();
					if (GUILayout.Button(I18n.i18n.tr("Primera persona"), buttonStyle))
					{
						gameManager.FirstPerson();
					}
					// Restore camera controls
					if (GUILayout.Button("[x]", GUILayout.ExpandWidth(false)))
					{
						gameManager.ResetFirstPerson();
					}
				GUILayout.EndHorizontal();

				GUILayout.Space(4);
				
				// Zonas layout
				GUILayout.BeginHorizontal();
					if (!gameManager.ShowZones)
					{
						if (GUILayout.Button(I18n.i18n.tr("Ver Zonas"), buttonStyle))
						{
							bShowZonesWindow = true;
						}
					}
					else
					{
						if (GUILayout.Button(I18n.i18n.tr("Ocultar Zonas"), buttonStyle))
						{
							gameManager.HideZonesLayer();
						}
						bool bTemp = bSynchZones;
						bSynchZones = GUILayout.Toggle(bSynchZones, I18n.i18n.tr("Mostrar"), toggleStyle);
						if (bSynchZones != bTemp)
							gameManager.SetSynchZones(bSynchZones);
					}
				GUILayout.EndHorizontal();
				
				GUILayout.EndArea();
		}

		// *************************************************************************
		// student OR other options screen controls

		// Choose a figure, not while on demo mode
		if ((gameManager.isAllToysAllowed()) || conGUI.Facilitator) // Facilitators (expert mode) also in saved scenes show all toys
		{
			if (GUI.Button(new Rect(659, 10, 120, 30), I18n.i18n.tr("Elegir muñeco"))) 
			{
				ShowToySelector();
			}
		}

		if (!gameManager.isToyAllowed() && !conGUI.Facilitator && !conGUI.isConnected())
		{
		}

		// Show current scene name, if any
		if (sceneName != string.Empty)
		{
			GUI.Label(new Rect(10, 20, 400, 30), I18n.i18n.tr("Escena") + ": " + sceneName, buttonStyle);
		}

		//Load scenes
		if (showSaved)
		{
			window = GUI.Window(4, window, LoadScenesWindow, I18n.i18n.tr("Carga una escena"), buttonStyle);
		}
		
		if (bAskDescription)
		{
			LoadAskDescriptionWindow();
		}
		
		if (bShowZonesWindow)
		{
			ZonesWindow();
		}
	}

	/*
	* Scene GameReset
	*/
	private void ResetGame()
	{
		gameManager.GameReset();
		gameManager.SendRPC("GameReset", string.Empty);
	}

	/*
	* Only logs its call
	*/
	private void SetupGame()
	{
		Debug.Log("SetupGame");
	}
	
	/*
	* Only logs its call
	*/
	private void SetupDisconnectedGame()
	{
		Debug.Log("SetupDisconnectedGame");
	}

	// Window to put zones or cuadrants with labels
	private void ZonesWindow()
	{
		int windowPosX = 312;
		int windowPosY = 209;
		var labelStyle = new GUIStyle(sfsSkin.label) { fontSize = 18 };
		var buttonStyle = new GUIStyle(sfsSkin.button) { fontSize = 18 };
		var textFieldStyle = new GUIStyle(GUI.skin.textField) { fontSize = 18 };
		var toggleStyle = new GUIStyle(sfsSkin.toggle) { fontSize = 16 };
		var boxStyle = new GUIStyle(GUI.skin.box) { fontSize = 18 };
		boxStyle.normal.textColor = Color.yellow;

		// Enter Description
		GUI.Box( new Rect(windowPosX, windowPosY, 400, 350), I18n.i18n.tr("Zonas"), boxStyle);
		GUI.Label(new Rect(windowPosX + 10, windowPosY + 30, 350, 100), I18n.i18n.tr("Elije la Disposición y las etiquetas"), labelStyle);
			// Toggle to switch between options
			bool bTemp = bFrameLayout;
			bFrameLayout = GUI.Toggle(new Rect(windowPosX + 20, windowPosY + 65, 250, 21), bFrameLayout, I18n.i18n.tr("Tres Franjas"), toggleStyle);
			bFrameLayout = (!GUI.Toggle(new Rect(windowPosX + 200, windowPosY + 65, 250, 21), !bFrameLayout, I18n.i18n.tr("Cuadrantes"), toggleStyle));
			// A layout switch forces a refocus, so the first field of the newly shown layout gets
			// focus and its defaults load.
			bneedRefocus = (bneedRefocus || (bTemp != bFrameLayout));
			
			if (bFrameLayout) // Show the frames entries
			{
				if (bneedRefocus) // Initialize texts first time it is shown
				{
					GUI.FocusControl("inputFranja1");
					bneedRefocus = false;
					
					// Stored or translated defaults are loaded only while the first field is still
					// empty, so edits in progress are kept.
					if (sFranja1 == string.Empty)
					{
						sFranja1 = PlayerPrefs.GetString("franja1", I18n.i18n.tr("Pasado"));
						sFranja2 = PlayerPrefs.GetString("franja2", I18n.i18n.tr("Presente"));
						sFranja3 = PlayerPrefs.GetString("franja3", I18n.i18n.tr("Futuro"));
					}
				}
				
				GUI.Label(new Rect(windowPosX + 10, windowPosY + 110, 100, 27), I18n.i18n.tr("Franja") + " 1: ", labelStyle);
				GUI.SetNextControlName("inputFranja1");
				sFranja1 = GUI.TextField(new Rect(windowPosX+100, windowPosY + 110, 250, 27), sFranja1, textFieldStyle);

				GUI.Label(new Rect(windowPosX + 10, windowPosY + 150, 100, 27), I18n.i18n.tr("Franja") + " 2: ", labelStyle);
				GUI.SetNextControlName("inputFranja2");
				sFranja2 = GUI.TextField(new Rect(windowPosX+100, windowPosY + 150, 250, 27), sFranja2, textFieldStyle);

				GUI.Label(new Rect(windowPosX + 10, windowPosY + 190, 100, 27), I18n.i18n.tr("Franja") + " 3: ", labelStyle);
				GUI.SetNextControlName("inputFranja3");
				sFranja3 = GUI.TextField(new Rect(windowPosX+100, windowPosY + 190, 250, 27), sFranja3, textFieldStyle);
			}
			else // show the cuadrants entries
			{
				if (bneedRefocus) // Initialize texts first time it is shown
				{
					GUI.FocusControl("inputZona1");
					bneedRefocus = false;
					
					if (sCuadrante1 == string.Empty)
					{
						sCuadrante1 = PlayerPrefs.GetString("zona1", I18n.i18n.tr("Zona") + " 1");
						sCuadrante2 = PlayerPrefs.GetString("zona2", I18n.i18n.tr("Zona") + " 2");
						sCuadrante3 = PlayerPrefs.GetString("zona3", I18n.i18n.tr("Zona") + " 3");
						sCuadrante4 = PlayerPrefs.GetString("zona4", I18n.i18n.tr("Zona") + " 4");
					}
				}

				GUI.Label(new Rect(windowPosX + 10, windowPosY + 110, 100, 27), I18n.i18n.tr("Zona") + " 1: ", labelStyle);
				GUI.SetNextControlName("inputZona1");
				sCuadrante1 = GUI.TextField(new Rect(windowPosX+100, windowPosY + 110, 250, 27), sCuadrante1, textFieldStyle);

				GUI.Label(new Rect(windowPosX + 10, windowPosY + 150, 100, 27), I18n.i18n.tr("Zona") + " 2: ", labelStyle);
				GUI.SetNextControlName("inputZona2");
				sCuadrante2 = GUI.TextField(new Rect(windowPosX+100, windowPosY + 150, 250, 27), sCuadrante2, textFieldStyle);
				
				GUI.Label(new Rect(windowPosX + 10, windowPosY + 190, 100, 27), I18n.i18n.tr("Zona") + " 3: ", labelStyle);
				GUI.SetNextControlName("inputZona3");
				sCuadrante3 = GUI.TextField(new Rect(windowPosX+100, windowPosY + 190, 250, 27), sCuadrante3, textFieldStyle);

				GUI.Label(new Rect(windowPosX + 10, windowPosY + 230, 100, 27), I18n.i18n.tr("Zona") + " 4: ", labelStyle);
				GUI.SetNextControlName("inputZona4");
				sCuadrante4 = GUI.TextField(new Rect(windowPosX+100, windowPosY + 230, 250, 27), sCuadrante4, textFieldStyle);
			}

			// Show the buttons for confirmation
			if (GUI.Button(new Rect(windowPosX + 90, windowPosY + 280, 100, 30), I18n.i18n.tr("Activar"), buttonStyle))
			{	// Note that the customized labels are also sent in static way here, has been tested to be reliable,
				// also good for students coming in latter
				bShowZonesWindow = false;
				// The entered labels are saved to PlayerPrefs only on Activar, so Cancelar leaves
				// the stored defaults unchanged.
				if (bFrameLayout)
				{
					gameManager.ShowZonesLayer(true, sFranja1, sFranja2, sFranja3, string.Empty);
					PlayerPrefs.SetString("franja1", sFranja1);
					PlayerPrefs.SetString("franja2", sFranja2);
					PlayerPrefs.SetString("franja3", sFranja3);
				}
				else
				{
					gameManager.ShowZonesLayer(false, sCuadrante1, sCuadrante2, sCuadrante3, sCuadrante4);
					PlayerPrefs.SetString("zona1", sCuadrante1);
					PlayerPrefs.SetString("zona2", sCuadrante2);
					PlayerPrefs.SetString("zona3", sCuadrante3);
					PlayerPrefs.SetString("zona4", sCuadrante4);
				}
			}
		
			if (GUI.Button(new Rect(windowPosX + 210, windowPosY + 280, 100, 30), I18n.i18n.tr("Cancelar"), buttonStyle))
			{
				bShowZonesWindow = false;
			}
	}
	
	/*
	 * Asks the user to enter a description to be saved along with the current scene
	 */
    private void SaveToys() 
    {
		Debug.Log("SaveToys called...");
        bAskDescription = true;
		// This flag is shared with the zones window. Setting it here focuses the description field
		// when the dialog opens.
		bneedRefocus = true;
		sDescription = string.Empty;
	}
	
	/*
	 * Saves the scene in the first free save slot and updates the titles array
	 */
	private void DoSaveToys(string description)
	{
        // This takes the lowest slot without a title key, so slots freed by deleted saves are
        // reused before higher ones.
        int saveSlot = 0;
        while (PlayerPrefs.HasKey("ScInfo_" + saveSlot))
        {
            saveSlot++;
        }

        Debug.Log("SaveToys: Firts free slot: " + saveSlot);
        SaveScene(saveSlot, System.DateTime.Now.ToString() + ":  " + description);
	
		gameObject.GetComponent<Message>().Str = I18n.i18n.tr("Escena guardada") + " !";
        // The titles are reloaded so the next load window lists the new save. Only slots 0 to 539
        // are scanned there.
        LoadTitles();
	}

	/*
	* Sets the boolean in which we define whether we are loading toys or not (Variable = 'showSaved')
	*/
	private void LoadToys() 
	{
		showSaved = true;
	}

	/*
	 * Read all the titles that can be found in the save slots, and put it in the array, 
	 */
	private void LoadTitles() 
	{
		numSaves = 0;
 
		// The list entries are packed in slot order. slotArray maps each list position back to its
		// PlayerPrefs slot number.
		for (int i = 0; i < infoArray.Length; i++)
		{
			if (PlayerPrefs.HasKey("ScInfo_" + i))
			{
				string scene_name = PlayerPrefs.GetString("ScInfo_" + i);
				infoArray[numSaves] = scene_name;
				slotArray[numSaves] = i;
				numSaves++;
			}
			else
			{
				infoArray[i] = string.Empty;
				slotArray[i] = -1;
			}
		}
	}

	/*
	 * Shows the window for loading a scene, it has a close button on the top left
	 * After loading the titles, each title is used to populate a button entry (loads the corresponding scene)
     */
    private void LoadScenesWindow(int id)
    {
        GUI.skin = sfsSkin;
		GUIStyle close_button = GUI.skin.GetStyle("close_button");
		
		if (GUI.Button(new Rect(4, 4, close_button.normal.background.width, close_button.normal.background.height), "", "close_button"))
        {
			showSaved = false;
        }

		// Titles are loaded lazily the first time the window draws with an empty list. After that
		// they are reloaded only by DoSaveToys.
		if (numSaves == 0)
		{
			LoadTitles();
		}			

		// If there are still no titles after reloading, a message is shown and the window closes
		// without drawing a list.
		if (numSaves == 0)
		{
			gameObject.GetComponent<Message>().Str = I18n.i18n.tr("No hay escenas guardadas");
			showSaved = false;
			return;
		}
	
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		// The list is drawn from the highest list index down, so the newest slot appears on top.
		for (int i = numSaves - 1; i > -1 ; i--) // show them going from last to first
		{
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(infoArray[i]))
			{
				StartCoroutine(LoadScene(i));
			}
			GUILayout.EndHorizontal();
			GUILayout.Space(3);
		}
		GUILayout.EndScrollView();

        GUI.DragWindow();
	}

	/*
	 * Window asking the user to type a short title/description for the current scene
	 */
    private void LoadAskDescriptionWindow()
	{
		int windowPosX = 377;
		int windowPosY = 326;
		
		var labelStyle = new GUIStyle(sfsSkin.label) { fontSize = 18 };
		var buttonStyle = new GUIStyle(sfsSkin.button) { fontSize = 18 };
		var textFieldStyle = new GUIStyle(GUI.skin.textField) { fontSize = 18 };
		var boxStyle = new GUIStyle(GUI.skin.box) { fontSize = 18 };
		boxStyle.normal.textColor = Color.yellow;


		// Enter Description
		GUI.Box( new Rect(windowPosX, windowPosY, 270, 195), I18n.i18n.tr("Guardar Escena"), boxStyle);
		GUI.Label(new Rect(windowPosX + 10, windowPosY + 30, 250, 100), I18n.i18n.tr("Da un nombre a esta Escena"), labelStyle);
		
		// Text input
		GUI.SetNextControlName("inputLabel2");
		sDescription = GUI.TextField(new Rect(windowPosX+50, windowPosY + 60, 167, 27), sDescription, textFieldStyle);
		if (bneedRefocus)
		{
			GUI.FocusControl("inputLabel2");
			bneedRefocus = false;
		}

		// Catch ENTER key
		if (Event.current.type == EventType.KeyDown && Event.current.character == '\n')
		{
			bAskDescription = false;
			DoSaveToys(sDescription);
		}
		
		// Show the button for confirmation
		if (GUI.Button(new Rect(windowPosX + 30, windowPosY + 130, 100, 30), I18n.i18n.tr("Guardar"), buttonStyle))
		{
			bAskDescription = false;
			DoSaveToys(sDescription);
		}
		
		if (GUI.Button(new Rect(windowPosX + 150, windowPosY + 130, 100, 30), I18n.i18n.tr("Cancelar"), buttonStyle))
		{
			bAskDescription = false;
		}
	}

	/*
	 * Loads a scene from a 'save slot'
	 * ShadowUI.OnGUI() asks for the list of scenes...
	 */
	private IEnumerator LoadScene(int saveSlot) 
	{
		// The window closes and the scene name is set before the reset. Every client gets
		// GameReset before the imported toys are sent.
		showSaved = false;
		sceneName = infoArray[saveSlot];

		// Informa a todos del reset del juego!
		gameManager.GameReset();
		gameManager.SendRPC("GameReset", string.Empty);

		Debug.Log("LoadScene: Loading slot:" + saveSlot);
		if (PlayerPrefs.HasKey("ScData_" + saveSlot))
		{
			string scene_data = PlayerPrefs.GetString("ScData_" + saveSlot);
			ImportString(scene_data);
		}
		
		// This waits one frame so the imported toys and their parents are in place before their
		// state is broadcast.
		yield return new WaitForEndOfFrame();

		// Let all connections able to update their pointers
		if (ActiveToys.transform.childCount > 0)
		{
			ActiveToys.BroadcastMessage("ConfirmLine");
			ActiveToys.BroadcastMessage("ConfirmLabel");

			if (gameManager.isConnected())
			{
				ActiveToys.BroadcastMessage("SendPosition");
				ActiveToys.BroadcastMessage("SendLabel");
				// The lines are sent 0.2 s later, after the position and label messages, so
				// receivers already have the toys the lines point to.
				Invoke("SendLinesForActiveToys", 0.2f);
			}
		}
	}

	/*
	* Finally establish the connection lines between active toys
	* Called by @LoadScene()
	*/
	void SendLinesForActiveToys()
	{
		ActiveToys.BroadcastMessage("SetLines", SendMessageOptions.DontRequireReceiver);
	}

	/*
	 * Import a scene from the stored string, aka the saveSlot, which has the scene information
	 * ...can be updated to allow more information to be exported, i.e rotation, state, color etc
	 */
	private void ImportString (string importString) 
	{
		int sceneToyCounter = 0;
		
		// Each pass cuts one toy entry ending in '|'. The loop stops when no '|' is left or the
		// remaining text starts with '|', so an empty entry ends the import.
		while (importString.IndexOf("|") >= 1)
		{
			// Working on a string and removing one toy piece from it on each pass
			string toyImport = importString.Substring(0, importString.IndexOf("|"));
			Transform importedToy = ImportToy(toyImport);
			
			// Reset orig otherwise the position would be out of scene
			ToyData aToy = oToys[importedToy.name];
			// The origin is reset from the values recorded at startup, so a later ResetToy returns
			// the toy to the Toys container and not to the loaded pose.
			importedToy.gameObject.GetComponent<ToyControl>().SetOrig(aToy.pos, aToy.rot);

			importString = importString.Substring(importString.IndexOf("|")+1);
			// The counter is checked before it is incremented, so at most 101 entries are imported
			// from one string before the loop gives up.
			if (sceneToyCounter >= 100)
			{
				Debug.LogError("ERROR, clearly a loop!");
				break;
			}
				
			sceneToyCounter++;
		}
		Debug.Log("ImportString: Loaded " + sceneToyCounter + " objects");
	}

	/*
	* Utility function just to parse a float that is sent as a string
	*/
	private float parseFloat(string strFloat)
	{
		// float.Parse uses the current culture, just like the string concatenation in SaveScene.
		// Saves load correctly only under the same decimal separator.
		return float.Parse(strFloat);
	}

	/*
	* Restores a toy from its saved line, keeping active toys in the ActiveToys container
	*/
	private Transform ImportToy (string line) 
	{
		// See SaveScene to know the ordering of these string tokens
		float posX = parseFloat(line.Substring(0, line.IndexOf("#")));
		line = line.Substring(line.IndexOf("#")+1);
		float posY = parseFloat(line.Substring(0, line.IndexOf("#")));
		line = line.Substring(line.IndexOf("#")+1);
		float posZ = parseFloat(line.Substring(0, line.IndexOf("#")));
		line = line.Substring(line.IndexOf("#")+1);
		float rotX = parseFloat(line.Substring(0, line.IndexOf("#")));
		line = line.Substring(line.IndexOf("#")+1);
		float rotY = parseFloat(line.Substring(0, line.IndexOf("#")));
		line = line.Substring(line.IndexOf("#")+1);
		float rotZ = parseFloat(line.Substring(0, line.IndexOf("#")));
		line = line.Substring(line.IndexOf("#")+1);
		// Scale and tag are written by SaveScene but skipped here. Restoring them means parsing
		// these four tokens instead.
		line = line.Substring(line.IndexOf("#")+1);	// scale X = NOT USED
		line = line.Substring(line.IndexOf("#")+1);	// scale Y = NOT USED
		line = line.Substring(line.IndexOf("#")+1);	// scale Z = NOT USED
		line = line.Substring(line.IndexOf("#")+1);	// tag = NOT USED
		int hasParent = int.Parse(line.Substring(0, line.IndexOf("#")));
		line = line.Substring(line.IndexOf("#")+1);
		string name = line.Substring(0, line.IndexOf("#"));
		line = line.Substring(line.IndexOf("#")+1);
		string sDest = line.Substring(0, line.IndexOf("#"));
		// The fields after the label, such as the idle state, are left in the line unread.
		line = line.Substring(line.IndexOf("#")+1);

		// Get optional Label; there could be none on this save
		string labelString = string.Empty;
		// Substring(0, -1) throws when no '#' is left, so entries without a label field load with
		// an empty label.
		try
		{
			labelString = System.Uri.UnescapeDataString(line.Substring(0, line.IndexOf("#")));
			line = line.Substring(line.IndexOf("#")+1);
		}
		catch (System.Exception)
		{
		}

		
		// A nonzero flag means the toy was constrained, that is still in the selector. It goes
		// back to its recorded origin pose instead of the saved one.
		if (hasParent != 0) // Also clear toys info (position at Toys container) but only of those in ToyData
		{
            ToyData aToy = oToys[name];
			// The indexer throws before this check on an unknown name, so this null test only
			// covers a stored null entry.
			if (aToy != null)
			{
				posX = aToy.pos.x;
				posY = aToy.pos.y;
				posZ = aToy.pos.z;
				rotX = aToy.rot.eulerAngles.x;
				rotY = aToy.rot.eulerAngles.y;
				rotZ = aToy.rot.eulerAngles.z;
			}
		}

		var myToy = gameManager.FindToy(name);
		Transform toy = myToy.transform;
		toy.position = new Vector3(posX, posY, posZ);
		toy.eulerAngles = new Vector3(rotX, rotY, rotZ);
		toy.name = name;

		// Restore toy parent and rigidbody/constraints, since toy stays into Toys (common container) or streams to ActiveToys container
		if (hasParent != 0)
		{
			toy.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
			toy.parent = Toys.transform;
		}
		else
		{
			toy.parent = ActiveToys.transform;
			toy.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		}

		// Restore original color
		ToyData aToy2 = oToys[toy.name];
        toy.gameObject.GetComponent<SetToyColor>().SetMainColor(aToy2.color);

		// Reset label state : position, state, etc
		toy.gameObject.GetComponent<ToyName>().ResetText();
		// ResetText comes first, so a toy loaded without a label does not keep text from before
		// the load.
		toy.gameObject.GetComponent<ToyName>().SetText(labelString); // Assign possible exported label
		
		// Send toy and dest node to add a line
		toy.gameObject.SendMessage("PrepareLine", sDest);
		
		return toy;
	}

	/*
	 * This function just fixes the float precision prior to storing it
	 * It truncates floats to 3 decimals
	*/
	private float CutOffPrecision(float value) 
	{
		// The value is floored, not rounded, so negative values move away from zero: 1.23456
		// becomes 1.234 and -1.23456 becomes -1.235.
		return (Mathf.Floor(value * 1000.0f) / 1000.0f);
	}

	/*
	* NOT USED
	*/
	private void DeleteLevel() 
	{
		try {
			foreach(Transform toy in Toys.transform)
			{
				if (toy.name != "lblSelecciona")
					Destroy(toy.gameObject);
			}
		}
		catch
		{
		}
	}

	/*
	 * Save a scene (slot and title at given slot)
	 * The scene information is a line with the following structure
	 * "PositionX#PositionY#PositionZ#"
	 * "RotationX#RotationY#RotationZ#"
	 * "ScaleX#ScaleY#ScaleZ#"
	 * "TagMarker#ToyWithParent#ToyName#LineDest#Label#IdleState#|"
	 * ...and this is repeated for each active toy in the scene
	 */
	private void SaveScene(int saveSlot, string title)
	{
		// The title key is written first. It marks the slot as taken for DoSaveToys and makes it
		// visible to LoadTitles.
		PlayerPrefs.SetString("ScInfo_" + saveSlot, title);

		string scene_items = string.Empty;
		string scene_item_string;
		int sceneToyCounter = 0;

		// Serialize each active toy
		foreach(Transform toy in ActiveToys.transform)
		{
			// Simple variables
			string toyName = toy.name;
			Transform aDest = toy.GetComponent<LinePointer>().GetDest();
			string sDest = string.Empty;
			// The Transform is tested for existence. The saved destination is the name of its
			// parent object, and FindToy resolves that name on load.
			if (aDest)
			{
				sDest = aDest.parent.gameObject.name;
			}
			int toyWithTag = -1;

			// Properties
			int toyWithParent = toy.GetComponent<Rigidbody>().constraints == RigidbodyConstraints.None ? 0 : 1;
			string labelString = toy.GetComponent<ToyName>().GetText();
			int toyIdleState = 1;

			// Send the values we need for the copy of the toy
			// Position, rotation, scale, tag state, parent yes/no, name, line destination, label
			scene_item_string = string.Empty 
				+ CutOffPrecision(toy.transform.position.x) + "#"
				+ CutOffPrecision(toy.transform.position.y) + "#"
				+ CutOffPrecision(toy.transform.position.z) + "#"
				+ CutOffPrecision(toy.transform.rotation.eulerAngles.x) + "#"
				+ CutOffPrecision(toy.transform.rotation.eulerAngles.y) + "#"
				+ CutOffPrecision(toy.transform.rotation.eulerAngles.z) + "#"
				+ CutOffPrecision(toy.transform.localScale.x) + "#"
				+ CutOffPrecision(toy.transform.localScale.y) + "#"
				+ CutOffPrecision(toy.transform.localScale.z) + "#"
				+ toyWithTag + "#"
				+ toyWithParent + "#"
				+ toyName + "#"
				+ sDest + "#"
				+ System.Uri.EscapeDataString(labelString) + "#"
				+ toyIdleState + "#";
			// Every entry ends with "#|". ImportString depends on this terminator to find the end
			// of each entry.
			scene_items = scene_items + scene_item_string + "|" ;
			
			sceneToyCounter++;
		}

		PlayerPrefs.SetString("ScData_" + saveSlot, scene_items);
		Debug.Log("Saved to:  ScData_" + saveSlot);
	}
}
