/*
 * Edit-list cell for classic presentations, which adds a duplicate action to the base cell.
 */
using UnityEngine;
using JetBrains.Annotations;

namespace FastVSL.UI.Slides
{
    public sealed class ClassicSlideListViewCell : AbstractEditSlideListViewCell
    {
        [SerializeField]
        private GameObject _duplicateButton;

        [UsedImplicitly]
        public void OnCallDuplication()
        {
            if (Listener != null)
            {
                Listener.DoDublicate(this);
            }
        }

        protected override void ShowSettingsButton(bool isShow)
        {
            // The settings button appears on hover only if the cell has at least one action,
            // delete or duplicate, to offer.
            SettingsButton.SetActive(isShow && (DeleteCellButton.activeSelf || _duplicateButton.activeSelf));
        }
    }
}
