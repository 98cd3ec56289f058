/*
 * Holds the default audio extension and stops the Svelto.Tasks schedulers when the application
 * quits.
 */
using JetBrains.Annotations;
using Svelto.Tasks;
using UnityEngine;

namespace FastVSL.Audio
{
    public class AudioManager : MonoBehaviour
    {
        public const string DEFAULT_AUDIO_EXT = ".ogg";

        private void OnApplicationQuit()
        {
            StandardSchedulers.StopSchedulers();
        }
    }
}
