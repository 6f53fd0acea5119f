// Stands in for the TextMesh Pro plug-in (TMPro): text components hold their values; nothing is
// drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = string.Empty;
        [SerializeField] Material m_fontMaterial;

        public virtual string text { get { return m_text; } set { m_text = value; } }

        /// <summary>The material the text is drawn with.</summary>
        public virtual Material fontMaterial { get { return m_fontMaterial; } set { m_fontMaterial = value; } }
    }

    /// <summary>TextMesh Pro text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
