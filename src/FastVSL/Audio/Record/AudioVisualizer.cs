/*
 * Each frame, unless the linked MicrophoneInput is missing or paused, reads this object's
 * AudioSource spectrum and eases each bar's Y scale toward its scaled bin value. Bin i drives bar
 * i, so there must be no more bars than samples. GetSpectrumData also needs a power-of-two sample
 * count.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace FastVSL.Audio.Record
{
	public class AudioVisualizer : MonoBehaviour
	{
		[SerializeField]
		private MicrophoneInput _input;

		[SerializeField]
		[FormerlySerializedAs("audioSpectrumObjects")]
		private Transform[] _audioSpectrumObjects;

		[SerializeField]
		[FormerlySerializedAs("fftWindow")]
		private FFTWindow _spectrumWindowType;

		[SerializeField]
		[FormerlySerializedAs("heightMultiplier")] 
		[Range(1, 100)]
		private float _scale;

		[SerializeField]
		[FormerlySerializedAs("lerpTime")]
		private float _interpolationTime = 1;

		[SerializeField]
		[FormerlySerializedAs("numberOfSamples")]
		[Range(64, 8192)]
		private int _numberOfSamples = 1024;

		private void Update()
		{
			if (_input == null || _input.IsPaused)
			{
				return;
			}

			var samples = new float[_numberOfSamples];
			GetComponent<AudioSource>().GetSpectrumData(samples, 0, _spectrumWindowType);

			for (var i = 0; i < _audioSpectrumObjects.Length; ++i)
			{
				var sampleValue = samples[i] * _scale;

				// Lerp clamps t to the range 0 to 1; at the default of 1 the bar jumps to the new
				// value, and at 0.5 it moves halfway.
				var newHeight = Mathf.Lerp(_audioSpectrumObjects[i].localScale.y, sampleValue, _interpolationTime);
				_audioSpectrumObjects[i].localScale = new Vector3(_audioSpectrumObjects[i].localScale.x, newHeight,
					_audioSpectrumObjects[i].localScale.z);
			}
		}
	}
}
