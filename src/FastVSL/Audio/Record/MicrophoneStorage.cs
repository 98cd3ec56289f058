/*
 * Persists the chosen microphone name in PlayerPrefs under "microphoneName".
 */
using UnityEngine;

namespace FastVSL.Audio.Record
{
	public class MicrophoneStorage
	{
		private string _currentMicrophoneName = string.Empty;
		public string CurrentMicrophoneName
		{
			get
			{
				_currentMicrophoneName = PlayerPrefs.GetString("microphoneName", string.Empty);
				return _currentMicrophoneName;
			}
			set
			{
				// The getter refreshes this field from PlayerPrefs, so a write and save happen
				// only when the value differs from the last one read or written.
				if (!_currentMicrophoneName.Equals(value))
				{
					_currentMicrophoneName = value;
					PlayerPrefs.SetString("microphoneName", _currentMicrophoneName);
					PlayerPrefs.Save();
				}
			}
		}
	}
}
