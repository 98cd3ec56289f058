/*
 * A classic-mode slide cell that adds a duplicate button and passes its press to OnDuplicate. Its
 * settings button shows on hover only while the delete or duplicate button is active.
 */
using System;
using FastVSL.SlidesSO;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.Slides
{
    public class ClassicSlideCell : BaseSlideCell, IDuplicableCell
    {
        [SerializeField]
        private GameObject _duplicateButton;

        public Action<ISlideCell> OnDuplicate { get; set; }

        public void OnCallDuplication()
        {
            OnDuplicate(this);
        }

        public override void ShowSettingsButton(bool isShow)
        {
            _settingsButton.SetActive(isShow && (_deleteCellButton.activeSelf || _duplicateButton.activeSelf));
        }
    }
}
