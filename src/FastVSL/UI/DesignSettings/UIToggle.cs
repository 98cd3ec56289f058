/*
 * Toggle that joins the toggle group of its nearest parent on Start, tints its target graphic with
 * a selected or unselected color whenever its value changes, and raises an extra event after each
 * pointer click.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace FastVSL.UI.DesignSettings
{
    [Serializable]
    public class UIToggle : Toggle
    {
        [Header("UIToggle Settigns")]
        [SerializeField]
        private Color _selectedColor = Color.white;
        [SerializeField]
        private Color _unselectedColor = Color.black;

        public UnityEvent OnClickToggle;

        protected override void Start()
        {
            base.Start();
            // GetComponentInParent also checks this object itself; the group is assigned at
            // runtime, replacing any group set in the inspector.
            group = GetComponentInParent<ToggleGroup>();
            // The tint is applied only on value changes, so the graphic keeps its editor color
            // until the first change.
            onValueChanged.AddListener(delegate (bool state)
            {
                if(targetGraphic == null)
                {
                    return;
                }

                targetGraphic.color = state ? _selectedColor : _unselectedColor;
            }
           );
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            if(OnClickToggle != null)
            {
                OnClickToggle.Invoke();
            }
        }
    }
}
