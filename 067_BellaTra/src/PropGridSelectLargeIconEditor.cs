using QuanoLix;
using TorlafenCore;

namespace BellaTra {
  /// <summary>
  /// Each subclass only fixes the icon kind the base selector offers, set after the base
  /// constructor has run.
  /// </summary>
  public class TorlafenPropGridSelectLargeIconEditor : TorlafenPropGridSelectIconEditor {
    public TorlafenPropGridSelectLargeIconEditor(TorlafenModelSource aMS) : base(aMS) {
      this.iconType = TorlafenIconType.Large;
    }
  }

  public class TorlafenPropGridSelectFreeIconEditor : TorlafenPropGridSelectIconEditor {
    public TorlafenPropGridSelectFreeIconEditor(TorlafenModelSource aMS) : base(aMS) {
      this.iconType = TorlafenIconType.Free;
    }
  }

  public class TorlafenPropGridSelectOriginalImageEditor : TorlafenPropGridSelectIconEditor {
    public TorlafenPropGridSelectOriginalImageEditor(TorlafenModelSource aMS) : base(aMS) {
      this.iconType = TorlafenIconType.OriginalImage;
    }
  }
}
