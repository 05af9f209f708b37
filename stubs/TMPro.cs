// Stand-in for TextMesh Pro (TMPro): a text with a color on a RectTransform; nothing is rendered.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }
}
