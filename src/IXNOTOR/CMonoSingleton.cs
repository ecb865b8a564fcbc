/*
 * Gives a MonoBehaviour type T one shared instance. Instance first looks for an existing T in the
 * scene, otherwise creates a GameObject that survives scene loads, adds T to it and names it after
 * the type.
 */
using UnityEngine;

namespace IXNOTOR
{
    public class CMonoSingleton<T> : MonoBehaviour where T : MonoBehaviour {
        /// <summary>
        /// The statics belong to each closed type, so every T keeps its own instance and lock.
        /// </summary>
        private static volatile T _instance;
        private static object _lock = new object();

        private static string _name;
        public static string Name { get { return _name; } }
        
        private static bool _applicationQuitting = false;
        public static T Instance {
            get {
                // Once set, this flag is never cleared, so Instance stays null for the rest of the
                // run.
                if (_applicationQuitting) {
                  return null;
                }
              if (_instance == null) {
                  lock(_lock) {
                      // The search happens inside the lock, so two callers cannot both create an
                      // object.
                      _instance = (T) FindObjectOfType(typeof(T));
                      if (_instance == null) {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = _name = "[" + typeof(T).ToString() + "]";
                        DontDestroyOnLoad(singleton);
                        
                      }
                  }
              }
              return _instance;
          }
        }

        /// <summary>
        /// Destroying the instance also blocks re-creation, because it sets the quitting flag.
        /// </summary>
        public void OnDestroy () {
            _applicationQuitting = true;
            _instance = null;
        }

        private void OnApplicationQuit() {
            _applicationQuitting = true;
            DestroyImmediate(gameObject);
            }
    }
}
