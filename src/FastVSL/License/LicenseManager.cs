using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace FastVSL.License
{
	/// <summary>
	/// Talks to the licence server. Its address is the setting FASTVSL_LICENSE_SERVER (e.g.
	/// "http://127.0.0.1:5000/"); without it every request answers NETWORK_ERROR and nothing is sent.
	/// Wire format: POST &lt;address&gt;license/{check-activation|check|activate|deactivate} with the
	/// form field "key"; the answer is JSON
	/// {"code":"&lt;LicenseResponseStatus name&gt;","schemeId":"","licenseKey":"","message":"","expiresDate":"yyyy-MM-dd HH:mm:ss"}.
	/// A failed request answers NETWORK_ERROR, an answer that cannot be read UNKNOWN_FORMAT. The
	/// callback always runs later, on the main thread (from a coroutine), never inside the call.
	/// </summary>
	public class LicenseManager : MonoBehaviour
	{
		public const string ServerAddressSetting = "FASTVSL_LICENSE_SERVER";

		/// <summary>Checks that the stored key is still activated (start-up check).</summary>
		public void CheckActivationRequest(string key, Action<LicenseResponse> callback)
		{
			SendRequest("check-activation", key, callback);
		}

		/// <summary>Checks a newly entered key.</summary>
		public void CheckLicenseRequest(string key, Action<LicenseResponse> callback)
		{
			SendRequest("check", key, callback);
		}

		public void ActivateRequest(string key, Action<LicenseResponse> callback)
		{
			SendRequest("activate", key, callback);
		}

		public void DeactivateRequest(string key, Action<LicenseResponse> callback)
		{
			SendRequest("deactivate", key, callback);
		}

		void SendRequest(string action, string key, Action<LicenseResponse> callback)
		{
			StartCoroutine(Request(action, key ?? string.Empty, callback));
		}

		IEnumerator Request(string action, string key, Action<LicenseResponse> callback)
		{
			var address = Environment.GetEnvironmentVariable(ServerAddressSetting);
			if (string.IsNullOrEmpty(address))
			{
				yield return null;
				callback(Failure(LicenseResponseStatus.NETWORK_ERROR, "The license server address is not set."));
				yield break;
			}

			UnityWebRequest request;
			try
			{
				var form = new WWWForm();
				form.AddField("key", key);
				request = UnityWebRequest.Post(address.TrimEnd('/') + "/license/" + action, form);
			}
			catch (Exception e)
			{
				request = null;
				Debug.Log("License request not sent: " + e.Message);
			}

			if (request == null)
			{
				yield return null;
				callback(Failure(LicenseResponseStatus.NETWORK_ERROR, "The license server address is not valid."));
				yield break;
			}

			LicenseResponse response;
			using (request)
			{
				yield return request.Send();
				response = request.isNetworkError || request.isHttpError
					? Failure(LicenseResponseStatus.NETWORK_ERROR, request.error)
					: Parse(request.downloadHandler.text);
			}

			callback(response);
		}

		static LicenseResponse Failure(LicenseResponseStatus code, string message)
		{
			return new LicenseResponse { Code = code, Message = message ?? string.Empty };
		}

		/// <summary>Reads an answer; only a JSON object whose code is one of the status names counts.</summary>
		static LicenseResponse Parse(string json)
		{
			Answer answer = null;
			try
			{
				answer = JsonUtility.FromJson<Answer>(json);
			}
			catch (Exception)
			{
			}

			if (answer == null || string.IsNullOrEmpty(answer.code)
			    || Array.IndexOf(Enum.GetNames(typeof(LicenseResponseStatus)), answer.code) < 0)
			{
				return Failure(LicenseResponseStatus.UNKNOWN_FORMAT, "The license server's answer could not be read.");
			}

			return new LicenseResponse
			{
				Code = (LicenseResponseStatus)Enum.Parse(typeof(LicenseResponseStatus), answer.code),
				SchemeId = answer.schemeId ?? string.Empty,
				LicenseKey = answer.licenseKey ?? string.Empty,
				Message = answer.message ?? string.Empty,
				ExpiresDate = answer.expiresDate ?? string.Empty
			};
		}

		/// <summary>The JSON answer as JsonUtility reads it.</summary>
		[Serializable]
		class Answer
		{
			public string code;
			public string schemeId;
			public string licenseKey;
			public string message;
			public string expiresDate;
		}
	}
}
