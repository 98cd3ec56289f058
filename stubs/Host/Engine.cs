// Stand-in for the Unity player loop (engine host; not rebuilt): the host API that the player and tests drive.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static class Engine
    {
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly object s_LogLock = new object();
        private static string s_DataFolder;

        private const int LogCapacity = 5000;
        internal const float DeltaTime = 1f / 60f;

        public static event Action FrameStarted;

        public static readonly List<string> Log = new List<string>();

        public static bool QuitRequested { get; internal set; }

        public static string DataFolder
        {
            get
            {
                if (s_DataFolder == null)
                {
                    string env = Environment.GetEnvironmentVariable("FASTVSL_DATA");
                    s_DataFolder = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "FastVSL-data") : env);
                    Directory.CreateDirectory(s_DataFolder);
                }
                return s_DataFolder;
            }
        }

        public static void Reset(string dataFolder)
        {
            Runtime.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }
            s_DataFolder = null;
            if (!string.IsNullOrEmpty(dataFolder))
            {
                s_DataFolder = Path.GetFullPath(dataFolder);
                Directory.CreateDirectory(s_DataFolder);
            }
            QuitRequested = false;
            lock (s_LogLock)
            {
                Log.Clear();
            }
            SceneManager.ResetState();
            Time.ResetState();
            InputHost.ResetState();
            Resources.ResetState();
            PlayerPrefs.Reload();
            Application.targetFrameRate = -1;
        }

        public static void RegisterScene(string name, Action build)
        {
            SceneManager.Register(name, build);
        }

        // Prefabs and other assets that have no file form, returned by Resources.Load(path).
        public static void RegisterResource(string path, UnityEngine.Object asset)
        {
            Resources.Register(path, asset);
        }

        public static void PostToMainThread(Action a)
        {
            if (a != null)
            {
                s_Posted.Enqueue(a);
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Step();
            }
        }

        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond())
                {
                    return true;
                }
                Step();
            }
            return cond();
        }

        public static void Step()
        {
            Runtime.InFrame = true;
            try
            {
                InputHost.BeginFrame();
                int count = s_Posted.Count;
                for (int i = 0; i < count && s_Posted.TryDequeue(out Action a); i++)
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                SceneManager.ProcessPending();
                try
                {
                    FrameStarted?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                Runtime.RunStarts();
                // FixedUpdate is sent exactly once per frame, just before Update, whereas Unity
                // sends it on its fixed timestep, zero or more times a frame.
                Runtime.Broadcast(Msg.FixedUpdate, true);
                Runtime.Broadcast(Msg.Update, true);
                Runtime.RunInvokes();
                Runtime.ResumeCoroutines(false);
                Runtime.Broadcast(Msg.LateUpdate, true);
                // Coroutines waiting on WaitForEndOfFrame resume here, before any OnGUI call of
                // the frame; in Unity they resume after OnGUI and rendering.
                Runtime.ResumeCoroutines(true);
                Runtime.DeliverGuiEvents(InputHost.FrameEvents);
                Runtime.ProcessDestroyQueue();
            }
            finally
            {
                Runtime.InFrame = false;
                Runtime.FrameIndex++;
                // Time moves on by a fixed 1/60 second each frame however long the frame took,
                // unlike Unity, where it follows the real clock.
                Time.Advance(DeltaTime);
            }
        }

        internal static void Write(string type, string condition, string details)
        {
            lock (s_LogLock)
            {
                Log.Add(type + ": " + condition);
                if (Log.Count > LogCapacity)
                {
                    Log.RemoveRange(0, Log.Count - LogCapacity);
                }
                string line = type == "Log" ? condition : "[" + type + "] " + condition;
                Console.WriteLine(details == null ? line : line + Environment.NewLine + details);
            }
        }
    }
}
