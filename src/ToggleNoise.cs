/*
 * At start, disables one control and shows another object when 3D noise is unsupported, and does
 * the reverse otherwise.
 */
using UnityEngine;
using VLB;

namespace VLB_Demos
{
    public class ToggleNoise : MonoBehaviour
    {
        [SerializeField]
        UnityEngine.UI.Selectable m_ToDisable = null;

        [SerializeField]
        GameObject m_ToShow = null;

        void Start()
        {
            bool supported = Noise3D.isSupported;

            m_ToDisable.interactable = supported;
            m_ToShow.SetActive(!supported);
        }
    }
}
