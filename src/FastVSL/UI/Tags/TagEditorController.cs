/*
 * A modal tag editor. ShowView stores the completion callback and fills the name and tag fields
 * before it shows the window. The Save and Cancel buttons and the Return and Esc keys all go
 * through OnSave or OnCancel. These hand the result to the callback, then hide the tag panel and
 * its modal backdrop.
 */
using System;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.Tags
{
    /// <summary>
    /// Modal tag editor. The callback always runs before the window hides, with false and null on
    /// cancel; the tags are the field's text, trimmed.
    /// </summary>
    public class TagEditorController : UiWindow
    {
        [SerializeField]
        private Image modalImage;

        [SerializeField]
        private GameObject tagWindow;

        [SerializeField]
        private Text presentationNameText;

        [SerializeField]
        private InputField tagsInputField;

        /// <summary>
        /// Set in Awake, so the last instance to wake is the one reached through Instance.
        /// </summary>
        public static TagEditorController Instance { get; private set; }

        /// <summary>
        /// Only ShowView sets this, so OnSave and OnCancel need ShowView to have run first. Each
        /// ShowView call replaces the previous callback.
        /// </summary>
        private Action<bool, string> _completionAction;

        private void Awake()
        {
            Instance = this;
        }

        public void ShowView([NotNull] string projectName, [NotNull] string tagString, [NotNull] Action<bool, string> completionAction)
        {
            _completionAction = completionAction;
            presentationNameText.text = projectName;
            tagsInputField.text = tagString;
            ShowWindow();
        }

        public override void ShowWindow()
        {
            base.ShowWindow();
            tagWindow.SetActive(true);
            modalImage.enabled = true;
        }

        public override void HideWindow()
        {
            tagWindow.SetActive(false);
            modalImage.enabled = false;
            base.HideWindow();
        }

        [UsedImplicitly]
        public void OnSave()
        {
            _completionAction(true, tagsInputField.text.Trim());
            HideWindow();
        }

        [UsedImplicitly]
        public void OnCancel()
        {
            _completionAction(false, null);
            HideWindow();
        }

        /// <summary>
        /// Esc counts as Cancel and Return as Save, so the keys reach the callback the same way the
        /// buttons do.
        /// </summary>
        public override void OnEscKeyCode()
        {
            OnCancel();
        }

        public override void OnReturnKeyCode()
        {
            OnSave();
        }
    }
}
