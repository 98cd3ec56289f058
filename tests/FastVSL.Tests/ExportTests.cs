/*
 * Exercises the editor's publish features by building the needed components into a scene and
 * calling the same handlers the buttons call. It covers exporting a two-slide presentation to MP4
 * with ffmpeg, checked with ffprobe, and uploading to Vimeo, Wistia, YouTube and Vidello through
 * local HTTP servers whose addresses reach the program in environment variables. Each test runs
 * its body through SceneHelper.OnMainThread and then advances frames with Engine.Step or WaitFor
 * until the progress overlay hides or an alert appears. Results are read from the overlay's text
 * fields, the Alert components on screen, the Application.OpenURL lines in Engine.Log and what
 * each server recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FastVSL.Animations;
using FastVSL.Audio;
using FastVSL.ExportVideo;
using FastVSL.Internationalization;
using FastVSL.Models;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.UI.Publish;
using FastVSL.UI.PublishSettings;
using FastVSL.UI.Slides;
using FastVSL.Vidello;
using FastVSL.Vimeo;
using FastVSL.Wistia;
using FastVSL.Youtube;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using UnityStandIn.Servers;
using Xunit;
using Object = UnityEngine.Object;

namespace FastVSL.Tests
{
    public class ExportTests
    {
        #region Scene

        /// <summary>
        /// Each object gets a RectTransform because the UI components built here sit under one
        /// another. SetParent with worldPositionStays false keeps the child's local layout. With no
        /// parent the object stays at the scene root. The new component is returned, so callers can
        /// chain Set on it.
        /// </summary>
        private static T Add<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Every input field has the same object name, so tests keep the returned references and
        /// never look a field up by name.
        /// </summary>
        private static InputField Field(Component parent) => Add<InputField>("Field", parent);

        /// <summary>The publish part of the editor scene: progress overlay, settings dialog, video creator, publish panel, upload overlay.</summary>
        private sealed class Scene
        {
            /// <summary>
            /// The fields hold the objects that tests drive or read: the overlay with its view, the
            /// settings controller and window, and the inputs typed into.
            /// </summary>
            public readonly FullScreenProgressbarController Bar;
            public readonly FullScreenProgressbarView View;
            public readonly PublishSettingsController Settings;
            public readonly PublishSettingsWindow Window;
            public readonly InputField FileName, TitleField;
            public readonly Toggle Meta;
            public readonly PublishPanel Panel;

            /// <summary>
            /// Components are added and wired with Set in dependency order: the overlay first, then
            /// whatever reports to it, then the settings window and controller, then the video
            /// creator. One Engine.Step at the end runs a frame, so first-frame work of the new
            /// components is done before a test calls them.
            /// </summary>
            public Scene()
            {
                Add<Localization>("Localization");
                // The overlay controller shares its object with an Image, and the view is that
                // object's child.
                Bar = Add<Image>("Progressbar").gameObject.AddComponent<FullScreenProgressbarController>();
                View = Add<FullScreenProgressbarView>("View", Bar);
                View.Set("_cancelButton", Add<Button>("Cancel", View)).Set("_progressCounter", Add<Text>("Counter", View))
                    .Set("_progressStatus", Add<Text>("Status", View)).Set("_spinner", Add<Animator>("Spinner", View)).Set("_title", Add<Text>("Title", View));
                // The overlay starts hidden, so Shown is false until an export or upload shows it.
                Bar.Set("_view", View).Show(false);
                // Uploads get the same overlay as their loader, which lets the upload tests read
                // Shown, Title and Counter through this scene.
                Add<UploadController>("Uploads").Set("_loader", Bar);

                Window = Add<PublishSettingsWindow>("PublishSettingsWindow");
                FileName = Field(Window);
                // These listeners are what Type reaches by invoking onEndEdit. Without them, typed
                // names and titles would never reach the window.
                FileName.onEndEdit.AddListener(Window.OnEndEditFileName);
                TitleField = Field(Window);
                TitleField.onEndEdit.AddListener(Window.OnEndEditTitle);
                Meta = Add<Toggle>("Meta", Window);
                Meta.onValueChanged.AddListener(Window.OnMetaEnableToggleChanged);
                Window.Set("_descriptionText", Field(Window)).Set("_titleText", TitleField).Set("_keywordsText", Field(Window))
                    .Set("_fileNameText", FileName).Set("_folderPathText", Add<Text>("Folder", Window)).Set("_videoQualitySlider", Add<Slider>("Quality", Window))
                    .Set("_enableMetadataToggle", Meta).Set("_metadataToggle", Add<Toggle>("MetaTab", Window)).Set("_qualityToggle", Add<Toggle>("QualityTab", Window));
                // The controller gets the window it opens and a modal image. Prepare opens the
                // window through ShowWindow.
                Settings = Add<PublishSettingsController>("PublishSettings").Set("modalImage", Add<Image>("Modal")).Set("publishSettingsWindow", Window);
                // The window is wired while active and only then closed, as it is before the user
                // opens the settings.
                Window.gameObject.SetActive(false);

                var camera = Add<Camera>("RenderCamera");
                // The video creator renders through this camera, which draws into a 1280×720
                // ARGB32 texture with a 24-bit depth buffer.
                camera.targetTexture = new RenderTexture(1280, 720, 24, RenderTextureFormat.ARGB32);
                Add<VideoCreator>("VideoCreator").Set("_progressbar", Bar).Set("_renderCamera", camera);
                Add<TimelineAudioGenerator>("AudioGenerator");
                Panel = Add<PublishPanel>("PublishPanel");
                Engine.Step();
            }

            /// <summary>
            /// Shown checks the view's own active flag, not the controller's object. Title, Status
            /// and Counter read the Text components wired in the constructor.
            /// </summary>
            public bool Shown => View.gameObject.activeSelf;
            public string Title => ((Text)View.Get("_title")).text;
            public string Status => ((Text)View.Get("_progressStatus")).text;
            public string Counter => ((Text)View.Get("_progressCounter")).text;
            /// <summary>
            /// Invoking onClick runs the cancel handler just as a button press does.
            /// </summary>
            public void Cancel() => ((Button)View.Get("_cancelButton")).onClick.Invoke();

            /// <summary>
            /// Setting InputField.text does not raise onEndEdit, so the event is invoked by hand
            /// with the same text to run the window's handler.
            /// </summary>
            public static void Type(InputField field, string text)
            {
                field.text = text;
                field.onEndEdit.Invoke(text);
            }

            /// <summary>Opens the settings, picks the folder and types the file name, as the user does before Publish.</summary>
            public string Prepare(string name)
            {
                // CreateDirectory returns the existing folder when it is already there. FullName
                // gives the absolute path, which tests compare exactly with PresentationVideoPath.
                string folder = Directory.CreateDirectory(Path.Combine(Engine.DataFolder, "Videos")).FullName;
                Settings.ShowWindow();
                // The pick is queued before OnSelectFolder, so the folder dialog returns it
                // without any user input. OnSelectFolder with nothing queued raises the no-folder
                // alert.
                StandaloneFileBrowser.QueuePick(folder);
                Window.OnSelectFolder();
                Type(FileName, name);
                // For example, Prepare("Launch") returns <DataFolder>/Videos/Launch.mp4, the path
                // the export tests expect the video at.
                return Path.Combine(folder, name + ".mp4");
            }
        }

        /// <summary>"Title: text" of every alert on screen.</summary>
        private static string[] Alerts() =>
            Object.FindObjectsOfType<Alert>().Select(a => ((Text)a.Get("_title")).text + ": " + ((Text)a.Get("_text")).text).ToArray();

        /// <summary>
        /// Single throws unless exactly one alert is on screen. The index picks among the alert's
        /// buttons in child order: in the replace test, 0 confirms and 1 declines.
        /// </summary>
        private static void PressAlert(int button) =>
            Object.FindObjectsOfType<Alert>().Single().GetComponentsInChildren<Button>()[button].onClick.Invoke();

        /// <summary>Runs frames until the condition holds; background requests and processes run meanwhile.</summary>
        private static void WaitFor(Func<bool> done, int seconds = 60)
        {
            // The condition is checked before each frame, so a condition that is already true
            // returns at once. The assertion turns a stuck wait into a "timed out" failure. The
            // default is 60 seconds; exports pass 120 or 300.
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                Engine.Step();
                // The short sleep leaves time for background threads and processes between frames.
                Thread.Sleep(5);
            }
        }

        /// <summary>The address the program last opened in the browser.</summary>
        private static string OpenedUrl() => Engine.Log.Last(l => l.Contains("Application.OpenURL: ")).Split("Application.OpenURL: ")[1];

        /// <summary>Plays a browser that calls the program's sign-in callback (the redirect_uri of the opened address) with the query.</summary>
        private static void CallBack(string query)
        {
            // redirect_uri is read from the query of the last opened address. The given query is
            // appended after "?", so the redirect is used as a bare address. GetResult blocks
            // until the program's listener answers.
            string redirect = System.Web.HttpUtility.ParseQueryString(new Uri(OpenedUrl()).Query)["redirect_uri"];
            using (var client = new System.Net.Http.HttpClient())
                client.GetStringAsync(redirect + "?" + query).GetAwaiter().GetResult();
        }

        private static string MakeVideo(int size)
        {
            // Random bytes, not a playable video. Seeding with the size gives the same content for
            // the same size. Every call writes the same file name, so each call replaces the
            // previous file.
            var bytes = new byte[size];
            new System.Random(size).NextBytes(bytes);
            string path = Path.Combine(Application.persistentDataPath, "My video.mp4");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// The server is started before its BaseUrl goes into the named environment variable, so
        /// the program never gets an address that is not listening. The server is returned for a
        /// using block.
        /// </summary>
        private static T Serve<T>(T server, string setting) where T : LocalHttpServer
        {
            server.Start();
            Environment.SetEnvironmentVariable(setting, server.BaseUrl);
            return server;
        }

        /// <summary>
        /// Each host's server keeps its files under the program's data folder.
        /// </summary>
        private static string ServerFolder => Path.Combine(Engine.DataFolder, "server");

        #endregion

        #region Export

        /// <summary>The export writes its frames under the temp folder, which other test runs share: this process gets its own.</summary>
        private static readonly string PrivateTemp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fastvsl-export-" + Environment.ProcessId)).FullName;

        /// <summary>
        /// The export's frame folder. Tests check that it is gone after an export, a cancel or a
        /// failure.
        /// </summary>
        private static string Frames => Path.Combine(PrivateTemp, "frames");

        /// <summary>A project in the editor: two slides (the second enters with a transition) and one audio track,
        /// or, given a slide sound, no track and that sound on the second slide.</summary>
        private static Presentation TwoSlidesAndOneTrack(string slideSound = null)
        {
            // On Unix-like systems Path.GetTempPath reads TMPDIR, so setting it here sends the
            // export's temporary files into PrivateTemp.
            Environment.SetEnvironmentVariable("TMPDIR", PrivateTemp);
            // A fresh GUID names each project, so repeated calls never reuse one.
            var project = EditorTests.NewPresentation(Guid.NewGuid().ToString());
            project.Container.Put(new TextFontAndColor());
            // The registered animation settings hold a single item, "Fade", whose clip is 0.3 s
            // long. Any other transition name, such as "Wipe", is absent from them.
            var transitions = (AnimationSettings)ScriptableObject.CreateInstance(typeof(AnimationSettings));
            var clip = new AnimationClip {name = "Fade"}.Set("m_Length", 0.3f);
            transitions.animationItems = new List<OptionItem> {new OptionItem {Name = "Fade", Clip = clip}};
            Engine.RegisterResource("AssetFiles/AnimationSettings", transitions);
            // The snapshot view gets two raw images and an Animation. The first export test checks
            // that both textures are released afterwards.
            Add<SnapshotView>("Snapshot").Set("_backgrounSnapshot", Add<RawImage>("Back")).Set("_foregrounSnapshot", Add<RawImage>("Front"))
                .Set("_snapshotAnimation", Add<Animation>("Animation"));
            var slides = EditorTests.BuildEditor().Manager;
            // Both slides are 0.6 s long and on the timeline. Only the second has a transition and
            // an optional slide sound.
            slides.Collection.PushBack(new[]
            {
                new SlideData("first") {IsOnTimeline = true, Duration = 0.6f},
                new SlideData("second") {IsOnTimeline = true, Duration = 0.6f, TransitionAnimationName = "Fade", TransitionAudioId = slideSound}
            });

            var tone = new AudioFileDescription {UniqueIdentifier = "tone", Name = "tone"};
            project.AudioManager.Add(tone);
            string tonePath = project.AudioManager.GetPath(tone);
            Directory.CreateDirectory(Path.GetDirectoryName(tonePath));
            // ffmpeg generates a 1 s 440 Hz sine at the path the audio manager assigns. -y
            // overwrites an existing file, and WaitForExit makes sure the file is complete before
            // the project uses it.
            Process.Start(new ProcessStartInfo(FfmpegMain.FfMpegPath, $"-y -v error -f lavfi -i sine=frequency=440:duration=1 \"{tonePath}\"")).WaitForExit();
            // The track starts 0.2 s in and is added only when no slide sound is given, so the
            // slide-sound test hears nothing but the slide's own sound.
            if (slideSound == null) project.AudioTracks.Add(new AudioTrack("tone", 1f) {BeginFrom = 0.2f});
            return project;
        }

        /// <summary>ffprobe's "key=value" lines for the file's streams and format.</summary>
        private static string[] Probe(string video)
        {
            // Asks for each stream's codec_type plus the format's duration and title tag.
            // default=nw=1 drops the section wrappers, leaving lines like "codec_type=video".
            var info = new ProcessStartInfo(FfmpegMain.FfProbePath, $"-v error -show_entries stream=codec_type:format=duration:format_tags=title -of default=nw=1 \"{video}\"")
                {RedirectStandardOutput = true};
            using (var probe = Process.Start(info))
            {
                string output = probe.StandardOutput.ReadToEnd();
                probe.WaitForExit();
                // RemoveEmptyEntries drops the empty piece after the final newline.
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void ExportWritesAnMp4OfThePresentationsLengthWithItsAudioAndTitle()
        {
            // Publishes with a title and checks the stages shown, the streams, the duration, the
            // title tag, the cleanup and the remembered folder.
            SceneHelper.OnMainThread(() =>
            {
                Presentation project = TwoSlidesAndOneTrack();
                var scene = new Scene();
                string video = scene.Prepare("Launch");
                Scene.Type(scene.TitleField, "Launch video");
                scene.Window.OnPublish();
                // One Status+Counter pair is collected per frame until the overlay hides. The set
                // keeps each distinct pair once, which is enough to show that each stage appeared.
                var progress = new HashSet<string>();
                WaitFor(() =>
                {
                    progress.Add(scene.Status + " " + scene.Counter);
                    return !scene.Shown;
                }, 300);
                Assert.Contains(progress, p => p.StartsWith("2/3. Creating a sequence of frames") && p.EndsWith(" frame"));
                Assert.Contains("3/3. Creating a video… ", progress);

                Assert.Equal(video, scene.Panel.PresentationVideoPath);
                string[] probe = Probe(video);
                // Sorting the non-duration lines makes the check independent of stream order.
                Assert.Equal(new[] {"codec_type=audio", "codec_type=video", "TAG:title=Launch video"},
                    probe.Where(l => !l.StartsWith("duration=")).OrderBy(l => l));
                // Substring(9) skips "duration=". The invariant culture parses the dot decimal.
                double duration = double.Parse(probe.Single(l => l.StartsWith("duration=")).Substring(9), System.Globalization.CultureInfo.InvariantCulture);
                // The range allows 0.05 s under and 0.1 s over the presentation length.
                Assert.InRange(duration, project.PresentationLength - 0.05, project.PresentationLength + 0.1);
                Assert.False(Directory.Exists(Frames));
                Assert.Empty(Alerts());
                // A fresh PublishSettingsData reports the chosen folder, so the destination
                // outlives this window.
                Assert.Equal(Path.GetDirectoryName(video), new PublishSettingsData().DestPath);
                // The slide frames captured for the transition are released with the export.
                var snapshot = Object.FindObjectOfType<SnapshotView>();
                Assert.True(((RawImage)snapshot.Get("_backgrounSnapshot")).texture == null);
                Assert.True(((RawImage)snapshot.Get("_foregrounSnapshot")).texture == null);
            });
        }

        [Fact]
        public void ATransitionMissingFromTheSettingsIsExportedAsNone()
        {
            SceneHelper.OnMainThread(() =>
            {
                TwoSlidesAndOneTrack();
                // "Wipe" is not in the registered settings, yet the export still has to finish
                // with a video stream and no alert.
                SlidesManager.Instance.Collection.GetSlideData("second").TransitionAnimationName = "Wipe";
                var scene = new Scene();
                string video = scene.Prepare("Unknown transition");
                scene.Window.OnPublish();
                WaitFor(() => !scene.Shown, 120);
                Assert.Contains("codec_type=video", Probe(video));
                Assert.Empty(Alerts());
            });
        }

        /// <summary>ffmpeg's mean volume in dB of the video's sound from start for length seconds.</summary>
        private static double MeanVolume(string video, double start, double length)
        {
            // -ss placed before -i seeks in the input, -t limits the length, volumedetect prints
            // mean_volume to stderr, and -f null - discards the decoded output. Invariant
            // formatting keeps a dot in the times.
            var info = new ProcessStartInfo(FfmpegMain.FfMpegPath, FormattableString.Invariant($"-ss {start} -t {length} -i \"{video}\" -af volumedetect -f null -"))
                {RedirectStandardError = true};
            using (var ffmpeg = Process.Start(info))
            {
                string log = ffmpeg.StandardError.ReadToEnd();
                ffmpeg.WaitForExit();
                // The number sits between "mean_volume: " and " dB". Indexing throws if ffmpeg
                // printed no such line.
                string mean = log.Split("mean_volume: ")[1].Split(" dB")[0];
                return double.Parse(mean, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [Fact]
        public void ASlidesSoundIsInTheVideoFromTheSlidesStart()
        {
            SceneHelper.OnMainThread(() =>
            {
                TwoSlidesAndOneTrack("tone");
                var scene = new Scene();
                string video = scene.Prepare("Slide sound");
                scene.Window.OnPublish();
                WaitFor(() => !scene.Shown, 300);
                Assert.Contains("codec_type=audio", Probe(video));
                // The first slide covers 0 to 0.6 s, so 0.05 to 0.55 s must be near silence, below
                // -80 dB. The window from 0.65 to 1.15 s lies in the second slide, where the tone
                // must be louder than -30 dB.
                Assert.True(MeanVolume(video, 0.05, 0.5) < -80);
                Assert.True(MeanVolume(video, 0.65, 0.5) > -30);
            });
        }

        [Fact]
        public void MetadataSwitchedOffLeavesTheTitleOut()
        {
            SceneHelper.OnMainThread(() =>
            {
                TwoSlidesAndOneTrack();
                var scene = new Scene();
                string video = scene.Prepare("No metadata");
                Scene.Type(scene.TitleField, "Launch video");
                // Setting Toggle.isOn raises onValueChanged, which reaches
                // OnMetaEnableToggleChanged through the listener added by Scene.
                scene.Meta.isOn = false;
                scene.Window.OnPublish();
                WaitFor(() => !scene.Shown, 300);
                Assert.DoesNotContain(Probe(video), l => l.StartsWith("TAG:title"));
                // The settings outlive the scene; switched on again, as the title test above finds them.
                scene.Meta.isOn = true;
            });
        }

        [Fact]
        public void CancellingTheExportStopsItAndLeavesNoFile()
        {
            SceneHelper.OnMainThread(() =>
            {
                TwoSlidesAndOneTrack();
                var scene = new Scene();
                string video = scene.Prepare("Cancelled");
                scene.Window.OnPublish();
                // The cancel comes during the third stage, after two more frames have run.
                WaitFor(() => scene.Status.StartsWith("3/3"), 300);
                Engine.RunFrames(2);
                scene.Cancel();
                // The overlay must hide at once on cancel, with no frame in between.
                Assert.False(scene.Shown);
                // The frame folder may go away later than the overlay, so its removal is waited
                // for.
                WaitFor(() => !Directory.Exists(Frames));
                Assert.False(File.Exists(video));
                Assert.Null(scene.Panel.PresentationVideoPath);
                Assert.Empty(Alerts());
            });
        }

        [Fact]
        public void AnExistingVideoIsReplacedOnlyAfterConfirmation()
        {
            SceneHelper.OnMainThread(() =>
            {
                TwoSlidesAndOneTrack();
                var scene = new Scene();
                string video = scene.Prepare("Existing");
                // The file holds "old", so a declined replace can be told apart from an overwrite.
                File.WriteAllText(video, "old");
                scene.Window.OnPublish();
                Assert.Equal(new[] {"Attention: Video file already exsists. Do you want to replace it?"}, Alerts());
                // Declining must leave the overlay hidden and the file unchanged after a frame.
                PressAlert(1);
                Engine.Step();
                Assert.Empty(Alerts());
                Assert.False(scene.Shown);
                Assert.Equal("old", File.ReadAllText(video));

                scene.Window.OnPublish();
                // Accepting starts the export right away: the overlay is up without a frame being
                // stepped.
                PressAlert(0);
                Assert.True(scene.Shown);
                WaitFor(() => !scene.Shown, 300);
                Assert.Contains("codec_type=video", Probe(video));
            });
        }

        [Fact]
        public void AFrameThatCannotBeWrittenEndsTheExportWithAnError()
        {
            SceneHelper.OnMainThread(() =>
            {
                TwoSlidesAndOneTrack();
                var scene = new Scene();
                string video = scene.Prepare("Broken");
                scene.Window.OnPublish();
                // Frames are numbered with six digits. Once the first frame exists, a directory
                // made at the fifth frame's file name makes writing that frame fail.
                WaitFor(() => File.Exists(Path.Combine(Frames, "frame000001.png")), 300);
                Directory.CreateDirectory(Path.Combine(Frames, "frame000005.png"));
                WaitFor(() => !scene.Shown);
                Assert.Equal(new[] {"Attention: Generating of frame sequence was failed"}, Alerts());
                Assert.False(File.Exists(video));
                // After the failure, targetFrameRate is at -1, Unity's default.
                Assert.Equal(-1, Application.targetFrameRate);
            });
        }

        [Fact]
        public void PublishSettingsCheckTheFolderAndTheFileName()
        {
            SceneHelper.OnMainThread(() =>
            {
                var scene = new Scene();
                scene.Prepare("Good name");
                // A whitespace-only name is refused on edit, and the field goes back to the
                // previous name.
                Scene.Type(scene.FileName, "  ");
                Assert.Equal(new[] {"Attention: Field with filename cannot be empty"}, Alerts());
                Assert.Equal("Good name", scene.FileName.text);
                PressAlert(0);
                Engine.Step();

                // A name ending in a dot passes the edit and is refused only when Publish is
                // pressed.
                Scene.Type(scene.FileName, "demo.");
                scene.Window.OnPublish();
                Assert.Equal(new[] {"Attention: invalid characters in a filename"}, Alerts());
                PressAlert(0);
                Engine.Step();

                // Nothing is queued, so the folder pick returns nothing.
                scene.Window.OnSelectFolder();
                Assert.Equal(new[] {"Attention: There are no selected folders"}, Alerts());
                PressAlert(0);
                Engine.Step();

                // A folder that does not exist is accepted when picked and refused at Publish,
                // with an error and no overlay.
                StandaloneFileBrowser.QueuePick(Path.Combine(Engine.DataFolder, "gone"));
                scene.Window.OnSelectFolder();
                Scene.Type(scene.FileName, "demo");
                scene.Window.OnPublish();
                Assert.Equal(new[] {"Error: Folder does not exist"}, Alerts());
                Assert.False(scene.Shown);
            });
        }

        #endregion

        #region Vimeo and Wistia

        /// <summary>Runs the body with the publish scene, the provider's host stand-in and the panel's button for it, while
        /// the program's upload client for the provider is open.</summary>
        private static void WithHost(FileUploadStatus.ProviderType provider, Action<Scene, dynamic, Action> body)
        {
            // Only the chosen provider's server and client are made. The nested usings dispose the
            // client first and the server last.
            var scene = new Scene();
            bool vimeo = provider == FileUploadStatus.ProviderType.Vimeo;
            using (VideoHostStandIn server = vimeo
                ? Serve(new VimeoServerStandIn(ServerFolder), VimeoServerStandIn.AddressSetting)
                : Serve(new WistiaServerStandIn(ServerFolder), WistiaServerStandIn.AddressSetting))
            using (IDisposable client = vimeo ? new VimeoContainer() : new WistiaController())
            {
                // The body runs only once the configuration reports the provider as available.
                WaitFor(() => vimeo ? Configuration.IsVimeoAvailable : Configuration.IsWistiaAvailable);
                // The press action is the panel's handler for the chosen provider.
                body(scene, server, vimeo ? scene.Panel.OnVimeo : scene.Panel.OnWistia);
            }
        }

        [Theory]
        [InlineData(FileUploadStatus.ProviderType.Vimeo)]
        [InlineData(FileUploadStatus.ProviderType.Wistia)]
        public void PublishingToVimeoOrWistiaUploadsTheVideoWithProgress(FileUploadStatus.ProviderType provider)
        {
            SceneHelper.OnMainThread(() => WithHost(provider, (scene, server, press) =>
            {
                // A 1 ms delay per chunk on an 8 MiB file (8,388,608 bytes) makes the upload slow
                // enough for intermediate counters to show.
                server.ChunkDelay = TimeSpan.FromMilliseconds(1);
                scene.Panel.PresentationVideoPath = MakeVideo(8 * 1024 * 1024);
                press();
                Engine.Step();
                Assert.True(scene.Shown);
                // The overlay reads "Authorization" while waiting for the sign-in.
                Assert.Equal("Authorization", scene.Title);

                // A code without the state of the sign-in is not taken.
                CallBack("code=forged");
                // After these callbacks, 120 frames with 5 ms pauses run. No alert may appear, and
                // the title must still be "Authorization".
                CallBack("code=forged&state=other");
                for (int i = 0; i < 120; i++, Thread.Sleep(5)) Engine.Step();
                Assert.Empty(Alerts());
                Assert.Equal("Authorization", scene.Title);

                // The server completes the sign-in from the address the program opened.
                server.SignIn(OpenedUrl());
                var counters = new HashSet<string>();
                WaitFor(() =>
                {
                    counters.Add(scene.Counter);
                    return !scene.Shown;
                });
                // At least two distinct "x / y" counters show that progress was reported more than
                // once. The message lists every counter seen.
                Assert.True(counters.Count(c => c.Contains(" / ")) >= 2, string.Join("|", counters));
                // The first recorded upload must match the file byte for byte.
                Assert.Equal(File.ReadAllBytes(scene.Panel.PresentationVideoPath), (byte[])server.Uploads[0].ReadBytes());
                Assert.Empty(Alerts());
            }));
        }

        [Theory]
        [InlineData(FileUploadStatus.ProviderType.Vimeo)]
        [InlineData(FileUploadStatus.ProviderType.Wistia)]
        public void ARefusedUploadShowsTheHostsError(FileUploadStatus.ProviderType provider)
        {
            SceneHelper.OnMainThread(() => WithHost(provider, (scene, server, press) =>
            {
                // The next upload is refused with this message. The program must show it in an
                // "Uploading Error" alert and then hide the overlay.
                server.RefuseNextUpload("Your upload quota is used up.");
                scene.Panel.PresentationVideoPath = MakeVideo(4096);
                press();
                Engine.Step();
                server.SignIn(OpenedUrl());
                WaitFor(() => Alerts().Length > 0);
                Assert.Equal(new[] {"Uploading Error: Your upload quota is used up."}, Alerts());
                WaitFor(() => !scene.Shown);
            }));
        }

        [Theory]
        [InlineData(FileUploadStatus.ProviderType.Vimeo)]
        [InlineData(FileUploadStatus.ProviderType.Wistia)]
        public void CancellingAnUploadMidwayStopsIt(FileUploadStatus.ProviderType provider)
        {
            SceneHelper.OnMainThread(() => WithHost(provider, (scene, server, press) =>
            {
                // 24 MiB at 2 ms per chunk leaves time to cancel after the first "x / y" counter.
                server.ChunkDelay = TimeSpan.FromMilliseconds(2);
                scene.Panel.PresentationVideoPath = MakeVideo(24 * 1024 * 1024);
                press();
                Engine.Step();
                server.SignIn(OpenedUrl());
                WaitFor(() => scene.Counter.Contains(" / "));
                scene.Cancel();
                WaitFor(() => !scene.Shown);
                // The pause gives background work time to raise any late alert before the check.
                Thread.Sleep(200);
                Assert.Empty(Alerts());
                // With Vimeo an upload is recorded but left incomplete. With Wistia no upload is
                // recorded at all.
                if (provider == FileUploadStatus.ProviderType.Vimeo) Assert.False(server.Uploads[0].IsComplete);
                else Assert.Empty(server.Uploads);
            }));
        }

        [Fact]
        public void AnUnavailableHostIsReportedBeforeAnythingIsQueued()
        {
            SceneHelper.OnMainThread(() =>
            {
                // No Wistia client or server is made here, so pressing Wistia must only raise the
                // unavailable alert, without showing the overlay.
                var scene = new Scene();
                scene.Panel.PresentationVideoPath = MakeVideo(10);
                scene.Panel.OnWistia();
                Assert.Equal(new[] {"Attention: For some reason, the Wistia service is not available. Try again later."}, Alerts());
                Assert.False(scene.Shown);
            });
        }

        #endregion

        #region YouTube

        private sealed class YoutubeScene
        {
            /// <summary>
            /// Field initialisers run before the constructor body, so the server is listening and
            /// its address is set before the YouTube components exist.
            /// </summary>
            public readonly YoutubeServerStandIn Server = Serve(new YoutubeServerStandIn(ServerFolder), YoutubeServerStandIn.AddressSetting);
            public readonly YoutubeController Controller;
            public readonly YoutubeWindow Window;

            public YoutubeScene()
            {
                // The YouTube controller, manager and window share one object tree, with the
                // window as its child. The privacy options are given in a fixed order, so an index
                // names a choice.
                Add<Localization>("Localization");
                var go = Add<Image>("Youtube").gameObject;
                var manager = go.AddComponent<YoutubeManager>();
                Window = Add<YoutubeWindow>("YoutubeWindow", go.transform);
                var privacy = Add<Dropdown>("Privacy", Window);
                privacy.AddOptions(new System.Collections.Generic.List<string> {"Private", "Public", "Unlisted"});
                Window.Set("_titleField", Field(Window)).Set("_descriptionField", Field(Window))
                    .Set("_categoryDropdown", Add<Dropdown>("Category", Window)).Set("_privacyDropdown", privacy);
                Controller = go.AddComponent<YoutubeController>().Set("Manager", manager).Set("Window", Window);
                // The window starts closed. TryUploadVideo opens it.
                Window.wndOpen = false;
                // Start reads the categories.
                WaitFor(() => Controller.Get("_GroupList") != null);
            }

            /// <summary>Fills the window and presses Publish, signing in when the browser opens.</summary>
            public void Publish(string title)
            {
                ((InputField)Window.Get("_titleField")).text = title;
                ((InputField)Window.Get("_descriptionField")).text = "Made with FastVSL";
                ((Dropdown)Window.Get("_categoryDropdown")).value = 1;
                ((Dropdown)Window.Get("_privacyDropdown")).value = 2;
                // Counting the opened addresses first lets the wait tell a new sign-in page from
                // earlier ones.
                int opened = Engine.Log.Count(l => l.Contains("Application.OpenURL: "));
                Controller.RequestPublish();
                WaitFor(() => Alerts().Length > 0 || Engine.Log.Count(l => l.Contains("Application.OpenURL: ")) > opened);
                // An alert with no new address means a token was still valid and no sign-in was
                // needed. Otherwise the server signs in and the result alert is awaited.
                if (Alerts().Length == 0)
                {
                    Server.SignIn(OpenedUrl());
                    WaitFor(() => Alerts().Length > 0);
                }
            }
        }

        [Fact]
        public void PublishingToYoutubeSignsInAndUploadsTheVideoWithItsDetails()
        {
            SceneHelper.OnMainThread(() =>
            {
                var youtube = new YoutubeScene();
                using (youtube.Server)
                {
                    string video = MakeVideo(300 * 1024);
                    // Opening the window must show the three categories read at start-up, in
                    // server order.
                    youtube.Controller.TryUploadVideo(video);
                    Assert.True(youtube.Window.wndOpen);
                    Assert.Equal(new[] {"Film & Animation", "People & Blogs", "Education"},
                        ((Dropdown)youtube.Window.Get("_categoryDropdown")).options.Select(o => o.text));

                    youtube.Publish("Launch video");
                    Assert.Equal(new[] {"Success: Upload success. Do you want to open video?"}, Alerts());
                    var upload = youtube.Server.Uploads.Single();
                    Assert.Equal(File.ReadAllBytes(video), upload.ReadBytes());
                    // The server records the title, the description, the category id for the
                    // chosen category and the lower-cased privacy.
                    Assert.Equal(new[] {"Launch video", "Made with FastVSL", "22", "unlisted"},
                        new[] {upload.Title, upload.Description, upload.CategoryId, upload.Privacy});

                    // Button 0 of the success alert opens the short link to the uploaded id.
                    PressAlert(0);
                    Assert.Equal("https://youtu.be/" + upload.Id, OpenedUrl());
                }
            });
        }

        [Fact]
        public void YoutubeShowsARefusalAndSignsInAgainWhenTheTokenIsNoLongerValid()
        {
            SceneHelper.OnMainThread(() =>
            {
                var youtube = new YoutubeScene();
                using (youtube.Server)
                {
                    youtube.Controller.TryUploadVideo(MakeVideo(1000));
                    // The refusal is queued before Publish, so the first upload fails with the
                    // server's message as the error.
                    youtube.Server.RefuseNextUpload("The user has exceeded the number of videos they may upload.");
                    youtube.Publish("First");
                    Assert.Equal(new[] {"Error: The user has exceeded the number of videos they may upload."}, Alerts());
                    PressAlert(0);
                    Engine.Step();

                    // With the tokens revoked, the second Publish has to sign in again, so two
                    // sign-in pages have been opened in total.
                    youtube.Server.RevokeTokens();
                    youtube.Publish("Second");
                    Assert.Equal(new[] {"Success: Upload success. Do you want to open video?"}, Alerts());
                    Assert.Equal(2, Engine.Log.Count(l => l.Contains("Application.OpenURL: ") && l.Contains("oauth2/auth")));
                    Assert.Equal("Second", youtube.Server.Uploads.Last().Title);
                }
            });
        }

        [Fact]
        public void ADeniedYoutubeSignInClosesTheWindowAndPublishingAgainUploads()
        {
            SceneHelper.OnMainThread(() =>
            {
                var youtube = new YoutubeScene();
                using (youtube.Server)
                {
                    string video = MakeVideo(1000);
                    youtube.Controller.TryUploadVideo(video);
                    youtube.Controller.RequestPublish();
                    WaitFor(() => Engine.Log.Any(l => l.Contains("Application.OpenURL: ")));
                    // The browser callback carries error=access_denied instead of a code. The
                    // error is shown and the window closes once the alert is dismissed.
                    CallBack("error=access_denied");
                    WaitFor(() => Alerts().Length > 0);
                    Assert.Equal(new[] {"Error: access_denied"}, Alerts());
                    PressAlert(0);
                    Engine.Step();
                    Assert.False(youtube.Window.wndOpen);

                    // The window is reopened and the next Publish signs in and uploads.
                    youtube.Controller.TryUploadVideo(video);
                    youtube.Publish("Again");
                    Assert.Equal(new[] {"Success: Upload success. Do you want to open video?"}, Alerts());
                }
            });
        }

        [Fact]
        public void YoutubeRejectsAMissingVideo()
        {
            SceneHelper.OnMainThread(() =>
            {
                var youtube = new YoutubeScene();
                using (youtube.Server)
                {
                    // A path with no file must raise the error at once and keep the window closed.
                    youtube.Controller.TryUploadVideo(Path.Combine(Engine.DataFolder, "none.mp4"));
                    Assert.StartsWith("Error: Video does not exist.", Alerts().Single());
                    Assert.False(youtube.Window.wndOpen);
                }
            });
        }

        #endregion

        #region Vidello

        private sealed class VidelloScene
        {
            /// <summary>
            /// Both servers start in field initialisers, before the constructor wires the Vidello
            /// components. The file-io server keeps its own folder beside the Vidello one.
            /// </summary>
            public readonly VidelloServerStandIn Server = Serve(new VidelloServerStandIn(Path.Combine(ServerFolder, "vidello")), VidelloServerStandIn.AddressSetting);
            public readonly FileIoServerStandIn FileIo = Serve(new FileIoServerStandIn(Path.Combine(ServerFolder, "fileio")), FileIoServerStandIn.AddressSetting);
            public readonly VidelloController Controller;
            public readonly VidelloWindow Window;
            /// <summary>
            /// Login and UploadSettings are bare objects whose active flag shows which group the
            /// window is showing.
            /// </summary>
            public readonly GameObject Login, UploadSettings;

            public VidelloScene(Scene scene)
            {
                Window = Add<VidelloWindow>("VidelloWindow");
                Login = new GameObject("Login");
                UploadSettings = new GameObject("UploadSettings");
                Window.Set("apiKeyInputField", Field(Window)).Set("background", Add<Image>("Background", Window)).Set("loginGroup", Login)
                    .Set("panel", new GameObject("Panel")).Set("projectsListDropdown", Add<Dropdown>("Projects", Window))
                    .Set("uploadSettingsGroup", UploadSettings).Set("videoNameInputField", Field(Window));
                // Vidello progress goes to the publish scene's overlay, so Scene.Shown covers
                // Vidello too.
                Controller = Add<VidelloController>("Vidello").Set("progressBar", scene.Bar).Set("videlloWindow", Window);
                Engine.Step();
            }

            public void SignIn(string key)
            {
                ((InputField)Window.Get("apiKeyInputField")).text = key;
                Controller.OnLoginButtonClick();
                // A successful sign-in shows the upload settings. A failed one raises an alert.
                WaitFor(() => UploadSettings.activeSelf || Alerts().Length > 0);
            }
        }

        [Fact]
        public void PublishingToVidelloImportsTheVideoThroughAFileIoLink()
        {
            SceneHelper.OnMainThread(() =>
            {
                var scene = new Scene();
                var vidello = new VidelloScene(scene);
                using (vidello.Server)
                using (vidello.FileIo)
                {
                    scene.Panel.PresentationVideoPath = MakeVideo(200 * 1024);
                    scene.Panel.OnVidello();
                    // Pressing Vidello first shows the login group.
                    Assert.True(vidello.Login.activeSelf);
                    vidello.SignIn("vidello-test-key");
                    var projects = (Dropdown)vidello.Window.Get("projectsListDropdown");
                    Assert.Equal(new[] {"Sales videos", "Tutorials"}, projects.options.Select(o => o.text));
                    // After sign-in the key is stored under "VDLL_KEY" in PlayerPrefs.
                    Assert.Equal("vidello-test-key", PlayerPrefs.GetString("VDLL_KEY"));

                    // Index 1 selects "Tutorials". The server records the import with that
                    // project's id.
                    projects.value = 1;
                    ((InputField)vidello.Window.Get("videoNameInputField")).text = "Launch";
                    vidello.Controller.OnUploadVideoButtonClick();
                    Assert.True(scene.Shown);
                    WaitFor(() => !scene.Shown);
                    var import = vidello.Server.Imports.Single();
                    Assert.Equal(new[] {"Launch", "p-200"}, new[] {import.Name, import.ProjectId});
                    // The imported bytes must match the video. The file-io upload is marked
                    // downloaded, so the import fetched the file through its link.
                    Assert.Equal(File.ReadAllBytes(scene.Panel.PresentationVideoPath), import.ReadBytes());
                    Assert.True(vidello.FileIo.Uploads.Single().Downloaded);
                    Assert.Empty(Alerts());
                }
            });
        }

        [Fact]
        public void VidelloRefusesAWrongKeyAndShowsAFailedImport()
        {
            SceneHelper.OnMainThread(() =>
            {
                var scene = new Scene();
                var vidello = new VidelloScene(scene);
                using (vidello.Server)
                using (vidello.FileIo)
                {
                    scene.Panel.PresentationVideoPath = MakeVideo(1000);
                    scene.Panel.OnVidello();
                    // With a wrong key the login group stays up and no key is stored: GetString
                    // returns its "" default.
                    vidello.SignIn("wrong");
                    Assert.Equal(new[] {"Error: Invalid API key"}, Alerts());
                    Assert.True(vidello.Login.activeSelf);
                    Assert.Equal("", PlayerPrefs.GetString("VDLL_KEY", ""));
                    PressAlert(0);
                    Engine.Step();

                    vidello.SignIn("vidello-test-key");
                    // The next import is refused. The program must show the message, hide the
                    // overlay and record no import.
                    vidello.Server.RefuseNextImport("The video format is not supported");
                    ((InputField)vidello.Window.Get("videoNameInputField")).text = "Launch";
                    vidello.Controller.OnUploadVideoButtonClick();
                    WaitFor(() => Alerts().Length > 0);
                    Assert.Equal(new[] {"Error: The video format is not supported"}, Alerts());
                    Assert.False(scene.Shown);
                    Assert.Empty(vidello.Server.Imports);
                }
            });
        }

        #endregion
    }
}
