/*
 * Full-screen progress overlay front end: it forwards title, status and progress text to its view
 * and sets the opacity of the background image on the same object. Show resets the overlay to
 * opaque and clears all texts each time, so callers set title, status and progress after calling
 * it. The cancel action given to Show decides whether the view shows a cancel button.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.FullScreenProgressbar
{
    [RequireComponent(typeof (Image))]
    public class FullScreenProgressbarController : MonoBehaviour, IFullScreenProgressbar
    {
        private const float _TRANSLUCENT_VALUE = 0.5f;
        private const float _OPACITY_VALUE = 1f;
        #pragma warning disable 188
        /// <summary>
        /// Not serialized; Awake fills it from the Image that RequireComponent keeps on this
        /// object.
        /// </summary>
        [CanBeNull]
        private Image _backgroundImage;
        [SerializeField]
        private FullScreenProgressbarView _view;
        #pragma warning restore 188

        public void Show(bool value, Action onCancelAction = null)
        {
            SetTranslucent(false);
            _view.gameObject.SetActive(value);
            _view.EnableAnimation(value);
            _view.SetTitle(string.Empty);
            _view.SetStatus(string.Empty);
            _view.SetProgress(string.Empty);
            _view.SetCancelAction(onCancelAction);
        }

        public void SetTitle(string value)
        {
            _view.SetTitle(value);
        }

        /// <summary>
        /// Only the model's text reaches the view, so any IProgressValueModel, such as a frame
        /// count or plain text, can be shown.
        /// </summary>
        public void SetProgress(IProgressValueModel value)
        {
            _view.SetProgress(value.StringValue);
        }

        public void SetStatus(string value)
        {
            _view.SetStatus(value);
        }

        public void SetTranslucent(bool value)
        {
            // Before Awake has run the field is null and the call changes nothing.
            if (_backgroundImage == null)
            {
                return;
            }

            //добавляем прозрачности
            var color = _backgroundImage.color;
            // false gives alpha 1 (opaque), true gives 0.5; the color's RGB is kept.
            color.a = !value ? _OPACITY_VALUE : _TRANSLUCENT_VALUE;
            _backgroundImage.color = color;
            
        }

        private void Awake()
        {
            _backgroundImage = GetComponent<Image>();
        }
    }
}
