/*
 * At Start, sets scrollSensitivity to 100 on a ScrollRect on this object or, if there is none, on
 * a LoopScrollRect; if neither exists, nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Utils.UI
{
	public class ScrollSensitivity : MonoBehaviour
	{
		void Start()
		{
			ScrollRect scrollRect = GetComponent<ScrollRect>();
			if (scrollRect != null)
			{
				scrollRect.scrollSensitivity = 100;
			}
			else
			{
				LoopScrollRect loopScrollRect = GetComponent<LoopScrollRect>();
				if (loopScrollRect != null)
				{
					loopScrollRect.scrollSensitivity = 100;
				}
			}
		}
	}
}
