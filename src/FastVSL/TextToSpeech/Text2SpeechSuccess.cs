/*
 * Concrete UnityEvent type whose listeners receive a byte array argument.
 */
using UnityEngine.Events;

namespace FastVSL.TextToSpeech
{
    public class Text2SpeechSuccess : UnityEvent<byte[]>
    {
    }
}
