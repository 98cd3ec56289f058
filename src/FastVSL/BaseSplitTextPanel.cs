/*
 * Base for panels that show and hide by switching their GameObject on and off. ShowPanel also
 * selects and activates the serialized input field, so typing goes straight to it.
 */
using TMPro;
using UnityEngine;

namespace FastVSL
{
    public abstract class BaseSplitTextPanel : MonoBehaviour
    {
        [SerializeField]
        protected InputFieldMod InputFieldComponent;

        public abstract void Initialize();

        protected void HidePanel()
        {
            gameObject.SetActive(false);
        }

        public virtual void ShowPanel()
        {
            gameObject.SetActive(true);
            InputFieldComponent.InputField.Select();
            InputFieldComponent.InputField.ActivateInputField();
        }
    }
}
