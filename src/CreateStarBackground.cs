using UnityEngine;

public class CreateStarBackground : MonoBehaviour {

	public int numberOfStars = 2000;
	public VectorPoints stars;
	public Material starMaterial;
	float h;
	Vector3 lastPosition;

	// Create the stars
	void Start () {
		var starPoints = new Vector3[numberOfStars];
		for (var i = 0; i < numberOfStars; i++) {
			// Stars sit on a sphere of radius 100 around the origin, so they surround the camera
			// in every direction.
			starPoints[i] = Random.onUnitSphere*100;
		}
		
		var starWidths = new float[numberOfStars];
		for (var i = 0; i < numberOfStars; i++) {
			// The int overload of Random.Range excludes the max, so widths are only 1, 2 or 3.
			starWidths[i] = Random.Range(1, 4);
		}
		
		var starColors = new Color[numberOfStars];
		for (var i = 0; i < numberOfStars; i++) {
			// Brightness ranges from 0.25 to 1.0, so no star is fully black.
			var br = (Random.value*0.75f) + 0.25f;
			starColors[i] = new Color(br, br, br);
		}
	
		var c = Vector.SetCamera(CameraClearFlags.SolidColor);
		c.backgroundColor = Color.black;
		c.depth = Camera.main.depth-1;		// Set camera to clear solid color, with a depth that is first to draw
		Camera.main.clearFlags = CameraClearFlags.Depth;	// The main camera is now cleared only as a depth buffer
		
		// Note: Make sure not to add a material which makes the line disappear if Unity doesn't have shaders for it in the build!
		// The "VectorLine/Particles Additive" shader is known to work.
		stars = new VectorPoints("Stars", starPoints, starColors, starMaterial, 1.0f);
		Vector.SetWidths(stars, starWidths);
		h = Screen.height;
	}
	
	void LateUpdate () {
		// Redraw points every time camera moves
		if (Camera.main.transform.position != lastPosition) {
			Vector.DrawPoints (stars);
			lastPosition = Camera.main.transform.position;
		}
		if (Screen.height != h) {
			// Start is rerun to rebuild the stars for the new screen height, which also picks new
			// random positions. The old line is destroyed first.
			Vector.DestroyLine (ref stars);
			Start ();
			Vector.DrawPoints (stars);
		}
	}
}
