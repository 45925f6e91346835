using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// One selected item of a presentation object: the object's reference, the categories the
    /// toolbar buttons are enabled for, and, where the presentation object has them, the row and
    /// column of the item. Clipboard entries also carry the operation (copy or move) to apply.
    /// </summary>
    public class POSelection
    {
        private AlfaStrArray categories;

        public POSelection(AlfaReference aReference)
            : this(aReference, null)
        {
        }

        /// <summary>
        /// The categories are copied, so later changes to the source array do not reach the
        /// selection.
        /// </summary>
        public POSelection(AlfaReference aReference, AlfaStrArray aCategories)
        {
            Reference = aReference ?? AlfaReference.Empty;
            categories = aCategories != null ? new AlfaStrArray(aCategories) : new AlfaStrArray();
        }

        public AlfaReference Reference { get; set; }

        /// <summary>
        /// Never null.
        /// </summary>
        public AlfaStrArray Categories
        {
            get { return categories; }
            set { categories = value ?? new AlfaStrArray(); }
        }

        /// <summary>
        /// Row of the item, -1 where the presentation object has no rows.
        /// </summary>
        public int Row { get; set; } = -1;

        /// <summary>
        /// Column of the item, -1 where the presentation object has no columns.
        /// </summary>
        public int Column { get; set; } = -1;

        /// <summary>
        /// The operation the selection was taken for, e.g. Copy or Move for clipboard entries.
        /// </summary>
        public ButtonOperation Operation { get; set; }

        /// <summary>
        /// Free data of the row the item comes from.
        /// </summary>
        public object UserData { get; set; }
    }
}
