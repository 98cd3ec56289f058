/*
 * Serializable pair of a display name and a unique identifier for an audio file.
 */
using System;

namespace FastVSL.Models.Audio
{
    [Serializable]
    public class AudioFileDescription
    {
        public string Name;
        public string UniqueIdentifier;
    }
}
