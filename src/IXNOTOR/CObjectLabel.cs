using UnityEngine;

namespace IXNOTOR
{
	public class CObjectLabel : MonoBehaviour
	{

		public Transform target;
		public Camera targetCamera;
		public Camera labelCamera;
		public Vector3 offset = Vector3.up;

		// Use this for initialization
		void Start ()
		{
			// The label always follows its parent, replacing any target set in the inspector.
			target = transform.parent;
		}		

		void Update ()
		{

			if (target != null) {

				Vector3 p = targetCamera.WorldToScreenPoint (target.position);

				// Moves the label 30 pixels right and up; z keeps the depth from targetCamera.
				p.x += 30;
				p.y += 30;

				transform.position = labelCamera.ScreenToWorldPoint (p);
                
			} else {
                
				// With no target, the label is moved off screen.
				transform.position = labelCamera.ScreenToWorldPoint (new Vector3 (-1000, -1000, 0));
			}
		}
	}

}
