/*
 * Averages per-frame rates over each updateInterval and writes the rounded result into the
 * attached Text component.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour {

	public float updateInterval = 0.5f;
	float accum = 0.0f;
	int frames = 0;
	float timeleft = 0;

	void Start () {
		if (!GetComponent<Text>()) {
			print ("FramesPerSecond needs a GUIText component!");
			enabled = false;
			return;
		}
		timeleft = updateInterval;  
	}

	void Update () {
		timeleft -= Time.deltaTime;       
		// Each frame adds its scaled rate, e.g. timeScale 1 and deltaTime 0.02 adds 50; the shown
		// value is their mean.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		
		if (timeleft <= 0.0) {
			GetComponent<Text>().text = (accum/frames).ToString("f0");
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
