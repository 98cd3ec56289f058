/*
 * Drives the media library window, which shows one of three groups: Pixabay API key login, web
 * search results, or local images. The web and local toggles and the settings buttons call
 * SetWindowState, which hides every group and then shows the chosen one. Start reads the saved key
 * from PlayerPrefs and tests it through PixabayManager, whose events set _isLoginSucceed, save or
 * clear the key, and click a settings button. A search result starts a coroutine that refreshes
 * the web list, and hiding the window clears both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastVSL.Internationalization;
using FastVSL.Pixabay;
using FastVSL.UI.Alerts;
using JetBrains.Annotations;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.MediaLibrary
{
    public class MediaLibraryWindow : MonoBehaviour
    {
        /// <summary>
        /// Called by CloseMediaLibrary when set; with no callback, closing does nothing.
        /// </summary>
        internal UnityAction CloseCallback;
        [HeaderAttribute("Window Group")] [SerializeField] [FormerlySerializedAs("webLoginGroup")] private GameObject
            _webLoginGroup;

        [FormerlySerializedAs("webImageListGroup")] [SerializeField] private GameObject _webImageListGroup;
        [FormerlySerializedAs("localImageListGroup")] [SerializeField] private GameObject _localImageListGroup;
        [FormerlySerializedAs("pixabayManager")] [SerializeField] private PixabayManager _pixabayManager;
        [FormerlySerializedAs("mediaLibraryLocalImagesManager")] [SerializeField] private MediaLibraryLocalImagesManager _mediaLibraryLocalImagesManager;
        [FormerlySerializedAs("mediaLibraryWebImagesManager")] [SerializeField] private MediaLibraryWebImagesManager _mediaLibraryWebImagesManager;

        [SerializeField]
        [FormerlySerializedAs("webSearhInputField")]
        private InputField _webSearhInputField;

        [FormerlySerializedAs("webSearchButton")] [SerializeField] private Button _webSearchButton;
        [HeaderAttribute("Web Image Groub")] [FormerlySerializedAs("webSettingsButton")] [SerializeField] private Button _webSettingsButton;

        [HeaderAttribute("Local Image Group")]
        [SerializeField]
        [FormerlySerializedAs("localSearchInputField")]
        private InputField _localSearchInputField;

        [SerializeField]
        [FormerlySerializedAs("apiKeyInputField")]
        private InputField _apiKeyInputField;

        [FormerlySerializedAs("connectButton")] [SerializeField] private Button _connectButton;
        [HeaderAttribute("Web Login Group")] [FormerlySerializedAs("loginSettingButton")] [SerializeField] private Button _loginSettingButton;
        [FormerlySerializedAs("webLibraryToggle")] [SerializeField] private Toggle _webLibraryToggle;
        [FormerlySerializedAs("localLibraryToggle")] [SerializeField] private Toggle _localLibraryToggle;
        private string _apiKey = string.Empty;
        /// <summary>
        /// True while the preview refresh coroutine held in _loadPreviewImagesCoroutine runs, so a
        /// new search can stop it.
        /// </summary>
        private bool _isCoroutineEnabled;
        private bool _isLoginSucceed;
        private IEnumerator _loadPreviewImagesCoroutine;

        private void Start()
        {
            // Listeners are attached before any TestKey call below, so its result reaches this
            // window.
            _pixabayManager.OnTestOk.AddListener(OnConnectSucces);
            _pixabayManager.OnTestFail.AddListener(OnConntectFail);
            _pixabayManager.OnApiError.AddListener(OnApiError);
            _pixabayManager.OnRequestTooLong.AddListener(OnRequestTooLong);
            _pixabayManager.OnSearchResult.AddListener(OnSearchResult);

            _webLibraryToggle.isOn = true;
            // onValueChanged is invoked by hand because assigning isOn fires it only when the
            // value changes, and the handlers must run either way.
            _webLibraryToggle.onValueChanged.Invoke(true);
            _localLibraryToggle.isOn = false;
            _localLibraryToggle.onValueChanged.Invoke(false);

            _loginSettingButton.interactable = false;
            _apiKey = PlayerPrefs.GetString("MediaLibraryApiKey", string.Empty);
            if (!string.IsNullOrEmpty(_apiKey))
            {
                _pixabayManager.TestKey(_apiKey);
            }
            else
            {
                // No saved key: handled as a failed test with an empty message, which marks the
                // window logged out without an alert.
                OnConntectFail(string.Empty);
            }
        }

        public void OnWebLibraryToggle(bool state)
        {
            if (state)
            {
                // After a good key the list opens; otherwise the login group opens unless already
                // showing, since going through HideAll again would wipe a typed key.
                if (_isLoginSucceed)
                {
                    SetWindowState(MediaLibraryWindowState.WebList);
                }
                else if (!_webLoginGroup.activeInHierarchy)
                {
                    SetWindowState(MediaLibraryWindowState.WebLogin);
                }
            }
        }

        [UsedImplicitly]
        public void OnLocalLibraryToggle(bool state)
        {
            if (state)
            {
                SetWindowState(MediaLibraryWindowState.LocalList);
            }
        }

        [UsedImplicitly]
        public void OnWebLibrarySettingsButtonClick()
        {
            // From the visible login group with a valid key this returns to the list; otherwise it
            // opens the login group unless already visible.
            if (_webLoginGroup.activeSelf && _isLoginSucceed)
            {
                SetWindowState(MediaLibraryWindowState.WebList);
            }
            else if (!_webLoginGroup.activeInHierarchy)
            {
                SetWindowState(MediaLibraryWindowState.WebLogin);
            }
        }

        private void HideAll()
        {
            // A typed key is discarded whenever the login group is left.
            if (_webLoginGroup.activeInHierarchy)
            {
                _apiKeyInputField.text = string.Empty;
            }
            _webLoginGroup.SetActive(false);
            _webImageListGroup.SetActive(false);
            _localImageListGroup.SetActive(false);
        }

        private void SetWindowState(MediaLibraryWindowState state)
        {
            HideAll();

            switch (state)
            {
                case MediaLibraryWindowState.WebLogin:
                    _localImageListGroup.SetActive(false);
                    // The login and web list groups also need their parent GameObject active,
                    // which the local list case turns off.
                    _webLoginGroup.transform.parent.gameObject.SetActive(true);
                    _webLoginGroup.SetActive(true);
                    _apiKeyInputField.Select();
                    break;
                case MediaLibraryWindowState.WebList:
                    _localImageListGroup.SetActive(false);
                    _webImageListGroup.transform.parent.gameObject.SetActive(true);
                    _webImageListGroup.SetActive(true);
                    _webSearhInputField.Select();
                    break;
                case MediaLibraryWindowState.LocalList:
                    _webImageListGroup.transform.parent.gameObject.SetActive(false);
                    _localImageListGroup.SetActive(true);
                    _localSearchInputField.Select();
                    // Initialize does nothing after its first call until Clear, so switching tabs
                    // does not reload local images.
                    _mediaLibraryLocalImagesManager.Initialize();
                    break;
                default:
                    // Only the three enum cases are handled; any other value throws.
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        public void ShowMediaLibrary()
        {
            if (_webLibraryToggle.isOn)
            {
                // Groups are set directly here, then the settings button that fits the login state
                // is clicked; the key field is emptied afterwards.
                _webLoginGroup.SetActive(true);
                _webImageListGroup.SetActive(false);
                _localImageListGroup.SetActive(false);
                if (_isLoginSucceed)
                {
                    _webSettingsButton.onClick.Invoke();
                }
                else
                {
                    _loginSettingButton.onClick.Invoke();
                }
                _apiKeyInputField.text = string.Empty;
            }
            else if (_localLibraryToggle.isOn)
            {
                _webLoginGroup.SetActive(false);
                _webImageListGroup.SetActive(false);
                _localImageListGroup.SetActive(true);
                _mediaLibraryLocalImagesManager.Initialize();
            }
            // The window itself is activated last, after its groups are arranged.
            gameObject.SetActive(true);
        }

        public void HideMediaLibrary()
        {
            gameObject.SetActive(false);
            // Both lists are emptied when hiding; the local manager also unsubscribes, so the next
            // ShowMediaLibrary rebuilds it from storage.
            _mediaLibraryLocalImagesManager.Clear();
            _mediaLibraryWebImagesManager.Clear();
        }

        public void CloseMediaLibrary()
        {
            if (CloseCallback == null)
                return;
            CloseCallback();
        }

        [UsedImplicitly]
        public void FinishInput()
        {
            // The key field is checked first, so while the login group is visible finishing input
            // connects; otherwise it runs the web search.
            if (_apiKeyInputField.isActiveAndEnabled || _apiKeyInputField.isFocused)
            {
                _connectButton.onClick.Invoke();
                return;
            }

            if (_webSearhInputField.isActiveAndEnabled || _webSearhInputField.isFocused)
            {
                _webSearchButton.onClick.Invoke();
                return;
            }
        }

        [UsedImplicitly]
        public void OnSearchWebList()
        {
            if (string.IsNullOrEmpty(_webSearhInputField.text))
            {
                Alert.ShowWarningMessage(Localization.Localize("Search field can't be empty"));
                return;
            }
            // A refresh still running from an earlier result is stopped before page 1 of the new
            // search is requested.
            if (_isCoroutineEnabled)
            {
                StopCoroutine(_loadPreviewImagesCoroutine);
                _isCoroutineEnabled = false;
            }
            _pixabayManager.SearchImages(_webSearhInputField.text, 1, _apiKey);
        }

        [UsedImplicitly]
        public void OnSearchLocalList(string searchText)
        {
            _mediaLibraryLocalImagesManager.Search(searchText);
        }

        [UsedImplicitly]
        public void OnAddImage()
        {
            // Opens in the folder of the last loaded image, or in the user's Documents folder the
            // first time.
            var path = PlayerPrefs.GetString("MediaLibraryLastLoadedImagePath",
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

            var names = StandaloneFileBrowser.OpenFilePanel("Select image", path,
                Constants.MediaLibraryFileTypeFilter, false);

            // Only the first selected file is used; a cancelled dialog leaves everything
            // unchanged.
            if (names != null && names.Length > 0 && !string.IsNullOrEmpty(names[0]))
            {
                // The folder is remembered before the import, whatever its result.
                PlayerPrefs.SetString("MediaLibraryLastLoadedImagePath", Path.GetDirectoryName(names[0]));
                _mediaLibraryLocalImagesManager.AddImage(names[0]);
            }
        }

        public void OnConnect()
        {
            // Clearing the selection takes focus off the key field.
            EventSystem.current.SetSelectedGameObject(null);
            if (string.IsNullOrEmpty(_apiKeyInputField.text))
            {
                // An empty field is reported like a rejected key, which also clears the saved key.
                OnConntectFail(Localization.Localize("ApiKey is incorrect"));
                return;
            }
            // The key is kept here and written to PlayerPrefs only when the test succeeds.
            _apiKey = _apiKeyInputField.text;
            _pixabayManager.TestKey(_apiKey);
        }

        private void OnConnectSucces()
        {
            _isLoginSucceed = true;
            // Only a key that passed the test is stored, so Start retests it on the next run.
            PlayerPrefs.SetString("MediaLibraryApiKey", _apiKey);
            _loginSettingButton.interactable = true;
            _loginSettingButton.onClick.Invoke();
        }

        private void OnConntectFail(string errorMessage)
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Alert.ShowErrorMessage(errorMessage);
            }
            _isLoginSucceed = false;
            _loginSettingButton.interactable = false;
            // A failed or missing key is wiped from PlayerPrefs, so Start will not test it again.
            PlayerPrefs.SetString("MediaLibraryApiKey", string.Empty);
            _webSettingsButton.onClick.Invoke();
        }

        private static void OnApiError(string errorText)
        {
            Alert.ShowErrorMessage(errorText);
        }

        private static void OnRequestTooLong()
        {
            Alert.ShowWarningMessage(Localization.Localize("Search string can't contain more than 100 symbols"));
        }

        private void OnSearchResult(List<PixabayData> data)
        {
            // The enumerator is kept so OnSearchWebList can stop it.
            _loadPreviewImagesCoroutine = LoadPixabayPreviewImages(data);
            StartCoroutine(_loadPreviewImagesCoroutine);
        }

        private IEnumerator LoadPixabayPreviewImages(IEnumerable<PixabayData> dataList)
        {
            _isCoroutineEnabled = true;
            // Yielding the manager's enumerator runs it as a nested coroutine; the flag is reset
            // only once that ends.
            yield return _mediaLibraryWebImagesManager.LoadPixabayPreviewImages(dataList.ToArray());
            _isCoroutineEnabled = false;
        }

        [UsedImplicitly]
        public void OpenLink(string url)
        {
            Application.OpenURL(url);
        }
    }
}
