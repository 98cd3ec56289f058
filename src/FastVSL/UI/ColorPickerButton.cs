/*
 * Shows the chosen color as a preview image and opens the shared ColorPickerHandler seeded with
 * it. Picks come back through UpdateColor, which repaints the preview and forwards the color to
 * the registered callback.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FastVSL.UI.ColorPicker;

namespace FastVSL.UI
{
    public class ColorPickerButton : MonoBehaviour
    {
        private UnityAction<Color> _onColorChangedCallback;
        private UnityAction _onExitCallback;
        private UnityAction _onOpenColorPicker;

        [SerializeField]
        [FormerlySerializedAs("previewImage")]
        private Image _previewImage;

        public UnityAction OnOpenColorPicker
        {
            set => _onOpenColorPicker = value;
        }

        public UnityAction<Color> OnColorChangedCallback
        {
            set => _onColorChangedCallback = value;
        }

        public UnityAction OnExitCallback
        {
            set => _onExitCallback = value;
        }

        internal Color SelectedColor
        {
            get => _previewImage.color;
            set => _previewImage.color = value;
        }

        [UsedImplicitly]
        public void OnOpenColorPickerClick()
        {
            var colorPicker = ColorPickerHandler.Instance;

            _onOpenColorPicker?.Invoke();
            // The Color32 cast rounds the preview color to 8-bit channels before the picker sees
            // it; the exit callback is passed through as given.
            colorPicker.Show((Color32)_previewImage.color, UpdateColor, _onExitCallback);
        }

        private void UpdateColor(Color color)
        {
            SelectedColor = color;
            _onColorChangedCallback?.Invoke(color);
        }
    }
}
