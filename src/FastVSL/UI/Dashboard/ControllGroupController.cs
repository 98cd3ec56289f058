/*
 * Dashboard toolbar handlers. The new-project button opens the CreateProjectController singleton
 * window directly, while search text and import clicks are forwarded to Delegate.
 */
using JetBrains.Annotations;
using UnityEngine;
using FastVSL.UI.CreateProject;

namespace FastVSL.UI.Dashboard
{
    public class ControllGroupController : MonoBehaviour
    {
        public interface IDelegate
        {
            void SearchTextChanged([NotNull] string searchText);
            void ImportClicked();
        }

        [CanBeNull]
        public IDelegate Delegate { get; set; }

        [UsedImplicitly]
        public void OnCreateNewProject()
        {
            CreateProjectController.Instance.ShowWindow();
        }

        [UsedImplicitly]
        public void OnSearch(string searchText)
        {
            Delegate.SearchTextChanged(searchText);
        }

        [UsedImplicitly]
        public void OnImport()
        {
            Delegate.ImportClicked();
        }
    }
}
