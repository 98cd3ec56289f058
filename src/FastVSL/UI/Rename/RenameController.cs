/*
 * Runs a modal dialog that asks for a new project name and reports the answer through a one-off
 * callback. ShowView stores the callback and fills the window. Awake wires the window's cancel and
 * completion actions to call that callback, with (false, null) or (true, name), and then hide the
 * dialog. Esc and Return are routed through the window, so keyboard input goes through the same
 * name check as the buttons.
 */
using System;
using JetBrains.Annotations;
using FastVSL.UI.Alerts;
using FastVSL.Utils.WindowManager;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.Rename
{
    public class RenameController : UiWindow
    {
        [SerializeField]
        private Image modalImage;

        public static RenameController Instance { get; private set; }

        [SerializeField]
        private RenameWindow renameWindow;

        /// <summary>
        /// Replaced on each ShowView call. The window's actions call it without a null check, so
        /// ShowView must run before either action can fire.
        /// </summary>
        private Action<bool, string> _completionAction;

        private void Awake()
        {
            Instance = this;
            this.renameWindow.CancelAction = () =>
            {
                // The caller is told before the dialog hides, with false and no name.
                _completionAction(false, null);
                HideWindow();
            };

            this.renameWindow.CompletionAction = projectName =>
            {
                // The caller gets the trimmed, non-empty name produced by RenameWindow.OnRename.
                _completionAction(true, projectName);
                HideWindow();
            };
        }

        private void SetModalMode(bool enable)
        {
            modalImage.enabled = enable;
        }

        public void ShowView([NotNull] string projectName, [NotNull] Action<bool, string> completionAction)
        {
            _completionAction = completionAction;
            this.renameWindow.SetRenameWindowData(projectName);
            ShowWindow();
        }

        public override void ShowWindow()
        {
            base.ShowWindow();

            this.renameWindow.gameObject.SetActive(true);
            this.SetModalMode(true);
        }

        public override void HideWindow()
        {
            renameWindow.gameObject.SetActive(false);
            this.SetModalMode(false);

            base.HideWindow();
        }

        public override void OnEscKeyCode()
        {
            renameWindow.OnCancel();
        }

        public override void OnReturnKeyCode()
        {
            renameWindow.OnRename();
        }
    }
}
