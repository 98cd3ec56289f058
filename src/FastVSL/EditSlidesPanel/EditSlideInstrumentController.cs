/*
 * Registers one shared instance and, each time a presentation loads, switches the editing tools by
 * its kinetic mode. In kinetic mode the design panel is shown and the classic slide tools are
 * hidden, and otherwise the reverse.
 */
using FastVSL.TextPanel;
using UnityEngine;
using UnityEngine.Events;


namespace FastVSL.EditSlidesPanel
{

    public class EditSlideInstrumentController : MonoBehaviour
    {
        [SerializeField] private EditSlidesPanel _editSlidesPanel;
        internal EditSlidesPanel EditSlidesPanel { get { return this._editSlidesPanel; } }

        [SerializeField] private ElementsPanel _elementsPanel;
        internal ElementsPanel ElementsPanel { get { return this._elementsPanel; } }

        [SerializeField] private GameObject _instrumentsDummy;

        [SerializeField] private GameObject _instrumentsPanel;


        public static EditSlideInstrumentController Instance { get; private set; }
        
        private void Awake()
        {
            // Only the first instance to wake becomes Instance; any later one still registers its
            // own load listener below.
            if (Instance == null) Instance = this;
            // The listener runs on every presentation load, so the visible tool set always follows
            // the presentation most recently loaded.
            FastVSL.Presentations.Presentation.Current.AddLoadListener((presentation) =>
            {
                _editSlidesPanel.ShowHideDesignPanel(presentation.IsKineticModeEnabled);
                ShowHideClassicSlidesInstruments(!presentation.IsKineticModeEnabled);
            }
            );
        }

        private void ShowHideClassicSlidesInstruments(bool isVisible)
        {
            // The dummy and the panel are always toggled together, so they are never in different
            // visibility states.
            _instrumentsDummy.SetActive(isVisible);
            _instrumentsPanel.SetActive(isVisible);
        }
    }
}
