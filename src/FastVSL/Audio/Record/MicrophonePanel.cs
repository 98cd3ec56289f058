/*
 * Microphone selection window. Showing it lists the devices in the dropdown, preselects the name
 * saved in MicrophoneStorage, and restarts MicrophoneInput on that device. Changing the dropdown
 * restarts input on the chosen device. Confirming saves the choice, starts the record animation
 * coroutine and hides the window, which stops recording.
 */
using System.Collections.Generic;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.Audio.Record
{
	/// <summary>
	/// panel for the selection device
	/// </summary>
	public class MicrophonePanel : UiWindow
	{
		public static MicrophonePanel Instance;

		[SerializeField]
		private Dropdown _microphonesDropdown;

		[SerializeField]
		[FormerlySerializedAs("panel")]
		private GameObject _panel;

		/// <summary>
		/// This is null until the first fill; options are added in the same order, so a dropdown
		/// index is also an index here.
		/// </summary>
		private List<string> _devices;
		private readonly MicrophoneStorage _microphoneStorage = new MicrophoneStorage();

		private void Awake()
		{
			Instance = this;
		}

		private void FillInDropdownsListOfMicrophones()
		{
			if (_microphonesDropdown != null)
			{
				var microphones = new List<Dropdown.OptionData>();
				_microphonesDropdown.ClearOptions();

				// store device names
				_devices = new List<string>(Microphone.devices);

				// With no devices the dropdown stays empty and nothing is selected or saved.
				if (_devices.Count == 0)
				{
					return;
				}

				for (int i = 0; i < _devices.Count; ++i)
				{
					var device = _devices[i];
					// Device "Mic A" at index 0 is shown as "Microphone #0: Mic A".
					var id = string.Format("Microphone #{0}: {1}", i, device);
					microphones.Add(new Dropdown.OptionData(id));
				}

				_microphonesDropdown.AddOptions(microphones);

				var savedName = _microphoneStorage.CurrentMicrophoneName;
				var deviceIndex = _devices.IndexOf(savedName);
				// A saved name no longer present gives IndexOf -1, so the first device is
				// selected.
				_microphonesDropdown.value = deviceIndex < 0 ? 0 : deviceIndex;

				SaveSelectedMicrophone();
			}
		}

		[UsedImplicitly]
		public void OnMicrophoneChanged(int index)
		{
			MicrophoneInput.Instance.UpdateMicrophone(_devices[index]);
		}

		private void SaveSelectedMicrophone()
		{
			// With no devices there is nothing to save.
			if (_devices == null || _devices.Count == 0)
			{
				return;
			}

			_microphoneStorage.CurrentMicrophoneName = _devices[_microphonesDropdown.value];
		}

		/// <summary>
		/// Open a panel for recording audio from a microphone 
		/// </summary>
		[UsedImplicitly]
		public void OpenRecordAudioPanel()
		{
			SaveSelectedMicrophone();
			StartCoroutine(StartRecordAnimation.Instance.AnimateText());
			HideWindow();
		}

		public override void ShowWindow()
		{
			base.ShowWindow();
			_panel.SetActive(true);
			FillInDropdownsListOfMicrophones();

			// Input is only restarted when the fill found devices.
			if (_devices != null && _devices.Count > 0)
			{
				MicrophoneInput.Instance.UpdateMicrophone(_devices[_microphonesDropdown.value]);
			}
		}

		public override void HideWindow()
		{
			_panel.SetActive(false);
			// Any hide, including the one from OpenRecordAudioPanel, ends the current recording.
			MicrophoneInput.Instance.StopRecord();
		}

		public override void OnReturnKeyCode()
		{
			OpenRecordAudioPanel();
		}
	}
}
