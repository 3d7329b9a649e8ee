/*
 * Counts the session down once SetMinutes starts it. Each frame subtracts deltaTime, and at zero
 * the count stops and sends GameOver to the netcode object.
 */
using UnityEngine;

// The session's count-down, on the timer object: at zero the session is over.
public class CountDown : MonoBehaviour
{
	public GameObject		netcode;
	private float			secondsLeft			= 0f;
	private bool			running				= false;

	public void SetMinutes(int minutes)
	{
		Debug.Log("CountDown: " + minutes + " minutes");
		secondsLeft = minutes * 60f;
		running = true;
	}

	public void ResetCounter()
	{
		running = false;
	}

	void Update()
	{
		if (!running) return;
		secondsLeft -= Time.deltaTime;
		if (secondsLeft <= 0f)
		{
			running = false;
			netcode.SendMessage("GameOver");
		}
	}

	void OnGUI()
	{
		if (!running) return;
		netcode.GetComponent<ConnectionGUI>().SetGUIScaling();
		// Rounds up, so 61.2 seconds shows 1:02 and the last fraction of a second shows 0:01, not
		// 0:00.
		int seconds = Mathf.CeilToInt(secondsLeft);
		GUI.Label(new Rect(420, 10, 200, 30), I18n.i18n.tr("Tiempo restante: {0}:{1:00}", seconds / 60, seconds % 60));
	}
}
