using System.Collections.Generic;
using FastVSL.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Common.LoopScrollView;
using Svelto.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    /// <summary>
    /// One audio track as a row of the timeline: a bar as wide as the track at the current zoom, placed at its
    /// start time, scrolled with the other rows, showing the waveform. Waveforms are shared through the cache
    /// while the width stays within a factor of two.
    /// </summary>
    public class AudioBarViewCell : MonoBehaviour, ILoopScrollViewCell, IAudioTrackCell, IScalable, IScrollable
    {
        [SerializeField] private RectTransform _bar;
        [SerializeField] private RawImage _waveform;

        private IDictionary<string, AudioGraphGenerator> _textureCache;
        private IRunner _scheduler;
        private AudioTrack _track;
        private float _scale;
        private float _scroll;

        public Transform View { get { return transform; } }
        public string ReuseIdentifier { get { return "AudioBar"; } }
        public LoopScrollViewController Controller { get; set; }

        public AudioTrack Track
        {
            get { return _track; }
            set
            {
                _track = value;
                Refresh();
            }
        }

        public void Init(IDictionary<string, AudioGraphGenerator> textureCache, IRunner scheduler)
        {
            _textureCache = textureCache;
            _scheduler = scheduler;
        }

        public void SetScale(float scale)
        {
            _scale = scale;
            Refresh();
        }

        public void SetNormalizedScroll(float normalizedPosition)
        {
            _scroll = normalizedPosition;
            Refresh();
        }

        private void Refresh()
        {
            // Nothing to draw until the cell has both its track and a zoom.
            if (_track == null || _scale <= 0)
            {
                return;
            }

            var width = _track.Duration * _scale;
            AudioGraphGenerator graph;
            if (!_textureCache.TryGetValue(_track.AudioIdentifier, out graph) || !graph.IsValid(width))
            {
                graph = new AudioGraphGenerator(width, _track.AudioIdentifier, _scheduler);
                _textureCache[_track.AudioIdentifier] = graph;
            }
            _waveform.texture = graph.AudioTexture;

            // Pixels hidden left of the row, as the ruler computes them.
            var scrollValue = (Presentation.Current.PresentationLength * _scale - ((RectTransform) transform).rect.width) * _scroll;
            _bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            _bar.localPosition = new Vector3(_track.BeginFrom * _scale - scrollValue, _bar.localPosition.y, 0);
        }
    }
}
