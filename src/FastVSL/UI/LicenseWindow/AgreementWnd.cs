/*
 * License agreement window: the next button follows the agree toggle, Next runs the agree and next
 * callbacks around hiding, and Cancel or Escape hides the window and runs the close callback.
 * Showing and hiding play named clips on the object's Animation component. HideObject deactivates
 * the object and is marked UsedImplicitly.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using FastVSL.Utils.WindowManager;

namespace FastVSL.UI.LicenseWindow
{
    public class AgreementWnd : UiWindow
    {
        /// <summary>
        /// The owner sets these callbacks; they are invoked without null checks, so each must be
        /// assigned before its button or key can be used.
        /// </summary>
        internal System.Action onLicenseAgreeDelegate { private get; set; }
        internal System.Action onNextDelegate { private get; set; }
        internal System.Action onCloseDelegate { private get; set; }
        
        [SerializeField]
        private Toggle AgreeToggle;
        [SerializeField]
        private Button NextBtn;
        
        [UsedImplicitly]
        public void OnToggle()
        {
            NextBtn.interactable = AgreeToggle.isOn;
        }
        
        [UsedImplicitly]
        public void OnNextClick()
        {
            // Order: the agreement is recorded, hiding starts, then the next step runs.
            onLicenseAgreeDelegate();
            HideWindow();
            onNextDelegate();
        }
        
        [UsedImplicitly]
        public void OnCancelClick()
        {
            HideWindow();
            onCloseDelegate();
        }
        
        [UsedImplicitly]
        public void HideObject()
        {
            gameObject.SetActive(false);
        }
        
        public override void ShowWindow()
        {
            base.ShowWindow();
            // The object is activated before the show clip plays, because an inactive object plays
            // no animation.
            gameObject.SetActive(true);
            GetComponent<Animation>().Play("agreement_show");
        }
        
        public override void HideWindow()
        {
            GetComponent<Animation>().Play("agreement_hide");
            base.HideWindow();
        }
        
        public override void OnEscKeyCode()
        {
            OnCancelClick();
        }
        
        public override void OnReturnKeyCode()
        {
            // Return acts like Next only while the agree toggle is on, matching the next button's
            // interactable state.
            if (AgreeToggle.isOn)
            {
                OnNextClick();
            }
        }        
    }
}
