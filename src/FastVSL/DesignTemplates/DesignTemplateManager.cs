/*
 * Keeps one lazily created set of design templates loaded from a JSON file under the streaming
 * assets folder. The file's root object must hold a list under the templates key. For each entry,
 * its type string selects a subclass through Create, which then reads its own fields with
 * FromObject. Templates loads on first access while the list is empty and logs any failure instead
 * of throwing. ReloadTemplates clears the list and reloads it, letting exceptions reach the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FastVSL.Utils.Text;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.DesignTemplates
{
	[Obsolete()]
	public class DesignTemplateManager
	{
		public const string TEMPLATES_ROOT_PROPERTY_NAME = "Templates";
		private const string _TEMPLATES_FILENAME = "/Data/design_templates.json";
		private static DesignTemplateManager _instance;
		private readonly IList<DesignTemplate> _templateList = new List<DesignTemplate>();

		[NotNull]
		public static DesignTemplate Create(PatternType type)
		{
			switch (type)
			{
				case PatternType.Image:
					return new ImageDesignTemplate();
				case PatternType.Solid:
					return new SolidDesignTemplate();
				case PatternType.Gradient:
					return new GradientDesignTemplate();
				case PatternType.Preset:
					return new PresetDesignTemplate();
				case PatternType.Kinetic:
					return new KineticDesignTemplate();
				default:
					// Any value outside the five handled types throws.
					throw new MissingComponentException("What the ...?");
			}
		}

		public void ReloadTemplates()
		{
			_templateList.Clear();
			LoadTemplates();
		}

		private void LoadTemplates()
		{
			var jsonContent = File.ReadAllText(TemplatesPath);
			var root = JsonUtils.FromString(jsonContent);
			var jsonList = root[TEMPLATES_ROOT_PROPERTY_NAME] as List<object>;

			// Each element is cast to a dictionary; an element of another type throws
			// InvalidCastException.
			foreach (Dictionary<string, object> template in jsonList)
			{
				var json = JsonUtils.FromDictionary(template);
				if (json == null)
				{
					continue;
				}

				// Parsing ignores case, so "gradient" and "Gradient" both give
				// PatternType.Gradient; an unknown name throws ArgumentException.
				var type = (PatternType) Enum.Parse(typeof(PatternType), json[DesignTemplate.TYPE_PROPERTY_NAME].ToString(), true);

				DesignTemplate designTemplate = Create(type);
				designTemplate.FromObject(json);
				_templateList.Add(designTemplate);
			}
		}

		public static DesignTemplateManager Instance
		{
			get
			{
				return _instance ?? (_instance = new DesignTemplateManager());
			}
		}

		public static string TemplatesPath
		{
			get
			{
				// Gives the streaming assets path followed by "/Data/design_templates.json".
				return Application.streamingAssetsPath + _TEMPLATES_FILENAME;
			}
		}

		[NotNull]
		public IEnumerable<DesignTemplate> Templates
		{
			get
			{
				// A load is tried only while the list is empty. If a load fails partway, the
				// templates added before the failure stay, and later reads don't retry.
				if (_templateList.Count == 0)
				{
					try
					{
						LoadTemplates();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}

				return _templateList;
			}
		}
	}
}
