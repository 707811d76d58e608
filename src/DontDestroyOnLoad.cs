/*
 * Walks up to the hierarchy root and marks it persistent, so the whole tree survives scene loads.
 */
using UnityEngine;

namespace VLB_Demos
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        void Awake()
        {
            Transform top = gameObject.transform;
            while (top.parent != null)
                top = top.parent;
            DontDestroyOnLoad(top.gameObject);
        }
    }
}
