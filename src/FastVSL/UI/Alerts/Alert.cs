/*
 * Builds a message window entirely in code and runs it once. Build makes a hidden root with a
 * Canvas, a panel, a title, a text and two buttons, hiding the second unless the type is YesNo.
 * The chained setters fill in labels and callbacks, and Display shows the window at most once.
 * Clicks and the Esc and Return keys all go through Press, which runs the chosen callback and then
 * hides and destroys the window. Two flags, _displayed and _closed, stop Display, Press and
 * HideWindow from acting a second time.
 */
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL.UI.Alerts
{
    /// <summary>
    /// A message window with a title, a text and one or two buttons. Build it, set it up with the
    /// Set* calls (each returns the alert) and Display it. A button runs its callback, then closes
    /// the window. Return presses the first button; Esc presses the second one of a YesNo alert
    /// and the only one of a Simple alert.
    /// </summary>
    public class Alert : UiWindow, IAlertView
    {
        /// <summary>
        /// Set only by Build; OnEscKeyCode reads it to choose which button Esc presses.
        /// </summary>
        private AlertType _type;

        private Text _title;
        private Text _text;
        private Text _firstButtonText;
        private Text _secondButtonText;

        /// <summary>
        /// Null means the button only closes the window.
        /// </summary>
        [CanBeNull]
        private UnityAction _firstButtonCallback;
        [CanBeNull]
        private UnityAction _secondButtonCallback;

        /// <summary>
        /// _closed is set by the first HideWindow and afterwards blocks Display, Press and any
        /// further HideWindow, so a closing alert is never shown or pressed again.
        /// </summary>
        private bool _displayed;
        private bool _closed;

        /// <summary>
        /// Creates the (hidden) window: a Simple one with an "OK" button, a YesNo one with "Yes" and
        /// "No" buttons.
        /// </summary>
        [NotNull]
        public static Alert Build(AlertType type)
        {
            var root = new GameObject("Alert");
            // The GraphicRaycaster on the same root as the Canvas lets the buttons receive pointer
            // clicks.
            root.AddComponent<Canvas>();
            root.AddComponent<GraphicRaycaster>();
            // Build is a static member, so it can fill the private fields of the component it has
            // just added.
            var alert = root.AddComponent<Alert>();
            alert._type = type;

            var panel = AddChild<Image>(root.transform, "Panel");
            panel.gameObject.AddComponent<VerticalLayoutGroup>();
            alert._title = AddText(panel.transform, "Title", string.Empty);
            alert._text = AddText(panel.transform, "Text", string.Empty);

            bool yesNo = type == AlertType.YesNo;
            alert._firstButtonText = AddButton(panel.transform, "FirstButton", yesNo ? "Yes" : "OK", alert.OnFirstButtonClick);
            // The second button is always created, so SetSecondButtonText always has a label to
            // write to, even on a Simple alert.
            alert._secondButtonText = AddButton(panel.transform, "SecondButton", "No", alert.OnSecondButtonClick);
            // AddButton returns the label, whose parent is the button itself, so this line shows
            // or hides the whole button.
            alert._secondButtonText.transform.parent.gameObject.SetActive(yesNo);

            // The root stays inactive until ShowWindow, so every setter runs before anything
            // appears on screen.
            root.SetActive(false);
            return alert;
        }

        public static void ShowErrorMessage(string message)
        {
            Build(AlertType.Simple).SetTitle("Error").SetText(message).Display();
        }

        public static void ShowWarningMessage(string message)
        {
            Build(AlertType.Simple).SetTitle("Warning").SetText(message).Display();
        }

        [NotNull]
        public Alert SetTitle(string title)
        {
            _title.text = title;
            return this;
        }

        [NotNull]
        public Alert SetText(string text)
        {
            _text.text = text;
            return this;
        }

        [NotNull]
        public Alert SetText([NotNull] string format, params object[] args)
        {
            // For example, ("{0} of {1}", 2, 5) gives "2 of 5"; a placeholder with no matching
            // argument makes string.Format throw.
            return SetText(string.Format(format, args));
        }

        [NotNull]
        public Alert SetFirstButtonText(string text)
        {
            _firstButtonText.text = text;
            return this;
        }

        [NotNull]
        public Alert SetFirstButtonCallback([CanBeNull] UnityAction callback)
        {
            _firstButtonCallback = callback;
            return this;
        }

        /// <summary>
        /// Only a YesNo alert shows the second button.
        /// </summary>
        [NotNull]
        public Alert SetSecondButtonText(string text)
        {
            _secondButtonText.text = text;
            return this;
        }

        [NotNull]
        public Alert SetSecondButtonCallback([CanBeNull] UnityAction callback)
        {
            _secondButtonCallback = callback;
            return this;
        }

        /// <inheritdoc />
        public void Display()
        {
            if (_displayed || _closed)
            {
                return;
            }

            _displayed = true;
            ShowWindow();
        }

        public override void ShowWindow()
        {
            // The root must be reactivated here because Build left it inactive.
            gameObject.SetActive(true);
            base.ShowWindow();
        }

        /// <summary>
        /// Closes the window for good.
        /// </summary>
        public override void HideWindow()
        {
            if (_closed)
            {
                return;
            }

            // The flag is set before base.HideWindow and Destroy, so any call that reaches
            // HideWindow again returns at once.
            _closed = true;
            base.HideWindow();
            Destroy(gameObject);
        }

        public override void OnEscKeyCode()
        {
            if (_type == AlertType.YesNo)
            {
                OnSecondButtonClick();
            }
            else
            {
                OnFirstButtonClick();
            }
        }

        public override void OnReturnKeyCode()
        {
            OnFirstButtonClick();
        }

        private void OnFirstButtonClick()
        {
            Press(_firstButtonCallback);
        }

        private void OnSecondButtonClick()
        {
            Press(_secondButtonCallback);
        }

        private void Press([CanBeNull] UnityAction callback)
        {
            // Unity's Destroy takes effect only at the end of the frame, so a second click or key
            // press in that frame reaches Press and is ignored here.
            if (_closed)
            {
                return;
            }

            // The finally block closes the window even when the callback throws; the exception
            // still propagates afterwards.
            try
            {
                if (callback != null)
                {
                    callback();
                }
            }
            finally
            {
                HideWindow();
            }
        }

        [NotNull]
        private static T AddChild<T>([NotNull] Transform parent, [NotNull] string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child.AddComponent<T>();
        }

        [NotNull]
        private static Text AddText([NotNull] Transform parent, [NotNull] string name, string text)
        {
            var label = AddChild<Text>(parent, name);
            label.font = FontManager.Singleton.GetFont(FontManager.NAME_OF_ALWAYS_AVAILABLE_FONT);
            label.alignment = TextAnchor.MiddleCenter;
            label.text = text;
            return label;
        }

        /// <summary>
        /// Returns the button's label.
        /// </summary>
        [NotNull]
        private static Text AddButton([NotNull] Transform parent, [NotNull] string name, string text, [NotNull] UnityAction onClick)
        {
            var image = AddChild<Image>(parent, name);
            var button = image.gameObject.AddComponent<Button>();
            // The listener is the alert's own handler, bound once, so callbacks set later through
            // the setters take effect without rewiring.
            button.onClick.AddListener(onClick);
            return AddText(image.transform, "Text", text);
        }
    }
}
