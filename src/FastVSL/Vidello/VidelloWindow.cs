/*
 * Holds the Vidello window's UI: the modal background, a panel, and two mutually exclusive groups,
 * one for API key login and one for choosing a project and video name. The controller calls these
 * methods to switch views and reads the trimmed inputs and the selected dropdown index.
 */
using FastVSL.UI.Alerts;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Vidello
{
	public class VidelloWindow : MonoBehaviour
	{
		[SerializeField]
		private InputField apiKeyInputField;

		[SerializeField]
		private Image background;

		[SerializeField, Header("Data Group")]
		private GameObject loginGroup;

		[SerializeField]
		private GameObject panel;

		[SerializeField]
		private Dropdown projectsListDropdown;

		[SerializeField, Header("Export Settings")]
		private GameObject uploadSettingsGroup;

		[SerializeField]
		private InputField videoNameInputField;

		private void Start()
		{
			// The window starts without the upload settings; they appear only after a project list
			// is loaded.
			uploadSettingsGroup.SetActive(false);
		}

		public void ShowModalBackground()
		{
			background.enabled = true;
		}

		public void HideModalBackground()
		{
			background.enabled = false;
		}

		public void ShowVidelloPanel()
		{
			panel.SetActive(true);
		}

		public void HideVidelloPanel()
		{
			if (panel.activeInHierarchy)
			{
				panel.SetActive(false);
			}
		}

		/// <summary>
		/// Hides the upload settings so that only login is visible, and pre-fills the field with
		/// the given key.
		/// </summary>
		public void ShowLoginGroup(string apiKey)
		{
			uploadSettingsGroup.SetActive(false);
			apiKeyInputField.text = apiKey;
			loginGroup.SetActive(true);
		}

		public void ShowUploadSettingsGroup(VidelloProjectList videlloProjectList)
		{
			loginGroup.SetActive(false);

			projectsListDropdown.ClearOptions();
			// Options are added in array order, so the dropdown value stays a valid index into
			// videlloProjectItems.
			foreach (VidelloProjectItem item in videlloProjectList.videlloProjectItems)
			{
				projectsListDropdown.options.Add(new Dropdown.OptionData(item.name));
			}

			// Resets the selection to the first project and clears any earlier video name each
			// time a list is shown.
			projectsListDropdown.value = 0;
			projectsListDropdown.RefreshShownValue();

			videoNameInputField.text = string.Empty;
			uploadSettingsGroup.SetActive(true);
		}

		public string GetTrimUserApiKey()
		{
			return apiKeyInputField.text.Trim();
		}

		public string GetTrimUploadVideoName()
		{
			return videoNameInputField.text.Trim();
		}

		public int GetSelectedProjectIndex()
		{
			return projectsListDropdown.value;
		}
	}
}
