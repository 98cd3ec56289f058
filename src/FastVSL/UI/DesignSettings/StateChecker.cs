/*
 * Keeps a next button in step with a toggle group: CheckState enables the button only while at
 * least one toggle in the group is on.
 */
using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 188

namespace FastVSL.UI.DesignSettings
{
    public class StateChecker : MonoBehaviour
    {
        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private ToggleGroup toggleGroup;

        [UsedImplicitly]
        public void CheckState()
        {
            nextButton.interactable = toggleGroup.AnyTogglesOn();
        }
    }
}
