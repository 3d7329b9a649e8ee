using UnityEngine;
using System.Linq;
using System;

public class LinePointer : MonoBehaviour
{

	public Material							lineMaterial;
	public float							lineWidth			= 6f;
	public float							selectionSize		= 1.5f;
	public float							textureScale		= 4f;
	public float							alpha				= 0.8f;
	VectorLine								line;
	Vector3[]								linePoints;
	Transform								orig,dest;
	Transform								destObject;
	Transform								origObject;
	string									destToy			= string.Empty;


	// Use this for initialization
	void Awake()
	{				
		linePoints = new Vector3[2];
		// Needs a SetToyColor on the same object; the line takes its colour with this alpha.
		Color[] colors = new Color[] { this.GetComponent<SetToyColor>().mainColor };
		colors[0].a = alpha;
		line = new VectorLine("Line", linePoints, colors, lineMaterial, lineWidth);
		destObject = null;
		// Both ends attach to the "CentroGravedad" child, not the toy root.
		origObject = GetHead(this.transform);
	}

	public Transform GetDest()
	{
		return destObject;
	}

	public void Make3Dline(Transform destObj)
	{		
		if (destObj)
		{
			// destObject holds the target's head child, but peers are sent the toy's own name.
			destObject = GetHead(destObj.transform);
			this.gameObject.GetComponent<ToyControl>().SendToysLine(this.gameObject.name, destObj.gameObject.name, true);
		}
		else 
		{
			ResetLine();
		}
	}


	/*
	 * *****************************************************************
	sends to remote peers	
	resets this toy line
	also called from override to resolve toy deletion
	remote peers do: ResetToysLine
	*/
	public void ResetLine()
	{
		try 
		{		
			Vector.ZeroPointsInLine(line);
			Vector.DrawLine3D(line);
			destObject = null;
			this.gameObject.GetComponent<ToyControl>().SendResetToysLine(this.gameObject.name);
		} 
		catch (Exception)
		{
		}
	}

	/*
	*The action to reset this toys line
	*******************
	called from override to check a toy before its deleted
	*/
	public void ResetLineIf(GameObject Obj)
	{	
		if (destObject)
		{
			// destObject is the head, so its parent is the toy; either name counts as a match.
			if (destObject.parent.name == Obj.name || destObject.name == Obj.name)
			{
				ResetLine();
			}
		}
	}
	
	/*
	si y'a dest	-> this.source + dest.parent
	sinon -> this.source (ResetToysLine)
	*/

	public void SetLines()
	{
		
		if (destObject)
		{
			// The parent of the head is the toy, so peers get the toy name here too.
			this.gameObject.GetComponent<ToyControl>().SendToysLine(this.gameObject.name,  destObject.parent.gameObject.name, false);
		}
		else
		{
			this.gameObject.GetComponent<ToyControl>().SendResetToysLine(this.gameObject.name);
		}
	}

	/*
	******************************************************************
	resets this line on remote peer
	*/

	public void ResetToysLine(string name)
	{
		// Applies a peer's reset without sending anything back, so resets don't echo between
		// peers.
		Vector.ZeroPointsInLine(line);
		Vector.DrawLine3D(line);
		destObject = null;
	}

	public void ResetMyLine()
	{
		Vector.ZeroPointsInLine(line);
		Vector.DrawLine3D(line);
		destObject = null;
	}

	public void SetToysLine(string destname)
	{

		// An unknown name leaves any earlier destination in place.
		GameObject gameObj = this.gameObject.GetComponent<ToyControl>().FindToy(destname);
		if (gameObj == null)
		{
			Debug.Log("SetToysLine: dest not found:" + destname);
			return;
		}
		destObject = GetHead(gameObj.transform);
	}
	/*
	 * ************************************************************
	 (local)
	 destName is the name of the destination toy 
	 */
	private void PrepareLine(string destName)
	{
		destToy = destName;
	}


	/*
	 * ************************
	(local)
	 sets the line to the prepared destination toy
	*/
	private void ConfirmLine()
	{
		if (destToy != string.Empty)
		{
			SetToysLine(destToy);
		}
	}
	
	

	void Update()
	{

		if (destObject)
		{				
			// Refreshed every frame so the line follows toys as they move.
			linePoints[0] = GetCenterOfObject(origObject);
			linePoints[1] = GetCenterOfObject(destObject);
			linePoints[0].y += 0.3f;	// add a little height to the line (to be sure we can see it above the ground)
		}
	}

	void LateUpdate()
	{	
		try
		{
			if (destObject)
			{
				// Drawn after Update has set the points; a failed draw drops the destination and
				// drawing stops.
				Vector.DrawLine3D(line);
			}
		}
		catch (Exception)
		{		
			destObject = null;
		}
	}

	Vector3 GetCenterOfObject(Transform obj)
	{
		return new Vector3(obj.position.x, obj.position.y, obj.position.z);
	}

	Transform GetHead(Transform obj)
	{
		// Only direct children are searched; returns null when none is named "CentroGravedad".
		foreach(Transform child in obj)
		{
			if (child.name == "CentroGravedad")
			{
				return child;
			}
		}
		Debug.Log("GetHead: Point was not found");
		return null;

	}
}
