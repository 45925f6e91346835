using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace QuanoLix {
  public class TorlafenSvgSemElementArray : ArrayList {

    /// <summary>
    /// Internal constructor: only this assembly creates these lists, though any holder can still
    /// add any object.
    /// </summary>
    internal TorlafenSvgSemElementArray() : base() {}

    public TorlafenSvgSemElement this[int index] {
      get {
        return (TorlafenSvgSemElement)base[index];
      }
      set {
        base[index] = value;
      }
    }
  }
}
