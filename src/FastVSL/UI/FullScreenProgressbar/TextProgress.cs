/*
 * Progress value that passes the given text to the overlay unchanged.
 */
namespace FastVSL.UI.FullScreenProgressbar
{
    public class TextProgress : IProgressValueModel
    {
        public TextProgress(string value)
        {
            StringValue = value;
        }

        public string StringValue {
            get;
            private set;
        }
    }
}
