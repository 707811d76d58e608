/*
 * Styles the attached Text on Awake, in edit mode too: 14-point black, middle-left aligned, with
 * overflow in both directions so text is neither wrapped nor clipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VLB_Demos
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Text))]
    public class CommonPropertiesLabel : MonoBehaviour
    {
        void Awake()
        {
            var label = GetComponent<Text>();
            label.fontSize = 14;
            label.horizontalOverflow = HorizontalWrapMode.Overflow;
            label.verticalOverflow = VerticalWrapMode.Overflow;
            label.alignment = TextAnchor.MiddleLeft;
            label.color = Color.black;
        }
    }
}
