/*
 * A MonoBehaviour that implements IGridWindow and declares no members of its own.
 */
using UnityEngine;

namespace FastVSL.UI.DesignSettings
{
	public class GridWindow : MonoBehaviour, IGridWindow
	{
	}
}
