/*
 * Design panel that shows and hides its own game object around the base open and close logic, and
 * saves a selected cell's pattern id as the template id in the current presentation's design
 * settings.
 */
using UnityEngine;

using FastVSL.Presentations;
using FastVSL.Core.Data;

namespace FastVSL.UI.DesignSettings
{
    public class StaticDesignPanel : BaseStaticDesignPanel
    {
        public override void Open()
        {
            gameObject.SetActive(true);
            base.Open();
        }

        public override void Close()
        {
            gameObject.SetActive(false);
            base.Close();
        }

        public override void OnCellSelected(BaseDesignCell cell)
        {
            base.OnCellSelected(cell);
            // Reads the settings, changes the template id and puts them back, so the container
            // holds the new value.
            var container = Presentation.Current.Container;
            var designSettingsData = container.Get<DesignSettingsData>();
            designSettingsData.TemplateId = cell.PatternId;
            container.Put(designSettingsData);
        }
    }
}
