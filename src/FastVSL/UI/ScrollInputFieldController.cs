/*
 * Hides the TMP input field's caret while the field is unfocused by switching its width between 1
 * and 0 on select and deselect. It can also select the field when the component starts.
 */
using UnityEngine;
using TMPro;
using JetBrains.Annotations;

namespace FastVSL.UI
{
    public class ScrollInputFieldController : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField inputFieldComponent;

        /// <summary>
        /// When true, the field is selected on Start. Start runs only once, so this applies only to
        /// the first activation.
        /// </summary>
        [SerializeField]
        private bool DoSelectInputFieldAtStart = true;

        private void Start()
        {
            if (DoSelectInputFieldAtStart)
            {
                inputFieldComponent.Select();
            }
        }

        [UsedImplicitly]
        public void OnSelect()
        {
            inputFieldComponent.caretWidth = 1;
        }

        [UsedImplicitly]
        public void OnDeselect()
        {
            inputFieldComponent.caretWidth = 0;
        }
    }
}
