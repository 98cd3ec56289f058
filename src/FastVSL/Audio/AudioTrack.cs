/*
 * A clip placed on the presentation timeline, with an audio id, duration, volume and start time.
 * The Volume and BeginFrom setters notify their listeners. BeginFrom also rejects start times that
 * would run past Presentation.Current.PresentationLength. FromJson writes the backing fields
 * directly, so loading neither checks the range nor raises events.
 */
using System;
using System.Collections;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.Audio
{
    [Serializable]
    public class AudioTrack
    {
        
        public UnityAction<AudioTrack> TimeWasChangedAction;
        public UnityAction<AudioTrack> VolumeWasChangedAction;

        [NotNull]
        public string UniqueIdentifier { get; private set; }
        public string AudioIdentifier { get; private set; }
        public float Duration { get; private set; }
        
        private const string _AUDIO_TRACK_AUDIO_KEY = "Uid";
        private const string _AUDIO_TRACK_DURATION_KEY = "Duration";
        private const string _AUDIO_TRACK_VOLUME_KEY = "Volume";
        private const string _AUDIO_TRACK_BEGIN_KEY = "Begin";

        private float _volume = 1;
        public float Volume
        {
            get { return _volume;}
            // There is no range check, and listeners are told even when the value is unchanged.
            set
            {
                _volume = value;
                if(VolumeWasChangedAction != null)
                    VolumeWasChangedAction(this);
            }
        }

        private float _beginFrom;
        public float BeginFrom
        {
            get { return _beginFrom; }
            set
            {
                // Values nearly equal to the current one are ignored without an event.
                if(Mathf.Approximately(_beginFrom,value))
                    return;
                var maxTimeLength = Presentation.Current.PresentationLength;
                var endTime = value + Duration;
                // The allowed range is 0 to PresentationLength - Duration, with Approximately as
                // tolerance. With a length of 60 and a duration of 10, 50 passes and 50.5 throws.
                if ((value < 0f && !Mathf.Approximately(value,0f))
                    || (endTime > maxTimeLength && !Mathf.Approximately(endTime,maxTimeLength)))
                {
                    throw new ArgumentOutOfRangeException("value", value, string.Format("Audio begin time {0} is out of range 0 - {1}",value, maxTimeLength - Duration));
                }
                _beginFrom = value;
                if(TimeWasChangedAction != null)
                    TimeWasChangedAction(this);
            }
        }

        /// <summary>
        /// Both public constructors chain here so every track gets an id.
        /// </summary>
        private AudioTrack()
        {
            UniqueIdentifier = Guid.NewGuid().ToString();
        }

        public AudioTrack([NotNull] string audioIdentifier, float duration) : this()
        {
            AudioIdentifier = audioIdentifier;
            Duration = duration;
        }
        
        public AudioTrack(IDictionary root) : this()
        {
            FromJson(root);
        }

        public Hashtable ToJson()
        {
            return new Hashtable
            {
                {_AUDIO_TRACK_AUDIO_KEY, AudioIdentifier},
                {_AUDIO_TRACK_DURATION_KEY, Duration},
                {_AUDIO_TRACK_VOLUME_KEY, Volume},
                {_AUDIO_TRACK_BEGIN_KEY, BeginFrom}
            };
        }

        /// <summary>
        /// Keys that are absent leave their defaults: volume 1, start 0, duration 0 and a null
        /// audio id.
        /// </summary>
        private void FromJson([NotNull] IDictionary root)
        {
            if (root.Contains(_AUDIO_TRACK_AUDIO_KEY))
            {
                AudioIdentifier = root[_AUDIO_TRACK_AUDIO_KEY].ToString();
            }
            if (root.Contains(_AUDIO_TRACK_DURATION_KEY))
            {
                Duration = float.Parse(root[_AUDIO_TRACK_DURATION_KEY].ToString());
            }
            if (root.Contains(_AUDIO_TRACK_VOLUME_KEY))
            {
                _volume = float.Parse(root[_AUDIO_TRACK_VOLUME_KEY].ToString()); 
            }
            if (root.Contains(_AUDIO_TRACK_BEGIN_KEY))
            {
                _beginFrom = float.Parse(root[_AUDIO_TRACK_BEGIN_KEY].ToString());
            }
        }
    }
}
