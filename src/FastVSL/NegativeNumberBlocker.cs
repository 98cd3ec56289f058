/*
 * Strips a leading minus sign from the text of the InputField on the same GameObject each time
 * OnValueChanged is called with that text.
 */
using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.UI;

using WebSocketSharp;

namespace FastVSL
{
    [RequireComponent(typeof(InputField))]
    public class NegativeNumberBlocker : MonoBehaviour
    {
        private InputField _field;

        private void Awake()
        {
            _field = GetComponent<InputField>();
        }

        [UsedImplicitly]
        public void OnValueChanged(string value)
        {
            // Null or empty text has no first character to check, so it is left alone.
            if (value.IsNullOrEmpty()) return;
            if (value[0].Equals('-'))
            {
                // Only the first character is removed, so "-5" becomes "5" and "--5" becomes "-5".
                _field.text = value.Remove(0, 1);
            }
        }
    }
}
