/*
 * Read-only view of a JSON API error object. JsonApi fills the private fields by reflection,
 * matching keys such as title or detail to the underscored fields, and the properties only expose
 * them. A field stays null when its key is absent.
 */
using JetBrains.Annotations;

namespace FastVSL.Utils.JsonApi
{
    public class JsonApiError
    {
        public JsonApiError()
        {
        }

        public string Id
        {
            get { return _id; }
        }

        public string Status
        {
            get { return _status; }
        }

        public string Code
        {
            get { return _code; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string Detail
        {
            get { return _detail; }
        }

        //Set by the json parser only.
        [UsedImplicitly]
        private string _code;

        [UsedImplicitly]
        private string _detail;

        [UsedImplicitly]
        private string _id;

        [UsedImplicitly]
        private string _status;

        [UsedImplicitly]
        private string _title;
    }
}
