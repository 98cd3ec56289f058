/*
 * Context menu actions for one dashboard item. Each button tells the delegate assigned by
 * ControllPanelController.ShowControlPanel which action was chosen, then hides the panel.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.UI.Dashboard
{
    public class ControllPanel : MonoBehaviour
    {
        [CanBeNull]
        public IControlPanelDelegate Delegate { private get; set; }

        [UsedImplicitly]
        public void OnDuplicate()
        {
            Delegate.DuplicateWasChosen();
            gameObject.SetActive(false);
        }

        [UsedImplicitly]
        public void OnDelete()
        {
            Delegate.DeleteWasChosen();
            gameObject.SetActive(false);
        }

        [UsedImplicitly]
        public void OnExport()
        {
            Delegate.ExportWasChosen();
            gameObject.SetActive(false);
        }

        [UsedImplicitly]
        public void OnRename()
        {
            Delegate.RenameWasChosen();
            gameObject.SetActive(false);
        }

        [UsedImplicitly]
        public void OnTagsClick()
        {
            Delegate.TagsWasChosen();
            gameObject.SetActive(false);
        }
    }
}
