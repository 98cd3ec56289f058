/*
 * Login window for an asset store account that acts as the main storage's delegate and as a
 * subscriber to AuthData. When storage asks its delegate for a UserCredential while the
 * "LorviVikEnabled" preference is set, the window clears the flag and opens. SignIn then puts a
 * credential built from the fields into storage, and the outcome comes back through the listener
 * methods. An added or modified AuthData closes the window and sets the flag again, while an error
 * shows a message. Both paths remove the stored UserCredential.
 */
using System;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.LorviVik.Models;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.Utils;
using FastVSL.Utils.JsonApi.Exceptions;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.AssetStore
{
    public class AssetStoreAutorizationWindow : UiWindow, IContainerDelegate, IContainerListener
    {
        [SerializeField]
		private FullScreenProgressbarController _activityIndicator;

        [SerializeField]
		private GameObject _blockingMask;

        [SerializeField]
		private Text _errorField;

        [SerializeField]
		private InputField _loginField;

        [SerializeField]
		private InputField _passField;

        [SerializeField]
		private Toggle _rememberToggle;

		private const string _EMPTY_LOGIN_OR_PASSWORD = "Login and Password fields must be filled in.";
		private const string _PROVIDER_NAME = "amember";
		private const string _KEY_FOR_REMEMBER_LOGIN = "AssetStoreAutorizationWindow_RememberLogin";

		private const string _AUTH_FAILED_ERROR_FORMAT = "Authorization failed. {0}";

		public bool RequestModel<TValue>(IContainer sender)
		{
			// Answers only UserCredential requests, and only while "LorviVikEnabled" is set.
			if (typeof(TValue) != typeof(UserCredential) || PlayerPrefs.GetInt("LorviVikEnabled", 0) == 0)
			{
				return false;
			}

			// Clearing the flag first makes further requests return false until a listener sets it
			// again. ShowWindow is queued onto the main thread through TaskUtil.
			PlayerPrefs.SetInt("LorviVikEnabled", 0);
			TaskUtil.RunInMainThread(ShowWindow);

			return true;
		}

		private void Awake()
		{
			var storage = Configuration.MainStorage;

			var rememberLogin = PlayerPrefs.GetInt(_KEY_FOR_REMEMBER_LOGIN, 0) != 0;
			_rememberToggle.isOn = rememberLogin;

			// Only the first stored AuthData key is used. Its login prefills the field only when
			// the remember preference is on, and the password is not restored.
			var key = storage.Query<string, AuthData>().FirstOrDefault();
			if (rememberLogin && key != null)
			{
				_loginField.text = storage.Get<AuthData>(key).Login;
			}

			// As delegate, this window gets RequestModel calls from storage. OnDestroy releases
			// the delegate only if nothing else has replaced it since.
			storage.Delegate = this;
			storage.SubscriberManager.Subscribe<AuthData>(this);
		}

		private void OnDestroy()
		{
			var storage = Configuration.MainStorage;
			storage.SubscriberManager.Unsubcribe<AuthData>(this);

			if (ReferenceEquals(storage.Delegate, this))
			{
				storage.Delegate = null;
			}
		}

        [UsedImplicitly]
		public void SignIn()
		{
			// The login is checked after trimming but the password is checked as typed, so a login
			// of "  " is rejected while a password of spaces passes.
			if (_loginField.text.Trim().Length == 0 || _passField.text.Length == 0)
			{
				_errorField.text = _EMPTY_LOGIN_OR_PASSWORD;

				return;
			}
			else
			{
				_errorField.text = string.Empty;
			}

			// The remember choice is saved on every attempt that passes validation, whatever the
			// result; Awake reads it back.
			PlayerPrefs.SetInt(_KEY_FOR_REMEMBER_LOGIN, !_rememberToggle.isOn ? 0 : 1);

			if (_activityIndicator != null)
			{
				_activityIndicator.Show(true);
				_activityIndicator.SetTranslucent(true);
			}

			var storage = Configuration.MainStorage;

			var credential = new UserCredential();
			credential.Provider = _PROVIDER_NAME;
			credential.Login = _loginField.text;
			credential.Password = _passField.text;
			// Putting the credential starts the sign-in. The result arrives through the listener
			// methods below, which hide the indicator shown above.
			storage.Put(credential);
		}

        [UsedImplicitlyAttribute]
		public void RememberToggleChanged(bool state)
		{
			_rememberToggle.targetGraphic.enabled = !state;
			_rememberToggle.graphic.gameObject.SetActive(state);
		}

		#region UiWindow overridings

		public override void ShowWindow()
		{
			base.ShowWindow();

			_errorField.text = string.Empty;
			_blockingMask.SetActive(true);
		}

		public override void HideWindow()
		{
			base.HideWindow();

			_blockingMask.SetActive(false);
			if (_activityIndicator != null)
			{
				_activityIndicator.Show(false);
			}
		}

		public override void OnReturnKeyCode()
		{
			SignIn();
		}

		public override void OnEscKeyCode()
		{
			// Escape is ignored while the activity indicator is showing, so a pending sign-in
			// can't be dismissed.
			if (_activityIndicator != null && _activityIndicator.isActiveAndEnabled)
			{
				return;
			}

			base.OnEscKeyCode();
		}
		#endregion

		#region IContainerListener implementation
		public void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
		{
			// The credential is removed at once, while hiding the window and setting the flag run
			// later on the main thread.
			Configuration.MainStorage.Remove<UserCredential>();

			TaskUtil.RunInMainThread(() =>
			{
				HideWindow();

				PlayerPrefs.SetInt("LorviVikEnabled", 1);
			});
		}

		public void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value)
		{
			ObjectWasAdded(sender, key, value);
		}

		public void ObjectWasRemoved<TKey>(object sender, TKey key, Type type)
		{
			TaskUtil.RunInMainThread(() =>
			                      {
				PlayerPrefs.SetInt("LorviVikEnabled", 0);
			});
		}

		public void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type)
		{
			string errorText;

			Configuration.MainStorage.Remove<UserCredential>();

			var errorException = error as JsonApiErrorException;
			if (errorException != null && errorException.Error != null)
			{
				// The message is picked in this order: code "500" gives a fixed text, then title
				// and detail joined with no separator, then the code, then the status, then a
				// generic line. For example, title "Bad login" with a null detail gives "Bad
				// login".
				if (string.Equals(errorException.Error.Code, "500"))
				{
					errorText = string.Format(_AUTH_FAILED_ERROR_FORMAT, "Internal Server Error.");
				}
				else if (!string.IsNullOrEmpty(errorException.Error.Title)
				         || !string.IsNullOrEmpty(errorException.Error.Detail))
				{
					errorText = errorException.Error.Title + errorException.Error.Detail;
				}
				else if (!string.IsNullOrEmpty(errorException.Error.Code))
				{
					errorText = errorException.Error.Code;
				}
				else if (!string.IsNullOrEmpty(errorException.Error.Status))
				{
					errorText = errorException.Error.Status;
				}
				else
				{
					errorText = "Oops! Something wrong.";
				}
			}
			else
			{
				// Any other error uses its exception message, or ToString for non-exceptions,
				// inside the "Authorization failed." format.
				var errorString = (error is Exception) ? ((Exception)(object)error).Message : error.ToString();
				errorText = string.Format(_AUTH_FAILED_ERROR_FORMAT, errorString);
			}

			TaskUtil.RunInMainThread(() =>
			                      {

				PlayerPrefs.SetInt("LorviVikEnabled", 0);

				if (_errorField != null)
				{
					_errorField.text = errorText;
				}

				if (_activityIndicator != null)
				{
					_activityIndicator.Show(false);
				}
			});
		}
		#endregion

	}
}
