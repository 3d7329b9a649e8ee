// The start's scene: builds the objects and sets the inspector fields that the scripts read, as Unity's scene does.
// Missing art (materials, the GUISkin and its close_button style) is a blank placeholder.
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the client's objects and wires the inspector fields between them. Toys is the selector
/// that holds the toys before they come into play, and activeToys is the parent of the toys in
/// play.
/// </summary>
public class Scene
{
	public GameObject netcode, mainCamera, Toys, activeToys, timer, photoButton, fps, stars;
	static readonly string[] toyNames = { "Padre", "Madre", "Hijo", "Hija" };
	static readonly Color[] toyColors = { Color.red, Color.blue, Color.green, Color.black };

	public static Scene Build(bool facilitator, string serverHost, int serverPort)
	{
		var s = new Scene();
		s.netcode = new GameObject("netcode");
		var gm = s.netcode.AddComponent<GameManager>();
		var con = s.netcode.AddComponent<ConnectionGUI>();
		con.Facilitator = facilitator;
		con.ServerIP = serverHost;
		con.ServerPort = serverPort;
		s.netcode.AddComponent<UsersGUI>();
		s.netcode.AddComponent<Chat>();
		s.netcode.AddComponent<Zones>();

		s.Toys = new GameObject("_Toys");
		// Lifts the selector above the play area. A toy taken from it is moved to height 3 near
		// the origin by ToyControl.OnMouseDown.
		s.Toys.transform.position = new Vector3(0, 20, 0);
		s.activeToys = new GameObject("_ActiveToys");
		// Adds four toys, lego1 to lego4, with the names and colours at the same index.
		for (int i = 0; i < toyNames.Length; i++) s.AddToy(i);
		new GameObject("lblSelecciona").transform.parent = s.Toys.transform;

		s.mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
		s.mainCamera.AddComponent<Camera>();
		// Supplies the close_button custom style that ShadowUI gets through sfsSkin, with a blank
		// 16x16 texture as its background.
		var skin = new GUISkin { customStyles = new[] { new GUIStyle { name = "close_button", normal = new GUIStyleState { background = new Texture2D(16, 16) } } } };
		var ui = s.mainCamera.AddComponent<ShadowUI>();
		ui.Toys = s.Toys;
		ui.netcode = s.netcode;
		ui.ActiveToys = s.activeToys;
		ui.sfsSkin = skin;
		s.mainCamera.AddComponent<Message>().netcode = s.netcode;
		var selection = s.mainCamera.AddComponent<ToySelection>();
		selection.netcode = s.netcode;
		selection.Toys = s.Toys;
		s.mainCamera.AddComponent<CameraControl>().netcode = s.netcode;

		s.timer = new GameObject("timer");
		s.timer.AddComponent<CountDown>().netcode = s.netcode;
		s.photoButton = new GameObject("PhotoButton");
		// A click on the photo button calls GameManager.TakePicture.
		s.photoButton.AddComponent<Button>().onClick.AddListener(gm.TakePicture);
		s.fps = new GameObject("FPS");
		s.fps.AddComponent<Text>();
		s.fps.AddComponent<FPSCounter>();
		s.stars = new GameObject("Stars");
		s.stars.AddComponent<CreateStarBackground>().starMaterial = new Material();

		// The GameManager fields are set only after every object they point to has been built.
		gm.Toys = s.Toys;
		gm.activeToys = s.activeToys;
		gm.timer = s.timer;
		gm.PhotoButton = s.photoButton;
		return s;
	}

	void AddToy(int i)
	{
		var toy = new GameObject("lego" + (i + 1));
		toy.transform.parent = Toys.transform;
		// Spaces the toys 2 apart and centres them on the selector: i = 0, 1, 2, 3 gives x = -3,
		// -1, 1, 3.
		toy.transform.localPosition = new Vector3(i * 2 - 3, 0, 0);
		// The toy starts frozen, as ToyControl.SetFreeze would leave it, until a click brings it
		// into the scene and unfreezes it.
		toy.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		toy.AddComponent<SetToyColor>().mainColor = toyColors[i];
		var control = toy.AddComponent<ToyControl>();
		control.netcode = netcode;
		// ToyControl applies Visible through SetVisible, which switches off every renderer under
		// the toy.
		control.Visible = false;
		var toyName = toy.AddComponent<ToyName>();
		toyName.netcode = netcode;
		toyName.Name = toyNames[i];
		toyName.ShortName = toyNames[i].ToLower();
		toy.AddComponent<LinePointer>().lineMaterial = new Material();
		// PlayerController starts disabled, and ToyControl.Update turns it on only while the toy
		// is moved on this client.
		toy.AddComponent<PlayerController>().enabled = false;
		var head = new GameObject("CentroGravedad");
		head.transform.parent = toy.transform;
		// Half a unit above the toy's origin, this child is what GravityAdjust takes as the centre
		// of mass.
		head.transform.localPosition = new Vector3(0, 0.5f, 0);
		toy.AddComponent<GravityAdjust>().centerOfMassObject = head.transform;
		// These six children carry the renderers that ToyControl.SetVisible switches on and off.
		foreach (string part in new[] { "Mesh1", "Mesh3", "Mesh4", "Mesh5", "Mesh6", "Mesh7" })
		{
			var mesh = new GameObject(part);
			mesh.transform.parent = toy.transform;
			mesh.AddComponent<MeshRenderer>();
		}
		var light = new GameObject("Light");
		light.transform.parent = toy.transform;
		light.AddComponent<Light>();
	}

	public static Vector3[] LineEnds(GameObject toy)
	{
		// Reads LinePointer's non-public instance field named line through reflection. If that
		// field is renamed, GetField returns null and the call throws a NullReferenceException.
		var line = (VectorLine)typeof(LinePointer).GetField("line", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(toy.GetComponent<LinePointer>());
		return line.drawn;
	}

	// The frame's GUI, the FPS text and the stars, then each toy in the scene with its position, label and line ends.
	public string Print()
	{
		var sb = new StringBuilder();
		foreach (Host.GuiItem item in Host.Screen)
			sb.AppendLine("[" + item.kind + (item.name != string.Empty ? " " + item.name : string.Empty) + "] " + item.text + (item.value != null ? " = " + item.value : string.Empty));
		sb.AppendLine("FPS " + fps.GetComponent<Text>().text + ", " + stars.GetComponent<CreateStarBackground>().stars.drawn.Length + " stars drawn");
		// Only toys under activeToys are listed, so toys still in the selector never appear.
		foreach (Transform toy in activeToys.transform)
		{
			var label = toy.GetComponent<ToyName>();
			sb.Append("toy " + toy.name + " at " + toy.position + (label.isTextShown() ? " label '" + label.GetText() + "'" : string.Empty));
			// The line ends are added only when GetDest reports a destination.
			if (toy.GetComponent<LinePointer>().GetDest())
				sb.Append(" line " + string.Join(" -> ", LineEnds(toy.gameObject).Select(p => p.ToString())));
			sb.AppendLine();
		}
		return sb.ToString();
	}
}
