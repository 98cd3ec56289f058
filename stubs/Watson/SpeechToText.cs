// Stand-in for the IBM Watson DeveloperCloud Unity SDK's SpeechToText v1 service (cloud speech recognition): it
// recognises nothing unless the host gave phrases for a clip (SpeechToTextHost); answers come on the main thread.
using System;
using System.Collections.Generic;
using IBM.Watson.DeveloperCloud.Utilities;
using UnityEngine;

namespace IBM.Watson.DeveloperCloud.Services.SpeechToText.v1
{
    public class Model
    {
        public string name { get; set; }
        public string language { get; set; }
        public string description { get; set; }
    }

    public class ModelSet
    {
        public Model[] models { get; set; }
    }

    public class TimeStamp
    {
        public double Start { get; set; }
        public double End { get; set; }
    }

    public class SpeechRecognitionAlternative
    {
        public string transcript { get; set; }
        public TimeStamp[] Timestamps { get; set; }
    }

    public class SpeechRecognitionResult
    {
        public SpeechRecognitionAlternative[] alternatives { get; set; }
    }

    public class SpeechRecognitionEvent
    {
        public SpeechRecognitionEvent(SpeechRecognitionResult[] results)
        {
            this.results = results;
        }

        public SpeechRecognitionResult[] results { get; set; }
    }

    // Host side of the stand-in: what the "service" hears in a clip.
    public static class SpeechToTextHost
    {
        private static readonly Dictionary<string, (string text, double start, double end)[]> Phrases =
            new Dictionary<string, (string text, double start, double end)[]>();

        public static void SetPhrases(string clipName, params (string text, double start, double end)[] phrases)
        {
            lock (Phrases)
            {
                Phrases[clipName ?? string.Empty] = phrases;
            }
        }

        public static void Reset()
        {
            lock (Phrases)
            {
                Phrases.Clear();
            }
        }

        internal static (string text, double start, double end)[] PhrasesFor(string clipName)
        {
            lock (Phrases)
            {
                return Phrases.TryGetValue(clipName ?? string.Empty, out var phrases) ? phrases : new (string, double, double)[0];
            }
        }
    }

    public class SpeechToText
    {
        public delegate void ErrorEvent(string error);
        public delegate void OnRecognize(SpeechRecognitionEvent results);
        public delegate void OnGetModels(ModelSet models, string customData);

        /// <summary>
        /// The credentials are ignored, so any value works; the SDK's service uses them to
        /// authenticate its requests.
        /// </summary>
        public SpeechToText(Credentials credentials)
        {
            RecognizeModel = "en-US_BroadbandModel";
            MaxAlternatives = 1;
        }

        public ErrorEvent OnError { get; set; }
        // Only StartListening (not used here) listens.
        public bool IsListening => false;
        public string RecognizeModel { get; set; }
        public bool EnableTimestamps { get; set; }
        public bool DetectSilence { get; set; }
        public int MaxAlternatives { get; set; }

        public void StopListening()
        {
        }

        public bool GetModels(OnGetModels callback, string customData = "")
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            // A fixed list of three models; the SDK asks the service for its current list.
            var models = new ModelSet
            {
                models = new[]
                {
                    new Model { name = "en-US_BroadbandModel", language = "en-US", description = "US English broadband model." },
                    new Model { name = "en-GB_BroadbandModel", language = "en-GB", description = "GB English broadband model." },
                    new Model { name = "es-ES_BroadbandModel", language = "es-ES", description = "Spanish broadband model." }
                }
            };
            UnityStandIn.Engine.PostToMainThread(() => callback(models, customData));
            return true;
        }

        // Answers with the phrases the host set for the clip's name (one result each), or with no results.
        public bool Recognize(AudioClip clip, OnRecognize callback)
        {
            if (clip == null)
            {
                throw new ArgumentNullException("clip");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            var results = new List<SpeechRecognitionResult>();
            // Only the clip's name is read, never its samples, unlike the SDK, which sends the
            // audio to the service; MaxAlternatives and DetectSilence have no effect.
            foreach (var phrase in SpeechToTextHost.PhrasesFor(clip.name))
            {
                var alternative = new SpeechRecognitionAlternative { transcript = phrase.text + " " };
                if (EnableTimestamps)
                {
                    alternative.Timestamps = WordStamps(phrase.text, phrase.start, phrase.end);
                }
                results.Add(new SpeechRecognitionResult { alternatives = new[] { alternative } });
            }
            var answer = new SpeechRecognitionEvent(results.ToArray());
            UnityStandIn.Engine.PostToMainThread(() => callback(answer));
            return true;
        }

        private static TimeStamp[] WordStamps(string text, double start, double end)
        {
            var words = text.Split(new[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var stamps = new TimeStamp[words.Length];
            // Times are spread evenly over the phrase rather than measured from audio: ("hello
            // world", 1.0, 2.5) gives 1.0 to 1.75 and 1.75 to 2.5.
            var span = words.Length == 0 ? 0 : (end - start) / words.Length;
            for (var i = 0; i < words.Length; i++)
            {
                stamps[i] = new TimeStamp { Start = start + span * i, End = start + span * (i + 1) };
            }
            return stamps;
        }
    }
}
