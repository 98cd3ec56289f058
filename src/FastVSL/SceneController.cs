/*
 * A persistent singleton that switches between the Dashboard and WorkingRegion scenes.
 * StartLoadScene clears undo history and the storage caches, shows the audio activity indicator if
 * one exists, and starts an async load. Update polls that load and hides the indicator when it
 * finishes. Every loaded scene releases unused assets and clears undo. For WorkingRegion, undo is
 * disabled while the current presentation loads and enabled afterward. On quit, unsaved changes in
 * WorkingRegion are saved.
 */
using System.Collections;
using FastVSL.Audio;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FastVSL
{
    public class SceneController : MonoBehaviour
    {
        private static SceneController _singleton;

        private bool _activityOpened;
        private AsyncOperation _operation;

        internal static SceneController Instance
        {
            get
            {
                return _singleton;
            }
        }

        private void Awake()
        {
            // The first instance becomes the singleton, but later instances still persist and
            // subscribe to sceneLoaded.
            if (_singleton == null)
            {
                _singleton = this;
            }
            DontDestroyOnLoad(this);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        internal void StartLoadScene(string sceneName)
        {
            UndoController.Singleton.ClearActions();
            if (AudioActivityIndicator.Instance != null)
            {
                // Remembered so that Update hides only an indicator this call showed.
                _activityOpened = true;
                AudioActivityIndicator.Instance.ShowHide(true);
            }

            Configuration.PixabayStorage.ClearCache();
            Configuration.MainStorage.ClearCache();

            _operation = SceneManager.LoadSceneAsync(sceneName);
        }

        private void Update()
        {
            // The load is polled each frame rather than awaited. Clearing _operation once it is
            // done makes the hide below run only once per load.
            if (_operation == null || _operation.isDone == false)
            {
                return;
            }
            _operation = null;

            if (_activityOpened == false || AudioActivityIndicator.Instance == null)
            {
                return;
            }

            _activityOpened = false;
            AudioActivityIndicator.Instance.ShowHide(false);
        }

        private void Start()
        {
            DontDestroyOnLoad(transform.gameObject);
        }

        private void OnApplicationQuit()
        {
            if (SceneManager.GetActiveScene().name.Equals("WorkingRegion") && UndoController.Singleton.HasUnsavedChanges)
            {
                Presentation.Current.Save(true);
            }
        }

        public static void LoadDashboard()
        {
            // The current presentation's cache is dropped before leaving the editor scene.
            Presentations.Presentation.Current.Container.ClearCache();
            Instance.StartLoadScene("Dashboard");
        }

        public static void LoadWorkingRegion([NotNull] Presentation presentation)
        {
            // The current presentation must be set before loading, because the scene-loaded
            // coroutine calls Presentation.Current.Load.
            Presentation.SetCurrentPresentation(presentation);
            Instance.StartLoadScene("WorkingRegion");
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Resources.UnloadUnusedAssets();
            UndoController.Singleton.ClearActions();

            if (SceneManager.GetActiveScene().name.Equals("WorkingRegion") == false)
            {
                return;
            }

            UndoController.Singleton.SetEnabled(false);
            StartCoroutine(DoAfterFirstFrame());
        }

        /// <summary>
        /// Undo is re-enabled only if the active scene is still WorkingRegion after Load returns.
        /// </summary>
        private static IEnumerator DoAfterFirstFrame()
        {
            Presentation.Current.Load();
            if (SceneManager.GetActiveScene().name.Equals("WorkingRegion") == false)
            {
                yield break;
            }

            UndoController.Singleton.SetEnabled(true);
        }
    }
}
