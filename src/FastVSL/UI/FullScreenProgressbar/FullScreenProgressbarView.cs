/*
 * Holds the overlay's widgets and writes plain values into them: title, status and progress texts,
 * the spinner's animator and the cancel button.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;


namespace FastVSL.UI.FullScreenProgressbar
{
    public class FullScreenProgressbarView : MonoBehaviour
    {
        [SerializeField]
        private Button _cancelButton;
        [SerializeField]
        private Text _progressCounter;
        [SerializeField]
        private Text _progressStatus;
        [SerializeField]
        private Animator _spinner;
        [SerializeField]
        private Text _title;

        public void SetTitle(string value)
        {
            _title.text = value;
        }

        public void EnableAnimation(bool value)
        {
            // Disabling the Animator stops the spinner animation where it is.
            _spinner.enabled = value;
        }

        public void SetProgress(string value)
        {
            _progressCounter.text = value;
        }

        public void SetStatus(string value)
        {
            _progressStatus.text = value;
        }

        /// <summary>
        /// A null action hides the cancel button; otherwise the button is shown, made clickable and
        /// given exactly one listener.
        /// </summary>
        public void SetCancelAction([CanBeNull] Action onCancelAction)
        {
            var isActiveButton = !(onCancelAction == null);
            _cancelButton.gameObject.SetActive(isActiveButton);
            if (isActiveButton)
            {
                _cancelButton.interactable = true;
                // Clearing old listeners keeps a reused button from also running earlier cancel
                // actions.
                _cancelButton.onClick.RemoveAllListeners();
                _cancelButton.onClick.AddListener(() =>
                {
                    // The button is disabled before the action runs, so further clicks do nothing
                    // until SetCancelAction is called again.
                    _cancelButton.interactable = false;
                    onCancelAction();
                });
            }
        }
    }
}
