/*
 * Holds one voice's gender, id, language code, language name and name; DebugTTS shows Name and
 * converts with Id.
 */
namespace FastVSL.TextToSpeech.AWSClasses
{
    public class Voice
    {
        public string Gender
        {
            get; set;
        }

        public string Id
        {
            get; set;
        }

        public string LanguageCode
        {
            get; set;
        }

        public string LanguageName
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }
    }
}
