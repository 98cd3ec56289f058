/*
 * Scene panel reached through a static Instance, which the component that wakes last sets;
 * ShowHide activates or deactivates the panel.
 */
using UnityEngine;

namespace FastVSL.Audio
{
    public class AudioActivityIndicator : MonoBehaviour
    {
        public static AudioActivityIndicator Instance;

        [SerializeField]
        private GameObject panel;

        private void Awake()
        {
            Instance = this;
        }

        public void ShowHide(bool value)
        {
            panel.SetActive(value);
        }
    }
}
