/*
 * Unity component whose OnSaveClicked handler calls Save(false) on the presentation it holds, and
 * does nothing while that field is null.
 */
using UnityEngine;
using FastVSL;
using FastVSL.Core.Data;
using FastVSL.Presentations;
using FastVSL.SlideElements.Datas;
using FastVSL.Templates;
using FastVSL.Core.Data.Formatters;
using FastVSL.Core.Data.Containers;
using FastVSL.SlideElements;
using Ionic.Zip;
using UnityEngine.SceneManagement;
using FastVSL.Core;

namespace FastVSL.Test
{
	public class DashboardTest : MonoBehaviour
	{
		
		private Presentation _presentation;

		public void OnSaveClicked()
		{
            if (_presentation != null)
            {
                _presentation.Save(false);
            }
		}
	}
}
