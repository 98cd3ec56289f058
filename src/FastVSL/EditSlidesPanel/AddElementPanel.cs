/*
 * Holds the three buttons, for adding an image, a text and a watermark, as fields set in the Unity
 * inspector and exposes them read-only to other code in the assembly.
 */
using FastVSL.Presentations;

using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.EditSlidesPanel
{
    public class AddElementPanel : MonoBehaviour
    {
        [SerializeField] private Button addImageButton;
        [SerializeField] private Button addTextButton;
        [SerializeField] private Button addWatermarkButton;

        internal Button AddTextButton { get { return this.addTextButton; } }
        internal Button AddImageButton { get { return this.addImageButton; } }
        internal Button AddWatermarkButton { get { return this.addWatermarkButton; } }
    }
}
