using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FastVSL.AssetStore;
using FastVSL.Audio;
using FastVSL.Core.Data.Containers;
using FastVSL.DesignTemplates;
using FastVSL.Internationalization;
using FastVSL.LorviVik.Models;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.UI.AutoSpeechRecognition;
using FastVSL.UI.DesignSettings;
using FastVSL.UI.Slides;
using IBM.Watson.DeveloperCloud.Services.SpeechToText.v1;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using UnityStandIn.Servers;
using Xunit;
using static FastVSL.Tests.SceneHelper;

namespace FastVSL.Tests
{
    public class AssetStoreTests
    {
        /// <summary>The asset store's sign-in window and its sign in/out button, fields set as the scene sets them.</summary>
        private class Store
        {
            public AssetStoreAutorizationWindow Window;
            public AssetStoreControllsPanel Button;
            public Text Label, Error;
            public InputField Login, Password;
            public Toggle Remember;
            public GameObject Form;
        }

        /// <summary>
        /// Builds a signed-out store UI. The fields sit under Form, which SignIn waits to see
        /// active after the button click. The label starts as "Sign In", the text the first test
        /// waits for again after signing out. A second call gives a new window, which is how that
        /// test checks the remembered login.
        /// </summary>
        private static Store BuildStore()
        {
            var s = new Store();
            RectTransform root = Node("AssetStore", null);
            s.Form = Node("Form", root, false).gameObject;
            s.Window = With<AssetStoreAutorizationWindow>(root, "_blockingMask", s.Form, "_errorField", s.Error = Control<Text>(s.Form.transform),
                "_loginField", s.Login = Control<InputField>(s.Form.transform), "_passField", s.Password = Control<InputField>(s.Form.transform),
                "_rememberToggle", s.Remember = Control<Toggle>(s.Form.transform));
            s.Label = Control<Text>(root);
            s.Label.text = "Sign In";
            s.Button = With<AssetStoreControllsPanel>(Node("SignInOut", root), "_buttonLabel", s.Label);
            return s;
        }

        /// <summary>
        /// Runs a local store with one account (login ann, password secret, display name Ann Lee)
        /// and publishes its BaseUrl under Configuration.AssetStoreAddressSetting for the body
        /// only. The finally clears the variable even when an assertion throws, before the using
        /// block disposes the server.
        /// </summary>
        private static void WithStore(Action<AssetStoreServerStandIn> body)
        {
            using (var server = new AssetStoreServerStandIn(Path.Combine(Application.temporaryCachePath, "store")))
            {
                server.Start();
                server.AddAccount("ann", "secret", "Ann Lee");
                Environment.SetEnvironmentVariable(Configuration.AssetStoreAddressSetting, server.BaseUrl);
                try { body(server); }
                finally { Environment.SetEnvironmentVariable(Configuration.AssetStoreAddressSetting, null); }
            }
        }

        /// <summary>The design step's kinetic template panel with its cell prefab, over a new presentation.</summary>
        private static KineticDesignPanel BuildKineticPanel()
        {
            Presentation.SetCurrentPresentation(new Presentation(Guid.NewGuid().ToString()));
            RectTransform cell = Node("KineticCell", Node("Prefabs", null, false));
            var prefab = With<KineticDesignCell>(cell, "_designNameText", Control<Text>(cell), "Thumbnail", Control<RawImage>(cell),
                "OnClickCell", new BaseDesignCell.ClickCellEvent(), "OnClickToggle", new UnityEngine.Events.UnityEvent(), "_rootOfSlide", Node("Slide", cell));
            RectTransform panel = Node("KineticPanel", null);
            return With<KineticDesignPanel>(panel, "_cellContainer", Node("Cells", panel), "_kineticCellTemplate", prefab);
        }

        /// <summary>A template bundle as LorviVikContainer imports it through ZipContainer: the zipped folder of a
        /// FileSystemContainer holding a v2 template and its thumbnail, both under the template's key.</summary>
        private static void WriteBundle(string zip, string key)
        {
            // The texture is 4 by 3, which is why the first test expects a thumbnail width of 4.
            // ZipFile.CreateFromDirectory throws if zip already exists.
            string folder = Path.Combine(Application.temporaryCachePath, "bundle");
            var bundle = new FileSystemContainer(folder);
            bundle.Put(new Texture2D(4, 3), key);
            bundle.Put<string, DesignTemplates.v2.DesignTemplate>(new DesignTemplates.v2.KineticDesignTemplate
                { Name = "Waves", Slides = { new Slide { Elements = { new TextSlideElement { Text = "Ride the wave" } } } } }, key);
            System.IO.Compression.ZipFile.CreateFromDirectory(folder, zip);
        }

        private static void SignIn(Store s, string password)
        {
            // While signed out, a click on the button shows the form. Remember is turned on so
            // that the login is saved.
            s.Button.Click();
            Wait(() => s.Form.activeSelf);
            s.Login.text = "ann";
            s.Password.text = password;
            s.Remember.isOn = true;
            s.Window.SignIn();
        }

        [Fact]
        public void SignInAddsTheUserAndTheirTemplatesAndSignOutRemovesTheUser()
        {
            SceneHelper.OnMainThread(() => WithStore(server =>
            {
                // The zip goes into the server's folder under the file name AddTemplate registers,
                // and the first test later expects a GET for that name under /bundles/.
                WriteBundle(Path.Combine(server.Folder, "waves.zip"), "tpl-waves");
                server.AddTemplate("ann", "tpl-waves", "Waves", "Kinetic", "waves.zip");
                Store s = BuildStore();
                KineticDesignPanel panel = BuildKineticPanel();
                panel.Open();
                SignIn(s, "secret");
                Wait(() => !s.Form.activeSelf && s.Label.text == "Sign Out");
                Wait(() => panel.GetComponentsInChildren<KineticDesignCell>().Any(cell => cell.name == "Waves"));
                // Single() also requires that exactly one AuthData is stored; its UserName is the
                // account's display name, not the login.
                AuthData user = Configuration.MainStorage.Get<AuthData>(Configuration.MainStorage.Query<AuthData>().Single());
                Assert.Equal("Ann Lee", user.UserName);
                Assert.Empty(Configuration.MainStorage.Query<UserCredential>());
                Wait(() => Configuration.MainStorage.Query<TemplateBrief>().Contains("tpl-waves"));
                TemplateBrief brief = Configuration.MainStorage.Get<TemplateBrief>("tpl-waves");
                Assert.Equal(PatternType.Kinetic, brief.Type);
                Assert.Equal("Waves", brief.Name);
                Assert.Equal("ann", BuildStore().Login.text); // the login is remembered

                // The brief's bundle comes from the store under this machine's host name and is imported.
                KineticDesignCell cell = panel.GetComponentsInChildren<KineticDesignCell>().Single(c => c.name == "Waves");
                // Both the thumbnail and the imported template must be present before the checks
                // below.
                Wait(() => ((RawImage)cell.Get("Thumbnail")).texture != null && Configuration.MainStorage.Contains<DesignTemplates.v2.DesignTemplate>("tpl-waves"));
                Assert.Equal(4, ((RawImage)cell.Get("Thumbnail")).texture.width);
                var template = (DesignTemplates.v2.KineticDesignTemplate)Configuration.MainStorage.Get<DesignTemplates.v2.DesignTemplate>("tpl-waves");
                Assert.Equal("Ride the wave", ((TextSlideElement)template.Slides.Single().Elements.Single()).Text);
                Assert.Contains("GET /bundles/waves.zip", server.Received);

                // While signed in, the same button signs out, which puts the label back and
                // removes every AuthData.
                s.Button.Click();
                Wait(() => s.Label.text == "Sign In");
                Assert.Empty(Configuration.MainStorage.Query<AuthData>());
            }));
        }

        [Fact]
        public void AWrongPasswordShowsTheServersError()
        {
            SceneHelper.OnMainThread(() => WithStore(server =>
            {
                Store s = BuildStore();
                // guess is not ann's password. The error field must show the server's own text,
                // the form stays open, and no AuthData or UserCredential is stored.
                SignIn(s, "guess");
                Wait(() => s.Error.text != "");
                Assert.Equal("Invalid login or password.", s.Error.text);
                Assert.True(s.Form.activeSelf);
                Assert.Empty(Configuration.MainStorage.Query<AuthData>());
                Assert.Empty(Configuration.MainStorage.Query<UserCredential>());
            }));
        }

        /// <summary>The speech alignment window over the editor of EditorTests holding three slides with one line each.</summary>
        private static (AutoSpeechRecognitionWindow, LoginPanel, SettingsPanel, SlideData[]) BuildSpeech(string clip)
        {
            // Each of the three slides holds one line, is on the timeline and lasts 1; none of the
            // phrases set below stands for slide 1's line.
            SlidesManager slides = MediaLibraryTests.BuildEditor();
            var data = new[] { "Hello, world!", "The second slide", "Last words here" }
                .Select(text => new SlideData(Guid.NewGuid().ToString(), new[] { text }) { IsOnTimeline = true, Duration = 1 }).ToArray();
            slides.Collection.PushBack(data);

            string path = Path.Combine(Application.temporaryCachePath, "voice.ogg");
            // ffmpeg writes 9 seconds of silence (lavfi anullsrc, d=9), with -y overwriting any
            // earlier file; a nonzero exit code fails the test.
            using (Process p = Process.Start(new ProcessStartInfo(FfmpegMain.FfMpegPath, $"-y -v error -f lavfi -i anullsrc=d=9 \"{path}\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            AudioFileDescription audio = null;
            Exception failure = null;
            // The callback gives either a description or an error, so the wait ends on either, and
            // Assert.Null turns an error into a failure.
            Presentation.Current.AudioManager.Import(new Uri(path), (description, error) => (audio, failure) = (description, error));
            Wait(() => audio != null || failure != null);
            Assert.Null(failure);
            // A track whose audio left the library comes first; the menu skips it.
            Presentation.Current.AudioTracks.Add(new AudioTrack("removed-audio", 9));
            Presentation.Current.AudioTracks.Add(new AudioTrack(audio.UniqueIdentifier, 9));
            // The phrases are static, so Reset clears those of an earlier case; when clip is null
            // none are set, and Recognize answers with no results.
            SpeechToTextHost.Reset();
            // The key is the audio's identifier plus .ogg, the clip name that Recognize looks up.
            // "hello world" at 1.0 to 2.5 s stands for slide 0's line, and the case's phrase at
            // 6.2 to 8.0 s stands for slide 2's.
            if (clip != null) SpeechToTextHost.SetPhrases(audio.UniqueIdentifier + ".ogg", ("hello world", 1.0, 2.5), (clip, 6.2, 8.0));

            new GameObject("Localization").AddComponent<Localization>();
            With<AudioActivityIndicator>(Node("Busy", null), "panel", Node("Spinner", null).gameObject);
            RectTransform root = Node("SpeechRecognition", null, false);
            var window = root.gameObject.AddComponent<AutoSpeechRecognitionWindow>();
            var login = With<LoginPanel>(Node("Login", root), "mainWindow", window, "passwordField", Control<InputField>(root),
                "userNameField", Control<InputField>(root), "saveCredentialsToggle", Control<Toggle>(root));
            var settings = With<SettingsPanel>(Node("Settings", root, false), "_mainWindow", window,
                "_audioTrackMenu", Control<Dropdown>(root), "_languageMenu", Control<Dropdown>(root));
            window.Set("_loginPanel", login).Set("_settingsPanel", settings);
            Engine.Step();
            return (window, login, settings, data);
        }

        [Theory]
        [InlineData("last words here")]
        [InlineData(null)]
        public void SpeechAlignmentTimesTheSlidesWhoseLineWasRecognised(string phrase)
        {
            SceneHelper.OnMainThread(() =>
            {
                (AutoSpeechRecognitionWindow window, LoginPanel login, SettingsPanel settings, SlideData[] slides) = BuildSpeech(phrase);
                window.ShowWindow();
                ((InputField)login.Get("userNameField")).text = "user";
                ((InputField)login.Get("passwordField")).text = "key";
                login.ProcessClick();
                var languages = (Dropdown)settings.Get("_languageMenu");
                Wait(() => languages.options.Count == 3);

                settings.Process();
                if (phrase == null)
                {
                    Wait(() => UnityEngine.Object.FindObjectOfType<Alert>() != null);
                    Assert.Contains(UnityEngine.Object.FindObjectOfType<Alert>().GetComponentsInChildren<Text>(), t => t.text.StartsWith("Recognition response empty"));
                    Assert.All(slides, slide => Assert.True(slide.IsOnTimeline));
                    // With no audio track, Process recognizes nothing.
                    foreach (AudioTrack track in Presentation.Current.AudioTracks.Items.ToList()) Presentation.Current.AudioTracks.Remove(track);
                    // With every track gone, Process must return without failing. ToList above
                    // copies the items so that tracks can be removed while iterating.
                    settings.Process();
                    return;
                }
                // Slide 1's line was never heard, so it leaves the timeline. Slides 0 and 2 stay
                // and are timed from the phrases at 1.0 to 2.5 s and 6.2 to 8.0 s: slide 0 at 0
                // for 3, and slide 2 from 6.
                Wait(() => !slides[1].IsOnTimeline);
                Assert.True(slides[0].IsOnTimeline);
                Assert.True(slides[2].IsOnTimeline);
                Assert.Equal(0, slides[0].StartTime);
                Assert.Equal(3, slides[0].Duration);
                Assert.Equal(6, slides[2].StartTime);
            });
        }
    }
}
