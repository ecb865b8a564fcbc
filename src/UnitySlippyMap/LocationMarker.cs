/*
 * Extends the map marker for the user's own position. It keeps one child orientation transform,
 * scaled from the configured center-sphere size and from the map's half scale. It can also move
 * its sphere collider away and then back after launch.
 */
using UnityEngine;
using UnitySlippyMap;
using IXNOTOR;

namespace UnitySlippyMap
{
	public class LocationMarker : Marker
	{
		private Transform orientationMarker;
		public float centerScale;
		public float mapHalfScale;

		public Transform OrientationMarker {
			get {
				return this.orientationMarker;
			}
			// Detaches any previous orientation transform first, so only one is parented here; the
			// new one is centred on this marker and copies its active state.
			set {
				if (this.orientationMarker != null) {
					this.orientationMarker.parent = null;
				}
				this.orientationMarker = value;
				if (this.orientationMarker != null) {
					this.orientationMarker.parent = this.transform;
					this.orientationMarker.localPosition = Vector3.zero;
					this.orientationMarker.gameObject.SetActive (gameObject.activeSelf);
				}
				// center sphere scale proportional to the configured center size
				if (this.orientationMarker != null) {
					// Scale from the configured center size alone: a size of 10 gives 0.04 on x
					// and y and -0.04 on z.
					float centerAmount = 0.004f * IxnoTor.Instance.sphereCenterSize;
					this.orientationMarker.localScale = new Vector3 (centerAmount,centerAmount, -centerAmount);
				}

			}
		}

		/// <summary>
		/// Two seconds after the call, ThrowCollider offsets the sphere collider 1000 units on x;
		/// two seconds later BringCollider recentres it.
		/// </summary>
		public void TriggerAtLaunch(){
			this.Invoke ("ThrowCollider", 2);
		}

		void ThrowCollider()
		{
			this.gameObject.GetComponent<SphereCollider> ().center = new Vector3(1000,0,0);
			this.Invoke ("BringCollider", 2);
		}

		void BringCollider(){
			this.gameObject.GetComponent<SphereCollider> ().center = new Vector3(0,0,0);
		}

		/// <summary>
		/// Rescales whenever this object's x scale differs from the map's half scale: half scale 2
		/// with center size 1 gives 0.01 * 2 * 1 = 0.02.
		/// </summary>
		private void Update(){
			if (gameObject.transform.localScale.x != Map.HalfMapScale) {
				mapHalfScale = Map.HalfMapScale;
				centerScale = 0.01f * this.Map.HalfMapScale * IxnoTor.Instance.sphereCenterSize;
				if (orientationMarker) {
					orientationMarker.localScale = new Vector3 (centerScale,centerScale, -centerScale);
				}
			}
		}
	}

}
