/*
 * Holds one slide's settings: template, text animation, timeline placement, transition audio and
 * animation, and font overrides. ToObject first stores the whole object in the current
 * presentation's container under Id and returns only a small table with the id and any font values
 * from BackupData. FromObject reverses this by fetching the stored object by that id and copying
 * the table's font values into RestoredData. Properties marked XmlIgnore are skipped by
 * XmlSerializer, so Id, Order, StartTime and both bulk data objects stay out of the XML form.
 */
using System.Collections;
using System.Xml.Serialization;
using JetBrains.Annotations;
using UnityEngine;
using FastVSL.Core.Data;
using FastVSL.Presentations;

namespace FastVSL.UI.Slides
{
	/// <summary>
	/// Define a common information about slide.
	/// </summary>
	[System.Serializable]
	public class SlideData
	{
		/// <summary>
		/// Key that ToObject writes and FromObject reads to find the stored slide.
		/// </summary>
		private const string _ID_PROPERTY_NAME = "ID";
		private const string _DEFAULT_TRANSITION_ANIMATION = "None";
		private string[] _textPattern;

		/// <summary>
		/// Leaves Id unset and Duration and StartTime at zero; it prepares only the empty pattern,
		/// the bulk data and the default transition.
		/// </summary>
		internal SlideData()
		{
			RestoredData = new BulkData();
			BackupData = new BulkData();
			TextPattern = new string[0];
			TransitionAnimationName = _DEFAULT_TRANSITION_ANIMATION;
		}

		public SlideData([NotNull]string uniqueIdentifier)
			: this(uniqueIdentifier, new string[0])
		{
		}

		public SlideData([NotNull]string uniqueIdentifier, string[] textPattern)
		{
			Id = uniqueIdentifier;
			Duration = 0;
			StartTime = 0;
			IsOnTimeline = false;
			TransitionAnimationName = _DEFAULT_TRANSITION_ANIMATION;
			TextPattern = textPattern;
			RestoredData = new BulkData();
			BackupData = new BulkData();
		}

		[XmlIgnore, NotNull]
		public string Id { get; private set; }

		[XmlIgnore]
		public int Order { get; private set; }

		[CanBeNull]
		public string TemplateId { get; set; }

		[CanBeNull]
		public string TextAnimationName { get; set; }

		[XmlIgnore]
		public float StartTime { get; set; }

		/// <summary>
		/// Derived, never stored: StartTime 3 and Duration 2 give 5.
		/// </summary>
		[XmlIgnore]
		public float EndTime { get { return StartTime + Duration; } }
		
		public float Duration { get; set; }

		public bool IsOnTimeline { get; set; }

		[CanBeNull]
		public string TransitionAudioId { get; set; }

		[CanBeNull]
		public string TransitionAnimationName { get; set; }

		[NotNull]
		public string[] TextPattern
		{
			get { return _textPattern; }
			[UsedImplicitly] set { _textPattern = value; }
		}

		[CanBeNull]
		[XmlIgnore]
		public Hashtable[] ElementJson { get; set; }

		[XmlIgnore] [NotNull] public BulkData RestoredData { get; private set; }
		[XmlIgnore] [NotNull] public BulkData BackupData { get; private set; }

		/// <summary>
		/// Create a clone with another id.
		/// </summary>
		public SlideData Clone([NotNull]string newId)
		{
			// MemberwiseClone is shallow, so the clone shares TextPattern, ElementJson,
			// RestoredData and BackupData with the original; only Id differs.
			var clone = (SlideData)MemberwiseClone();
			clone.Id = newId;
			return clone;
		}
		
		[NotNull]
		public Hashtable ToObject()
		{
			// Writes the full object to the container first, because FromObject rebuilds the slide
			// from that entry rather than from this table.
			Flush();
			Hashtable obj;
			obj = new Hashtable
			{
				{ _ID_PROPERTY_NAME, Id }
			};

			if (BackupData.FontName != null)
			{
				obj.Add("FontName", BackupData.FontName);
			}

			if (BackupData.FontSize != null)
			{
				obj.Add("FontSize", BackupData.FontSize.Value);
			}

			if (BackupData.FontStyle != null)
			{
				obj.Add("Style", BackupData.FontStyle.Value.ToString());
			}

			if (BackupData.TextAnchor != null)
			{
				obj.Add("Alignment", BackupData.TextAnchor.Value.ToString());
			}

			if (BackupData.FontColor != null) //convert from 0 - 1 to 0 - 255 format
			{
				// Example: a channel of 0.5 gives RoundToInt(127.5), which is 128.
				obj.Add("FontColor", string.Format(
					"{0},{1},{2},{3}",
					Mathf.RoundToInt(BackupData.FontColor.Value.r * 255),
					Mathf.RoundToInt(BackupData.FontColor.Value.g * 255),
					Mathf.RoundToInt(BackupData.FontColor.Value.b * 255),
					Mathf.RoundToInt(BackupData.FontColor.Value.a * 255)));
			}

			return obj;
		}

		private void Flush()
		{
			Presentation.Current.Container.Put(this, Id);
		}

		/// <summary>
		/// Fills RestoredData of the object the container returns for the id. Keys missing from the
		/// table leave the matching fields as they were, and BackupData is not touched.
		/// </summary>
		public static SlideData FromObject([NotNull]Hashtable value)
		{
			var id = (string)value[_ID_PROPERTY_NAME];
			var result = Presentation.Current.Container.Get<SlideData>(id);
			result.Id = id;

			if (value.ContainsKey("FontName"))
			{
				result.RestoredData.FontName = (string)value["FontName"];
			}

			if (value.ContainsKey("FontSize"))
			{
				result.RestoredData.FontSize = System.Convert.ToInt32(value["FontSize"]);
			}

			if (value.ContainsKey("Style"))
			{
				// Style and Alignment must be enum member names, as ToObject writes them; any
				// other text makes Enum.Parse throw.
				result.RestoredData.FontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), (string)value["Style"]);
			}

			if (value.ContainsKey("Alignment"))
			{
				result.RestoredData.TextAnchor = (TextAnchor)System.Enum.Parse(typeof(TextAnchor), (string)value["Alignment"]);
			}

			if (value.ContainsKey("FontColor"))
			{
				// Each channel must be an integer from 0 to 255, or ToByte throws; a stored 128
				// comes back as about 0.502.
				string[] color = ((string)value["FontColor"]).Split(',');
				//convert values from range 0 - 255 to 0 - 1
				Color fontColor = new Color(System.Convert.ToByte(color[0]) / 255.0f,
					System.Convert.ToByte(color[1]) / 255.0f,
					System.Convert.ToByte(color[2]) / 255.0f,
					System.Convert.ToByte(color[3]) / 255.0f);
				result.RestoredData.FontColor = fontColor;
			}

			return result;
		}

		public void DidChangeOrder(int order)
		{
			// The only way to change Order from outside the class; the slide controller reads it
			// to pick a kinetic template slide.
			Order = order;
		}

		/// <summary>
		/// Optional font overrides; null means a value is not set, and ToObject skips it.
		/// </summary>
		public class BulkData
		{
			[CanBeNull, XmlIgnore]
			public string FontName { get; set; }

			[CanBeNull, XmlIgnore]
			public int? FontSize { get; set; }

			[CanBeNull, XmlIgnore]
			public Color? FontColor { get; set; }

			[CanBeNull, XmlIgnore]
			public FontStyle? FontStyle { get; set; }

			[CanBeNull, XmlIgnore]
			public TextAnchor? TextAnchor { get; set; }
		}
	}
}
