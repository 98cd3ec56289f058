/*
 * Each frame, if the preview player's time has moved, rewrites the text as hours, minutes and
 * seconds padded to two digits; 3725.4 seconds shows as 01:02:05, and the hour field wraps at
 * whole days.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    public class TimePreviewControl : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private PreviewPlayer _player;
        private float _time;

        public void Update()
        {
            if (Mathf.Approximately(_time, _player.CurrentTime))
            {
                return;
            }

            _time = _player.CurrentTime;
            var timeSpan = TimeSpan.FromSeconds(_time);
            _text.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours,
                timeSpan.Minutes, timeSpan.Seconds);
        }
    }
}
