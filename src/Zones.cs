using UnityEngine;

// Three bands or four quadrants laid over the scene, each with its label.
public class Zones : MonoBehaviour
{
	private bool			shown				= false;
	private bool			isFranja			= true;
	private string[]		labels				= new string[4];

	public void SetZonesLayer(bool isFranja, string l1, string l2, string l3, string l4)
	{
		Debug.Log("SetZonesLayer: franjas=" + isFranja);
		this.isFranja = isFranja;
		labels = new string[] { l1, l2, l3, l4 };
		shown = true;
	}

	public void UnsetZonesLayer()
	{
		shown = false;
	}

	// Shows the zones now shown here to the users.
	public void SynchZones()
	{
		if (shown)
			GetComponent<GameManager>().SendRPC("ZoneShow", isFranja, labels[0], labels[1], labels[2], labels[3]);
	}

	void OnGUI()
	{
		if (!shown) return;
		GetComponent<ConnectionGUI>().SetGUIScaling();
		for (int i = 0; i < (isFranja ? 3 : 4); i++)
		{
			if (isFranja)
				GUI.Box(new Rect(i * 341, 50, 341, 670), labels[i]);
			else
				GUI.Box(new Rect(i % 2 * 512, 50 + i / 2 * 335, 512, 335), labels[i]);
		}
	}
}
