/*
 * Debug screen for text-to-speech. Once the TextConverter on the same GameObject reports that its
 * voices are prepared, the screen fills a language dropdown and a voice dropdown. It then converts
 * the typed text with the chosen voice and writes the returned bytes to the typed file path. The
 * run button component stays disabled until the voices are prepared, and failures are logged as
 * errors.
 */
using FastVSL.TextToSpeech.AWSClasses;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.TextToSpeech
{
    public class DebugTTS : MonoBehaviour
    {
        [SerializeField]
        private Dropdown Languages;

        private List<string> mLangs;

        private List<Voice> mVoices;

        private TextConverter PollyClient;

        [SerializeField]
        private InputField PollyPath;

        [SerializeField]
        private Button PollyRun;

        [SerializeField]
        private InputField PollyText;

        [SerializeField]
        private Dropdown Voices;

        /// <summary>
        /// Needs a TextConverter on the same GameObject; if there is none, GetComponent returns
        /// null and the AddListener calls that follow throw.
        /// </summary>
        private void Awake()
        {
            this.PollyRun.enabled = false;

            this.PollyClient = this.GetComponent<TextConverter>();
            this.PollyClient.OnVoicesPrepared.AddListener(this.OnPollyInitialized);
            this.PollyClient.OnConvertFail.AddListener(this.onFailConvert);
            this.PollyClient.OnConvertSuccess.AddListener(this.onSuccessConvert);
        }

        private void OnPollyInitialized()
        {
            this.PollyRun.enabled = true;

            this.mLangs = this.PollyClient.GetLanguages();

            this.Languages.ClearOptions();
            var list = new List<Dropdown.OptionData>();
            foreach (var s in this.mLangs)
            {
                Dropdown.OptionData data = new Dropdown.OptionData(s);
                list.Add(data);
            }

            this.Languages.AddOptions(list);

            // Any change of language reloads the voice list for that language, and the first
            // language is loaded right away.
            this.Languages.onValueChanged.AddListener(a => this.OnLanguageSelect(this.Languages));

            this.loadVoiceList(0);
        }

        public void OnLanguageSelect(Dropdown target)
        {
            this.loadVoiceList(target.value);
        }

        /// <summary>
        /// mVoices and the Voices options are built in the same order, so StartTextConvert can use
        /// the dropdown value directly as an index into mVoices.
        /// </summary>
        private void loadVoiceList(int idx)
        {
            this.mVoices = this.PollyClient.GetVoicesForLanguage(this.mLangs[idx]);

            this.Voices.ClearOptions();

            var list = new List<Dropdown.OptionData>();
            foreach (var voice in this.mVoices)
            {
                Dropdown.OptionData data = new Dropdown.OptionData(voice.Name);
                list.Add(data);
            }

            this.Voices.AddOptions(list);
        }

        public void StartTextConvert()
        {
            // While no voices are loaded, only an error is logged and no conversion starts.
            if (this.mVoices != null && this.mVoices.Count > 0)
            {
                var voice = this.mVoices[this.Voices.value];
                this.PollyClient.StartConvert(this.PollyText.text, voice.Id);
            }
            else
            {
                Debug.LogError("Please wait...");
            }
        }

        private void onSuccessConvert(byte[] data)
        {
            // File.WriteAllBytes creates the file at the path typed in PollyPath, or overwrites it
            // if it exists.
            File.WriteAllBytes(this.PollyPath.text, data);
            Debug.Log("=================File created=================");
        }

        private void onFailConvert(string msg)
        {
            Debug.LogError(msg);
        }
    }
}
