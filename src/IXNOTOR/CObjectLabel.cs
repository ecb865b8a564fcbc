/*
 * Each frame, the parent's position is projected through the target camera and mapped back to
 * world space through the label camera.
 */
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
			target = transform.parent;
		}		

		void Update ()
		{

			if (target != null) {

				Vector3 screenPoint = targetCamera.WorldToScreenPoint (target.position);

				// Offsets the label 30 pixels right and up from the target's screen point.
				screenPoint.x += 30;
				screenPoint.y += 30;

				transform.position = labelCamera.ScreenToWorldPoint (screenPoint);
                
			} else {
                
				transform.position = labelCamera.ScreenToWorldPoint (new Vector3 (-1000, -1000, 0));
			}
		}
	}

}
