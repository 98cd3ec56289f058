/*
 * Base class for cells in the editable slide list. It shows the 1-based slide number and the
 * thumbnail. It also reports selection and removal to a listener, and reveals a settings button on
 * hover using a rule each subclass supplies. Hovering the settings button opens the settings
 * panel. SetupContent closes that panel again each time the cell is rebound to a slide.
 */
using FastVSL.UI.Common.LoopScrollView;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace FastVSL.UI.Slides
{
    public abstract class AbstractEditSlideListViewCell : SlideDataListViewCell, IPointerEnterHandler,
                                                          IPointerExitHandler
    {
        [SerializeField]
        [FormerlySerializedAs("_cellThumbnail")]
        protected RawImage CellThumbnail;

        [SerializeField]
        [FormerlySerializedAs("_deleteCellButton")]
        protected GameObject DeleteCellButton;

        [SerializeField]
        [FormerlySerializedAs("_toggleOfSelection")]
        protected Toggle SelectionToggle;

        [SerializeField]
        [FormerlySerializedAs("_settingsButton")]
        protected GameObject SettingsButton;

        [SerializeField]
        [FormerlySerializedAs("_settingsPanel")]
        protected GameObject SettingsPanel;

        [SerializeField]
        [FormerlySerializedAs("_slideNumberLabel")]
        protected Text SlideNumberLabel;

        /// <summary>
        /// Usually EditListViewController. While it is null, toggle and remove events are ignored;
        /// SetSelected relies on this.
        /// </summary>
        public IAbstractEditSlideListViewCellListener Listener { protected get; set; }

        public void OnPointerEnter(PointerEventData eventData)
        {
            ShowSettingsButton(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ShowSettingsButton(false);
        }

        private void ShowActionList()
        {
            SettingsPanel.SetActive(true);
        }

        public void SetActiveRemoveButton(bool canBeRemoved)
        {
            DeleteCellButton.gameObject.SetActive(canBeRemoved);
        }

        [UsedImplicitly]
        public void OnSelectionChanged(bool value)
        {
            if (Listener == null)
            {
                return;
            }

            Listener.DoSelect(this);
        }

        [UsedImplicitly]
        public void OnCallRemoveSlide()
        {
            if (Listener != null)
            {
                Listener.DoRemove(this);
            }
        }

        [UsedImplicitly]
        public void OnPointerEnterSettingsButton(BaseEventData eventData)
        {
            ShowActionList();
        }

        /// <summary>
        /// Subclasses decide when the settings button may appear, based on which action buttons are
        /// active.
        /// </summary>
        protected abstract void ShowSettingsButton(bool isShow);

        public void SetSelected(bool selected)
        {
            // The listener is detached while isOn changes, so a programmatic change does not call
            // back into DoSelect and refresh the list again. It is restored afterwards.
            var temp = Listener;
            Listener = null;
            SelectionToggle.isOn = selected;
            Listener = temp;
        }

        protected override void SetupContent()
        {
            base.SetupContent();

            if (Content == null)
            {
                return;
            }

            SettingsPanel.SetActive(false);
            // Order is zero-based, so the slide with Order 0 is labelled "1".
            SlideNumberLabel.text = (Content.Order + 1).ToString();
        }

        protected override void SetThumbnail(Texture texture)
        {
            // Assignment is skipped when the texture is unchanged.
            if (CellThumbnail.texture == texture)
            {
                return;
            }

            CellThumbnail.texture = texture;
        }
    }
}
