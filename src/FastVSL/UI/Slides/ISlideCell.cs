/*
 * Contract for a slide cell: it joins a toggle group for selection, shows a number, thumbnail,
 * settings and remove controls, and carries a slide id. It reports selection, hover and removal
 * through set-only callbacks that pass the cell itself.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.Slides
{
    public interface ISlideCell
    {
        void SetToogleGroup(ToggleGroup toggleGroup);
        void SetSlideNumber(int number);
        void ChangeThumbnail(Texture thumbnail);
        void ShowSettingsButton(bool isShow);
        void ShowSettings();
        void SetActiveRemoveButton(bool canBeRemoved);

        [CanBeNull]
        string SlideId { get; set; }
        [NotNull]
        Toggle ToggleOfSelection { get; }

        Action<ISlideCell> OnSelected { set; }
        Action<ISlideCell> OnPointerEnterAction { set; }
        Action<ISlideCell> OnRemoveClickAction { set; }
        Action<ISlideCell> OnPointerEnterToCell { set; }
        Action<ISlideCell> OnPointerExitFromCell { set; }

  
    }
}
