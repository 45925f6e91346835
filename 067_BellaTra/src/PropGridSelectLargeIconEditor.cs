/*
 * Three icon-selection editors for the property grid, each running the
 * AlfaPropGridSelectIconEditor constructor and then setting its own iconType (Large, Free or
 * OriginalImage), so they differ from the base editor only in that value.
 */
using QuanoLix;
using AlfaCore;

namespace BellaTra {
  public class AlfaPropGridSelectLargeIconEditor : AlfaPropGridSelectIconEditor {
    public AlfaPropGridSelectLargeIconEditor(AlfaModelSource aMS) : base(aMS) {
      this.iconType = AlfaIconType.Large;
    }
  }

  public class AlfaPropGridSelectFreeIconEditor : AlfaPropGridSelectIconEditor {
    public AlfaPropGridSelectFreeIconEditor(AlfaModelSource aMS) : base(aMS) {
      this.iconType = AlfaIconType.Free;
    }
  }

  public class AlfaPropGridSelectOriginalImageEditor : AlfaPropGridSelectIconEditor {
    public AlfaPropGridSelectOriginalImageEditor(AlfaModelSource aMS) : base(aMS) {
      this.iconType = AlfaIconType.OriginalImage;
    }
  }
}
