/*
 * Polls Input.deviceOrientation in Update and raises OnOrientationChanged each time it differs
 * from the value seen on the previous check. Instance finds the first object of this type in the
 * scene on demand and caches it.
 */
using UnityEngine;

namespace IXNOTOR
{
    [RequireComponent(typeof(Camera))]
    public class CGuiCameraHelper : MonoBehaviour
    {
        #region Variables

        private static CGuiCameraHelper instance;

        /// <summary>
        /// Starts at the enum's default value, so the first Update that reports any other
        /// orientation fires the event.
        /// </summary>
        private DeviceOrientation lastOrientation;
        private DeviceOrientation currentOrientation;
        #endregion

        #region Properties

        public event OnOrientationChangedEvent OnOrientationChanged;

        public Camera UICamera {
            get{return GetComponent<Camera>();}
        }

        public static CGuiCameraHelper Instance {
            get{
                // Searches the scene only while nothing is cached; if no such object exists it
                // returns null and searches again on the next call.
                if (instance == null) 
                {
                    instance = GameObject.FindObjectOfType<CGuiCameraHelper>();
                }
               return instance;
            }
        }
        #endregion

        /// <summary>
        /// Public so callers can fire the event directly; with no subscribers nothing happens.
        /// </summary>
        public void OrientationChanged()
        {
            //call event
            if (OnOrientationChanged != null)
                OnOrientationChanged();
		}

        private void Update()
        {
            if (GetComponent<Camera>() != null)
            {
                currentOrientation = Input.deviceOrientation;
                if (currentOrientation != lastOrientation)
                {
                    lastOrientation = currentOrientation;
                    OrientationChanged();
                }
            }
        }

    }
}
