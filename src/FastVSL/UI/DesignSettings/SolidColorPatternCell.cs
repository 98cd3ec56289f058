/*
 * Design cell for a single solid color. At Start it shows the default color, registers a
 * SolidDesignTemplate in the current presentation's container and wires the color picker. Picking
 * a color updates the preview live; closing the picker writes the color back into the template
 * under the cell's PatternId.
 */
using FastVSL.DesignTemplates.v2;
using FastVSL.Presentations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.DesignSettings {
  public class SolidColorPatternCell : BaseDesignCell {
    [SerializeField]
    ColorPickerButton _mainColorButton;

    [SerializeField]
    RawImage _previewImage;

    [Header("Settings for cell with solid color")]
    [SerializeField]
    Color _defaultMainColor = Color.red;

    protected override void Start() {
      base.Start();

      // In edit mode the cell registers no template and wires no callbacks.
      if( !Application.isPlaying )
        return;

      _previewImage.color = _defaultMainColor;
      CreateNewTemplate();

      _mainColorButton.SelectedColor = _defaultMainColor;
      _mainColorButton.OnColorChangedCallback = color => { _previewImage.color = color; };
      _mainColorButton.OnExitCallback = () => {
                                          //* save data of pattern with last user settings
                                          var solidPattern = Presentation.Current.Container.Get<DesignTemplate>( PatternId ) as SolidDesignTemplate;
                                          solidPattern.Color = _previewImage.color;
                                          Presentation.Current.Container.Put<string, DesignTemplate>( solidPattern, PatternId );
                                        };
    }

    /// <summary>
    /// Registers a fresh template with the current preview color and points the cell at the new id.
    /// When PatternToChangeDesignTemplate calls this after applying the cell's template, later
    /// picker edits go to the new template and leave the applied one unchanged.
    /// </summary>
    internal override void CreateNewTemplate() {
      var template = new SolidDesignTemplate { Color = _previewImage.color };
      Configure( PatternHelper.Register( template, Presentation.Current.Container ), template.Name );
    }
  }
}
