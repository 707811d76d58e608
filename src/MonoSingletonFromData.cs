using UnityEngine;

namespace VLB_Demos
{
    /// <summary>
    /// First instance wins and survives scene loads; any later copy destroys its whole GameObject
    /// in Awake.
    /// </summary>
    public class MonoSingletonFromData<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get; private set; }
        public static bool Exists { get { return (Instance != null); } }

        protected virtual void SingletonUniqueInit()
        {
        }

        protected void Awake()
        {
            if (Instance != null)
            {
                // Destroys the whole GameObject, so any other component on it goes too.
                Destroy(gameObject);
                return;
            }

            Instance = this as T;
            // Adding the component here makes the root of this object persist across scene loads.
            gameObject.AddComponent<VLB_Demos.DontDestroyOnLoad>();
            SingletonUniqueInit();
        }

        protected void OnEnable()
        {
            // Takes Instance back only when it is gone, so a later copy that Awake destroys does not
            // take it from the first.
            if (Instance == null)
                Instance = this as T;
        }
    }
}
