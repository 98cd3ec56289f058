/*
 * Opens the serialized URL when the button's click handler fires, and logs an editor error from
 * OnValidate when no URL is set.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.UI.Dashboard
{
    public class UrlButtonCotroller : MonoBehaviour
    {
        [SerializeField]
        private string _url;

        private void OnValidate()
        {
            if (string.IsNullOrEmpty(_url))
            {
                Debug.LogError("No link provided");
            }
        }
        
        [UsedImplicitly]
        public void OnButtonClick()
        {
            Application.OpenURL(_url);
        }
    }
}
