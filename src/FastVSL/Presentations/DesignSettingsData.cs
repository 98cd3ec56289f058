/*
 * Serializable set of design choices: text style and template identifiers, plus an animation, font
 * and text colour that each have defaults.
 */
using UnityEngine;

namespace FastVSL.Presentations
{
    [System.Serializable]
    public class DesignSettingsData
    {
        public string TypeTextStyle;
        public string TemplateId;
        public string AnimationName = "None";
        public string FontName = "Arial rounded MT Bold";
        public Color TextColor = Color.white;
    }
}
