/*
 * Concrete UnityEvent type whose listeners receive a single string argument.
 */
using UnityEngine.Events;

namespace FastVSL.TextToSpeech
{
    public class Text2SpeechFail : UnityEvent<string>
    {
    }
}
