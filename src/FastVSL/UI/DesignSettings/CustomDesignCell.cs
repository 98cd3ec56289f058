/*
 * A template cell for imported images. Its delete button is visible only while the pointer is over
 * the cell. Once the user confirms in a yes/no alert, the cell passes its PatternId to
 * OnDeletePattern.
 */
using System;
using FastVSL.UI.Alerts;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.DesignSettings
{
	public class CustomDesignCell : BaseDesignCell
	{
		[SerializeField]
		[Header("Custom design")]
		private Button _deleteButton;

		/// <summary>
		/// Assigned by BaseStaticDesignPanel for image cells. If it is left null, confirming the
		/// deletion only logs a message.
		/// </summary>
		public Action<string> OnDeletePattern;

		[UsedImplicitly]
		public void OnDeleteThemeClick()
		{
			Alert.Build(AlertType.YesNo)
				.SetTitle("Delete template")
				.SetText("Are you sure you want to delete the template?")
				.SetFirstButtonText("Confirm")
				.SetFirstButtonCallback(() =>
				{
					if (OnDeletePattern != null)
					{
						OnDeletePattern(PatternId);
					}
					else
					{
						Debug.Log("Callback for delate pattern not initialized");
					}
				})
				.Display();
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			_deleteButton.gameObject.SetActive(true);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			_deleteButton.gameObject.SetActive(false);
		}

		internal override void CreateNewTemplate()
		{
		}
	}
}
