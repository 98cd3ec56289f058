/*
 * Lets a slide cell ask for its own duplication through a set-only callback.
 */
using System;

namespace FastVSL.UI.Slides
{
    public interface IDuplicableCell
    {
        Action<ISlideCell> OnDuplicate { set; }
        void OnCallDuplication();
    }
}
