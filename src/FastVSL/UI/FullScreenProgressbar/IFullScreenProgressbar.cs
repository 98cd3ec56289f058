/*
 * A full-screen progress overlay: Show toggles it, with an optional cancel action, and title,
 * progress, status and translucency are each set on their own.
 */
using System;

namespace FastVSL.UI.FullScreenProgressbar
{
    public interface IFullScreenProgressbar
    {
        void Show(bool value, Action onCancelAction = null);
        void SetTitle(string value);
        void SetProgress(IProgressValueModel value);
        void SetStatus(string value);
        void SetTranslucent(bool value);
    }
}
