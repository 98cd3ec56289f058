/*
 * Shared behaviour for one slide thumbnail in the slide list. Each cell shows the slide's number
 * and thumbnail and its hover buttons, and passes toggle, button and pointer events to callbacks
 * that an owner assigns. The callbacks have public setters but private getters, so the owner wires
 * them and only the cell invokes them. Subclasses decide when the settings button appears by
 * overriding ShowSettingsButton.
 */
using System;
using FastVSL.SlidesSO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.Slides
{
    public abstract class BaseSlideCell : MonoBehaviour, ISlideCell, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        protected RawImage _cellThumbnail;
        [SerializeField]
        protected GameObject _deleteCellButton;
        [SerializeField]
        protected GameObject _settingsButton;
        [SerializeField]
        protected GameObject _settingsPanel;
        [SerializeField]
        protected Text _slideNumberLabel;
        /// <summary>
        /// In a shared ToggleGroup, at most one cell is selected at a time.
        /// </summary>
        [SerializeField]
        protected Toggle _toggleOfSelection;

        public string SlideId { get; set; }

        public Toggle ToggleOfSelection
        {
            get
            {
                return _toggleOfSelection;
            }
        }

        /// <summary>
        /// Invoked with no null check, so it must be assigned before the toggle can turn on.
        /// </summary>
        public Action<ISlideCell> OnSelected { private get; set; }

        public Action<ISlideCell> OnPointerEnterAction { private get; set; }

        public Action<ISlideCell> OnRemoveClickAction { private get; set; }

        public Action<ISlideCell> OnPointerEnterToCell { private get; set; }
        public Action<ISlideCell> OnPointerExitFromCell { private get; set; }

        public void SetToogleGroup(ToggleGroup toggleGroup)
        {
            _toggleOfSelection.group = toggleGroup;
        }

        public void SetSlideNumber(int number)
        {
            // The index is zero-based and the label is one-based, so index 0 shows "1".
            _slideNumberLabel.text = (number + 1).ToString();
        }

        public void ChangeThumbnail(Texture thumbnail)
        {
            _cellThumbnail.texture = thumbnail;
        }

        public void ShowSettings()
        {
            _settingsPanel.SetActive(true);
        }

        public void SetActiveRemoveButton(bool canBeRemoved)
        {
            _deleteCellButton.gameObject.SetActive(canBeRemoved);
        }

        [UsedImplicitly]
        public void OnSelectionChanged(bool value)
        {
            // Only turning on is forwarded. When the group moves the selection, the cell that
            // turns off reports nothing.
            if (value)
            {
                OnSelected(this);
            }
        }

        [UsedImplicitly]
        public void OnCallRemoveSlide()
        {
            if (OnRemoveClickAction != null)
            {
                OnRemoveClickAction(this);
            }
        }

        [UsedImplicitly]
        public void OnPointerEnterSettingsButton(BaseEventData eventData)
        {
            if (OnPointerEnterAction != null)
            {
                OnPointerEnterAction(this);
            }
        }

        /// <summary>
        /// Unity's event system calls this through IPointerEnterHandler when the pointer enters the
        /// cell.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (OnPointerEnterToCell != null)
            {
                OnPointerEnterToCell(this);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnPointerExitFromCell != null)
            {
                OnPointerExitFromCell(this);
            }
        }

        public abstract void ShowSettingsButton(bool isShow);
    }
}
