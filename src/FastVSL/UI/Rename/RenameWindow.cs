/*
 * Shows the rename form, checks the entered name and reports through the two actions set by
 * RenameController. The field starts with the current name and is focused again one frame after
 * the window is enabled. Submitting trims the text; blank names raise an error alert and keep the
 * window open.
 */
using System;
using System.Collections;
using FastVSL.UI.Alerts;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.Rename
{
    public class RenameWindow : MonoBehaviour
    {
        internal Action CancelAction;

        internal Action<string> CompletionAction;

        [SerializeField]
        private InputField newProjectNameInputField;

        [SerializeField]
        private Text presentationNameText;

        /// <summary>
        /// Both the label and the editable field start with the current name. "Unnamed" is used
        /// when no argument is passed.
        /// </summary>
        public void SetRenameWindowData(string presentationName = "Unnamed")
        {
            presentationNameText.text = presentationName;
            newProjectNameInputField.text = presentationName;
            newProjectNameInputField.Select();
            newProjectNameInputField.ActivateInputField();
        }

        [UsedImplicitly]
        public void OnEndEdit()
        {
            // Submits only when end-of-edit happens while Return is held, so clicking away from
            // the field does not rename.
            if (Input.GetKey(KeyCode.Return))
            {
                OnRename();
            }
        }

        public void OnRename()
        {
            // Whitespace is trimmed before the check, so "  " counts as empty and "  Demo " is
            // passed on as "Demo".
            string newProjectName = newProjectNameInputField.text.Trim();
            if (string.IsNullOrEmpty(newProjectName))
            {
                Alert.ShowErrorMessage("Incorrect project name");
            }
            else
            {
                CompletionAction(newProjectName);
            }
        }

        public void OnCancel()
        {
            CancelAction();
        }

        public void OnEnable()
        {
            StartCoroutine(ActivateInput());
        }

        /// <summary>
        /// Waits until the end of the frame in which the window was enabled, then focuses and
        /// selects the field again.
        /// </summary>
        private IEnumerator ActivateInput()
        {
            yield return new WaitForEndOfFrame();
            newProjectNameInputField.ActivateInputField();
            newProjectNameInputField.Select();
        }
    }
}
