/*
 * Runs alerts on the main thread through the engine's frame loop and checks which callbacks fire
 * and which alerts remain. The first test stacks two Yes/No alerts and shows that each key reaches
 * only the uppermost alert, which then closes. The second test clicks a button directly and checks
 * that the alert is gone after one step.
 */
using FastVSL.UI.Alerts;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace FastVSL.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowManagerSendsKeysToTheTopWindowOnly()
        {
            SceneHelper.OnMainThread(() =>
            {
                string pressed = "";
                Alert.Build(AlertType.YesNo).SetFirstButtonCallback(() => pressed += "bottom-yes ")
                    .SetSecondButtonCallback(() => pressed += "bottom-no ").Display();
                Alert.Build(AlertType.YesNo).SetFirstButtonCallback(() => pressed += "top-yes ")
                    .SetSecondButtonCallback(() => pressed += "top-no ").Display();

                InputHost.Tap(KeyCode.Return);
                Engine.RunFrames(3);
                Assert.Equal("top-yes ", pressed);

                // With the top alert closed, Escape reaches the bottom alert's second button, so
                // the string becomes "top-yes bottom-no ".
                InputHost.Tap(KeyCode.Escape);
                Engine.RunFrames(3);
                Assert.Equal("top-yes bottom-no ", pressed);
                Assert.Empty(Object.FindObjectsOfType<Alert>());
            });
        }

        [Fact]
        public void AlertButtonRunsItsCallbackAndClosesTheWindow()
        {
            SceneHelper.OnMainThread(() =>
            {
                bool called = false;
                Alert alert = Alert.Build(AlertType.Simple).SetTitle("T").SetText("{0} files", 2).SetFirstButtonCallback(() => called = true);
                alert.Display();
                alert.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
                Engine.Step();
                Assert.True(called);
                // A destroyed Unity object compares equal to null through its overloaded ==, so
                // this check uses == rather than Assert.Null.
                Assert.True(alert == null);
            });
        }
    }
}
