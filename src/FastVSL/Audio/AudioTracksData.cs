/*
 * An ordered list of AudioTracks that raises events when tracks are added or removed and saves
 * them as a list under "TracksList". FromJson appends loaded tracks to the current list and fires
 * the added event for each one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Utils.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.Audio
{
    [Serializable]
    public class AudioTracksData
    {
        public UnityAction<AudioTrack> TrackWasAddedAction;
        public UnityAction<AudioTrack, int> TrackWasRemovedAction;
        
        private const string _AUDIO_TRACK_DATA_LIST_KEY = "TracksList";

        private readonly IList<AudioTrack> _items = new List<AudioTrack>();
        
        public IEnumerable<AudioTrack> Items { get { return _items; } }
        public int Count { get { return _items.Count; } }
        public AudioTrack this[int key] { get { return _items[key]; } }

        public Hashtable ToJson()
        {
            var hashdata = new Hashtable();
            
            var tracks = Items.Select(track => track.ToJson()).ToList();
            hashdata.Add(_AUDIO_TRACK_DATA_LIST_KEY, tracks);
            
            return hashdata;
        }
        
        public void FromJson(Hashtable root)
        {
            // Without the key the list is left as it is; with it, tracks are appended and existing
            // items are not cleared.
            if (!root.Contains(_AUDIO_TRACK_DATA_LIST_KEY))
                return;

            // The casts expect a List<object> of Dictionary<string,object>; any other shape
            // throws.
            var tracks = (List<object>)root[_AUDIO_TRACK_DATA_LIST_KEY];
            var maxTimeLength = 0.0f;
            foreach (var track in tracks)
            {
                var dict = JsonUtils.FromDictionary((Dictionary<string,object>)track);
                var audioTrack = new AudioTrack(dict);
                _items.Add(audioTrack);
                var time = audioTrack.BeginFrom + audioTrack.Duration;
                if (time > maxTimeLength)
                {
                    maxTimeLength = time;
                }
                // Fires once per loaded track, in saved order.
                if (TrackWasAddedAction != null)
                    TrackWasAddedAction(audioTrack);
            }
        }

        public void Add([NotNull] AudioTrack track)
        {
            _items.Add(track);
            if(TrackWasAddedAction != null)
                TrackWasAddedAction(track);
        }

        /// <summary>
        /// The track must be in the list: otherwise IndexOf gives -1 and RemoveAt throws. The
        /// listener gets the index the track had before removal.
        /// </summary>
        public void Remove([NotNull] AudioTrack track)
        {
            var removedIndex = _items.IndexOf(track);
            _items.RemoveAt(removedIndex);
            if(TrackWasRemovedAction != null)
                TrackWasRemovedAction(track, removedIndex);
        }
    }
}
