// Stand-in for Unity's UnityEngine.SceneManagement (engine host; not rebuilt): scenes are builders the host registered
// by name; a load takes effect at the start of the next frame, destroys the scene's objects (not DontDestroyOnLoad
// ones), runs the builder and raises sceneLoaded.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        /// <summary>
        /// Only Single is declared here. Unity's LoadSceneMode also has Additive, which loads a
        /// scene next to the ones already open.
        /// </summary>
        Single = 0
    }

    public struct Scene
    {
        private readonly string m_Name;

        internal Scene(string name)
        {
            m_Name = name;
        }

        public string name
        {
            get { return m_Name ?? string.Empty; }
        }
    }

    public class SceneManager
    {
        private sealed class Pending
        {
            internal string Name;
            internal LoadSceneMode Mode;
            internal AsyncOperation Operation;
        }

        internal static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        private static readonly List<Pending> s_Pending = new List<Pending>();
        private static Scene s_Active = new Scene("");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings
        {
            get { return s_Scenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return s_Active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Queue(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Queue(sceneName, mode);
        }

        private static int IndexOf(string name)
        {
            return s_Scenes.FindIndex(s => s.Key == name);
        }

        private static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            if (IndexOf(name) < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var pending = new Pending { Name = name, Mode = mode, Operation = new AsyncOperation() };
            s_Pending.Add(pending);
            return pending.Operation;
        }

        internal static void Register(string name, Action build)
        {
            int i = IndexOf(name);
            if (i >= 0)
            {
                s_Scenes[i] = new KeyValuePair<string, Action>(name, build);
            }
            else
            {
                s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
            }
        }

        internal static void ResetState()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Active = new Scene("");
            sceneLoaded = null;
        }

        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                Pending p = s_Pending[0];
                s_Pending.RemoveAt(0);
                Load(p);
            }
        }

        private static void Load(Pending p)
        {
            int index = IndexOf(p.Name);
            var scene = new Scene(p.Name);
            if (p.Mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Runtime.GameObjects.ToArray())
                {
                    if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                    {
                        Runtime.DestroyNow(go);
                    }
                }
                s_Active = scene;
            }
            try
            {
                s_Scenes[index].Value?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            p.Operation.SetDone();
            try
            {
                sceneLoaded?.Invoke(scene, p.Mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            // The path is always made under Assets/Scenes from the registered name. Unity returns
            // the scene's actual asset path from the build settings, wherever that file is.
            return buildIndex >= 0 && buildIndex < SceneManager.s_Scenes.Count ? "Assets/Scenes/" + SceneManager.s_Scenes[buildIndex].Key + ".unity" : string.Empty;
        }
    }
}
