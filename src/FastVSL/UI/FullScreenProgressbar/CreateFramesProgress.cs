/*
 * Progress value shown as a frame count, e.g. current 3 and max 10 give "3/10 frame".
 */
namespace FastVSL.UI.FullScreenProgressbar
{
    public class CreateFramesProgress : IProgressValueModel
    {
        public CreateFramesProgress(int currentValue, int maxValue)
        {
            StringValue = string.Format("{0}/{1} frame", currentValue, maxValue); 
        }

        public string StringValue {
            get;
            private set;
        }
    }
}
