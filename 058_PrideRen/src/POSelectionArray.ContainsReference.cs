using QuanoLix;

namespace PrideRen
{
    public partial class POSelectionArray
    {
        /// <summary>
        /// True when one of the selected items stands for aReference.
        /// </summary>
        public bool Contains(AlfaReference aReference)
        {
            return Exists(item => item.Reference == aReference);
        }
    }
}
