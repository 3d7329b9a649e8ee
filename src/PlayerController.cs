using UnityEngine;

public class PlayerController : MonoBehaviour
{
			public float		forwardSpeed		= 10f;
			public float		backwardSpeed		= 8f;
			public float		rotationSpeed		= 40f;
			public bool			MovementDirty		{ get; set; }

			void Start()
			{
				this.MovementDirty = false;
			}

			void Update()
			{
				float vAxis = Input.GetAxis("Vertical");
				
				if(vAxis != 0 )
				{
					// Movement is frame-rate independent: an axis of 1 moves 10 units per second
					// forward, and an axis of -1 moves 8 units per second back.
					this.transform.Translate(0, 0, vAxis * Time.deltaTime * (vAxis > 0 ? forwardSpeed : backwardSpeed));
					// This class never clears the flag; whatever reads it has to reset it.
					this.MovementDirty = true;
				}
				
				float hAxis = Input.GetAxis("Horizontal");
				
				if(hAxis != 0 )
				{
					// An axis of 1 turns 40 degrees per second about the local up axis.
					this.transform.Rotate(Vector3.up, hAxis * Time.deltaTime * rotationSpeed);
					this.MovementDirty = true;
				}
				
			}

}
