/*
 * Drives a slide preview along one presentation-wide timeline. Given a time, it finds the slide
 * whose StartTime–EndTime span holds it, selects that slide and poses its animation at the offset
 * into it. When playing, it also starts transition audio for each slide from that slide's own
 * offset. Pause and Stop touch only slides that have a transition audio id. Stop additionally
 * selects the first ordered slide and stops the snapshot animation.
 */
using System.Linq;
using FastVSL.Animations;
using FastVSL.Presentations;
using FastVSL.UI.Slides;

namespace FastVSL
{
    public static class PreviewController
    {
        public static void SetAnimationOn(float time, bool isPlay)
        {
            // Out-of-range times do nothing, including a time exactly equal to PresentationLength.
            if (time < 0.0f || time >= Presentation.Current.PresentationLength)
            {
                return;
            }

            SlidesManager slidesManager = SlidesManager.Instance;
            ISlideCollection defaultCollection = SlidesManager.Instance.Collection;
            var data = defaultCollection.InstalledData.ToList();
            // Spans are half-open: with slides at 0–5 and 5–9, time 5 picks the second slide, and
            // a time in a gap between slides gives null and a silent return.
            var slideData = data.FirstOrDefault(item =>
            {
                return (time >= item.StartTime) && (time < item.EndTime);
            });

            if (slideData == null)
            {
                return;
            }

            // Example: time 7 on a slide starting at 5 poses its animation at 2.
            float animationTime = time - slideData.StartTime;
            slidesManager.SetSelectedSlideIdentifier(slideData.Id);
            var slideController = defaultCollection.GetSlideController(slideData.Id);
            slideController.SetAnimationOn(animationTime);
            if (isPlay == false)
            {
                return;
            }
            // Every slide with transition audio whose start is at or before the time gets audio
            // started, not only the current one. At time 7, a slide spanning 0–5 is started from
            // offset 7; later slides are skipped because their offset is negative.
            foreach (SlideData slide in data)
            {
                float audioOffset = time - slide.StartTime;
                if (!string.IsNullOrEmpty(slide.TransitionAudioId) && audioOffset >= 0.0f)
                {
                    defaultCollection.GetSlideController(slide.Id).PlayAudioFrom(audioOffset);
                }
            }
        }

        public static void Pause()
        {
            var defaultCollection = SlidesManager.Instance.Collection;
            foreach (SlideData slideData in defaultCollection.InstalledData)
            {
                if (!string.IsNullOrEmpty(slideData.TransitionAudioId))
                {
                    defaultCollection.Perform(view =>
                                              {
                                                   view.PauseAudio();
                                              }, slideData.Id);
                }
            }
        }

        public static void Stop()
        {
            SlidesManager slidesManager = SlidesManager.Instance;
            var defaultCollection = slidesManager.Collection;
            foreach (SlideData slideData in defaultCollection.InstalledData)
            {
                if (string.IsNullOrEmpty(slideData.TransitionAudioId) == false)
                {
                    defaultCollection.Perform(view =>
                                              {
                                                  view.StopAudio();
                                                  view.SetAnimationOn(float.PositiveInfinity);
                                              }, slideData.Id);
                }
            }

            // ElementAt(0) throws when the collection has no slides.
            slidesManager.SetSelectedSlideIdentifier(defaultCollection.OrderedData.ElementAt(0).Id);

            SnapshotController.Instance.StopAnimation();
        }
    }
}
