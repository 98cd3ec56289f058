// Stand-in for the Unity player's input devices (engine host; not rebuilt): what the host or a test sets as held keys
// and GUI events for the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    public static class InputHost
    {
        private static readonly object s_Lock = new object();
        private static readonly HashSet<KeyCode> s_Wanted = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_TappedPending = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();
        private static List<UnityEngine.Event> s_PendingEvents = new List<UnityEngine.Event>();
        private static readonly Queue<UnityEngine.Event> s_PopQueue = new Queue<UnityEngine.Event>();

        internal static HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> Up = new HashSet<KeyCode>();
        internal static List<UnityEngine.Event> FrameEvents = new List<UnityEngine.Event>();

        // Down in the next frame, up in the frame after.
        public static void Tap(KeyCode k)
        {
            lock (s_Lock)
            {
                s_Wanted.Add(k);
                s_TappedPending.Add(k);
            }
        }

        // Delivered to OnGUI (as Event.current) and to Event.PopEvent in the next frame.
        public static void QueueGuiEvent(UnityEngine.Event e)
        {
            lock (s_Lock)
            {
                s_PendingEvents.Add(e);
            }
        }

        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                foreach (KeyCode k in s_ReleaseNext)
                {
                    s_Wanted.Remove(k);
                }
                s_ReleaseNext = s_TappedPending;
                s_TappedPending = new HashSet<KeyCode>();
                Down = new HashSet<KeyCode>(s_Wanted);
                Down.ExceptWith(Held);
                Up = new HashSet<KeyCode>(Held);
                Up.ExceptWith(s_Wanted);
                Held = new HashSet<KeyCode>(s_Wanted);
                FrameEvents = s_PendingEvents;
                s_PendingEvents = new List<UnityEngine.Event>();
                s_PopQueue.Clear();
                foreach (UnityEngine.Event e in FrameEvents)
                {
                    s_PopQueue.Enqueue(new UnityEngine.Event(e));
                }
            }
        }

        internal static UnityEngine.Event PopEvent()
        {
            lock (s_Lock)
            {
                return s_PopQueue.Count > 0 ? s_PopQueue.Dequeue() : null;
            }
        }

        internal static void ResetState()
        {
            lock (s_Lock)
            {
                s_Wanted.Clear();
                s_TappedPending.Clear();
                s_ReleaseNext.Clear();
                s_PendingEvents.Clear();
                s_PopQueue.Clear();
                Held = new HashSet<KeyCode>();
                Down = new HashSet<KeyCode>();
                Up = new HashSet<KeyCode>();
                FrameEvents = new List<UnityEngine.Event>();
            }
        }
    }
}
