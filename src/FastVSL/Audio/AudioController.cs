/*
 * Wraps one AudioSource behind a static Instance set in Awake, so callers can reach it only after
 * this component wakes. Play and stop do nothing when no clip is set, and volume is read and
 * written directly on the source.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace FastVSL.Audio
{

	public class AudioController : MonoBehaviour
	{

		[SerializeField]
		[FormerlySerializedAs("audioSource")]
		private AudioSource _audioSource;

		public void Awake()
		{
			Instance = this;
		}

		public static AudioController Instance
		{
			get;
			private set;
		}

		public void SetAudioClip(AudioClip audioClip)
		{
			_audioSource.clip = audioClip;
		}

		public void PlayAudio()
		{
			if (_audioSource.clip == null)
			{
				return;
			}

			_audioSource.Play();
		}

		public void StopAudio()
		{
			if (_audioSource == null || _audioSource.clip == null)
			{
				return;
			}

			_audioSource.Stop();
		}

		public void SetVolumeLevel(float volumeValue)
		{
			_audioSource.volume = volumeValue;
		}

		public float GetVolumeLevel()
		{
			return _audioSource.volume;
		}

	}
}
