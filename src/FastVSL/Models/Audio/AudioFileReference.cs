/*
 * Audio description extended with a 64-bit count of references to it.
 */
namespace FastVSL.Models.Audio
{
    [System.Serializable]
    public class AudioFileReference : AudioFileDescription
    {
        public long ReferenceCount;
    }
}
