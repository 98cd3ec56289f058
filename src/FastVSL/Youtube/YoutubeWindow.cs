using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Youtube
{
	/// <summary>
	/// The upload form: title, description, category and privacy.
	/// </summary>
	public class YoutubeWindow : MonoBehaviour
	{
		[SerializeField]
		private InputField _titleField;

		[SerializeField]
		private InputField _descriptionField;

		[SerializeField]
		private Dropdown _categoryDropdown;

		[SerializeField]
		private Dropdown _privacyDropdown;

		public string title
		{
			get { return _titleField.text; }
		}

		public string description
		{
			get { return _descriptionField.text; }
		}

		/// <summary>
		/// An index into the list given to SetCategoriesList.
		/// </summary>
		public int selectedCategory
		{
			get { return _categoryDropdown.value; }
		}

		public YoutubePrivacyEnum privacyStatus
		{
			get { return (YoutubePrivacyEnum) _privacyDropdown.value; }
		}

		/// <summary>
		/// The form shows while the window is open.
		/// </summary>
		public bool wndOpen
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive( value ); }
		}

		public void SetCategoriesList( YoutubeGroupBrief[] categories )
		{
			_categoryDropdown.ClearOptions();
			foreach( YoutubeGroupBrief category in categories )
			{
				_categoryDropdown.options.Add( new Dropdown.OptionData( category.name ) );
			}
			_categoryDropdown.value = 0;
			_categoryDropdown.RefreshShownValue();
		}
	}
}
