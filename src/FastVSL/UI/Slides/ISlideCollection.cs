/*
 * Every slide is addressed by its unique identifier string. List order and timeline placement are
 * kept apart, so a slide can be pushed, inserted or moved in the list and, separately, installed
 * on or uninstalled from the timeline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace FastVSL.UI.Slides {
    /// <summary>
    /// The presentation's slides: their data in list order and on the timeline, and the views
    /// built for them on demand.
    /// </summary>
    public interface ISlideCollection {
        void PushBack([NotNull] SlideData data);
        void PushBack([NotNull] SlideData[] dataList);
        void Insert([NotNull] SlideData data);
        void Remove(string uniqueIdentifier);
        void Move(string uniqueIdentifier, int toPosition);
        /// <summary>
        /// Places the slide on the timeline with the given duration; InstalledData reads back the
        /// slides placed this way.
        /// </summary>
        void Install(string uniqueIdentifier, float withDuration);
        void Uninstall(string uniqueIdentifier);
        [NotNull] SlideData CloneSlide(string slideId);
        [NotNull] SlideData GetSlideData(string uniqueIdentifier);
        [NotNull] SlideController GetSlideController(string uniqueIdentifier);
        bool Contains(string uniqueIdentifier);
        /// <summary>
        /// OrderedData follows list order, which Move changes; InstalledData holds only the
        /// installed slides.
        /// </summary>
        [NotNull] SlideData[] OrderedData { get; }
        [NotNull] SlideData[] InstalledData { get; }
        [NotNull] IEnumerable<SlideController> AllSlideControllers { get; }
        /// <summary>
        /// Perform, Schedule and Cancel each take an action on one slide's controller; Schedule
        /// reports its outcome as a bool, and Cancel takes the same delegate back.
        /// </summary>
        void Perform(Action<SlideController> action, string slideWithId);
        bool Schedule(Action<SlideController> action, string slideWithId);
        void Cancel(Action<SlideController> action, string slideWithId);
        [NotNull] Hashtable[] ToJson();
        int Count { get; }
    }
}
