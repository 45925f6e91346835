using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Implements translated multivalues
    /// </summary>
    public class AlfaTrCValue : AlfaTrValue
    {
        /// <summary>
        /// Values of the multivalue
        /// </summary>
        private AlfaStrArray datumArray;

        public AlfaTrCValue()
        {
        }

        public AlfaTrCValue(int aCultureID) : base("", aCultureID)
        {
        }

        #region Properties

        /// <summary>
        /// Accessor for the list of values of the multivalue
        /// </summary>
        public AlfaStrArray DatumArray
        {
            get
            {
                if (datumArray == null)
                    datumArray = new AlfaStrArray();

                return datumArray;
            }
        }

        /// <summary>
        /// String representation of the values of the multivalue
        /// </summary>
        public override string Datum
        {
            get
            {
                if (datumArray == null)
                    return "";

                return datumArray.ToString();
            }
        }

        #endregion Properties

        /// <summary>
        /// Indication if the multivalue is defined or not
        /// </summary>
        public override bool Defined()
        {
            return ((datumArray != null) && (datumArray.Count > 0));
        }

        /// <summary>
        /// method for getting a string representation
        /// </summary>
        public override string ToString()
        {
            if (datumArray == null)
                return "";

            return datumArray.ToString();
        }
    }
}
