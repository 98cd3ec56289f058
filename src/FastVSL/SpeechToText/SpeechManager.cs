/*
 * Wraps the Watson Speech to Text service. CreateSpeechToTextInstance builds the client from
 * credentials, GetLanguageList fills a map from model description to model, and Recognize sends an
 * audio clip with the chosen description. Results arrive through onSpeechTextReady and
 * onSpeechTextFail, whose listeners are all removed after each result, so callers subscribe again
 * before every recognition. Errors reported by the client are only logged.
 */
using System;
using System.Collections.Generic;
using FastVSL.UI.Alerts;
using IBM.Watson.DeveloperCloud.Services.SpeechToText.v1;
using IBM.Watson.DeveloperCloud.Utilities;
using UnityEngine;
using UnityEngine.Events;
using WatsonSpeechToText = IBM.Watson.DeveloperCloud.Services.SpeechToText.v1.SpeechToText;

namespace FastVSL.SpeechToText
{
	public class SpeechTextReady : UnityEvent<SpeechRecognitionEvent>
	{
	}

	public class SpeechTextFail : UnityEvent<string>
	{
	}

	public class SpeechManager
	{
		private const string DEFAULT_LANGUAGE = "en-US";

		/// <summary>
		/// Filled by the GetLanguageList callback and replaced each time models arrive; Recognize
		/// needs it.
		/// </summary>
		private Dictionary<string, Model> languages;

		private WatsonSpeechToText speechToTextInstance;
		internal Credentials Credentials { get; private set; }

		internal bool isRecognize
		{
			get { return speechToTextInstance.IsListening; }
		}

		internal SpeechTextFail onSpeechTextFail = new SpeechTextFail();
		internal SpeechTextReady onSpeechTextReady = new SpeechTextReady();

		public void CreateSpeechToTextInstance(string user, string password, string authenticationToken, string url)
		{
			// Listening on a previous client is stopped before that client is replaced.
			StopRecognize();

			Credentials = new Credentials(user, password) { Url = url, AuthenticationToken = authenticationToken };
			speechToTextInstance = new WatsonSpeechToText(Credentials);
			speechToTextInstance.OnError = OnSpeechToTextError;
		}

		public void StopRecognize()
		{
			if (speechToTextInstance != null)
				if (speechToTextInstance.IsListening)
					speechToTextInstance.StopListening();
		}

		public bool Recognize(AudioClip audioClip, string languageModelDescription)
		{
			// The description must be one returned by GetLanguageList; this lookup runs before the
			// try, so a missing key throws to the caller.
			speechToTextInstance.RecognizeModel = languages[languageModelDescription].name;
			speechToTextInstance.EnableTimestamps = true;
			speechToTextInstance.DetectSilence = false;
			speechToTextInstance.MaxAlternatives = 1;

			try
			{
				// Exceptions from the call are written to the console and reported as false.
				return speechToTextInstance.Recognize(audioClip, HandleOnRecognize);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);

				return false;
			}
		}

		private void HandleOnRecognize(SpeechRecognitionEvent resultEvent)
		{
			if (resultEvent != null && resultEvent.results.Length > 0)
				onSpeechTextReady.Invoke(resultEvent);
			else
				onSpeechTextFail.Invoke("Recognition response empty for some unknown reason");

			// Clearing both events after either outcome makes each subscription last for one
			// result.
			RemoveAllListeners();
		}

		internal void GetLanguageList(UnityAction<IList<string>> callback)
		{
			WatsonSpeechToText.OnGetModels getLanguageListHandler = (models, data) =>
				{
					if (models == null || models.models.Length == 0)
					{
						callback(null);
						return;
					}

					IList<string> languageList = new List<string>();
					languages = new Dictionary<string, Model>();

					foreach (Model model in models.models)
					{
						// A repeated description makes Dictionary.Add throw.
						languages.Add(model.description, model);
						// Models whose language is en-US are inserted at the front; when there are
						// several, the last one seen ends up first.
						if (model.language.Equals(DEFAULT_LANGUAGE))
							languageList.Insert(0, model.description);
						else
							languageList.Add(model.description);
					}

					if (callback != null)
						callback(languageList);
				};

			if (!speechToTextInstance.GetModels(getLanguageListHandler))
				Alert.ShowWarningMessage("Failed to get list of languages");
		}

		internal void RemoveAllListeners()
		{
			onSpeechTextReady.RemoveAllListeners();
			onSpeechTextFail.RemoveAllListeners();
		}

		private void OnSpeechToTextError(string error)
		{
			Debug.LogError("OnSpeechToTextError message: " + error);
		}
	}
}
