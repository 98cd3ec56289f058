/*
 * Panel for the selected watermark: a slider previews opacity live and commits it with undo on
 * pointer up, and a toggle applies both opacity and moves to every slide's watermark. Initialize
 * must run first; it binds the panel to one element and to the selected object's move and
 * alignment events. The preview only recolours images, while the commit writes
 * WatermarkElementData.Opacity, so at pointer up the data still holds the opacity from before the
 * drag.
 */
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.SlideElements
{
    public class WatermarkElementConfiguration : MonoBehaviour
    {
        [SerializeField]
        private Toggle _allWatermarksToggle;

        private WatermarkElement _watermarkElement;

        [SerializeField]
        private Slider _watermarkOpacitySlider;

        internal Slider WatermarkOpacitySlider
        {
            get
            {
                return _watermarkOpacitySlider;
            }
        }

        internal Toggle AllWatermarksToggle
        {
            get
            {
                return _allWatermarksToggle;
            }
        }

        /// <summary>
        /// The element's Data must be a WatermarkElementData, and its opacity seeds the slider.
        /// </summary>
        public void Initialize(WatermarkElement watermarkElement)
        {
            // A listener left by an earlier call is removed first, so each element keeps one
            // subscription however often it is selected.
            SlidesManager.Instance.SelectedObject.MoveToEvent.RemoveListener(SelectableObjectMoves);
            SlidesManager.Instance.SelectedObject.AlignmentSelectableObjectEvent.RemoveListener(SelectableObjectMoves);
            SlidesManager.Instance.SelectedObject.MoveToEvent.AddListener(SelectableObjectMoves);
            SlidesManager.Instance.SelectedObject.AlignmentSelectableObjectEvent.AddListener(SelectableObjectMoves);

            _watermarkElement = watermarkElement;
            _watermarkOpacitySlider.value = ((Datas.WatermarkElementData)watermarkElement.Data).Opacity;
        }

        /// <summary>
        /// With the toggle on, every slide with a watermark takes this watermark's local position
        /// and is rerendered; otherwise only the selected slide is rerendered.
        /// </summary>
        private void SelectableObjectMoves(Vector3 position)
        {
            if (_allWatermarksToggle.isOn)
                foreach (var slide in SlidesManager.Instance.Collection.AllSlideControllers)
                {
                    if (slide.Watermark == null) continue;

                    slide.Watermark.transform.localPosition = _watermarkElement.transform.localPosition;
                    slide.RequestThumbnailRender();
                }
            else
                SlidesManager.Instance.SelectedSlide.RequestThumbnailRender();
        }

        /// <summary>
        /// Preview only: images are recoloured and thumbnails rerendered, but no data or undo entry
        /// is written.
        /// </summary>
        [UsedImplicitly]
        public void OnOpacitySliderValueChanged()
        {
            // Slider changes before Initialize are ignored.
            if (_watermarkElement == null) return;

            if (_allWatermarksToggle.isOn)
                foreach (var slide in SlidesManager.Instance.Collection.AllSlideControllers)
                {
                    if (slide.Watermark == null) continue;

                	slide.Watermark.ApplyOpacityColor(_watermarkOpacitySlider.value);
                    slide.RequestThumbnailRender();
                }
            else
            {
                _watermarkElement.ApplyOpacityColor(_watermarkOpacitySlider.value);
                SlidesManager.Instance.SelectedSlide.RequestThumbnailRender();
            }
        }

        [UsedImplicitly]
        public void OnPointerUpFromOpacitySlider()
        {
            // Commits the slider value. Each undo entry captures the slide id and the opacity
            // still held in the data, which the preview left unchanged, so undo restores the value
            // from before the drag.
            var newOpacity = _watermarkOpacitySlider.value;

            if (_allWatermarksToggle.isOn)
            {
                // The entries for all slides share one undo group and are visited in OrderedData
                // order; slides without a watermark get no entry.
                UndoController.Singleton.BeginGroup();
                foreach (var slideData in SlidesManager.Instance.Collection.OrderedData)
                {
                    var slide = SlidesManager.Instance.Collection.GetSlideController(slideData.Id);
                    if (slide.Watermark == null) continue;

                    var bkpOpacity = ((Datas.WatermarkElementData)slide.Watermark.Data).Opacity;
                    var slideId = slideData.Id;

                    UnityEngine.Events.UnityAction redoAction = () =>
                    {
                        // The controller is looked up by id when the action runs, not when it is
                        // recorded.
                        var s = SlidesManager.Instance.Collection.GetSlideController(slideId);
                        ((Datas.WatermarkElementData)s.Watermark.Data).Opacity = newOpacity;

                        // The slider follows only when the changed watermark is the one this panel
                        // is bound to.
                        if (_watermarkElement.Data.UniqueIdentifier.Equals(s.Watermark.Data.UniqueIdentifier))
                            _watermarkOpacitySlider.value = newOpacity;

                    	s.Watermark.ApplyOpacityColor(newOpacity);
                        s.RequestThumbnailRender();
                    };
                    UnityEngine.Events.UnityAction undoAction = () =>
                    {
                        var s = SlidesManager.Instance.Collection.GetSlideController(slideId);
                        ((Datas.WatermarkElementData)s.Watermark.Data).Opacity = bkpOpacity;

                        if (_watermarkElement.Data.UniqueIdentifier.Equals(s.Watermark.Data.UniqueIdentifier))
                            _watermarkOpacitySlider.value = bkpOpacity;

                    	s.Watermark.ApplyOpacityColor(bkpOpacity);

                        s.RequestThumbnailRender();
                    };

                    UndoController.Singleton.Add(undoAction, redoAction);

                    // Running redo once applies the new opacity now, by the same path that redo
                    // takes later.
                    redoAction();
                }

                UndoController.Singleton.FinishGroup();
            }
            else
            {
                // Without the toggle, the selected slide must have a watermark, and only that
                // slide is recorded and changed.
                var bkpOpacity = ((Datas.WatermarkElementData)SlidesManager.Instance.SelectedSlide.Watermark.Data).Opacity;
                var slideId = SlidesManager.Instance.SelectedSlide.Data.Id;

                UnityEngine.Events.UnityAction redoAction = () =>
                {
                    var slide = SlidesManager.Instance.Collection.GetSlideController(slideId);
                    ((Datas.WatermarkElementData)slide.Watermark.Data).Opacity = newOpacity;

                    if (_watermarkElement.Data.UniqueIdentifier.Equals(slide.Watermark.Data.UniqueIdentifier))
                        _watermarkOpacitySlider.value = newOpacity;

                	slide.Watermark.ApplyOpacityColor(newOpacity);

                    slide.RequestThumbnailRender();
                };
                UnityEngine.Events.UnityAction undoAction = () =>
                {
                    var slide = SlidesManager.Instance.Collection.GetSlideController(slideId);
                    ((Datas.WatermarkElementData)slide.Watermark.Data).Opacity = bkpOpacity;

                    if (_watermarkElement.Data.UniqueIdentifier.Equals(slide.Watermark.Data.UniqueIdentifier))
                        _watermarkOpacitySlider.value = bkpOpacity;

                	slide.Watermark.ApplyOpacityColor(bkpOpacity);

                    slide.RequestThumbnailRender();
                };

                UndoController.Singleton.Add(undoAction, redoAction);

                redoAction();
            }
        }
    }
}
