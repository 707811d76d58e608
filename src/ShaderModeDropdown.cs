/*
 * At start, selects the dropdown entry matching the current rendering mode, after removing option
 * index 2 on mobile.
 */
using UnityEngine;
using UnityEngine.UI;
using VLB;

namespace VLB_Demos
{
    [RequireComponent(typeof(Dropdown))]
    public class ShaderModeDropdown : MonoBehaviour
    {
        void Start()
        {
            var dropdown = GetComponent<Dropdown>();

            if (GlobalDemo.isMobile)
            {
                var options = dropdown.options;
                options.RemoveAt(2);
                dropdown.options = options;
            }

            int mode = (int)Config.Instance.actualRenderingMode;
            // Clamps to the last option, so mode 2 with only two options left selects index 1.
            dropdown.value = Mathf.Min(mode, dropdown.options.Count - 1);
        }
    }
}
