/*
 * Places the main camera each frame. It either orbits the origin at the angles x and y and the
 * distance, which the mouse axes change, or follows one unit behind a chosen toy. When a
 * facilitator has SynchCamera on, each change to the orbit is sent through GameManager.
 * ResetCamera and SoftResetCamera restore the inspector values X, Y and Distance.
 */
using UnityEngine;

// On the main camera: an orbit around the scene (input axes Mouse X, Mouse Y, Mouse ScrollWheel) or a view from behind a toy.
public class CameraControl : MonoBehaviour
{
	public GameObject			netcode;
	public float				X					= 0f;		// the view of the selector
	public float				Y					= 20f;
	public float				Distance			= 12f;
	public float				Speed				= 90f;
	public float				ZoomSpeed			= 10f;
	private float				x, y, distance;
	private Transform			behind;
	private GameManager			gameManager;

	void Awake()
	{
		gameManager = netcode.GetComponent<GameManager>();
		ResetCamera();
	}

	void Update()
	{
		float dx = Input.GetAxis("Mouse X"), dy = Input.GetAxis("Mouse Y"), dz = Input.GetAxis("Mouse ScrollWheel");
		if (dx != 0 || dy != 0 || dz != 0)
		{
			x += dx * Speed * Time.deltaTime;
			// Pitch stays between -80 and 80 degrees and the distance between 2 and 50. With Speed
			// 90 and deltaTime 0.016, a Mouse X of 1 turns the orbit by 1.44 degrees.
			y = Mathf.Clamp(y - dy * Speed * Time.deltaTime, -80f, 80f);
			distance = Mathf.Clamp(distance - dz * ZoomSpeed * Time.deltaTime, 2f, 50f);
			if (gameManager.isFacilitator() && gameManager.SynchCamera)
				gameManager.SendCameraPosition(x, y, distance);
		}
		if (behind)
		{
			transform.rotation = behind.rotation;
			// The camera copies the toy's rotation and sits one unit behind the toy along its
			// forward direction and one unit above it.
			transform.position = behind.position - behind.forward + Vector3.up;
		}
		else
		{
			transform.rotation = Quaternion.Euler(y, x, 0);
			// Turns the offset (0, 0, -distance) by the orbit rotation. With x = 0, y = 20 and
			// distance 12, the camera is 12 units from the origin, raised, and facing it.
			transform.position = transform.rotation * new Vector3(0, 0, -distance);
		}
	}

	void SetX(float value) { x = value; }
	void SetY(float value) { y = value; }
	void SetDistance(float value) { distance = value; }

	void ResetCamera()
	{
		behind = null;
		SoftResetCamera();
	}

	void SoftResetCamera()
	{
		x = X;
		y = Y;
		distance = Distance;
	}

	void SetCameraBehind(GameObject toy)
	{
		behind = toy.transform;
	}

	void ResetCameraBehind()
	{
		behind = null;
	}
}
