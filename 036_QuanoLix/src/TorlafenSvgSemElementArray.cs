/*
 * Wraps ArrayList so that reads through the indexer return AlfaSvgSemElement instead of object.
 */
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace QuanoLix {
  public class AlfaSvgSemElementArray : ArrayList {

    internal AlfaSvgSemElementArray() : base() {}

    public AlfaSvgSemElement this[int index] {
      get {
        return (AlfaSvgSemElement)base[index];
      }
      // The setter takes only AlfaSvgSemElement, but the inherited Add and Insert still accept any
      // object.
      set {
        base[index] = value;
      }
    }
  }
}
