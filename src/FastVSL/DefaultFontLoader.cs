/*
 * Starts a coroutine on start that waits until the end of the current frame, then loads the scene
 * named "Preload", replacing the current scenes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FastVSL
{
	public class DefaultFontLoader : MonoBehaviour
	{
		private void Start()
		{
			StartCoroutine(DoAfterFirstFrame());
		}

		private static IEnumerator DoAfterFirstFrame()
		{
			yield return new WaitForEndOfFrame();
			
			SceneManager.LoadScene("Preload");
		}
	}
}
