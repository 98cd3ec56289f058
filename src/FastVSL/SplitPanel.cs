/*
 * Shows the static or kinetic split panel, by the presentation's mode, then initializes it, so
 * Initialize can still hide it.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using FastVSL.Presentations;

namespace FastVSL
{
	public class SplitPanel : MonoBehaviour
	{
		#region Unity members

		[SerializeField] private BaseSplitTextPanel _staticModePanel;
		[SerializeField] private BaseSplitTextPanel _kineticModePanel;

		#endregion

		#region Panel events

		public void OpenPanel()
		{
			var panel = !Presentation.Current.IsKineticModeEnabled ? _staticModePanel : _kineticModePanel;

			panel.ShowPanel();
			panel.Initialize();
		}
		#endregion
	}
}
