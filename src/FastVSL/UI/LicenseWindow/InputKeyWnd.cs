/*
 * License key entry window: Next or Return hands the typed key to the activate callback, and
 * Cancel or Escape starts the hide animation and quits the application. HideObject deactivates the
 * object and then runs, once, the hide callback that Cancel saved for it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using FastVSL.Utils.WindowManager;

namespace FastVSL.UI.LicenseWindow
{
    public class InputKeyWnd : UiWindow
    {
        internal System.Action onHideWindowDelegate { private get; set; }
        internal System.Action<string> onActivateKeyDelegate { private get; set; }
        /// <summary>
        /// Callback to run when HideObject finishes hiding; cleared after it runs so it fires only
        /// once.
        /// </summary>
        private System.Action _onEndHideWindowAnimationDelegate { get; set; }

        [SerializeField]
        private InputField KeyText;

        [UsedImplicitly]
        public void OnNextClick()
        {
            onActivateKeyDelegate(KeyText.text);
        }

        [UsedImplicitly]
        public void OnCancelClick()
        {
            // The hide callback moves to the pending slot and the public one is cleared, so it
            // runs from HideObject rather than here.
            _onEndHideWindowAnimationDelegate = onHideWindowDelegate;
            HideWindow();
            onHideWindowDelegate = null;
            // In the editor Application.Quit does nothing, so the window stays in play there.
            Application.Quit();
        }

        [UsedImplicitly]
        public void ShowObject()
        {
            // Focuses the key field so typing goes straight into it.
            KeyText.ActivateInputField();
        }

        [UsedImplicitly]
        public void HideObject()
        {
            gameObject.SetActive(false);
            if (_onEndHideWindowAnimationDelegate != null)
            {
                _onEndHideWindowAnimationDelegate();
                _onEndHideWindowAnimationDelegate = null;
            }
        }

        public override void ShowWindow()
        {
            base.ShowWindow();
            gameObject.SetActive(true);
            GetComponent<UnityEngine.Animation>().Play("inputkey_show");
        }

        public override void HideWindow()
        {
            GetComponent<UnityEngine.Animation>().Play("inputkey_hide");
            base.HideWindow();
        }

        public override void OnEscKeyCode()
        {
            OnCancelClick();
        }

        public override void OnReturnKeyCode()
        {
            // Return submits the field's text as it is, without checking it.
            OnNextClick();
        }
    }
}
