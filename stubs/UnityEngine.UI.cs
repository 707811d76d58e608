// Stand-in for Unity's UI controls (namespace UnityEngine.UI): only the members the demo scripts
// call. Setting a value raises no change event; the host calls the handlers itself.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public int fontSize;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public TextAnchor alignment;
        public Color color;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public int value;
    }

    public class Slider : Selectable
    {
        public float value;
        public float maxValue = 1f;
    }
}
