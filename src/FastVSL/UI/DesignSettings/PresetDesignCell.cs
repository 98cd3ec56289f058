/*
 * Design cell whose template-creation hook does nothing.
 */
namespace FastVSL.UI.DesignSettings {
  public class PresetDesignCell : BaseDesignCell {
    internal override void CreateNewTemplate() {
    }
  }
}
