/*
 * Form for a new project. Each time it is enabled it resets the toggles to scratch and classic and
 * fills in a project name the delegate reports as unused. On create it trims the name, rejects an
 * empty one with a localized alert, and passes the name, kinetic flag and text type key to the
 * delegate.
 */
using FastVSL.UI.Alerts;
using FastVSL.Internationalization;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.CreateProject
{
    public class CreateProjectWindow : MonoBehaviour
    {
        public interface IDelegate
        {
            bool HasProjectWithName([NotNull] string projectName);
            void CreateProject([NotNull] string projectName, bool isKinetickTemplatesOn, [NotNull] string typeOfReqionText);
            void CloseWindow();
        }

        [Header("Template Styles")]
        [SerializeField]
        private Toggle _classicStyleToggle;

        [Header("Project Types")]
        [SerializeField]
        private Toggle _createFromStratchToggle;

        [Header("Kinetics Style Toggle")]
        [SerializeField]
        private Toggle _kineticStyleToggle;

        [Header("Paste Text Toogle")]
        [SerializeField]
        private Toggle _pasteTextToggle;

        [Header("Project Name InputField")]
        [SerializeField]
        private InputField _projectNameInputField;
        
        /// <summary>
        /// Must be assigned before the object is enabled, because OnEnable queries it.
        /// </summary>
        public IDelegate Delegate { get; set; }

        private void OnEnable()
        {
            _createFromStratchToggle.isOn = true;
            _pasteTextToggle.isOn = false;

            _classicStyleToggle.isOn = true;
            _kineticStyleToggle.isOn = false;

            _projectNameInputField.text = CalculateDefaultName();
        }

        /// <summary>
        /// Counts upward until the delegate reports the name as free. If "My Project" and "My
        /// Project (1)" both exist, the result is "My Project (2)".
        /// </summary>
        private string CalculateDefaultName()
        {
            var numberOfProject = 0;
            var defaultName = "My Project";

            while (Delegate.HasProjectWithName(defaultName))
            {
                numberOfProject++;
                defaultName = "My Project (" + numberOfProject + ")";
            }

            return defaultName;
        }

        public void OnCreate()
        {
            // The trimmed name is written back to the field, so the user sees the name that gets
            // submitted.
            _projectNameInputField.text = _projectNameInputField.text.Trim();
            // Only the scratch toggle decides this key; the paste toggle is reset in OnEnable but
            // never read here.
            var textType = _createFromStratchToggle.isOn ? "TextTypeScratch" : "TextTypePaste";

            if (string.IsNullOrEmpty(_projectNameInputField.text))
            {
                Alert.ShowErrorMessage(Localization.Localize("Please enter the name for the new presentation."));
            }
            else
            {
                Delegate.CreateProject(_projectNameInputField.text, _kineticStyleToggle.isOn, textType);
            }
        }

        [UsedImplicitly]
        private void OnCancel()
        {
            Delegate.CloseWindow();
        }
    }
}
