/*
 * A text label for a ruler tick that formats seconds as total hours, minutes and seconds with two
 * decimals. It skips the work when the time or font size is unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    public class TimelineTimeLabel : MonoBehaviour
    {
        private float _seconds;
        private Text _text;

        private void Awake()
        {
            _text = GetComponent<Text>();
        }

        public void SetTime(float seconds)
        {
            // _seconds starts at 0, so a first SetTime(0) leaves the text as it was.
            if (Mathf.Approximately(_seconds, seconds))
            {
                return;
            }

            _seconds = seconds;
            var timeSpan = TimeSpan.FromSeconds(seconds);
            // Example: 3725.5 s gives "01:02: 5.50"; the seconds field is padded to width five
            // with spaces, not zeros.
            _text.text = string.Format("{0:D2}:{1:D2}:{2,5:F2}", Mathf.FloorToInt((float)timeSpan.TotalHours), 
                timeSpan.Minutes, timeSpan.TotalSeconds % 60);
        }

        public void SetFontSize(int size)
        {
            if (_text.fontSize == size)
            {
                return;
            }

            _text.fontSize = size;
        }
    }
}
