using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Dialog data for the string selector dialog: the strings offered and, once the dialog is
    /// confirmed, the index of the chosen one (-1 while nothing was chosen).
    /// </summary>
    public class StringSelectorDialogData : SystemDialogData
    {
        private readonly string label;
        private readonly AlfaStrArray array;

        public StringSelectorDialogData(string dlgCaption, string aLabel, AlfaStrArray anArray) : base(dlgCaption)
        {
            label = aLabel;
            array = anArray;
            SelectedIndex = -1;
        }

        /// <summary>
        /// Text describing what is to be selected.
        /// </summary>
        public string Label
        {
            get { return label; }
        }

        /// <summary>
        /// The strings to choose from.
        /// </summary>
        public AlfaStrArray Array
        {
            get { return array; }
        }

        /// <summary>
        /// Index in <see cref="Array"/> of the selected string, or -1.
        /// </summary>
        public int SelectedIndex { get; set; }
    }
}
