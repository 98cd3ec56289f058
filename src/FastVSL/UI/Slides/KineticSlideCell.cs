/*
 * A kinetic-mode slide cell whose settings button shows on hover only while its delete button is
 * active.
 */
using FastVSL.UI.Slides;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.Slides
{
    public class KineticSlideCell : BaseSlideCell
    {
        public override void ShowSettingsButton(bool isShow)
        {
            _settingsButton.SetActive(isShow && _deleteCellButton.activeSelf);
        }
    }
}
