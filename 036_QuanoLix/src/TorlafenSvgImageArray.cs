/*
 * Wraps ArrayList so that reads through the indexer return AlfaSvgImage instead of object.
 */
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace QuanoLix {
  public class AlfaSvgImageArray : ArrayList {

    internal AlfaSvgImageArray() : base() {}

    public AlfaSvgImage this[int index] {
      get {
        // The cast throws InvalidCastException if another type was stored through the inherited
        // Add.
        return (AlfaSvgImage)base[index];
      }
      set {
        base[index] = value;
      }
    }
  }
}
