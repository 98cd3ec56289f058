/*
 * Applies the clicked template from an accordion panel: to every slide as one undo group when the
 * slides manager is in bulk mode, otherwise to the selected slide only. When any slide actually
 * changed, the cell is asked to create a new template. Before cells are added or removed, an open
 * accordion's preferred height is reset so it follows its content.
 */
using FastVSL.DesignTemplates;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace FastVSL.UI.DesignSettings {
  [RequireComponent (typeof( AccordionElement ) )]
  public class PanelToChangeDesignTemplate : BaseStaticDesignPanel {
    AccordionElement _accordion;
    LayoutElement _accordionLayoutElement;

    void Awake() {
      _accordion = GetComponent<AccordionElement>();
      _accordionLayoutElement = _accordion.GetComponent<LayoutElement>();
    }

    [UsedImplicitly]
    public override void OnCellSelected( BaseDesignCell cell ) {
      base.OnCellSelected( cell );

      var attributesChanged = false;
      var manager = SlidesManager.Instance;
      if( manager.BulkAction ) {
        UndoController.Singleton.BeginGroup();

        foreach( var slide in manager.Collection.OrderedData ) {
          attributesChanged |= ChangeTheme( slide, cell.PatternId );
        }

        UndoController.Singleton.FinishGroup();
      }
      else {
        attributesChanged |= ChangeTheme( manager.SelectedSlide.Data, cell.PatternId );
      }

      if( attributesChanged ) {
        cell.CreateNewTemplate();
      }
    }

    static bool ChangeTheme( SlideData data, string themeId ) {
      // Returns false without calling the manager when the slide already uses the template, so
      // unchanged slides record nothing.
      if( data.TemplateId == themeId )
        return false;

      SlidesManager.Instance.ChangeSlideTheme( data, themeId );
      return true;
    }

    protected override void CreateViewCell( TemplateBrief forPattern, string withId ) {
      EnableAutoLayouts();

      base.CreateViewCell( forPattern, withId );
    }

    protected override void RemoveCell( BaseDesignCell cell ) {
      EnableAutoLayouts();

      base.RemoveCell( cell );
    }

    private void EnableAutoLayouts() {
      if( _accordion == null )
        _accordion = GetComponent<AccordionElement>();
      
      if( _accordionLayoutElement == null )
        _accordionLayoutElement = _accordion.GetComponent<LayoutElement>();
      
      // On a LayoutElement, -1 clears the preferred height, so layout sizes the open accordion
      // from its new content.
      if( _accordion.isOn )
        _accordionLayoutElement.preferredHeight = -1;
    }
  }
}
