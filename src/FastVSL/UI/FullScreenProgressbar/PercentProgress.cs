using System;

namespace FastVSL.UI.FullScreenProgressbar
{
    public class PercentProgress : IProgressValueModel
    {
        public PercentProgress(float minValue, float maxValue, float currentValue)
        {
            // Equal min and max pass this check and show as complete, e.g. zero out of zero items.
            if (maxValue < minValue)
            {
                throw new Exception(Internationalization.Localization.Localize("Max value smaller than minimum value"));
            }
            // For example, min 0, max 200, current 50 gives "25%".
            StringValue = string.Format("{0:0}%", maxValue > minValue ? 100 * (currentValue - minValue) / (maxValue - minValue) : 100);
        }

        public string StringValue {
            get;
            private set;
        }
    }
}
