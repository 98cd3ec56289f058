// Stand-in for TextMesh Pro's TMPro.TMP_InputField (not rebuilt): a Selectable holding its caret width.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [UnityEngine.SerializeField]
        protected int m_CaretWidth = 1;

        public int caretWidth
        {
            get { return m_CaretWidth; }
            set { m_CaretWidth = value; }
        }
    }
}
