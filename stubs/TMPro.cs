// Stand-in for TextMesh Pro (TMPro), written for this project: TextMesh Pro runs only inside Unity.
// Nothing is drawn: the components hold their values.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
    }

    public class TMP_Dropdown : Component
    {
        public int value;
    }
}
