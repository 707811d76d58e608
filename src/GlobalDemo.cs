/*
 * Sets demo-wide behaviour: lower shared beam mesh sides and segments on Android and iOS, higher
 * elsewhere, and quitting on Escape where the platform allows it.
 */
using UnityEngine;
using VLB;

namespace VLB_Demos
{
    public class GlobalDemo : MonoBehaviour
    {
        /// <summary>
        /// True only on Android and iOS; other demo scripts read it to trim options and limits.
        /// </summary>
        public static bool isMobile
        {
            get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        void Awake()
        {
            if (isMobile)
            {
                Config.Instance.sharedMeshSides = 12;
                Config.Instance.sharedMeshSegments = 4;
            }
            else
            {
                Config.Instance.sharedMeshSides = 24;
                Config.Instance.sharedMeshSegments = 5;
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape quits only on platforms other than Android, iOS and WebGL.
                if (Application.platform != RuntimePlatform.Android
                    && Application.platform != RuntimePlatform.IPhonePlayer
                    && Application.platform != RuntimePlatform.WebGLPlayer)
                    Application.Quit();
            }
        }
    }
}
