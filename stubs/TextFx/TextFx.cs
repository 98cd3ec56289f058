// Stand-in for the TextFx asset (TextFx.TextFxUGUI and its animation manager; not rebuilt): a UI Text whose manager imports TextFx's
// exported animation JSON (what it can read of it: speed factor, begin delay, letter animations and their actions' delay and duration
// progressions) and keeps a play clock. It is a plain stand-in, not an animation engine: letters are not animated.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace TextFx
{
    public enum ACTION_TYPE
    {
        ANIM_SEQUENCE,
        BREAK
    }

    [Serializable]
    public class ActionVariableProgression
    {
        public int m_progression_idx;

        public int Progression
        {
            get { return m_progression_idx; }
            set { m_progression_idx = value; }
        }
    }

    [Serializable]
    public class ActionFloatProgression : ActionVariableProgression
    {
        public float m_from;
        public float m_to;
        public float[] m_values = new float[] { 0f };

        public ActionFloatProgression()
        {
        }

        public ActionFloatProgression(float startValue)
        {
            m_from = m_to = startValue;
            m_values = new float[] { startValue };
        }

        public float[] Values
        {
            get { return m_values; }
        }
    }

    [Serializable]
    public class LetterAction
    {
        public ACTION_TYPE m_action_type = ACTION_TYPE.ANIM_SEQUENCE;
        public ActionFloatProgression m_delay_progression = new ActionFloatProgression(0f);
        public ActionFloatProgression m_duration_progression = new ActionFloatProgression(1f);
    }

    [Serializable]
    public class LetterAnimation
    {
        [SerializeField]
        private List<LetterAction> m_letter_actions = new List<LetterAction>();

        public List<LetterAction> LetterActions
        {
            get { return m_letter_actions; }
        }
    }

    [Serializable]
    public class TextFxAnimationManager
    {
        public List<LetterAnimation> m_master_animations = new List<LetterAnimation>();
        public float m_begin_delay;
        public float m_animation_speed_factor = 1f;

        private bool m_playing;
        private float m_time;

        internal Func<int> LetterCount;

        public List<LetterAnimation> LetterAnimations
        {
            get { return m_master_animations; }
        }

        public int NumAnimations
        {
            get { return m_master_animations.Count; }
        }

        public bool Paused { get; set; }

        public bool Playing
        {
            get { return m_playing; }
        }

        public void RemoveAnimation(int index)
        {
            if (index >= 0 && index < m_master_animations.Count)
            {
                m_master_animations.RemoveAt(index);
            }
        }

        public void ResetAnimation()
        {
            m_playing = false;
            m_time = 0f;
            Paused = false;
        }

        /// <summary>
        /// starting_anim_index is not used. Every animation shares one clock that starts at minus
        /// delay, so playback always counts from the first animation.
        /// </summary>
        public void PlayAnimation(float delay = 0f, int starting_anim_index = 0)
        {
            m_playing = true;
            Paused = false;
            m_time = -delay;
        }

        // Advances the clock; true while the animation still has time left to run.
        public bool UpdateAnimation(float delta_time)
        {
            if (!m_playing)
            {
                return false;
            }
            if (!Paused)
            {
                m_time += delta_time * m_animation_speed_factor;
            }
            if (m_time >= TotalDuration())
            {
                m_playing = false;
            }
            return m_playing;
        }

        /// <summary>
        /// Letters are not tracked, so the end is estimated. For each animation, the actions before
        /// the first BREAK are summed, each counted as its largest delay plus duration over
        /// letters. For example, delays {0, 0.5} with durations {1} give max(0+1, 0.5+1) = 1.5. The
        /// longest animation's total plus m_begin_delay is the end.
        /// </summary>
        private float TotalDuration()
        {
            float longest = 0f;
            foreach (LetterAnimation animation in m_master_animations)
            {
                float total = 0f;
                foreach (LetterAction action in animation.LetterActions)
                {
                    if (action.m_action_type == ACTION_TYPE.BREAK)
                    {
                        break;
                    }
                    float actionLength = 0f;
                    float[] delays = action.m_delay_progression.Values;
                    float[] durations = action.m_duration_progression.Values;
                    for (int i = 0; i < Math.Max(delays.Length, durations.Length); i++)
                    {
                        actionLength = Math.Max(actionLength, delays[Math.Min(i, delays.Length - 1)] + durations[Math.Min(i, durations.Length - 1)]);
                    }
                    total += actionLength;
                }
                longest = Math.Max(longest, total);
            }
            return m_begin_delay + longest;
        }

        public void ImportData(string data, bool force_clear_old_audio_particles = false)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            JsonElement root;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(data, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    root = document.RootElement.Clone();
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("TextFx ImportData: " + e.Message);
                return;
            }
            if (root.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            float number;
            if (TryNumber(Find(root, "animation_speed_factor", "speed_factor"), out number))
            {
                m_animation_speed_factor = number;
            }
            if (TryNumber(Find(root, "begin_delay"), out number))
            {
                m_begin_delay = number;
            }
            int letters = LetterCount != null ? Math.Max(1, LetterCount()) : 1;
            m_master_animations.Clear();
            JsonElement animations = Find(root, "letter_animations_data", "master_animations", "letter_animations", "animations");
            if (animations.ValueKind != JsonValueKind.Array)
            {
                return;
            }
            foreach (JsonElement animationJson in animations.EnumerateArray())
            {
                var animation = new LetterAnimation();
                JsonElement actions = Find(animationJson, "actions_data", "letter_actions", "actions");
                if (actions.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement actionJson in actions.EnumerateArray())
                    {
                        animation.LetterActions.Add(ReadAction(actionJson, letters));
                    }
                }
                m_master_animations.Add(animation);
            }
        }

        private static LetterAction ReadAction(JsonElement json, int letters)
        {
            var action = new LetterAction();
            JsonElement type = Find(json, "action_type");
            float number;
            ACTION_TYPE parsed;
            if (type.ValueKind == JsonValueKind.String && Enum.TryParse(type.GetString(), true, out parsed))
            {
                action.m_action_type = parsed;
            }
            else if (TryNumber(type, out number))
            {
                action.m_action_type = (ACTION_TYPE)(int)number;
            }
            action.m_delay_progression = ReadProgression(Find(json, "delay_progression", "delay"), 0f, letters);
            action.m_duration_progression = ReadProgression(Find(json, "duration_progression", "duration"), 1f, letters);
            return action;
        }

        private static ActionFloatProgression ReadProgression(JsonElement json, float defaultValue, int letters)
        {
            var progression = new ActionFloatProgression(defaultValue);
            float number;
            if (TryNumber(json, out number))
            {
                return new ActionFloatProgression(number);
            }
            if (json.ValueKind != JsonValueKind.Object)
            {
                return progression;
            }
            if (TryNumber(Find(json, "progression_idx", "progression"), out number))
            {
                progression.m_progression_idx = (int)number;
            }
            if (TryNumber(Find(json, "from"), out number))
            {
                progression.m_from = number;
            }
            progression.m_to = TryNumber(Find(json, "to"), out number) ? number : progression.m_from;
            var values = new List<float>();
            JsonElement array = Find(json, "values");
            if (array.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in array.EnumerateArray())
                {
                    if (TryNumber(item, out number))
                    {
                        values.Add(number);
                    }
                }
            }
            if (values.Count == 0)
            {
                // Any nonzero progression index is spread linearly from m_from to m_to across the
                // letters, where TextFx would use random or eased values. For example, from 0 to 1
                // over 3 letters gives 0, 0.5, 1; index 0 gives the single value m_from.
                int count = progression.m_progression_idx == 0 ? 1 : letters;
                for (int i = 0; i < count; i++)
                {
                    float t = count == 1 ? 0f : i / (float)(count - 1);
                    values.Add(progression.m_from + (progression.m_to - progression.m_from) * t);
                }
            }
            progression.m_values = values.ToArray();
            return progression;
        }

        // Finds a property by any of the given names, ignoring case, underscores and an "m_" prefix.
        private static JsonElement Find(JsonElement json, params string[] names)
        {
            if (json.ValueKind != JsonValueKind.Object)
            {
                return default(JsonElement);
            }
            foreach (string name in names)
            {
                string wanted = Normalise(name);
                foreach (JsonProperty property in json.EnumerateObject())
                {
                    if (Normalise(property.Name) == wanted)
                    {
                        return property.Value;
                    }
                }
            }
            return default(JsonElement);
        }

        private static string Normalise(string name)
        {
            string lower = name.ToLowerInvariant();
            if (lower.StartsWith("m_"))
            {
                lower = lower.Substring(2);
            }
            return lower.Replace("_", string.Empty);
        }

        private static bool TryNumber(JsonElement json, out float value)
        {
            value = 0f;
            if (json.ValueKind == JsonValueKind.Number)
            {
                value = (float)json.GetDouble();
                return true;
            }
            double parsed;
            if (json.ValueKind == JsonValueKind.String && double.TryParse(json.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsed))
            {
                value = (float)parsed;
                return true;
            }
            return false;
        }
    }

    public class TextFxUGUI : Text
    {
        [SerializeField]
        private TextFxAnimationManager m_animation_manager;

        public TextFxAnimationManager AnimationManager
        {
            get
            {
                if (m_animation_manager == null)
                {
                    m_animation_manager = new TextFxAnimationManager();
                }
                m_animation_manager.LetterCount = () => text.Length;
                return m_animation_manager;
            }
        }

        public void SetColour(Color colour)
        {
            color = colour;
        }
    }
}
