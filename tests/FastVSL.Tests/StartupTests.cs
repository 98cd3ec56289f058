/*
 * Builds the licence part of the scene by hand and runs the startup licence flow against a local
 * HTTP licence server. The scene has an agreement window, a key window, a modal image, and a
 * LicenseController wired to them through private fields. The server's address is handed over in
 * an environment variable. Each test seeds PlayerPrefs with agreement state or a stored licence,
 * creates the scene, waits for the alert the controller raises, and checks its text, which windows
 * are active, the modal image and whether a quit was requested. One test instead loads Entry and
 * checks what reaching Dashboard leaves behind.
 */
using System;
using System.Linq;
using System.Net;
using FastVSL.Internationalization;
using FastVSL.License;
using FastVSL.UI.Alerts;
using FastVSL.UI.LicenseWindow;
using UASoftware.Native.WinApi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using UnityStandIn.Servers;
using Xunit;

namespace FastVSL.Tests
{
    public class StartupTests
    {
        /// <summary>The licence part of the "Dashboard" scene: the controller, its two windows and the modal image.</summary>
        private sealed class LicenceScene
        {
            public Toggle Agree;
            public Button Next, Cancel, KeyNext, KeyCancel;
            public InputField Key;
            public AgreementWnd Agreement;
            public InputKeyWnd KeyWindow;
            public Image Modal;

            /// <summary>
            /// The constructor hooks each control's event to its window's handler and fills the
            /// private fields the windows and controller read through Set. It does all of this
            /// before a test steps the engine, so the controller has its references by the time it
            /// runs.
            /// </summary>
            public LicenceScene()
            {
                Agreement = Window<AgreementWnd>("AgreementWnd");
                Agree = Control<Toggle>(Agreement, "Agree");
                Next = Control<Button>(Agreement, "Next");
                Cancel = Control<Button>(Agreement, "Cancel");
                // The toggle's new value is discarded and OnToggle is called with no arguments;
                // the AgreeToggle field set below gives the window its toggle.
                Agree.onValueChanged.AddListener(_ => Agreement.OnToggle());
                Next.onClick.AddListener(Agreement.OnNextClick);
                Cancel.onClick.AddListener(Agreement.OnCancelClick);
                Agreement.Set("AgreeToggle", Agree).Set("NextBtn", Next);
                KeyWindow = Window<InputKeyWnd>("InputKeyWnd");
                Key = Control<InputField>(KeyWindow, "Key");
                KeyNext = Control<Button>(KeyWindow, "Next");
                KeyCancel = Control<Button>(KeyWindow, "Cancel");
                KeyNext.onClick.AddListener(KeyWindow.OnNextClick);
                KeyCancel.onClick.AddListener(KeyWindow.OnCancelClick);
                KeyWindow.Set("KeyText", Key);
                var root = new GameObject("License");
                Modal = root.AddComponent<Image>();
                root.AddComponent<LicenseController>().Set("_agreementWindow", Agreement).Set("_inputKeyWindow", KeyWindow)
                    .Set("_modalImage", Modal).Set("_licenseManager", root.AddComponent<LicenseManager>());
            }

            private static T Window<T>(string name) where T : Component
            {
                var window = new GameObject(name);
                window.AddComponent<Animation>();
                // The window starts inactive, so activeSelf in the tests reflects only what the
                // controller opened.
                window.SetActive(false);
                return window.AddComponent<T>();
            }

            private static T Control<T>(Component parent, string name) where T : Component
            {
                var control = new GameObject(name);
                control.transform.SetParent(parent.transform, false);
                return control.AddComponent<T>();
            }
        }

        private static Alert WaitForAlert()
        {
            // Polls until any Alert exists. With several alerts open, FindObjectOfType does not
            // say which one it returns.
            SceneHelper.Wait(() => UnityEngine.Object.FindObjectOfType<Alert>() != null);
            return UnityEngine.Object.FindObjectOfType<Alert>();
        }

        /// <summary>
        /// Joins every Text under the alert in hierarchy order with "|". For example, a title, a
        /// message and two button labels give "License|The license key was not found.|Try
        /// Again|Quit".
        /// </summary>
        private static string Texts(Component alert) => string.Join("|", alert.GetComponentsInChildren<Text>().Select(t => t.text));

        /// <summary>
        /// The index counts Buttons in hierarchy order, so 0 is the first button, such as "Try
        /// Again" in the refusal alert.
        /// </summary>
        private static void Press(Component alert, int button) => alert.GetComponentsInChildren<Button>()[button].onClick.Invoke();

        private static void WithServer(Action<LicenseServerStandIn> body, bool stopped = false)
        {
            using (var server = new LicenseServerStandIn())
            {
                // The server is started before its BaseUrl is published under
                // LicenseManager.ServerAddressSetting. When stopped is true it is then shut down,
                // so requests to that address fail and the offline rules run. The finally clears
                // the setting so later tests do not reach a closed server.
                server.Start();
                Environment.SetEnvironmentVariable(LicenseManager.ServerAddressSetting, server.BaseUrl);
                if (stopped) server.Stop();
                try { body(server); }
                finally { Environment.SetEnvironmentVariable(LicenseManager.ServerAddressSetting, null); }
            }
        }

        /// <summary>A licence stored by an earlier run (last online check an hour ago), with the agreement accepted.</summary>
        private static void StoreLicence(string expires, long lastCheckAgo = 3600)
        {
            // Status 1 counts as an accepted agreement; AgreementNeedsTheToggleAndCancelQuits
            // shows the key window then opens without the agreement window.
            PlayerPrefs.SetInt("NegotioationStatus", 1);
            // LastCheck is in Unix seconds, lastCheckAgo before now. The default 3600 is one hour
            // back; the theory's 8 * 86400 is eight days back.
            PlayerPrefs.SetString("LicenseData", JsonUtility.ToJson(new LicenseData
            {
                LicenseKey = "KEY-1", SchemeId = "31", License = 1, ExpiresDate = expires,
                LastCheck = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - lastCheckAgo
            }));
        }

        [Fact]
        public void PreloadSetsUpTheWindowAndLoadsTheDashboard()
        {
            SceneHelper.OnMainThread(() =>
            {
                // Cleared first, so the NotNull check below proves that startup installs its own
                // certificate validation callback.
                ServicePointManager.ServerCertificateValidationCallback = null;
                Initializer initializer = null;
                // Each registered scene is a builder that creates its objects on load. Loading
                // Entry must lead through Preload to Dashboard before RunUntil's limit of 20 runs
                // out.
                Engine.RegisterScene("Entry", () => new GameObject("DefaultFontLoader").AddComponent<DefaultFontLoader>());
                Engine.RegisterScene("Preload", () =>
                {
                    new GameObject("SceneController").AddComponent<SceneController>();
                    new GameObject("Localization").AddComponent<Localization>();
                    // Kept so the clients it created can still be reached and disposed after the
                    // Initializer object is gone.
                    initializer = new GameObject("Initializer").AddComponent<Initializer>();
                });
                Engine.RegisterScene("Dashboard", () => { });
                SceneManager.LoadScene("Entry");
                Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Dashboard", 20));
                Assert.Equal("FastVSL v.1.0", UnityWindow.Current.Title);
                Assert.True(UnityWindow.Current.IsMaximized);
                Assert.NotNull(ServicePointManager.ServerCertificateValidationCallback);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<SceneController>());
                Assert.Same(Localization.Singleton, UnityEngine.Object.FindObjectOfType<Localization>());
                Assert.Null(UnityEngine.Object.FindObjectOfType<Initializer>());
                // The Vimeo and Wistia clients it created keep their sign-in callback listeners until closed.
                ((IDisposable)initializer.Get("_vimeoContainer")).Dispose();
                ((IDisposable)initializer.Get("_wistiaController")).Dispose();
            });
        }

        [Fact]
        public void AgreeThenKeyGetsTheServersRefusalAsAnAlert()
        {
            SceneHelper.OnMainThread(() => WithServer(server =>
            {
                var scene = new LicenceScene();
                // One step lets the controller run. With no agreement status stored, it shows the
                // agreement window behind the enabled modal image.
                Engine.Step();
                Assert.True(scene.Agreement.gameObject.activeSelf);
                Assert.True(scene.Modal.enabled);

                // Setting isOn raises onValueChanged, so OnToggle runs before Next is clicked.
                scene.Agree.isOn = true;
                scene.Next.onClick.Invoke();
                Assert.Equal(1, PlayerPrefs.GetInt("NegotioationStatus", 0));
                Assert.True(scene.KeyWindow.gameObject.activeSelf);

                scene.Key.text = "ABCD-1234";
                scene.KeyNext.onClick.Invoke();
                // The alert appears only after the server answers the check request, hence the
                // wait.
                Alert alert = WaitForAlert();
                Assert.Equal("License|The license key was not found.|Try Again|Quit", Texts(alert));
                Assert.Contains("POST /license/check", server.Received);
                Assert.True(scene.Modal.enabled);
                Assert.False(LicenseInfo.IsLicenseValidAndActive());

                // "Try Again" gives the key window back the keys: Return sends the key again.
                Press(alert, 0);
                Engine.Step();
                InputHost.Tap(KeyCode.Return);
                Assert.NotNull(WaitForAlert());
                Assert.Equal(2, server.Received.Count(r => r == "POST /license/check"));
                Assert.False(Engine.QuitRequested);
            }));
        }

        [Fact]
        public void OfflineWithAnExpiredLicenceAsksForAKey()
        {
            SceneHelper.OnMainThread(() => WithServer(server =>
            {
                // The expiry is in the past and the server is stopped, so the offline path raises
                // the expiry alert and clears the stored key before any window opens.
                StoreLicence("2020-01-01 00:00:00");
                var scene = new LicenceScene();
                Alert alert = WaitForAlert();
                Assert.StartsWith("Your License Has Expired|", Texts(alert));
                Assert.Equal("", LicenseInfo.LicenseKey);
                Assert.False(scene.KeyWindow.gameObject.activeSelf);

                // The first button opens the key window in place of the agreement window, still
                // behind the modal image.
                Press(alert, 0);
                Assert.True(scene.KeyWindow.gameObject.activeSelf);
                Assert.True(scene.Modal.enabled);
                Assert.False(scene.Agreement.gameObject.activeSelf);
            }, stopped: true));
        }

        [Fact]
        public void OfflineWithTheClockSetBackQuits()
        {
            SceneHelper.OnMainThread(() => WithServer(server =>
            {
                StoreLicence("2999-01-01 00:00:00");
                // The stored last-seen time is one day (86400 s) ahead of now, so the clock
                // appears to have gone back. With the server unreachable this gives the hacking
                // alert, whose first button requests a quit.
                PlayerPrefs.SetString(LicenseInfo.LastSeenKey, (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 86400).ToString());
                var scene = new LicenceScene();
                Alert alert = WaitForAlert();
                Assert.Contains("Detected hacking attempt", Texts(alert));
                Press(alert, 0);
                Assert.True(Engine.QuitRequested);
                Assert.True(scene.Modal.enabled);
            }, stopped: true));
        }

        /// <summary>
        /// In the first case the far-future expiry is fine but the last online check was eight days
        /// ago, which gives "License Checking". In the second case the expiry written as
        /// "01/01/2999" gives the corruption message. In both cases no licence becomes active.
        /// </summary>
        [Theory]
        [InlineData("2999-01-01 00:00:00", 8 * 86400, "License Checking")]
        [InlineData("01/01/2999", 3600, "An information about the license was corrupted")]
        public void OfflineRulesKeepTheModalUp(string expires, long lastCheckAgo, string message)
        {
            SceneHelper.OnMainThread(() => WithServer(server =>
            {
                StoreLicence(expires, lastCheckAgo);
                var scene = new LicenceScene();
                Assert.Contains(message, Texts(WaitForAlert()));
                Assert.True(scene.Modal.enabled);
                Assert.False(LicenseInfo.IsLicenseValidAndActive());
            }, stopped: true));
        }

        [Fact]
        public void StoredKeyRefusedOnlineIsForgotten()
        {
            SceneHelper.OnMainThread(() => WithServer(server =>
            {
                // The server is running, so a stored, unexpired licence is checked online at
                // /license/check-activation. Its refusal forgets the key and shows the same alert
                // as a refused typed key.
                StoreLicence("2999-01-01 00:00:00");
                var scene = new LicenceScene();
                Assert.Equal("License|The license key was not found.|Try Again|Quit", Texts(WaitForAlert()));
                Assert.Contains("POST /license/check-activation", server.Received);
                Assert.Equal("", LicenseInfo.LicenseKey);
                Assert.True(scene.Modal.enabled);
            }));
        }

        [Fact]
        public void AgreementNeedsTheToggleAndCancelQuits()
        {
            SceneHelper.OnMainThread(() =>
            {
                var scene = new LicenceScene();
                Engine.Step();
                scene.Agree.isOn = true;
                // Toggling on and then off leaves Next non-interactable, so Next depends on the
                // toggle's final state.
                scene.Agree.isOn = false;
                Assert.False(scene.Next.interactable);
                scene.Cancel.onClick.Invoke();
                Assert.True(Engine.QuitRequested);
                Assert.Equal(0, PlayerPrefs.GetInt("NegotioationStatus", 0));
            });
            SceneHelper.OnMainThread(() =>
            {
                // With agreement status already stored, the controller skips the agreement window,
                // and Cancel in the key window also requests a quit.
                PlayerPrefs.SetInt("NegotioationStatus", 1);
                var scene = new LicenceScene();
                Engine.Step();
                Assert.False(scene.Agreement.gameObject.activeSelf);
                Assert.True(scene.KeyWindow.gameObject.activeSelf);
                scene.KeyCancel.onClick.Invoke();
                Assert.True(Engine.QuitRequested);
            });
        }
    }
}
