// Stand-in for TextMeshPro (TMPro): text components that hold their text and settings; nothing is
// drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopRight
    }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontMaterial;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public Color color;
        public bool enableWordWrapping;
        public bool richText;
        public bool raycastTarget;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}
