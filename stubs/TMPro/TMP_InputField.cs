// Stand-in for TextMesh Pro's TMPro.TMP_InputField (not rebuilt): a Selectable holding its caret width.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public int caretWidth { get; set; } = 1;
    }
}
