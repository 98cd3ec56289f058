using UnityEngine;

namespace FastVSL.EditSlidesPanel
{
    /// <summary>
    /// The slide tools panel; its design panel is shown only for kinetic presentations.
    /// </summary>
    public class EditSlidesPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _designPanel;

        public void ShowHideDesignPanel(bool isKinetic)
        {
            _designPanel.SetActive(isKinetic);
        }
    }
}
