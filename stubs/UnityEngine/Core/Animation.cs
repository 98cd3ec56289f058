// Stand-in for Unity's legacy UnityEngine.Animation, AnimationClip, AnimationState and Animator (engine host; not
// rebuilt): components that remember their clip and states; nothing is animated.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        [SerializeField]
        private float m_Length;

        public float length
        {
            get { return m_Length; }
        }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField]
        private AnimationClip m_Animation;

        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        public AnimationClip clip
        {
            get { return m_Animation; }
            set { m_Animation = value; }
        }

        public AnimationState this[string name]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }
                if (!m_States.TryGetValue(name, out AnimationState state))
                {
                    state = new AnimationState();
                    m_States[name] = state;
                }
                if (state.clip == null && m_Animation != null && m_Animation.name == name)
                {
                    state.clip = m_Animation;
                }
                return state;
            }
        }

        /// <summary>
        /// Only reports whether a default clip is assigned; unlike Unity, which starts playing it,
        /// nothing is animated here.
        /// </summary>
        public bool Play()
        {
            return m_Animation != null;
        }

        public bool Play(string animation)
        {
            return m_Animation != null && m_Animation.name == animation || m_States.ContainsKey(animation);
        }

        /// <summary>
        /// Empty in this stub, as is Sample below; Unity stops every playing state, and its Sample
        /// applies the current pose.
        /// </summary>
        public void Stop()
        {
        }

        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(m_States.Values).GetEnumerator();
        }
    }

    public class Animator : Behaviour
    {
    }
}
