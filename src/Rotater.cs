using UnityEngine;

namespace VLB_Samples
{
    public class Rotater : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second about each axis.
        /// </summary>
        public Vector3 EulerSpeed;

        void Update()
        {
            transform.Rotate(EulerSpeed * Time.deltaTime);
        }
    }
}
