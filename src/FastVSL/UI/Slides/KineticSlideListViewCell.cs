/*
 * Edit-list cell for kinetic presentations, with removal as its only settings action.
 */
using UnityEngine;
using JetBrains.Annotations;

namespace FastVSL.UI.Slides
{
    public sealed class KineticSlideListViewCell : AbstractEditSlideListViewCell
    {
        protected override void ShowSettingsButton(bool isShow)
        {
            // The button shows on hover only for a removable cell, which in kinetic mode is the
            // last slide.
            SettingsButton.SetActive(isShow && DeleteCellButton.activeSelf);
        }
    }
}
