/*
 * Sends toolbar actions (add text, image or watermark, undo, redo) to shared singletons and shows
 * the settings sub-panel that matches the selected slide element. Awake subscribes to the
 * SlidesManager selection event. On each selection both sub-panels are hidden and at most one is
 * shown again, depending on the element type and on kinetic mode. Adding a watermark opens a file
 * dialog, imports the chosen image into the current presentation's container, then adds a
 * watermark sized to that image.
 */
using System;
using System.Text;
using FastVSL.Core.Data;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace FastVSL.TextPanel
{
    public class ElementsPanel : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps inspector references that were saved under the old field
        /// names after those fields were renamed.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("addElementPanel")]                          private FastVSL.EditSlidesPanel.AddElementPanel _addtionElementPanel;
        [SerializeField] [FormerlySerializedAs("textSettings")]                             private TextSettingsPanel                       _textSettings;
        [SerializeField] [FormerlySerializedAs("WatermarkSettings")]                        private SlideElements.WatermarkElementConfiguration _watermarkElementConfiguration;

        internal EditSlidesPanel.AddElementPanel AddtionElementPanel
        {
            get { return _addtionElementPanel; }
        }

        internal TextSettingsPanel TextSettings
        {
            get { return _textSettings; }
        }

        internal SlideElements.WatermarkElementConfiguration WatermarkElementConfiguration {
            get { return _watermarkElementConfiguration; }
        }

        #region UnityMethods
        void Awake()
        {
            UI.Slides.SlidesManager.OnObjectSelectedEvent += OnSlideElementSelected;
        }

        void Start()
        {
            // The text settings panel is initialized once and then hidden, and it becomes visible
            // only when a text element is selected.
            _textSettings.Initialize();
            _textSettings.gameObject.SetActive(false);
        }
        #endregion

        #region PanelManagementMethods
        [UsedImplicitly]
        public void AddText()
        {
            UI.Slides.SlidesManager.Instance.AddText();
        }

        [UsedImplicitly]
        public void AddImage()
        {
            UI.MediaLibrary.MediaLibraryController.Instance.ShowWindow();
        }

        [UsedImplicitly]
        public void AddWatermark()
        {
            // The dialog opens in the folder remembered from the last import, or in the user's
            // Documents folder when none is stored.
            var lastPath = PlayerPrefs.GetString("MediaLibraryLastLoadedImagePath",
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            var filePaths = SFB.StandaloneFileBrowser.OpenFilePanel("Select image", lastPath,
                Constants.MediaLibraryFileTypeFilter, false);
            // Continues only if the dialog returned a non-empty first path. Multiselect is off, so
            // only the first path is used.
            if (filePaths.Length > 0 && !string.IsNullOrEmpty(filePaths[0]))
            {
                PlayerPrefs.SetString("MediaLibraryLastLoadedImagePath", System.IO.Path.GetDirectoryName(filePaths[0]));
                IContainer container = Presentations.Presentation.Current.Container;
                // Once the import succeeds, the callback loads the texture by its id and passes
                // its pixel width and height to AddWatermark. Import errors go to
                // ShowErrorMessage.
                Utils.ImageTools.ImportImage(container, new Uri(filePaths[0]), (oid, thumbnailId) =>
                {
                    Texture2D unityImage = container.Get<Texture2D>(oid);
                    UI.Slides.SlidesManager.Instance.AddWatermark(
                        unityImage.width,
                        unityImage.height,
                        oid);
                }, 
                UI.Alerts.Alert.ShowErrorMessage);
            }
        }
        #endregion

        [UsedImplicitly]
        public void UndoHandler()
        {
            UndoController.Singleton.Undo();
        }

        [UsedImplicitly]
        public void RedoHandler()
        {
            UndoController.Singleton.Redo();
        }
        #region DataChangingMethods
        /// <summary>
        /// Called at changing SlideElement
        /// </summary>
        /// <param name="elementController"></param>
        void OnSlideElementSelected(EditingFrame.SelectableObject elementController)
        {
            // Both panels are hidden before any early return, so deselecting (null), enabling
            // kinetic mode, or selecting an element of another type leaves no stale settings panel
            // visible.
            _textSettings.gameObject.SetActive(false);
            _watermarkElementConfiguration.gameObject.SetActive(false);

            // Hide text panel while kinetic mode is enabled for presentation settings.
            if (Presentations.Presentation.Current.IsKineticModeEnabled) {
                return;                
            }

            if (elementController == null)
            {
                return;
            }

            // Text elements open the text settings panel with their TextElementData, and watermark
            // elements open the watermark configuration. Any other type leaves both panels hidden.
            if (elementController is FastVSL.SlideElements.TextElementController)
            {
                _textSettings.gameObject.SetActive(true);
                _textSettings.SetTextPropertiesInTextPanel(((elementController as SlideElements.BaseSlideElementController).Data) as SlideElements.Datas.TextElementData);
            }
            else if (elementController is SlideElements.WatermarkElement)
            {
                _watermarkElementConfiguration.gameObject.SetActive(true);
                _watermarkElementConfiguration.Initialize(elementController as SlideElements.WatermarkElement);
            }
        }
        #endregion
    }
}
