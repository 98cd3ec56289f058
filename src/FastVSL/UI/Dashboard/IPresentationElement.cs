/*
 * Each cell is tied to one presentation by its unique identifier string, reports clicks and
 * scrolls to its delegate, and has its shown name and tag updated.
 */
using FastVSL.Models.Presentations;
using JetBrains.Annotations;

namespace FastVSL.UI.Dashboard
{
    /// <summary>
    /// A dashboard cell showing one saved presentation.
    /// </summary>
    public interface IPresentationElement
    {
        IPresenrationElementDelegate Delegate { get; set; }
        string PresentationUniqueIdentifier { get; set; }
        [CanBeNull] PresentationBrief CurrentPresentationBrief { get; }
        void UpdatePresentationName([NotNull] string presentationName);
        void UpdatePresentationTag([NotNull] string presentationTag);
        void SetVisible(bool visible);
        void RemoveView();
    }
}
