using UnityEngine;

// On the main camera: picking a toy for the facilitator's actions or a user's choice, and the toy last taken or clicked.
public class ToySelection : MonoBehaviour
{
	public GameObject			netcode;
	public GameObject			Toys;
	public GameObject			Current				{ get; set; }
	private bool				selecting			= false;
	private bool				anyToy				= true;

	// true: any toy; false: only toys still in the selector.
	public void SetToySelection(bool any)
	{
		selecting = true;
		anyToy = any;
	}

	public void ResetToySelection()
	{
		selecting = false;
	}

	public void Reset()
	{
		Current = null;
	}

	public bool IsSelecting() { return selecting; }

	public void Pick(GameObject toy)
	{
		if (!anyToy && toy.transform.parent != Toys.transform)
		{
			Debug.Log("ToySelection: " + toy.name + " is not in the selector");
			return;
		}
		selecting = false;
		netcode.GetComponent<GameManager>().ToySelected(toy.name);
	}
}
