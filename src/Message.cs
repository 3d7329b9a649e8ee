/*
 * Shows a yellow, word-wrapped message window through immediate-mode GUI while Str is non-empty.
 * ShowMessage sets the text, and a scheduled CloseMessage clears it after Duration seconds.
 */
using UnityEngine;

public class Message : MonoBehaviour
{
    public GameObject       netcode;
	public string 			Str					= string.Empty;
	public float			Duration			= 5.0f;

		
	void OnGUI ()
	{
        netcode.GetComponent<ConnectionGUI>().SetGUIScaling();

		if (Str != string.Empty)
		{
			GUILayout.BeginArea(new Rect (330, 668, 325 , 65),"Mensaje", GUI.skin.window);
			GUIStyle Texto			= new GUIStyle();
			Texto.fontSize			= 18;
			Texto.wordWrap			= true;
			Texto.normal.textColor	= Color.yellow;
			GUILayout.Label (Str, Texto);
			GUILayout.EndArea ();
			// OnGUI can run several times per frame, so another CloseMessage is queued on every
			// pass, and the earliest one clears the text.
			Invoke("CloseMessage", Duration);		
		}
		else
		{
			// Once the text is empty, the CloseMessage calls still pending are dropped.
			CancelInvoke();
		}
	}

	public void ShowMessage( string str_ )
	{
		Str = str_;
	}

	public void CloseMessage()
	{
		Str = string.Empty;
	}
}
