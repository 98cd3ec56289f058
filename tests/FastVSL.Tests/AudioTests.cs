/*
 * Drives the editor's audio features end to end: ffmpeg imports into a project's audio library,
 * library cleanup on load, the track list, the timeline ruler, rows and playhead, waveform
 * drawing, microphone recording, preview playback, slide transition sounds and slide pinning. Each
 * test runs its body through SceneHelper.OnMainThread and moves the engine forward with
 * Engine.RunFrames, Engine.RunUntil or Wait. The helpers build each component on an inactive
 * object, fill its fields by name with Set, and only then activate it. Tests share static state
 * (Presentation.Current, UndoController.Singleton, SlidesManager.Instance, GlobalAudioManager's
 * instance), so each one starts by resetting what it relies on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using FastVSL.Animations;
using FastVSL.Audio;
using FastVSL.Audio.Record;
using FastVSL.Core.Data;
using FastVSL.Internationalization;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.UI.ColorPicker;
using FastVSL.UI.Slides;
using FastVSL.UI.TimelineBar;
using FastVSL.UI.TimelineSlidesList;
using FastVSL.WorkingRegion;
using SFB;
using Svelto.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityStandIn;
using Xunit;
using static FastVSL.Tests.SceneHelper;

namespace FastVSL.Tests
{
    /// <summary>
    /// Each test creates a fresh project or resets the singletons it uses, so tests do not depend
    /// on the order they run in. Audio files come from ffmpeg-generated sources, so no sample files
    /// are needed.
    /// </summary>
    public class AudioTests
    {
        // An audio file made by ffmpeg from a lavfi source.
        private static string MakeAudio(string name, string source)
        {
            // Files go to the temporary cache under the given name, so two calls with the same
            // name write the same path.
            string path = Path.Combine(Application.temporaryCachePath, name);
            // The cache folder is made before ffmpeg writes into it; CreateDirectory does nothing
            // when the folder already exists.
            Directory.CreateDirectory(Application.temporaryCachePath);
            // -y overwrites a file left by an earlier run, -v error limits ffmpeg's output to
            // errors, and -f lavfi makes the input a generated filter source. The output format
            // follows the extension of the path. The call blocks until ffmpeg exits, so the file
            // is complete by the time the path is returned.
            using (Process p = Process.Start(new ProcessStartInfo(FfmpegMain.FfMpegPath, $"-y -v error -f lavfi -i \"{source}\" \"{path}\"") { UseShellExecute = false }))
                p.WaitForExit();
            // Callers pass this path to file pickers, File.Copy or AudioId.
            return path;
        }

        // The id the library gives an imported file: the md5 of its content.
        private static string AudioId(string file) => "md5-" + Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant();

        // A project with one 10 s slide (or none yet), as the editor holds it.
        private static Presentation NewProject(bool withSlide = true)
        {
            // Undo history from earlier tests is dropped, so an Undo inside a test reverts only
            // that test's own actions.
            UndoController.Singleton.ClearActions();
            // A fresh random id gives each test its own project root path, which
            // GetPresentationRootPath derives from the id.
            Presentation.SetCurrentPresentation(new Presentation(Guid.NewGuid().ToString()));
            // The editor's slide template, background template, thumbnail renderer and transition view.
            Presentation.Current.Container.Put<string, FastVSL.DesignTemplates.v2.DesignTemplate>(new FastVSL.DesignTemplates.v2.SolidDesignTemplate(), "plain");
            // The render camera draws into a 1280×720 texture with a 24-bit depth buffer instead
            // of the screen.
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.targetTexture = new RenderTexture(1280, 720, 24);
            Make<RenderManager>("Render", out GameObject render).Set("renderCamera", camera);
            // Activated only after its camera is set, so its startup sees the camera.
            render.SetActive(true);
            // The slide template is never activated; it only serves as the slides manager's slide
            // template field below.
            Make<SlideController>("Slide", out GameObject template)
                .Set("_background", Rect("Background", 10).gameObject.AddComponent<RawImage>())
                .Set("_gradient", Rect("Gradient", 10).gameObject.AddComponent<FastVSL.UI.UIGradient>())
                .Set("_elementsLayer", Rect("Elements", 10)).Set("_watermarkLayer", Rect("Watermark", 10));
            // The slides manager gets the template and a canvas, then is activated, which makes
            // SlidesManager.Instance available to the tests.
            Make<SlidesManager>("Slides", out GameObject slides).Set("_templateOfSlideObject", template).Set("_canvasTransform", Rect("Canvas", 10));
            slides.SetActive(true);
            // The snapshot view's animation component sits on its own object.
            Make<SnapshotView>("Snapshot", out GameObject snapshot).Set("_snapshotAnimation", snapshot.AddComponent<Animation>());
            snapshot.SetActive(true);
            // TemplateId "plain" matches the key the solid design template was stored under above.
            // With this 10 s slide, PresentationLength starts at 10, which the import test checks
            // again after Undo.
            if (withSlide) SlidesManager.Instance.Collection.PushBack(new SlideData("s1") { Duration = 10, TemplateId = "plain" });
            return Presentation.Current;
        }

        // A component on an inactive object, so its fields are set before Awake, as a scene has them.
        private static T Make<T>(string name, out GameObject go) where T : Component
        {
            // A RectTransform from the start lets UI components and layout code size the object.
            go = new GameObject(name, typeof(RectTransform));
            // Deactivated before AddComponent, so the component's Awake and OnEnable wait until
            // the caller has set its fields and activated it.
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Builds a bare RectTransform with the given width and a fixed height of 30. Passing false
        /// to SetParent keeps its local values; with no parent it sits at the scene root.
        /// </summary>
        private static RectTransform Rect(string name, float width, Transform parent = null)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 30);
            return rect;
        }

        /// <summary>
        /// Builds a loop scroll rect whose content and viewport are 400-wide children, with the
        /// viewport 400 tall. The object is activated last, after content and viewport are set.
        /// </summary>
        private static LoopVerticalScrollRect Scroll(string name)
        {
            LoopVerticalScrollRect scroll = Make<LoopVerticalScrollRect>(name, out GameObject go);
            scroll.content = Rect("Content", 400, scroll.transform);
            scroll.viewport = Rect("Viewport", 400, scroll.transform);
            scroll.viewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 400);
            go.SetActive(true);
            return scroll;
        }

        /// <summary>
        /// Imports through the add-audio panel the way a user does: the queued pick answers the
        /// file dialog, the handler starts the import, and Wait polls until the track count is one
        /// above the count read before the pick. The new track is taken at that old count, the end
        /// of the list. For example, with two tracks present, count is 2 and the returned track is
        /// AudioTracks[2].
        /// </summary>
        private static AudioTrack ImportTrack(Presentation project, string file)
        {
            // An AudioInfo object is created before the panel on each call.
            new GameObject("Info").AddComponent<AudioInfo>();
            var panel = new GameObject("AddAudio").AddComponent<AddAudioPanel>().Set("_background", new GameObject("Bg"));
            int count = project.AudioTracks.Count;
            // The queued path is what the next file dialog in ImportAudioHandler returns.
            StandaloneFileBrowser.QueuePick(file);
            panel.ImportAudioHandler();
            Wait(() => project.AudioTracks.Count == count + 1);
            return project.AudioTracks[count];
        }

        // A slide with a transition sound, as a saved project holds it.
        private static SlideController WithSound(Presentation project, SlideData slide)
        {
            // Prefixing the slide id keeps each slide's sound id distinct within a project.
            var sound = new AudioFileDescription { UniqueIdentifier = "sound-" + slide.Id, Name = "sound" };
            project.AudioManager.Add(sound);
            // The library folder may not exist yet in a new project, and File.Copy needs it.
            Directory.CreateDirectory(Path.GetDirectoryName(project.AudioManager.GetPath(sound)));
            // Copies a 2 s sine file straight into the library path without any import. File.Copy
            // throws if the target exists, so this runs once per slide per project.
            File.Copy(MakeAudio(slide.Id + ".wav", "sine=duration=2"), project.AudioManager.GetPath(sound));
            // Setting the id on the slide data is the only link from the slide to its sound.
            slide.TransitionAudioId = sound.UniqueIdentifier;
            // Returns the slide's controller, whose AudioSource the tests poll to see whether the
            // sound plays.
            return SlidesManager.Instance.Collection.GetSlideController(slide.Id);
        }

        /// <summary>
        /// Imports a 12 s mp3 while a comma-decimal culture is current, then checks the id, the
        /// stored path, the Ogg format and the duration. The presentation grows from the slide's 10
        /// s to the track's length, and Undo removes the track and brings the length back to 10.
        /// </summary>
        [Fact]
        public void ImportedFileBecomesAnOggTrackLengtheningThePresentationAndUndoRemovesIt()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                string source = MakeAudio("tone.mp3", "sine=frequency=440:duration=12");
                // On a system whose culture writes a comma as the decimal separator.
                CultureInfo culture = CultureInfo.CurrentCulture;
                // Only the import runs under de-DE. The finally block restores the culture even if
                // the import throws, so the assertions and later tests run under the original
                // culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                AudioTrack track;
                try { track = ImportTrack(project, source); }
                finally { CultureInfo.CurrentCulture = culture; }

                // The id is the hash of the source mp3's bytes, not of the converted Ogg file.
                string md5 = AudioId(source);
                Assert.Equal(md5, track.AudioIdentifier);
                string stored = project.AudioManager.GetPath(project.AudioManager.GetAudioDescription(md5));
                // The converted file is stored as <project root>/AudioLibrary/<md5>.ogg.
                Assert.Equal(Path.Combine(PresentationManager.GetPresentationRootPath(project.Id), "AudioLibrary", md5 + ".ogg"), stored);
                // Every Ogg page starts with the four ASCII bytes "OggS", so a file left as mp3
                // would fail here.
                Assert.Equal("OggS", Encoding.ASCII.GetString(File.ReadAllBytes(stored), 0, 4));
                // A 0.1 s tolerance on either side of 12 s allows for the encoder's rounding.
                Assert.InRange(track.Duration, 11.9f, 12.1f);
                // The 12 s track outlasts the 10 s slide, so the presentation length becomes the
                // track's duration.
                Assert.Equal(track.Duration, project.PresentationLength);

                UndoController.Singleton.Undo();
                // Undo removes the track, so the count drops back to 0.
                Assert.Equal(0, project.AudioTracks.Count);
                Assert.Equal(10f, project.PresentationLength);
            });
        }

        /// <summary>
        /// Saves a project whose library holds a description no slide or track uses, then reloads
        /// it while a different project is current. Only the reloaded project's unused entry is
        /// removed; the current project's library keeps its own entry.
        /// </summary>
        [Fact]
        public void LoadingAProjectRemovesItsOwnUnusedAudioAndNoOtherProjects()
        {
            SceneHelper.OnMainThread(() =>
            {
                // A project without slides, as the editor saves it.
                var project = new Presentation(Guid.NewGuid().ToString());
                Presentation.SetCurrentPresentation(project);
                // This SlidesManager holds no slides, matching the slideless project being saved.
                new GameObject("Slides").AddComponent<SlidesManager>();
                project.AudioManager.Add(new AudioFileDescription { UniqueIdentifier = "unused", Name = "unused" });
                project.Save(false);

                // Another project is the current one while this one is loaded.
                var other = new Presentation(Guid.NewGuid().ToString());
                // The other project becomes current before the reload, so a cleanup that reached
                // the current project would show up below.
                Presentation.SetCurrentPresentation(other);
                other.AudioManager.Add(new AudioFileDescription { UniqueIdentifier = "other", Name = "other" });
                // A new Presentation with the saved id reads the stored project on Load.
                var reopened = new Presentation(project.Id);
                // The reloaded project gets its own slides manager, separate from the first one.
                reopened.SetSlidesManager(new GameObject("Slides2").AddComponent<SlidesManager>());
                reopened.Load();
                Assert.Empty(reopened.AudioManager.GetAllDescriptions());
                // The other project's library must still list exactly its one entry.
                Assert.Equal(new[] { "other" }, other.AudioManager.GetAllDescriptions().Select(d => d.UniqueIdentifier));
            });
        }

        /// <summary>
        /// Covers three failing imports: a file with the wrong extension, an mp3-named text file,
        /// and an import while PATH holds no ffmpeg. None of them may leave a track or a library
        /// description.
        /// </summary>
        [Fact]
        public void FilesThatAreNotAudioAddNoTrack()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                // A Localization object is present because this test reads the text of the alert
                // the refusal shows.
                new GameObject("Localization").AddComponent<Localization>();
                new GameObject("Info").AddComponent<AudioInfo>();
                var panel = new GameObject("AddAudio").AddComponent<AddAudioPanel>().Set("_background", new GameObject("Bg"));
                string text = Path.Combine(Application.temporaryCachePath, "notes.txt");
                string broken = Path.Combine(Application.temporaryCachePath, "broken.mp3");
                Directory.CreateDirectory(Application.temporaryCachePath);
                // Both files hold plain text; only the extension differs, so the first is refused
                // by its name and the second reaches conversion.
                File.WriteAllText(text, "not audio");
                File.WriteAllText(broken, "not audio either");

                // A wrong extension is refused at once with an alert.
                StandaloneFileBrowser.QueuePick(text);
                panel.ImportAudioHandler();
                // The refusal happens inside the handler call, so the alert can be read at once
                // without waiting.
                Assert.Equal("The selected file is not audio", ((Text)UnityEngine.Object.FindObjectOfType<Alert>().Get("_text")).text);
                // A file ffmpeg cannot convert ends in an error and no record.
                StandaloneFileBrowser.QueuePick(broken);
                panel.ImportAudioHandler();
                // Waits for the conversion error in the engine log, then runs 5 more frames so a
                // late completion would have had time to add a track before the counts are
                // checked.
                Wait(() => Engine.Log.Any(l => l.Contains("Error while converting the file")));
                Engine.RunFrames(5);
                Assert.Equal(0, project.AudioTracks.Count);
                Assert.Empty(project.AudioManager.GetAllDescriptions());

                // Without ffmpeg on the path the import reports its error.
                string tone = MakeAudio("missing.mp3", "sine=duration=1");
                // The original PATH is kept so the finally block can restore it for later tests.
                string path = Environment.GetEnvironmentVariable("PATH");
                Exception error = null;
                try
                {
                    // While PATH is the cache folder alone, the import runs; its callback stores
                    // the failure and Wait ends once one is reported.
                    Environment.SetEnvironmentVariable("PATH", Application.temporaryCachePath);
                    project.AudioManager.Import(new Uri(tone), (description, failure) => error = failure);
                    Wait(() => error != null);
                }
                finally { Environment.SetEnvironmentVariable("PATH", path); }
                // A failed import must leave the library empty.
                Assert.Empty(project.AudioManager.GetAllDescriptions());
            });
        }

        /// <summary>
        /// Starts two imports back to back without waiting between them. Each track is matched to
        /// its file by the md5 id, so if the two imports swapped their results, the duration ranges
        /// would fail.
        /// </summary>
        [Fact]
        public void TwoFilesImportedAtOnceKeepTheirOwnAudio()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                new GameObject("Info").AddComponent<AudioInfo>();
                var panel = new GameObject("AddAudio").AddComponent<AddAudioPanel>().Set("_background", new GameObject("Bg"));
                string shorter = MakeAudio("three.mp3", "sine=duration=3"), longer = MakeAudio("six.mp3", "sine=duration=6");
                StandaloneFileBrowser.QueuePick(shorter);
                panel.ImportAudioHandler();
                StandaloneFileBrowser.QueuePick(longer);
                panel.ImportAudioHandler();
                Wait(() => project.AudioTracks.Count == 2);

                // Maps a file to its track's duration through AudioId. Single throws if no track
                // or more than one track has that id.
                float Duration(string file) => project.AudioTracks.Items
                    .Single(t => t.AudioIdentifier == AudioId(file)).Duration;
                Assert.InRange(Duration(shorter), 2.9f, 3.1f);
                Assert.InRange(Duration(longer), 5.9f, 6.1f);
            });
        }

        /// <summary>
        /// Changes one track's volume through its list cell and removes the other track, then saves
        /// and reloads to check that only the changed track remains, still at 0.25.
        /// </summary>
        [Fact]
        public void TrackListVolumeChangeAndRemovalReachTheSavedProject()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                ImportTrack(project, MakeAudio("a.wav", "sine=duration=3"));
                ImportTrack(project, MakeAudio("b.wav", "sine=duration=4"));

                // The popup shows the slider's value as a percentage in its text field.
                VolumePopup popup = Rect("Popup", 10).gameObject.AddComponent<VolumePopup>().Set("_valueText", Rect("Percent", 10).gameObject.AddComponent<Text>());
                // The cell template stays inactive and only serves as the list's cell template.
                Make<AudioViewCell>("Cell", out GameObject cellObject).Set("_volumePopup", popup)
                    .Set("_audioNameField", Rect("Name", 50).gameObject.AddComponent<Text>())
                    .Set("_volumeSlider", Rect("Volume", 50).gameObject.AddComponent<Slider>());
                LoopVerticalScrollRect scroll = Make<LoopVerticalScrollRect>("Scroll", out GameObject scrollObject);
                scroll.content = Rect("Content", 200, scroll.transform);
                // Here the viewport is the scroll rect's own transform, not a child.
                scroll.viewport = (RectTransform)scroll.transform;
                scroll.viewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 400);
                scrollObject.SetActive(true);
                Make<PresentationAudioListViewController>("List", out GameObject listObject)
                    .Set("_managedScrollRect", scroll).Set("_cellTemplate", cellObject);
                listObject.SetActive(true);
                // Two frames let the list controller build its cells.
                Engine.RunFrames(2);

                AudioViewCell[] cells = scroll.content.GetComponentsInChildren<AudioViewCell>();
                Assert.Equal(2, cells.Length);
                // The cell is found by track reference, so the test does not depend on the order
                // of cells in the content.
                AudioViewCell first = cells.Single(c => c.Track == project.AudioTracks[0]);
                var slider = (Slider)first.Get("_volumeSlider");
                // These calls follow the order of a real slider drag: pointer down, begin drag,
                // value change, end drag, pointer up.
                first.PointerDownOnVolumeSlider();
                first.OnVolumeSliderBeginDrag();
                slider.value = 0.25f;
                first.OnValueChanged(0.25f);
                // A value of 0.25 is shown as "25%".
                Assert.Equal("25%", ((Text)first.GetComponentInChildren<VolumePopup>().Get("_valueText")).text);
                first.OnVolumeSliderEndDrag();
                first.PointerUpOnVolumeSlider();
                // Removing the other cell's track leaves only the track whose volume was changed.
                cells.Single(c => c != first).RemoveAudio();
                Engine.RunFrames(2);
                Assert.Equal(1, project.AudioTracks.Count);
                project.Save(false);

                // The reloaded project becomes current with its own slides manager before Load, as
                // on a fresh open.
                var reopened = new Presentation(project.Id);
                Presentation.SetCurrentPresentation(reopened);
                new GameObject("Slides2").AddComponent<SlidesManager>();
                reopened.Load();
                Assert.Equal(1, reopened.AudioTracks.Count);
                // The saved volume must come back exactly as 0.25.
                Assert.Equal(0.25f, reopened.AudioTracks[0].Volume);
            });
        }

        /// <summary>
        /// Builds a ruler and a zoomer, links them through the zoomer's scale event, and checks
        /// which time labels exist at zoom 1, 2 and 16. At zoom 1 the 10 s slide spans the 400 px
        /// ruler.
        /// </summary>
        [Fact]
        public void ZoomingTheTimelineChangesTheRulerLabels()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewProject();
                // Label prefab: a Text for the time and TimelineTimeLabel, copied by the ruler for
                // each tick.
                var label = new GameObject("Label", typeof(RectTransform));
                label.AddComponent<Text>();
                label.AddComponent<TimelineTimeLabel>();
                var labels = Rect("Labels", 400);
                TimelineScaleRenderer ruler = Make<TimelineScaleRenderer>("Ruler", out GameObject rulerObject)
                    .Set("_lineRenderer", Rect("Line", 400).gameObject.AddComponent<UILineRenderer>())
                    .Set("_labelsRoot", labels).Set("_timeLabelPrefab", label)
                    .Set("_poolRoot", new GameObject("Pool").transform).Set("_rootCanvas", new GameObject("Canvas").AddComponent<Canvas>());
                ((RectTransform)ruler.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 400);
                // The ruler is activated before the zoomer exists.
                rulerObject.SetActive(true);
                // A frame of the ruler before the zoomer gives it a scale.
                Engine.RunFrames(1);

                // The zoom slider runs up to 16 and starts at 1.
                var slider = Rect("Zoom", 100).gameObject.AddComponent<Slider>();
                slider.maxValue = 16;
                slider.value = 1;
                TimelineZoomer zoomer = Make<TimelineZoomer>("Zoomer", out GameObject zoomerObject).Set("_slider", slider)
                    .Set("_zoomInButton", Rect("In", 10).gameObject.AddComponent<Button>())
                    .Set("_zoomOutButton", Rect("Out", 10).gameObject.AddComponent<Button>())
                    .Set("_visibleTimelineRect", Rect("Visible", 400));
                // Links the zoomer to the ruler in code, as a scene would: an event of the field's
                // own type is created, given ruler.SetScale as listener, and stored in the private
                // field.
                var field = typeof(TimelineZoomer).GetField("_onScaleValueWasChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                var changed = (UnityEngine.Events.UnityEvent<TimelineZoomer.TimelineZoomData>)Activator.CreateInstance(field.FieldType);
                changed.AddListener(ruler.SetScale);
                zoomer.Set("_onScaleValueWasChanged", changed);
                zoomerObject.SetActive(true);

                // GetComponentsInChildren skips inactive objects by default, so labels hidden or
                // returned to the pool are left out.
                string[] Texts() => labels.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
                Engine.RunFrames(1);
                // 10 s over 400 px: a major tick every 4 s.
                Assert.Contains("00:00: 4.00", Texts());
                Assert.Contains("00:00: 8.00", Texts());
                // At zoom 2 the scale is 80 px/s; labels at 2 s and 4 s appear and the 8 s label
                // is no longer active.
                slider.value = 2;
                Engine.RunFrames(1);
                Assert.Contains("00:00: 2.00", Texts());
                Assert.Contains("00:00: 4.00", Texts());
                Assert.DoesNotContain("00:00: 8.00", Texts());
                // 640 px/s: a major tick every 0.25 s.
                slider.value = 16;
                Engine.RunFrames(1);
                // At zoom 16, 40 × 16 = 640 px/s, and the quarter-second labels appear.
                Assert.Contains("00:00: 0.25", Texts());
                Assert.Contains("00:00: 0.50", Texts());
            });
        }

        /// <summary>
        /// Draws a waveform for a 2 s stereo file that is silent in its first half and loud in its
        /// second, and checks that the loud part lands in the right half of a 100-column texture.
        /// </summary>
        [Fact]
        public void WaveformOfAStereoFileCoversTheWholeClip()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                // 2 s of stereo: silent for the first second, loud for the second.
                string file = MakeAudio("stereo.ogg", "aevalsrc=if(gte(t\\,1)\\,0.95)|if(gte(t\\,1)\\,0.95):s=44100:d=2");
                // The file is placed in the library under id "wave" directly, without an import.
                var desc = new AudioFileDescription { UniqueIdentifier = "wave", Name = "wave" };
                project.AudioManager.Add(desc);
                Directory.CreateDirectory(Path.GetDirectoryName(project.AudioManager.GetPath(desc)));
                File.Copy(file, project.AudioManager.GetPath(desc));

                // The first argument, 100, sets the number of texture columns the assertions
                // index; "wave" names the library entry to draw.
                var graph = new AudioGraphGenerator(100, "wave", StandardSchedulers.coroutineScheduler);
                // Polls the generator's private resize state until it reads Idle, after which the
                // texture is read.
                Wait(() => graph.Get("_resizeState").ToString() == "Idle");
                // GetPixels returns rows from the bottom, so index row × 100 + x addresses column
                // x of that row.
                Color[] pixels = graph.AudioTexture.GetPixels();
                // Row 0 is reached only by a loud column; the middle row by every drawn column.
                bool Loud(int x) => pixels[x] == Color.green;
                // Row 7 must be green in all 100 columns, so the drawing covers the whole clip.
                Assert.All(Enumerable.Range(0, 100), x => Assert.Equal(Color.green, pixels[7 * 100 + x]));
                // Columns 0–47 cover the silent first second and 52–99 the loud second; columns
                // 48–51 next to the 1 s step are not checked.
                Assert.All(Enumerable.Range(0, 48), x => Assert.False(Loud(x)));
                Assert.All(Enumerable.Range(52, 48), x => Assert.True(Loud(x)));
            });
        }

        /// <summary>
        /// Subscribed to MicrophoneData changes, it records the LevelMax of each modified value in
        /// arrival order; additions, removals and errors are ignored.
        /// </summary>
        private class LevelListener : IContainerListener
        {
            public readonly System.Collections.Generic.List<float> Levels = new System.Collections.Generic.List<float>();
            public void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value) => Levels.Add((value as MicrophoneData).LevelMax);
            public void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value) { }
            public void ObjectWasRemoved<TKey>(object sender, TKey key, Type type) { }
            public void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type) { }
        }

        /// <summary>
        /// Records from the second of two microphone devices with a constant 0.5 signal, pauses,
        /// then ends the recording. It checks the published levels, the finished clip, the
        /// remembered device, and the return key with no devices.
        /// </summary>
        [Fact]
        public void RecordingPublishesLevelsAndStopLeavesTheRecordedClipAndTheDeviceIsRemembered()
        {
            SceneHelper.OnMainThread(() =>
            {
                // The finally block resets the device list and the signal even when an assertion
                // fails, so later tests do not inherit the two-device list or the 0.5 signal.
                try
                {
                    // Signal gives every sample the value 0.5, whatever the time t.
                    MicrophoneHost.Devices = new[] { "Desk", "Headset" };
                    MicrophoneHost.Signal = t => 0.5f;
                    var listener = new LevelListener();
                    // The listener collects every level published while recording.
                    Configuration.MainStorage.SubscriberManager.Subscribe<MicrophoneData>(listener);
                    MicrophoneInput input = Make<MicrophoneInput>("Microphone", out GameObject micObject);
                    input.Set("_audioSource", micObject.AddComponent<AudioSource>());
                    micObject.SetActive(true);
                    var dropdown = Rect("Devices", 100).gameObject.AddComponent<Dropdown>();
                    var window = new GameObject("Window");
                    MicrophonePanel panel = Make<MicrophonePanel>("Panel", out GameObject panelObject)
                        .Set("_microphonesDropdown", dropdown).Set("_panel", window);
                    panelObject.SetActive(true);
                    // The add-audio panel is linked to the microphone panel it opens.
                    var addAudio = new GameObject("AddAudio").AddComponent<AddAudioPanel>().Set("_background", new GameObject("Bg")).Set("_microphonePanel", panel);

                    addAudio.RecordAudioHandler();
                    // Setting the dropdown value fires no handler here, since nothing links the
                    // dropdown to the panel, so OnMicrophoneChanged is called directly with the
                    // same index.
                    dropdown.value = 1;
                    panel.OnMicrophoneChanged(1);
                    Engine.RunFrames(150);
                    // With a constant signal of 0.5, a published maximum level of exactly 0.5 is
                    // expected.
                    Assert.Contains(0.5f, listener.Levels);
                    // A pause before the stop adds nothing to the clip.
                    input.PauseRecord();
                    Engine.RunFrames(90);
                    // The countdown exists and is active before OpenRecordAudioPanel is called;
                    // after that call the microphone source holds the finished clip.
                    Make<StartRecordAnimation>("Countdown", out GameObject countdown).Set("_text", Rect("Text", 10).gameObject.AddComponent<Text>());
                    countdown.SetActive(true);
                    panel.OpenRecordAudioPanel();

                    AudioClip clip = input.MicrophoneSource.clip;
                    // The finished clip is set not to loop.
                    Assert.False(input.MicrophoneSource.loop);
                    // The clip's length lies near the time recorded before the pause; the 90
                    // paused frames add nothing.
                    Assert.InRange(clip.length, 2.3f, 2.7f);
                    var samples = new float[clip.samples];
                    clip.GetData(samples, 0);
                    // Every sample must equal the signal's 0.5, so no silence or other data is
                    // mixed in.
                    Assert.All(samples, s => Assert.Equal(0.5f, s));
                    // The chosen device name is stored under the microphoneName preference.
                    Assert.Equal("Headset", PlayerPrefs.GetString("microphoneName", ""));

                    panel.ShowWindow();
                    // Reopening the window selects the remembered Headset at index 1 again.
                    Assert.Equal(1, dropdown.value);

                    // With no microphone, return closes the panel.
                    MicrophoneHost.Devices = new string[0];
                    panel.ShowWindow();
                    panel.OnReturnKeyCode();
                    Assert.False(window.activeSelf);
                }
                finally
                {
                    MicrophoneHost.Devices = new[] { "Stand-in Microphone" };
                    MicrophoneHost.Signal = null;
                }
            });
        }

        /// <summary>
        /// Checks that the playhead stays at x = 0 until a scale arrives, then moves with zoom and
        /// scroll, and that dragging it seeks the player to the time under the drop point.
        /// </summary>
        [Fact]
        public void PlayheadWaitsForTheFirstZoomThenFollowsZoomAndScroll()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewProject();
                var player = new GameObject("Player").AddComponent<PreviewPlayer>();
                TimelineHandler handler = Make<TimelineHandler>("Playhead", out GameObject handlerObject).Set("_player", player);
                handler.transform.SetParent(Rect("Row", 400), false);
                handlerObject.SetActive(true);
                // No scale has been set yet, so the playhead keeps x = 0.
                Assert.Equal(0f, handler.transform.localPosition.x);

                // 10 s at 80 px/s is 800 px; half scrolled, the view starts at 2.5 s at the row's left edge,
                // 200 px left of its centred pivot, and 0 s lies 200 px further left.
                handler.SetScale(new TimelineZoomer.TimelineZoomData { Scale = 80, BaseWidth = 400 });
                handler.OnHorizontalScrollValueChanged(0.5f);
                // The row's left edge is 200 px left of the centre, and 0 s lies another 2.5 s ×
                // 80 = 200 px further left: −200 − 200 = −400.
                Assert.Equal(-400f, handler.transform.localPosition.x, 3);

                // Dragged to the row's centre, the playhead seeks 5 s and is drawn where it was dropped.
                handler.OnBeginDrag(new PointerEventData(EventSystem.current) { position = new Vector2(-400, 0) });
                // The drag moves from −400 to 0, which is 400 px; at 80 px/s that is 400 / 80 = 5
                // s.
                handler.OnDrag(new PointerEventData(EventSystem.current) { position = Vector2.zero });
                // One frame lets the seek reach the player before the assertions.
                Engine.RunFrames(1);
                Assert.Equal(5f, player.CurrentTime, 3);
                Assert.Equal(0f, handler.transform.localPosition.x, 3);
            });
        }

        /// <summary>
        /// Plays a 4 s track that begins at 2 s at half volume. It checks that the track is silent
        /// before 2 s, plays at the right offset and volume after that, and that playback from 9.5
        /// s stops at the 10 s end and rewinds to 0.
        /// </summary>
        [Fact]
        public void PreviewPlaysEachTrackWhileTheTimeIsInsideItAndStopsAtTheEnd()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                AudioTrack track = ImportTrack(project, MakeAudio("p.wav", "sine=duration=4"));
                // BeginFrom places the track's start 2 s into the presentation.
                track.BeginFrom = 2;
                track.Volume = 0.5f;
                var player = new GameObject("Player").AddComponent<PreviewPlayer>();
                var clock = Rect("Clock", 10).gameObject.AddComponent<Text>();
                // The time preview writes the player's time into the clock text.
                Make<TimePreviewControl>("TimePreview", out GameObject timePreview).Set("_text", clock).Set("_player", player);
                timePreview.SetActive(true);
                player.Play();
                Engine.RunFrames(60);
                AudioSource source = player.GetComponent<AudioSource>();
                // After 60 frames the time has not reached the track's start, so its source is
                // silent.
                Assert.False(source.isPlaying);
                Engine.RunFrames(90);
                Assert.True(source.isPlaying);
                Assert.Equal(0.5f, source.volume);
                // After 150 frames in all the clock reads 2 s and the source is about 0.5 s into
                // the clip, so the clip's offset is the presentation time minus BeginFrom.
                Assert.InRange(source.time, 0.4f, 0.6f);
                Assert.Equal("00:00:02", clock.text);

                player.Pause();
                // Pausing stops the track's source at once.
                Assert.False(source.isPlaying);
                player.CurrentTime = 9.5f;
                player.Play();
                Engine.RunFrames(60);
                // Starting from 9.5 s, 60 frames pass the 10 s end: playback stops on its own and
                // the time returns to 0.
                Assert.False(player.IsPlayedAndNotPaused);
                Assert.Equal(0f, player.CurrentTime);
            });
        }

        /// <summary>
        /// With a 1 s slide followed by a 2 s slide on the timeline, plays from 0 and expects the
        /// second slide's sound to start once the time enters it at 1 s.
        /// </summary>
        [Fact]
        public void PreviewFromTheStartPlaysTheNextSlidesSoundWhenTheTimeEntersIt()
        {
            SceneHelper.OnMainThread(() =>
            {
                // This test builds the full editor through the EditorTests helpers instead of
                // NewProject.
                Presentation project = EditorTests.NewPresentation(Guid.NewGuid().ToString());
                EditorTests.BuildEditor();
                // The first slide lasts 1 s, so the second slide begins at 1 s.
                SlidesManager.Instance.Collection.PushBack(new SlideData("s1") { Duration = 1 });
                var second = new SlideData("s2") { Duration = 2, IsOnTimeline = true };
                SlidesManager.Instance.Collection.PushBack(second);
                SlideController slide = WithSound(project, second);
                var player = new GameObject("Player").AddComponent<PreviewPlayer>();
                player.Play();
                // RunUntil runs up to 150 frames and returns whether the slide's AudioSource
                // reported playing; the ?. covers the case where the slide has no AudioSource yet.
                Assert.True(Engine.RunUntil(() => slide.GetComponent<AudioSource>()?.isPlaying == true, 150));
                // The sound must start shortly after 1 s, within half a second of the slide's
                // start.
                Assert.InRange(player.CurrentTime, 1f, 1.5f);
            });
        }

        /// <summary>
        /// Sets the presentation's sounds volume to 0.35 and expects the selected slide's sound to
        /// play at exactly that volume.
        /// </summary>
        [Fact]
        public void SlideSoundPlaysAtTheSoundsVolume()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                project.SoundsVolume = 0.35f;
                // The sound is attached to the selected slide, the one NewProject added.
                SlideController slide = WithSound(project, SlidesManager.Instance.SelectedSlideData);
                new GameObject("Player").AddComponent<PreviewPlayer>().Play();
                // Up to 300 frames are allowed for the sound to start.
                Assert.True(Engine.RunUntil(() => slide.GetComponent<AudioSource>()?.isPlaying == true, 300));
                Assert.Equal(0.35f, slide.GetComponent<AudioSource>().volume);
            });
        }

        /// <summary>
        /// Imports two tracks, then undoes the second import while paused; after resuming, only one
        /// of the player's sources may play.
        /// </summary>
        [Fact]
        public void PreviewAfterATrackIsRemovedPlaysNoSourceForIt()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                ImportTrack(project, MakeAudio("kept.wav", "sine=duration=3"));
                ImportTrack(project, MakeAudio("removed.wav", "sine=duration=3"));
                var player = new GameObject("Player").AddComponent<PreviewPlayer>();
                int Playing() => player.GetComponents<AudioSource>().Count(s => s.isPlaying);
                player.Play();
                Engine.RunFrames(30);
                // Both 3 s tracks start at 0, so two sources play after 30 frames.
                Assert.Equal(2, Playing());
                player.Pause();
                // Undo reverts the last action, the import of the second track.
                UndoController.Singleton.Undo();
                player.Play();
                Engine.RunFrames(30);
                Assert.Equal(1, Playing());
            });
        }

        /// <summary>
        /// Builds the slides row and the track rows at 40 px/s and checks each bar's width and
        /// position, the waveform texture width, the slide cell's width and number, and the height
        /// the rows ask for.
        /// </summary>
        [Fact]
        public void TimelineRowsShowSlidesAndTracksAtTheZoom()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                AudioTrack track = ImportTrack(project, MakeAudio("t.wav", "sine=duration=4"));
                track.BeginFrom = 3;

                Make<SlideBarViewCell>("SlideCell", out GameObject slideCellObject).Set("_slideNumberText", Rect("No", 10).gameObject.AddComponent<Text>());
                Make<SlideTimelineViewController>("SlidesRow", out GameObject slidesRowObject)
                    .Set("_managedScrollRect", Scroll("SlidesScroll")).Set("_slideItemTemplate", slideCellObject);
                // The slides row is also the timeline's static cell.
                slidesRowObject.AddComponent<StaticViewCell>();
                Make<AudioBarViewCell>("AudioCell", out GameObject audioCellObject)
                    .Set("_bar", Rect("Bar", 10, audioCellObject.transform)).Set("_waveform", Rect("Wave", 10).gameObject.AddComponent<RawImage>());
                TimelineViewController timeline = Make<TimelineViewController>("Timeline", out GameObject timelineObject)
                    .Set("_managedScrollRect", Scroll("Rows")).Set("_cellTemplate", audioCellObject)
                    .Set("_staticViewCell", slidesRowObject.GetComponent<StaticViewCell>())
                    .Set("_horizontalScrollbar", Rect("Scrollbar", 400).gameObject.AddComponent<Scrollbar>());
                // The minimum height of 40 is the base the vertical scaler adds track rows to;
                // with one track the preferred height is 40 + 52 = 92.
                timelineObject.AddComponent<LayoutElement>().minHeight = 40;
                timelineObject.AddComponent<TimelineVerticalScaler>();
                timelineObject.SetActive(true);
                // Scale 40 px/s over a 400 px base width, so the 10 s slide fills the base width.
                timeline.SetScale(new TimelineZoomer.TimelineZoomData { Scale = 40, BaseWidth = 400 });
                // Two frames let the rows build and lay out their cells.
                Engine.RunFrames(2);

                AudioBarViewCell bar = UnityEngine.Object.FindObjectsOfType<AudioBarViewCell>().Single(c => c.Track == track);
                var barRect = (RectTransform)bar.Get("_bar");
                // The 4 s track is drawn 4 × 40 = 160 px wide.
                Assert.Equal(160f, barRect.rect.width, 3);
                // Its BeginFrom of 3 s places it at 3 × 40 = 120 px.
                Assert.Equal(120f, barRect.localPosition.x, 3);
                // The waveform texture has one column per pixel of bar width, 160.
                Assert.Equal(160, ((RawImage)bar.Get("_waveform")).texture.width);
                // Data != null skips the inactive template cell and finds the cell bound to the
                // slide.
                SlideBarViewCell slideBar = UnityEngine.Object.FindObjectsOfType<SlideBarViewCell>().Single(c => c.Data != null);
                // The 10 s slide is 10 × 40 = 400 px wide, and its number text reads "1".
                Assert.Equal(400f, ((RectTransform)slideBar.transform).rect.width, 3);
                Assert.Equal("1", ((Text)slideBar.Get("_slideNumberText")).text);
                // One 52 px row a track.
                Assert.Equal(92f, timelineObject.GetComponent<LayoutElement>().preferredHeight);
            });
        }

        // The slide sounds panel with its row template, as the editor holds it, enabled.
        private static SlidesSoundsManager SoundsPanel(out RectTransform content)
        {
            // The row template stays inactive and only serves as the panel's element prefab.
            Make<SlidesSoundElement>("Row", out GameObject row)
                .Set("_title", Rect("Title", 10).gameObject.AddComponent<Text>()).Set("_presenteceToggle", Rect("Use", 10).gameObject.AddComponent<Toggle>())
                .Set("_playToggle", Rect("Play", 10).gameObject.AddComponent<Toggle>()).Set("_playIcon", Rect("Icon", 10).gameObject.AddComponent<Image>());
            content = Rect("Sounds", 100);
            // The panel is built inactive so all its fields are set before SlidesSoundsManager
            // starts on activation.
            var panel = new GameObject("SoundsPanel", typeof(RectTransform), typeof(LayoutElement));
            panel.SetActive(false);
            var sounds = panel.AddComponent<SlidesSoundsManager>().Set("_audioSource", panel.AddComponent<AudioSource>())
                .Set("_accordionElement", Rect("Accordion", 10).gameObject.AddComponent<AccordionElement>())
                .Set("_content", content).Set("_elementPrefab", row).Set("_volumeSlider", Rect("Volume", 10).gameObject.AddComponent<Slider>());
            panel.SetActive(true);
            return sounds;
        }

        /// <summary>
        /// Imports a sound into the project library and sets it as the selected slide's transition,
        /// opens the sounds panel, then loads the same file into the global library. The panel must
        /// still show a single row for that sound.
        /// </summary>
        [Fact]
        public void ASlidesSoundAddedToTheLibraryKeepsItsOneRow()
        {
            SceneHelper.OnMainThread(() =>
            {
                // Clears the global audio manager's private static instance so descriptions left
                // by earlier tests are not seen.
                typeof(GlobalAudioManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                Presentation project = NewProject();
                string ding = MakeAudio("ding.wav", "sine=frequency=880:duration=1");
                AudioFileDescription sound = null;
                // Imports straight into the project library; the callback hands back the stored
                // description.
                project.AudioManager.Import(new Uri(ding), (description, error) => sound = description);
                Wait(() => sound != null);
                SlidesManager.Instance.SelectedSlideData.TransitionAudioId = sound.UniqueIdentifier;
                SlidesSoundsManager sounds = SoundsPanel(out RectTransform content);
                // The panel shows one row for the slide's transition sound.
                Assert.Equal(1, content.childCount);

                StandaloneFileBrowser.QueuePick(ding);
                sounds.LoadSound();
                // Waits until the global library lists something, then runs two frames for the
                // panel to refresh its rows.
                Wait(() => GlobalAudioManager.Instance.GetAllDescriptions().Any());
                Engine.RunFrames(2);
                Assert.Equal(1, content.childCount);
            });
        }

        /// <summary>
        /// Asks for a clip whose file does not exist yet, which reports a null clip, then creates
        /// the file and asks again. The second request must load the clip instead of repeating the
        /// earlier failure.
        /// </summary>
        [Fact]
        public void AClipThatFailedToLoadIsLoadedWhenAskedAgain()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = NewProject();
                // A new GUID in "N" format gives an id no earlier run left a file for.
                var late = new AudioFileDescription { UniqueIdentifier = Guid.NewGuid().ToString("N"), Name = "late" };
                project.AudioManager.Add(late);
                bool failed = false;
                // The callback sets failed once it gets an item with no clip.
                CommonAudioManager.LoadStream(late, item => failed = item.Clip == null);
                Wait(() => failed);

                // The file appears only after the failed load.
                Directory.CreateDirectory(Path.GetDirectoryName(project.AudioManager.GetPath(late)));
                File.Copy(MakeAudio("late.wav", "sine=duration=1"), project.AudioManager.GetPath(late));
                AudioClip clip = null;
                CommonAudioManager.LoadStream(late, item => clip = item.Clip);
                Wait(() => clip != null);
            });
        }

        /// <summary>
        /// Opens the slides row with no slides, then adds one. The row must create a cell bound to
        /// the new slide.
        /// </summary>
        [Fact]
        public void ASlideInstalledAfterTheSlidesRowOpenedEmptyGetsItsCell()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewProject(withSlide: false);
                Make<SlideBarViewCell>("SlideCell", out GameObject slideCellObject).Set("_slideNumberText", Rect("No", 10).gameObject.AddComponent<Text>());
                SlideTimelineViewController row = Make<SlideTimelineViewController>("SlidesRow", out GameObject rowObject)
                    .Set("_managedScrollRect", Scroll("SlidesScroll")).Set("_slideItemTemplate", slideCellObject);
                rowObject.SetActive(true);
                // The scale is set while the row is still empty.
                row.SetScale(40);
                Engine.RunFrames(1);

                SlidesManager.Instance.Collection.PushBack(new SlideData("s1") { Duration = 10, TemplateId = "plain" });
                // Two frames let the row react to the added slide.
                Engine.RunFrames(2);
                SlideBarViewCell cell = UnityEngine.Object.FindObjectsOfType<SlideBarViewCell>().Single(c => c.Data != null);
                Assert.Equal("s1", cell.Data.Id);
            });
        }

        /// <summary>
        /// Loads a sound into the panel, toggles it on as the selected slide's transition, and
        /// undoes that; then drags the sounds volume to 0.3 and undoes that. Each change must be
        /// undoable on its own.
        /// </summary>
        [Fact]
        public void SlideTransitionSoundAndSoundsVolumeAreSetUndoably()
        {
            SceneHelper.OnMainThread(() =>
            {
                typeof(GlobalAudioManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                Presentation project = NewProject();
                // The audio controller gets its own AudioSource and is active before the panel
                // loads sounds.
                Make<AudioController>("Audio", out GameObject audio).Set("_audioSource", audio.AddComponent<AudioSource>());
                audio.SetActive(true);
                SlidesSoundsManager sounds = SoundsPanel(out RectTransform content);
                var volume = (Slider)sounds.Get("_volumeSlider");

                StandaloneFileBrowser.QueuePick(MakeAudio("ding.wav", "sine=frequency=880:duration=1"));
                sounds.LoadSound();
                // LoadSound finishes asynchronously, and the new row shows that it is done.
                Wait(() => content.childCount == 1);
                var element = content.GetChild(0).GetComponent<SlidesSoundElement>();
                // Toggling the row on sets its sound as the selected slide's transition and puts
                // the file into the project library, as the next two assertions check.
                element.TransitionToggleValueChanged(true);
                string uid = element.AudioDescription.UniqueIdentifier;
                Assert.Equal(uid, SlidesManager.Instance.SelectedSlideData.TransitionAudioId);
                Assert.True(File.Exists(project.AudioManager.GetPath(element.AudioDescription)));
                // Undo clears the transition id again.
                UndoController.Singleton.Undo();
                Assert.Null(SlidesManager.Instance.SelectedSlideData.TransitionAudioId);

                // The volume change follows the drag order: begin drag, value change, end drag.
                sounds.OnVolumeSliderBeginDrag();
                volume.value = 0.3f;
                sounds.OnVolumeSliderChange(0.3f);
                sounds.OnVolumeSliderEndDrag();
                Assert.Equal(0.3f, project.SoundsVolume);
                UndoController.Singleton.Undo();
                // Undo returns the sounds volume to 1, its value before the drag.
                Assert.Equal(1f, project.SoundsVolume);
            });
        }

        /// <summary>
        /// Pins a second slide at the player's time. At 0 s the pin is refused with the time-error
        /// popup because the first slide would get no time; at 4 s the pin succeeds. Typing a new
        /// start time moves the slide, and Undo restores the pinned time.
        /// </summary>
        [Fact]
        public void SlidePinnedAtThePlayerTimeAndRetimedWhileAnImpossiblePinShowsThePopup()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewProject();
                // The second slide is added unpinned with no duration set.
                var second = new SlideData("s2") { TemplateId = "plain" };
                SlidesManager.Instance.Collection.PushBack(second);
                var player = new GameObject("Player").AddComponent<PreviewPlayer>();

                var input = Rect("Time", 10).gameObject.AddComponent<InputField>();
                SlideTimeInputController time = Make<SlideTimeInputController>("TimeInput", out GameObject timeObject)
                    .Set("_fitter", timeObject.AddComponent<ContentSizeFitter>()).Set("_inputField", input);
                timeObject.SetActive(true);
                Make<TimelineSlidesListViewCell>("Cell", out GameObject cell)
                    .Set("_blendImage", new GameObject("Blend")).Set("_preview", Rect("Preview", 10).gameObject.AddComponent<RawImage>())
                    .Set("_selectToggle", Rect("Pin", 10).gameObject.AddComponent<Toggle>()).Set("_slideName", Rect("Name", 10).gameObject.AddComponent<Text>())
                    .Set("_slideTime", timeObject).Set("_slideTimeInputController", time).Set("_highlightedGameObject", new GameObject("Highlight"));
                Make<PopupTimeError>("Popup", out GameObject popup).Set("textObject", Rect("Message", 10).gameObject.AddComponent<Text>());
                // A prefab: active itself, kept out of the scene.
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                // Parented under an inactive root, the popup stays out of the active scene while
                // being active itself, so copies made from it start active.
                popup.transform.SetParent(prefabs.transform);
                popup.SetActive(true);
                Make<TimelineSlideListViewController>("SlideList", out GameObject list)
                    .Set("_managedScrollRect", Scroll("ListScroll")).Set("_cellPrefabSource", cell).Set("_player", player).Set("_popup", popup);
                list.SetActive(true);
                Engine.RunFrames(2);

                // Looks the cell up again each time by its content, since the list may rebuild its
                // cells between frames.
                TimelineSlidesListViewCell Cell() => UnityEngine.Object.FindObjectsOfType<TimelineSlidesListViewCell>().Single(c => c.Content == second);
                // At 0 s the first slide would be left no time: refused, with the popup.
                Cell().PinSlideClick(true);
                Engine.RunFrames(2);
                // The refused pin leaves the slide off the timeline.
                Assert.False(second.IsOnTimeline);
                // FindObjectsOfType returns active objects only, so the popup prefab under its
                // inactive parent is skipped and only shown copies are read.
                Assert.Contains("Incorrect time!", UnityEngine.Object.FindObjectsOfType<PopupTimeError>().Select(p => ((Text)p.Get("textObject")).text));
                player.CurrentTime = 4;
                Cell().PinSlideClick(true);
                Engine.RunFrames(2);
                Assert.True(second.IsOnTimeline);
                // At 4 s the pin is accepted and the slide starts at the player's time.
                Assert.Equal(4f, second.StartTime);

                var timeInput = (SlideTimeInputController)Cell().Get("_slideTimeInputController");
                ((InputField)timeInput.Get("_inputField")).text = "00:07";
                // OnEndEdit parses "00:07" as 7 s and moves the slide's start there.
                timeInput.OnEndEdit();
                Engine.RunFrames(2);
                Assert.Equal(7f, second.StartTime);
                UndoController.Singleton.Undo();
                // Undo restores the start time set by the pin, 4 s.
                Assert.Equal(4f, second.StartTime);
            });
        }
    }
}
