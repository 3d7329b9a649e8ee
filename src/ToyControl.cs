/*
 * Controls one toy. Awake records its starting pose, to which ResetToy returns it. Each frame,
 * Update enables PlayerController only while the toy is moved on this client, and sends its
 * position after a move. A click picks the toy during a selection, brings a selector toy into
 * play, makes a toy current for whoever may move every toy, or, in one-toy mode, draws a line from
 * this client's toy to the clicked one.
 */
using UnityEngine;

// A toy: its pose in the selector, visibility, freezing, and who may move it.
public class ToyControl : MonoBehaviour
{
	public GameObject			netcode;
	public bool					Visible				= true;
	private Vector3				origPos;
	private Quaternion			origRot;
	private GameManager			gameManager;
	private PlayerController	playerController;

	void Awake()
	{
		gameManager = netcode.GetComponent<GameManager>();
		playerController = GetComponent<PlayerController>();
		// This is the pose ResetToy goes back to, until SetOrig replaces it.
		origPos = transform.position;
		origRot = transform.rotation;
		SetVisible(Visible);
	}

	public Vector3 GetOrigPos() { return origPos; }
	public Quaternion GetOrigRot() { return origRot; }

	public void SetOrig(Vector3 pos, Quaternion rot)
	{
		origPos = pos;
		origRot = rot;
	}

	public void SetVisible(bool visible)
	{
		Visible = visible;
		foreach (Renderer item in GetComponentsInChildren<Renderer>())
			item.enabled = visible;
	}

	public void SetFreeze() { GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll; }
	/// <summary>
	/// None lets the rigidbody move and rotate freely again.
	/// </summary>
	public void SetUnfreeze() { GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None; }

	public void SetDirectPosition(Vector3 pos, Quaternion rot)
	{
		transform.position = pos;
		transform.rotation = rot;
	}

	// Back to the selector, frozen, with no line and no label.
	public void ResetToy()
	{
		SetFreeze();
		SetDirectPosition(origPos, origRot);
		GetComponent<LinePointer>().ResetMyLine();
		GetComponent<ToyName>().ResetText();
	}

	public void SendToysLine(string name, string dest, bool lookAt)
	{
		// Turns here before sending, and the RPC carries the same lookAt flag.
		if (lookAt) LookAt(dest);
		gameManager.SendRPC("SetToysLine", name, dest, lookAt);
	}

	public void SendResetToysLine(string name)
	{
		gameManager.SendRPC("ResetToysLine", name);
	}

	public GameObject FindToy(string name)
	{
		return gameManager.FindToy(name);
	}

	void SendPosition()
	{
		gameManager.SendPosition(transform);
	}

	// Turns to face that toy.
	void LookAt(string destName)
	{
		GameObject dest = FindToy(destName);
		if (dest == null) return;
		Vector3 d = dest.transform.position - transform.position;
		// Keeps only the yaw, so a height difference is ignored. A target straight along +x gives
		// Atan2(1, 0) = 90 degrees, facing +x.
		transform.rotation = Quaternion.Euler(0, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
	}

	bool isFree() { return gameManager.isFacilitator() || gameManager.isAllToysAllowed(); }

	// Moved here: this client's own toy, or, for whoever may move every toy, the toy last taken or clicked.
	bool isMovedHere()
	{
		// Only toys in play can be moved.
		if (transform.parent != gameManager.activeToys.transform) return false;
		// The allowed toy is matched by object name, such as lego2.
		if (gameManager.getToyAllowed() == name) return true;
		return isFree() && Camera.main.GetComponent<ToySelection>().Current == gameObject;
	}

	void Update()
	{
		// Set every frame, so control follows changes to the allowed toy or the current selection.
		playerController.enabled = isMovedHere();
		if (playerController.enabled && playerController.MovementDirty)
		{
			SendPosition();
			// Cleared after sending, so each change is sent once.
			playerController.MovementDirty = false;
		}
	}

	void OnMouseDown()
	{
		ToySelection selection = Camera.main.GetComponent<ToySelection>();
		bool mine = gameManager.getToyAllowed() == name;
		// An open selection takes the click before any other use.
		if (selection.IsSelecting())
		{
			selection.Pick(gameObject);
		}
		else if (transform.parent == gameManager.Toys.transform && (isFree() || mine))
		{
			Debug.Log("ToyControl: " + name + " comes into the scene");
			transform.parent = gameManager.activeToys.transform;
			// The toy enters at a random x and z between -1 and 1 at height 3, and unfrozen it
			// falls from there.
			transform.position = new Vector3(Random.Range(-1f, 1f), 3, Random.Range(-1f, 1f));
			SetUnfreeze();
			selection.Current = gameObject;
			SendPosition();
		}
		else if (isFree())
		{
			selection.Current = gameObject;
		}
		else if (gameManager.isOneToy())
		{
			GameObject myToy = gameManager.getMyToy();
			if (myToy != null && myToy.transform.parent == gameManager.activeToys.transform)
				myToy.GetComponent<LinePointer>().Make3Dline(mine ? null : transform);
		}
	}
}
