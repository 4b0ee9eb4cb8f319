// Stand-in for TextMesh Pro's TMPro text components (TMPro package): texts keep their string, colour and font; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private TMP_FontAsset m_fontAsset;

        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
