using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI
{
	/// <summary>
	/// Paints the graphic on the same object with a two-colour gradient. Offset moves the blend:
	/// -1 shows only StartColor, 0 the full gradient from StartColor to EndColor.
	/// </summary>
	public class UIGradient : MonoBehaviour
	{
		[SerializeField]
		private Color _startColor = Color.white;
		[SerializeField]
		private Color _endColor = Color.black;
		[SerializeField]
		[Range(-1.5f, 1.5f)]
		private float _offset;

		public Color StartColor
		{
			get { return _startColor; }
			set { _startColor = value; Refresh(); }
		}

		public Color EndColor
		{
			get { return _endColor; }
			set { _endColor = value; Refresh(); }
		}

		public float Offset
		{
			get { return _offset; }
			set { _offset = value; Refresh(); }
		}

		private void OnEnable()
		{
			Refresh();
		}

		private void OnDisable()
		{
			Refresh();
		}

		private void Refresh()
		{
			var graphic = GetComponent<Graphic>();
			if (graphic != null)
				graphic.SetVerticesDirty();
		}
	}
}
