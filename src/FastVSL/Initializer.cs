/*
 * Startup component. In Awake it installs a certificate validation callback for
 * ServicePointManager, then titles and maximizes the window. In Start it creates the Vimeo and
 * Wistia objects, touches PresentationManager, FontManager and WindowManager, throwing if any of
 * them yields null, and then loads the Dashboard scene.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using FastVSL.Presentations;
using FastVSL.Utils.WindowManager;
using FastVSL.Vimeo;
using FastVSL.Wistia;
using JetBrains.Annotations;
using UASoftware.Native;
using UASoftware.Native.WinApi;
using UnityEngine;

namespace FastVSL
{
	public class Initializer : MonoBehaviour
	{
		[UsedImplicitly] private VimeoContainer _vimeoContainer;
		[UsedImplicitly] private WistiaController _wistiaController;
		/// <summary>
		/// Static, so every Initializer shares one delegate instance, created by the first Awake.
		/// </summary>
		private static RemoteCertificateValidationCallback _certificateValidationCallback;

		private void Awake()
		{
			if (_certificateValidationCallback == null)
			{
				_certificateValidationCallback = TrustCertificate;
			}

			ServicePointManager.ServerCertificateValidationCallback = _certificateValidationCallback;

			// The title is the product name, then " v.", then the application version.
			string title = Application.productName + " v." + Application.version;
			IWindow window = new UnityWindow {Title = title};
			window.Maximize();
		}

		private void Start()
		{
			_vimeoContainer = new VimeoContainer();

			if (_vimeoContainer == null)
			{
				throw new InvalidOperationException("_vimeoContainer == null");
			}

			_wistiaController = new WistiaController();

			if (_wistiaController == null)
			{
				throw new InvalidOperationException("_wistiaController == null");
			}

			if (PresentationManager.GetPresentationRootPath("default") == null)
			{
				throw new InvalidOperationException("PresentationManager.Singleton == null");
			}

			// Reading FontManager.Singleton runs its type initializer, so its instance exists
			// before the Dashboard scene loads.
			if (FontManager.Singleton == null)
			{
				throw new InvalidOperationException("FontManager.Singleton == null");
			}

			if (WindowManager.Singleton == null)
			{
				throw new InvalidOperationException("WindowManager.Singleton == null");
			}

			Loader.Instance.LoadScene("Dashboard");
		}

		/// <summary>
		/// Registered as the ServicePointManager callback in Awake; it decides on the policy errors
		/// alone and does not inspect the certificate or chain.
		/// </summary>
		private static bool TrustCertificate(object sender, X509Certificate x509Certificate, X509Chain x509Chain, SslPolicyErrors sslPolicyErrors)
		{
			// only certificates without validation errors are accepted
			return sslPolicyErrors == SslPolicyErrors.None;
		}
	}
}
