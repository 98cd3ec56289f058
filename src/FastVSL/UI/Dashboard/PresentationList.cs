/*
 * Builds the dashboard list with one element for each identifier in the PresentationLibrary stored
 * in Configuration.MainStorage. It also serves as delegate for the elements, the control panel and
 * the control group. Pressing an element's extra button records it as SelectedElement and opens
 * the control panel. The panel's duplicate, delete, export, rename and tag choices then all act on
 * that recorded element. Search text filters tiles by name or tag. Import and export use a native
 * file dialog and remember the last folders in PlayerPrefs. _listItems is created in Awake, before
 * Start fills it.
 */
using System.Collections.Generic;
using System.Linq;
using FastVSL.Models.Presentations;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.UI.Rename;
using FastVSL.UI.Tags;
using JetBrains.Annotations;
using SFB;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.IO;
using FastVSL.Core.Data;

namespace FastVSL.UI.Dashboard
{
    public class PresentationList : MonoBehaviour, IPresenrationElementDelegate, IControlPanelDelegate,
        ControllGroupController.IDelegate
    {
        [Header("Content")][SerializeField]
        Transform _contentTransform;

        [Header("Prefabs")][SerializeField]
        GameObject _presentationPrefab;

        /// <summary>
        /// This tracks every created element. RemovePresentation and the search filter look only
        /// through this list, not the scene hierarchy.
        /// </summary>
        IList<IPresentationElement> _listItems;
        
        /// <summary>
        /// These keys store the last used folders in PlayerPrefs so that each dialog reopens where
        /// the user left off.
        /// </summary>
        private const string _LAST_EXPORT_PROJECT_PATH_KEY = "LastExportProjectPath";
        private const string _LAST_IMPORT_PROJECT_PATH_KEY = "LastImportProjectPath";
        private const string _IMPORT_TITLE = "Import";

        [Header("Scroll")][SerializeField]
        private ScrollRect _scrollRect;
        
        void Awake()
        {
            _listItems = new List<IPresentationElement>();
        }

        void Start()
        {
            // When a control group exists in the scene, this list registers as its delegate so
            // that SearchTextChanged receives its events.
            var controller = FindObjectOfType<ControllGroupController>();
            if (controller)
            {
                controller.Delegate = this;
            }
            var mainStorage = Configuration.MainStorage;
            // When no library has been stored yet, the dashboard simply stays empty.
            if (!mainStorage.Contains<PresentationLibrary>(false))
            {
                return;
            }
            
            try
            {
                var presentationLibrary = mainStorage.Get<PresentationLibrary>();
                // ToArray makes a copy of the list, so the loop runs over a snapshot of the
                // identifiers.
                var identifiers = presentationLibrary.IdentifierList.ToArray();
                foreach (var identifier in identifiers)
                {
                    // A failure is logged and the rest of the list still loads.
                    try
                    {
                        AddPresentation(identifier);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void AddPresentation(string uid)
        {
            var presentationObject = Instantiate(_presentationPrefab);
            // Passing worldPositionStays false lets the element take its placement from the
            // content's layout rather than keeping a world position.
            presentationObject.transform.SetParent(_contentTransform, false);
            var presentationElement = presentationObject.GetComponent<IPresentationElement>();
            // If the prefab has no IPresentationElement, the object stays in the hierarchy but is
            // not tracked or loaded.
            if (presentationElement == null)
            {
                return;
            }
            presentationElement.Delegate = this;
            // Setting the identifier starts the element's background load of its brief and
            // thumbnail.
            presentationElement.PresentationUniqueIdentifier = uid;
            _listItems.Add(presentationElement);
        }

        void RemovePresentation([NotNull] string uid)
        {
            // Only the first element whose identifier matches ordinally is removed. An unknown uid
            // does nothing.
            IPresentationElement presentationElement = _listItems.FirstOrDefault(x => string.CompareOrdinal(x.PresentationUniqueIdentifier, uid) == 0);
            if (presentationElement == null)
            {
                return;
            }
            _listItems.Remove(presentationElement);
            presentationElement.RemoveView();
        }

        void ShowAllPresentations()
        {
            foreach (var item in _listItems)
            {
                item.SetVisible(true);
            }
        }


        #region Delegate

        #region IPresentationCellDelegate

        [CanBeNull]
        IPresentationElement SelectedElement { get; set; }

        public void ExtraButtonClicked(IPresentationElement element, Vector3 position)
        {
            SelectedElement = element;
            // SelectedElement must be set here, because every control-panel handler below
            // dereferences it without a null check.
            ControllPanelController.Instance.ShowControlPanel(this, position);
        }

        public void ElementClicked(IPresentationElement element)
        {
            SelectedElement = element;
            if (element.PresentationUniqueIdentifier != null)
            {
                PresentationManager.Clear();
                // The presentation manager is cleared before the working-region scene loads the
                // chosen presentation.
                SceneController.LoadWorkingRegion(new Presentation(element.PresentationUniqueIdentifier));
            }
            else
            {
                Debug.LogWarning("Oops, presentation hasn't been loaded yet.");
            }
                
        }
        
        public void ScrollEventReceived(UnityEngine.EventSystems.BaseEventData data)
        {
            // Scroll events over a tile are passed to the ScrollRect so the list still scrolls.
            // The cast requires the data to be a PointerEventData.
            _scrollRect.OnScroll((UnityEngine.EventSystems.PointerEventData) data);
        }

        #endregion

        #region IControllPanelDelegate

        public void DuplicateWasChosen()
        {
            if (SelectedElement.PresentationUniqueIdentifier == null)
            {
                Debug.LogWarning("Oops, presentation brif hasn't been loaded yet.");
                return;
            }
            // AddPresentation is passed as the completion callback, so the copy appears as a new
            // tile.
            PresentationManager.DuplicatePresentation(SelectedElement.PresentationUniqueIdentifier, AddPresentation);
        }

        public void DeleteWasChosen()
        {
            string projectName;
            // A brief that has not loaded yet only changes the wording of the alert; deletion is
            // still offered.
            if (SelectedElement.CurrentPresentationBrief == null)
            {
                Debug.LogWarning("Oops, presentation brif hasn't been loaded yet.");
                projectName = "selected project";
            }
            else
            {
                projectName = SelectedElement.CurrentPresentationBrief.Name;
            }
            // The uid is captured now, so the alert callback deletes this presentation even if
            // SelectedElement changes before the user answers.
            var uid = SelectedElement.PresentationUniqueIdentifier;
            Alert.Build(AlertType.YesNo)
                .SetTitle("Delete project")
                .SetText("Do you want to delete project \"{0}\"?", projectName)
                .SetFirstButtonCallback(delegate
                {
                    // The tile is removed from the list and destroyed only in the delete
                    // completion callback.
                    PresentationManager.DeletePresentation(uid, () => RemovePresentation(uid));
                })
                .Display();
        }

        public void ExportWasChosen()
        {
            if (SelectedElement.CurrentPresentationBrief == null)
            {
                Debug.LogWarning("Oops, presentation brif hasn't been loaded yet.");
                return;
            }

            var projectID = SelectedElement.PresentationUniqueIdentifier;
            // When no path has been saved, the dialog starts in the user's Documents folder.
            var lastPath = PlayerPrefs.GetString(_LAST_EXPORT_PROJECT_PATH_KEY, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            var path = StandaloneFileBrowser.SaveFilePanel("Open folder", lastPath, string.Empty, "pfvsl");

            // A cancelled dialog returns an empty path, so nothing is saved or exported.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // Only the folder is remembered, not the file name.
            lastPath = Path.GetDirectoryName(path);
            PlayerPrefs.SetString(_LAST_EXPORT_PROJECT_PATH_KEY, lastPath);
            PresentationManager.ExportPresentation(path, projectID);
            // The success alert is shown as soon as ExportPresentation returns.
            Alert.Build(AlertType.Simple)
                .SetTitle("Export Presentation")
                .SetText("The operation was successful.")
                .Display();
        }

        public void RenameWasChosen()
        {
            if (SelectedElement.CurrentPresentationBrief == null)
            {
                Debug.LogWarning("Oops, presentation brif hasn't been loaded yet.");
                return;
            }

            // The comparison is ordinal, so a case-only edit such as "Demo" to "demo" still counts
            // as a rename. A cancelled dialog or an unchanged name writes nothing.
            RenameController.Instance.ShowView(SelectedElement.CurrentPresentationBrief.Name, (result, projectName) =>
            {
                if (result && !SelectedElement.CurrentPresentationBrief.Name.Equals(projectName, StringComparison.Ordinal))
                {
                    SelectedElement.UpdatePresentationName(projectName);
                }
            });
        }

        public void TagsWasChosen()
        {
            if (SelectedElement.CurrentPresentationBrief == null)
            {
                Debug.LogWarning("Oops, presentation brif hasn't been loaded yet.");
                return;
            }

            TagEditorController.Instance.ShowView(SelectedElement.CurrentPresentationBrief.Name, SelectedElement.CurrentPresentationBrief.TagString, (result, tagString) =>
            {
                // Tags follow the same rule: the brief is updated only when confirmed and
                // ordinally different.
                if (result && !SelectedElement.CurrentPresentationBrief.TagString.Equals(tagString, StringComparison.Ordinal))
                {
                    SelectedElement.UpdatePresentationTag(tagString);
                }
            });
        }

        #endregion

        #region IDashboardDelegate

        public void SearchTextChanged(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                ShowAllPresentations();
            }
            else
            {
                // Both sides are upper-cased, so matching ignores case. For example, "sale"
                // matches a name like "Summer Sale" or any tag string containing it.
                var request = searchText.ToUpper();
                foreach (var item in _listItems)
                {
                    var visible = false;
                    // Elements whose brief has not loaded yet are hidden while a search is active.
                    var hasBrief = item.CurrentPresentationBrief != null;
                    if (hasBrief)
                    {
                        visible = item.CurrentPresentationBrief.Name.ToUpper().Contains(request);
                        visible |= item.CurrentPresentationBrief.TagString.ToUpper().Contains(request);
                    }
                    item.SetVisible(visible);
                }
            }
        }
        
        #endregion
        
        #endregion
        
        #region Button actions

        public void ImportClicked()
        {
            var lastPath = PlayerPrefs.GetString(_LAST_IMPORT_PROJECT_PATH_KEY, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            var paths = StandaloneFileBrowser.OpenFilePanel(_IMPORT_TITLE, lastPath, Constants.FastVideoSalesFileTypeFilter, false);
            // A cancelled dialog returns no paths or an empty first path, so nothing is imported.
            if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
            {
                // The folder is also stored under the media library's image-path key, so that
                // dialog opens in the same folder.
                PlayerPrefs.SetString("MediaLibraryLastLoadedImagePath", Path.GetDirectoryName(paths[0]));
                PlayerPrefs.SetString(_LAST_IMPORT_PROJECT_PATH_KEY, Path.GetDirectoryName(paths[0]));
                PresentationManager.ImportPresentation(paths[0], AddPresentation, (message) =>
                {
                    Alert.Build(AlertType.Simple)
                        .SetTitle("Import Presentation")
                        .SetText(message)
                        .Display();
                });
            }
        }

        #endregion
    }
}
