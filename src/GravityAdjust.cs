/// <summary>
/// Sets the attached Rigidbody's center of mass once at Start from another transform's local
/// position.
/// </summary>
public class GravityAdjust : UnityEngine.MonoBehaviour
{
	public UnityEngine.Transform centerOfMassObject;

	// Use this for initialization
	private void Start()
	{
		this.GetComponent<UnityEngine.Rigidbody>().centerOfMass = centerOfMassObject.localPosition;

	}
	


}
