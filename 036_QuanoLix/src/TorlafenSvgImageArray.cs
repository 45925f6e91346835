using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace QuanoLix {
  public class TorlafenSvgImageArray : ArrayList {

    internal TorlafenSvgImageArray() : base() {}

    public TorlafenSvgImage this[int index] {
      get {
        // The cast throws InvalidCastException if an item of another type was added through the
        // inherited untyped Add.
        return (TorlafenSvgImage)base[index];
      }
      set {
        base[index] = value;
      }
    }
  }
}
