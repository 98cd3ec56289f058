using System.Collections.Generic;
using FastVSL.Core.Data;
using UnityEngine;
using UnityEngine.Serialization;

namespace FastVSL.Audio.Record
{
	/// <summary>
	/// Microphone input, providing
	/// Script generator for input from the microphone recording
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class MicrophoneInput : MonoBehaviour
	{
		/// <summary>
		/// Constant window size in obtaining the current recording position
		/// </summary>
		private const int _bufferLength = 4;

		/// <summary>
		/// The audio source component , used to store audio input
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("audioSource")]
		private AudioSource _audioSource;

		/// <summary>
		/// The current use of the microphone 
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("microphone")]
		private string _microphone;

		/// <summary>
		/// Using the appropriate renderer components , provide data stored in the visualization
		/// </summary>
		[SerializeField]
		private MonoBehaviour _visualizer;
	
		/// <summary>
		/// Record the length in seconds
		/// </summary>
		private float _recordTime;

		/// <summary>
		/// Store the last read 。
		/// </summary>
		private int _lastMicrophonePosition;

		/// <summary>
		/// Store full sample input
		/// </summary>
		private readonly List<float> _fullSource = new List<float>();

		/// <summary>
		/// A sampling rate from a microphone recording
		/// Usually in a browser playback mode , maximum sampling 44100
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("audioSampleRate")]
		private int _sampleRate = 44100;

		/// <summary>
		/// Window to analyze information
		/// </summary>
		private readonly int _sampleWindow = 128;

		/// <summary>
		/// An optional class , providing microphone input data (max level ), for controlling animation and other effects
		/// </summary>
		private readonly MicrophoneData _microphoneData = new MicrophoneData();

		/// <summary>
		/// A flag , whether the microphone is paused
		/// </summary>
		public bool IsPaused { get; private set; }

		/// <summary>
		/// Singleton access property instances
		/// </summary>
		public static MicrophoneInput Instance { get; private set; }

		public AudioSource MicrophoneSource { get { return _audioSource; } }

		/// <summary>
		/// The record length in seconds
		/// </summary>
		public int RecordTime
		{
			get
			{
				return Mathf.CeilToInt(_recordTime);
			}
		}

		private void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Runs once a second via InvokeRepeating and appends the samples captured since the last
		/// call from the looping buffer.
		/// </summary>
		private void Record()
		{
			if (_visualizer != null)
			{
				_visualizer.enabled = true;
	
			}
			if (IsPaused || Microphone.IsRecording(_microphone) == false)
			{
				return;
			}
			var microphonePosition = Microphone.GetPosition(_microphone);
			int sampleLength = 0;
			var channels = MicrophoneSource.clip.channels;
			float[] samples;

			// A lower position means the buffer wrapped: the tail from the last position to the
			// end is copied first, then the data from 0.
			if (microphonePosition < _lastMicrophonePosition)
			{
				// Example: a 4 s buffer at 44100 has 176400 samples; last 170000 and now 5000
				// gives a tail of 6400 plus 5000, 11400 in all.
				sampleLength = MicrophoneSource.clip.samples - _lastMicrophonePosition;
				samples = new float[sampleLength * channels];

				MicrophoneSource.clip.GetData(samples, _lastMicrophonePosition);
				_fullSource.AddRange(samples);
				_lastMicrophonePosition = 0;
			}

			var length = microphonePosition - _lastMicrophonePosition;

			if (length > 0)
			{
				sampleLength += length;
				samples = new float[length * channels];

				MicrophoneSource.clip.GetData(samples, _lastMicrophonePosition);
				_fullSource.AddRange(samples);
			}

			_lastMicrophonePosition = microphonePosition;
			// For the example above, 11400 / 44100 adds about 0.26 s.
			_recordTime += sampleLength * 1.0f/_sampleRate; // Samples divided by frequency = duration .
		}

		private void Update()
		{
			// Buffer track input volume for all
			var peak = 0.0f;

			// The window ends one sample before the write position; it is negative just after a
			// start or a wrap, and the peak is then 0.
			var startPosition = Microphone.GetPosition(_microphone) - (_sampleWindow + 1);
			if (startPosition >= 0)
			{
				var micData = new float[_sampleWindow];

				MicrophoneSource.clip.GetData(micData, startPosition);

				// sampling the highest value
				for (var i = 0; i < _sampleWindow; ++i)
				{
					var wavePeak = Mathf.Abs(micData[i]);
					if (peak < wavePeak)
					{
						peak = wavePeak;
					}
				}
			}
			_microphoneData.LevelMax = peak;
			// Published every frame, even when the peak is 0.
			Configuration.MainStorage.SubscriberManager.ObjectWasModified<object, MicrophoneData>(this, null, _microphoneData, typeof(MicrophoneData));

		}

		/// <summary>
		/// End recording function
		/// </summary>
		public void StopRecord()
		{
			if (_visualizer != null)
			{
				_visualizer.enabled = true;
			}
			// The timer is stopped before the final Record so the last partial second is captured
			// once. A paused recording was flushed at the pause, so the final Record reads nothing.
			CancelInvoke("Record");
			Record();
			IsPaused = false;

			Microphone.End(_microphone);
			MicrophoneSource.Stop();

			if (_fullSource.Count > 0)
			{
                // Built only when something was recorded; otherwise the source keeps the looping
                // buffer clip.
                var clip = AudioClip.Create("MICROPHONE" + System.DateTime.Now.ToBinary(), _fullSource.Count, 1, _sampleRate, false);
				clip.SetData(_fullSource.ToArray(), 0);
				MicrophoneSource.clip = clip;
				MicrophoneSource.loop = false;
			}

			_fullSource.Clear();
		}
		
		/// <summary>
		/// Pause or resume recording
		/// </summary>
		/// <param name="resumeIfPaused">Whether to resume the recording if it is paused .</param>
		public void PauseRecord(bool resumeIfPaused = true)
		{
			if (resumeIfPaused && IsPaused)
			{
				// Resuming moves the read position to now, so samples captured while paused are
				// dropped.
				_lastMicrophonePosition = Microphone.GetPosition(_microphone);
				IsPaused = false;
			}
			else
			{
				// Flushes captured samples before pausing so nothing up to the pause is lost.
				Record();
				IsPaused = true;
			}
		}

		/// <summary>
		/// Update routines using the current microphone
		/// </summary>
		/// <param name="microphoneName">A different name, each microphone</param>
		public void UpdateMicrophone(string microphoneName)
		{
			// With no devices nothing changes, and the previous clip and data remain.
			if (Microphone.devices.Length == 0)
				return;

			_microphone = microphoneName;
			MicrophoneSource.Stop();
			_fullSource.Clear();
            // A 4-second looping buffer; Record runs every second, well before unread samples are
            // overwritten.
            MicrophoneSource.clip = Microphone.Start(_microphone, true, _bufferLength, _sampleRate);
			_lastMicrophonePosition = 0;
			_recordTime = 0;
			MicrophoneSource.loop = true;

			if (Microphone.IsRecording(_microphone))
			{
				// Blocks until the device writes its first sample, so later position readings are
				// meaningful.
				while (!(Microphone.GetPosition(_microphone) > 0))
				{
				} // 等待开始

				Debug.Log("recording started with " + _microphone);

				InvokeRepeating("Record", 0.0f, 1.0f);

			}
			else
			{
				Debug.Log(_microphone + " doesn't work!");
			}
		}
	}
}
