/*
 * Singleton window that hosts the project creation form, turns on a blocking image while shown and
 * serves as the form's delegate. Creating a project disables the EventSystem object, so no UI
 * input is handled until the creation callback runs. The callback then re-enables it, saves a
 * presentation with the kinetic flag and text style, and loads the working region.
 */
using FastVSL.Core.Data;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.CreateProject
{
    public class CreateProjectController : UiWindow, CreateProjectWindow.IDelegate
    {
        [SerializeField]
        [FormerlySerializedAs("createProjectWindow")]
        private CreateProjectWindow _createProjectWindow;

        [SerializeField]
        [FormerlySerializedAs("modalImage")]
        private Image _modalImage;

        public static CreateProjectController Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void SetModalMode(bool enable)
        {
            _modalImage.enabled = enable;
        }

        public override void ShowWindow()
        {
            base.ShowWindow();
            // The delegate is set before the form is activated because the form's OnEnable calls
            // it to build the default name.
            _createProjectWindow.Delegate = this;
            _createProjectWindow.gameObject.SetActive(true);
            SetModalMode(true);
        }

        public override void HideWindow()
        {
            _createProjectWindow.Delegate = this;
            _createProjectWindow.gameObject.SetActive(false);
            SetModalMode(false);
            base.HideWindow();
        }

        public override void OnReturnKeyCode()
        {
            // Pressing Return follows the same path as the form's create button, including the
            // empty-name check.
            _createProjectWindow.OnCreate();
        }

        public bool HasProjectWithName(string projectName)
        {
            return PresentationManager.IsPresentationExists(projectName);
        }

        public void CreateProject(string projectName, bool isKinetickTemplatesOn, string typeOfReqionText)
        {
            var eventSystemObject = EventSystem.current.gameObject;

            eventSystemObject.SetActive(false);

            // If this callback never runs, input stays disabled.
            PresentationManager.CreateEmptyPresentation(projectName, oid =>
            {
                eventSystemObject.SetActive(true);
                var presentation = new Presentation(oid) { IsKineticModeEnabled = isKinetickTemplatesOn };

                presentation.SaveInteranelData();

                // set region style
                presentation.Container.Put(new DesignSettingsData { TypeTextStyle = typeOfReqionText });

                SceneController.LoadWorkingRegion(presentation);
            });
        }

        public void CloseWindow()
        {
            HideWindow();
        }
    }
}
