/*
 * Runs the startup license gate. A modal image blocks the UI while Start sends the user to the
 * agreement window, to key entry, or to an online check of the stored key through LicenseManager.
 * Each server reply arrives in a handler callback. The handler either stores the license through
 * LicenseInfo and lifts the modal, or shows an alert whose buttons reopen key entry or quit. A
 * typed key goes through two requests in a fixed order: CheckLicenseRequest first, then
 * ActivateRequest only when the check returns OK with the expected scheme id. When the check of a
 * stored key gets no license-status answer, an offline path decides from the stored expiry date
 * and a seven-day recheck.
 */
using System;
using FastVSL.Internationalization;
using FastVSL.License;
using FastVSL.UI.Alerts;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace FastVSL.UI.LicenseWindow
{
  public class LicenseController : MonoBehaviour
  {
    /// <summary>
    /// Scheme id that an OK response must carry before a checked key is activated or an activated
    /// key is stored. Any other id gets the "doesn't fit" alert.
    /// </summary>
    const string _SCHEME_ID_STD = "31";
    const string _AGREEMENT_STATUS_KEY = "NegotioationStatus";
    /// <summary>
    /// Written under the agreement key once the agreement is accepted. Start shows the agreement
    /// again whenever the stored value differs from this number, so raising it asks every user
    /// again.
    /// </summary>
    const int _CURRENT_AGREEMENT_VERSION_NUMBER = 1;
    [SerializeField] [FormerlySerializedAs("AgreementWindow")] AgreementWnd _agreementWindow;
    [SerializeField] [FormerlySerializedAs("InputKeyWindow")] InputKeyWnd _inputKeyWindow;
    [SerializeField] [FormerlySerializedAs("modalImage")] Image _modalImage;
    [SerializeField] [FormerlySerializedAs("LicenseController")] LicenseManager _licenseManager;

    /// <summary>
    /// Enables the modal first, so nothing behind it is usable until a handler or
    /// OnSuccessActivation turns it off. The "Procced" button of the seven-day recheck alert calls
    /// this method again, which repeats the whole check.
    /// </summary>
    void Start()
    {
      _modalImage.enabled = true;
      // The default of 0 never equals the current version, so a first run always shows the
      // agreement.
      if (PlayerPrefs.GetInt(_AGREEMENT_STATUS_KEY, 0) != _CURRENT_AGREEMENT_VERSION_NUMBER)
      {
        // Check if we shown window previously
        _agreementWindow.onLicenseAgreeDelegate = AgreementAccepted;
        // After the agreement, continuing leads to key entry and closing the window quits the
        // application.
        _agreementWindow.onNextDelegate = OpenInputKeyWindow;
        _agreementWindow.onCloseDelegate = CloseApplication;
        _agreementWindow.ShowWindow();
      }
      else
      {
        // Check full data when we have a key and show window when we haven't it
        var key = LicenseInfo.LicenseKey;
        // With no stored key the user goes straight to key entry. A stored key is verified online,
        // and the result goes to OnCheckActivationHandler.
        if (string.IsNullOrEmpty(key))
        {
          OpenInputKeyWindow();
        }
        else
        {
          _licenseManager.CheckActivationRequest(key, OnCheckActivationHandler);
        }
      }
    }

    #region Common

    /// <summary>
    /// Second step of key entry; it receives the result of ActivateRequest. Only an OK with the
    /// expected scheme id stores the license and hides the input window. Every other outcome falls
    /// through to one YesNo alert, titled "Activation Failed" unless a case changes it, whose
    /// buttons retry key entry or quit.
    /// </summary>
    void OnActivationHandler([NotNull] LicenseResponse resp)
    {
      var title = "Activation Failed";
      string text;
      switch (resp.Code)
      {
        case LicenseResponseStatus.OK:
          if (_SCHEME_ID_STD.Equals(resp.SchemeId))
          {
            // Stores the key together with the full response, which later LicenseInfo checks such
            // as IsLicenseValidAndActive read.
            LicenseInfo.SetLicense(resp.LicenseKey, resp);
            OnSuccessActivation();
            return;
          }

          Debug.Log("Error on activation: Your license doesn't fit to this application. Please enter a valid VSLmaker license.");
          text = "Your license doesn't fit to this application. Please enter a valid VSLmaker license.";

          break;
        case LicenseResponseStatus.UNKNOWN_FORMAT:
          Debug.Log($"Activation response error {resp.Message}");
          title = "Internal Server Error";
          // Both parts of this text go through Localization. The other cases localize only
          // resp.Message, or nothing.
          text = $"{Localization.Localize("Please connect with the application technical support team or try again later.")}\n{Localization.Localize(resp.Message)}";
          break;
        case LicenseResponseStatus.NETWORK_ERROR:
          Debug.Log($"WWW license Error {resp.Message}");
          title = "Conection Error";
          text = $"{Localization.Localize(resp.Message)}\nPlease check your internet connection and try again.";
          break;
        default:
          Debug.Log($"Error on activation {resp.Message}");
          text = resp.Message;
          break;
      }

      Alert.Build(AlertType.YesNo)
        .SetTitle(title)
        .SetText(text)
        .SetFirstButtonText("Try Again")
        .SetFirstButtonCallback(OpenInputKeyWindow)
        .SetSecondButtonText("Quit")
        .SetSecondButtonCallback(CloseApplication)
        .Display();
    }

    /// <summary>
    /// First step of key entry; it receives the result of CheckLicenseRequest. An OK with the
    /// expected scheme id chains straight into ActivateRequest, using the key echoed in the
    /// response, and returns without an alert. That result then arrives in OnActivationHandler.
    /// NETWORK_ERROR has no case here, so it takes the default and shows the raw server message.
    /// </summary>
    void OnCheckLicenseHandler([NotNull] LicenseResponse resp)
    {
      var title = "License";
      string text;

      switch (resp.Code)
      {
        case LicenseResponseStatus.OK:
          if (_SCHEME_ID_STD.Equals(resp.SchemeId))
          {
            _licenseManager.ActivateRequest(resp.LicenseKey, OnActivationHandler);
            return;
          }

          Debug.Log("Error on license check: Your license doesn't fit to this application. Please enter a valid VSLmaker license.");
          text = "Your license doesn't fit to this application. Please enter a valid VSLmaker license.";

          break;
        case LicenseResponseStatus.UNKNOWN_FORMAT:
          Debug.Log($"Activation response error {resp.Message}");
          title = "Internal Server Error";
          text = $"Please connect with the application technical support team or try again late.\n{Localization.Localize(resp.Message)}";
          break;
        default:
          Debug.Log($"Error on license check {resp.Message}");
          text = resp.Message;
          break;
      }

      Alert.Build(AlertType.YesNo)
        .SetTitle(title)
        .SetText(text)
        .SetFirstButtonText("Try Again")
        .SetFirstButtonCallback(OpenInputKeyWindow)
        .SetSecondButtonText("Quit")
        .SetSecondButtonCallback(CloseApplication)
        .Display();
    }

    /// <summary>
    /// Receives the result of checking a stored key at startup. OK refreshes the stored license and
    /// lifts the modal without any UI. The five license-status failures clear the stored info and
    /// show the server message. Any other code, such as NETWORK_ERROR or UNKNOWN_FORMAT, is treated
    /// as being offline and goes to OnLicenseCheckFailedByConnection.
    /// </summary>
    void OnCheckActivationHandler([NotNull] LicenseResponse resp)
    {
      switch (resp.Code)
      {
        case LicenseResponseStatus.OK:
          LicenseInfo.SetLicense(resp.LicenseKey, resp);
          _modalImage.enabled = false;
          break;
        case LicenseResponseStatus.LICENSE_EMPTY:
        case LicenseResponseStatus.LICENSE_NOT_FOUND:
        case LicenseResponseStatus.LICENSE_DISABLED:
        case LicenseResponseStatus.LICENSE_EXPIRED:
        case LicenseResponseStatus.NO_ACTIVATION_FOUND:
          Debug.Log("Error on license check " + resp.Message);
          // Cleared before the alert, so the stored data is gone whichever button the user
          // presses.
          LicenseInfo.ClearLicenseInfo();
          Alert.Build(AlertType.YesNo)
            .SetTitle("License")
            .SetText(resp.Message)
            .SetFirstButtonText("Try Again")
            .SetFirstButtonCallback(OpenInputKeyWindow)
            .SetSecondButtonText("Quit")
            .SetSecondButtonCallback(CloseApplication)
            .Display();
          break;
        default:
          Debug.Log("WWW license Error " + resp.Message);
          OnLicenseCheckFailedByConnection();
          break;
      }
    }

    /// <summary>
    /// Receives the result of DeactivateRequest. OK and the five license-status codes are handled
    /// alike: local info is cleared and key entry reopens. The two activation-count codes show the
    /// server message, and any other code shows a generic retry-later alert; in both of these the
    /// stored license stays.
    /// </summary>
    void OnDeactivationHandler([NotNull] LicenseResponse resp)
    {
      switch (resp.Code)
      {
        case LicenseResponseStatus.OK:
        case LicenseResponseStatus.LICENSE_EMPTY:
        case LicenseResponseStatus.LICENSE_NOT_FOUND:
        case LicenseResponseStatus.LICENSE_DISABLED:
        case LicenseResponseStatus.LICENSE_EXPIRED:
        case LicenseResponseStatus.NO_ACTIVATION_FOUND:
          LicenseInfo.ClearLicenseInfo();
          OpenInputKeyWindow();
          break;
        case LicenseResponseStatus.NO_SPARE_ACTIVATIONS:
        case LicenseResponseStatus.NO_REACTIVATION_ALLOWED:
          Debug.Log("Deactivation response error " + resp.Message);
          Alert.Build(AlertType.Simple)
            .SetTitle("Deactivation Failed")
            .SetText(resp.Message)
            .Display();
          break;
        default:
          Debug.Log("Deactivation response error " + resp.Message);
          Alert.Build(AlertType.Simple)
            .SetTitle("Deactivation Failed")
            .SetText("Please repeat the operation later.")
            .Display();
          break;
      }
    }

    static void CloseApplication()
    {
      Application.Quit();
    }

    /// <summary>
    /// Rebinds both input-window delegates on every call, replacing the earlier ones rather than
    /// adding more. A submitted key hides the window first, then starts CheckLicenseRequest. The
    /// modal is re-enabled because some callers arrive after it was turned off, for example the
    /// deactivation handler.
    /// </summary>
    void OpenInputKeyWindow()
    {
      _inputKeyWindow.onHideWindowDelegate = OnCloseInputkeyWindow;
      _inputKeyWindow.onActivateKeyDelegate = (key) =>
      {
        _inputKeyWindow.HideWindow();
        ActivateKey(key);
      };
      _inputKeyWindow.ShowWindow();
      _modalImage.enabled = true;
    }

    void ActivateKey(string key)
    {
      _licenseManager.CheckLicenseRequest(key, OnCheckLicenseHandler);
    }

    void OnSuccessActivation()
    {
      _inputKeyWindow.HideObject();
      _modalImage.enabled = false;
    }

    /// <summary>
    /// If the key window is hidden without a valid, active license, the application quits. With
    /// such a license, only the modal is lifted.
    /// </summary>
    void OnCloseInputkeyWindow()
    {
      if (!LicenseInfo.IsLicenseValidAndActive())
      {
        CloseApplication();
      }

      _modalImage.enabled = false;
    }

    /// <summary>
    /// Static because it only touches PlayerPrefs. Save writes the value to disk at once instead of
    /// waiting for a normal exit.
    /// </summary>
    static void AgreementAccepted()
    {
      PlayerPrefs.SetInt(_AGREEMENT_STATUS_KEY, _CURRENT_AGREEMENT_VERSION_NUMBER);
      PlayerPrefs.Save();
    }

    #endregion

    #region Listener

    /// <summary>
    /// Does nothing when no key is stored. Otherwise it asks for confirmation, and only the first
    /// button starts deactivation. The alert keeps its default button texts.
    /// </summary>
    [UsedImplicitly]
    public void DeactivateLicenseButtonClick()
    {
      var data = LicenseMigrationController.SingletonData();
      if (string.IsNullOrEmpty(data.LicenseKey))
      {
        return;
      }

      Alert.Build(AlertType.YesNo)
        .SetTitle("Deactivate license")
        .SetText("Do you want to deactivate?")
        .SetFirstButtonCallback(StartDeactivate)
        .Display();
    }

    /// <summary>
    /// Reads the key again, since it may have changed between showing the confirmation and pressing
    /// its button.
    /// </summary>
    void StartDeactivate()
    {
      var data = LicenseMigrationController.SingletonData();
      if (!string.IsNullOrEmpty(data.LicenseKey))
      {
        _licenseManager.DeactivateRequest(data.LicenseKey, OnDeactivationHandler);
      }
    }

    #endregion

    /// <summary>
    /// Offline fallback for when the startup check got no license-status answer. The order is
    /// fixed: a detected clock rewind closes the application, then the stored expiry date is
    /// checked. Only a date that parses and lies in the future reaches the offline update and the
    /// seven-day decision.
    /// </summary>
    void OnLicenseCheckFailedByConnection()
    {
      if (LicenseInfo.TimeWasRewind)
      {
        Alert.Build(AlertType.Simple)
          .SetTitle("Attention")
          .SetText("Detected hacking attempt.\nThe application will be closed.")
          .SetFirstButtonText("Quit")
          .SetFirstButtonCallback(CloseApplication)
          .Display();
        return;
      }

      var data = LicenseMigrationController.SingletonData();
      try
      {
        string[]         formats             = {"yyyy-MM-dd HH:mm:ss"};
        // Parses the exact format as UTC. With AssumeUniversal and no AdjustToUniversal, the
        // result comes back in local time, so it compares properly with DateTime.Now. For example,
        // "2030-01-15 10:00:00" means 10:00 UTC. A null, empty or differently formatted value
        // throws and reaches the catch.
        var              expirationDateOfCur = DateTime.ParseExact(data.ExpiresDate, formats, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.AssumeUniversal);
        if (DateTime.Now > expirationDateOfCur)
        {
          // Expired: the stored info is cleared, and "Enter" opens key entry.
          LicenseInfo.ClearLicenseInfo();
          Alert.Build(AlertType.YesNo)
            .SetTitle("Your License Has Expired")
            .SetText("To continue using the application, please enter a valid license.")
            .SetFirstButtonText("Enter")
            .SetFirstButtonCallback(OpenInputKeyWindow)
            .SetSecondButtonText("Quit")
            .SetSecondButtonCallback(CloseApplication)
            .Display();
          return;
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
        Debug.LogFormat("Expire date: {0}", data.ExpiresDate);

        // Unlike the expired branch, this one leaves the stored info in place.
        Alert.Build(AlertType.YesNo)
          .SetTitle("License")
          .SetText("An information about the license was corrupted, please enter a new valid license.")
          .SetFirstButtonText("Enter")
          .SetFirstButtonCallback(OpenInputKeyWindow)
          .SetSecondButtonText("Quit")
          .SetSecondButtonCallback(CloseApplication)
          .Display();
        return;
      }

      // If seven days have passed, the user must go online, and "Procced" reruns Start. Otherwise
      // the modal is lifted and the application runs offline.
      LicenseInfo.UpdateOfflineLicense();
      if (LicenseInfo.IsSevenDaysPassed)
      {
        Alert.Build(AlertType.YesNo)
          .SetTitle("License Checking")
          .SetText("The application needs to check your license. Please make sure your computer is connected to Internet.")
          .SetFirstButtonText("Procced")
          .SetFirstButtonCallback(Start)
          .SetSecondButtonText("Quit")
          .SetSecondButtonCallback(CloseApplication)
          .Display();
      }
      else
      {
        _modalImage.enabled = false;
      }
    }
  }
}
