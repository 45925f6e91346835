/*
 * Keeps the state that gantt items and connections share: an id, a tag, the scheme, the reference
 * image, a layout rectangle, a visual rectangle, categories and a hint. OffsetToScroll moves both
 * rectangles against the scroll offset, and ContainsVisualPoint tests the visual one. Subclasses
 * extend both methods and override Hint and Dispose.
 */
namespace PrideRen {
    using AlfaCore;
    using QuanoLix;
    using System.Drawing;

    public class AlfaGanttItemBase {
        protected int id;
        protected object tag;
        protected AlfaGuiScheme guiScheme;
        protected AlfaRefImage refImage = new AlfaRefImage();
        /// <summary>
        /// -1 is the starting value until Stereotype is set.
        /// </summary>
        protected int stereotype = -1;
        protected AlfaStrArray categories = new AlfaStrArray();
        protected Rectangle rect = new Rectangle(0,0,0,0);
        protected string hint = "";
        /// <summary>
        /// ContainsVisualPoint uses only this rectangle, not rect.
        /// </summary>
        protected Rectangle visualRect = new Rectangle(0,0,0,0);

        public AlfaGanttItemBase(AlfaGuiScheme aGuiScheme) {
            guiScheme = aGuiScheme;
        }

        /// <summary>
        /// A null image keeps the default empty TorlafenRefImage, so refImage is not null after
        /// construction. The setter can still assign null.
        /// </summary>
        public AlfaGanttItemBase(AlfaGuiScheme aGuiScheme,AlfaRefImage aRefImage)
            : this(aGuiScheme) {
            if (aRefImage != null) {
                refImage = aRefImage;
            }
        }

        public AlfaRefImage RefImage { // read-write property
            get {
                return refImage;
            }
            set {
                refImage = value;
            }
        }
        public int Stereotype {
            get {
                return stereotype;
            }
            set {
                stereotype = value;
            }
        }

        public object Tag { // read-write property
            get {
                return tag;
            }
            set {
                tag = value;
            }
        }

        public int ID { // read-write property
            get {
                return id;
            }
            set {
                id = value;
            }
        }

        public Rectangle Rectangle { // read-write property
            get {
                return rect;
            }
            set {
                rect = value;
            }
        }

        public AlfaStrArray Categories {
            get { return categories; }
        }

        /// <summary>
        /// A hint set through the setter wins; otherwise the result is the image text, or an empty
        /// string when there is no image.
        /// </summary>
        public virtual string Hint { // read-write property
            get {
                if (hint != "")
                    return hint;
                string result = "";
                if (this.refImage != null && this.refImage.Image != "")
                    result += this.refImage.Image;
                return result;
            }
            set {
                hint = value;
            }
        }

        public Rectangle VisualRect { // read-write property
            get {
                return visualRect;
            }
            set {
                visualRect = value;
            }
        }

        public virtual void Dispose() {
        }

        /// <summary>
        /// Subtracts the offset, so scrolling right by 10 moves X from 50 to 40. The Rectangle
        /// fields are changed in place; going through the Rectangle property would change only a
        /// copy.
        /// </summary>
        public virtual void OffsetToScroll(Size offset) {
            rect.X -= offset.Width;
            rect.Y -= offset.Height;
            visualRect.X -= offset.Width;
            visualRect.Y -= offset.Height;
        }

        public virtual bool ContainsVisualPoint(Point aPoint) {
            return visualRect.Contains(aPoint);
        }
    }
}
