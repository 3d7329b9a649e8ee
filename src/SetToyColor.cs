/*
 * Gives the toy one color. At Start it reapplies the Inspector value. SetMainColor stores the
 * color, tints the meshes named Mesh3 to Mesh7 on this object or its children, and colors the
 * first Light found.
 */
using UnityEngine;

public class SetToyColor : MonoBehaviour
{
	public Color			mainColor;

	// Use this for initialization
	void Start()
	{		
		SetMainColor(this.mainColor);
	}

	public void SetMainColor(Color aColor)
	{
		this.mainColor = aColor;
		MeshRenderer[] items = this.gameObject.GetComponentsInChildren<MeshRenderer>();

		// Renderer.material gives each renderer its own material instance, so other toys that
		// share the material keep their color.
		foreach (Component item in items)		
		{	
			if (item.name == "Mesh3")
				item.GetComponent<Renderer>().material.color = mainColor;
			if (item.name == "Mesh4")
				item.GetComponent<Renderer>().material.color = mainColor;
			if (item.name == "Mesh5")
				item.GetComponent<Renderer>().material.color = mainColor;
			if (item.name == "Mesh6")
				item.GetComponent<Renderer>().material.color = mainColor;
			if (item.name == "Mesh7")
				item.GetComponent<Renderer>().material.color = mainColor;
		}

		Light light = transform.GetComponentInChildren<Light>();
		if (!light)
		{
			return;
		}
		// A black light would give no light, so grey is used instead.
		if (mainColor == Color.black)
		{
			light.color = Color.grey;
		}
		else 
		{
			light.color = mainColor;
		}

	}
}
