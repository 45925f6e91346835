/*
 * Pairs an object reference with a name-value collection. The one-argument constructor keeps the
 * empty collection created by the field initializer. Values has no setter, so only the
 * two-argument constructor can supply a different collection.
 */
using QuanoLix;


namespace PrideRen
{
    public class AlfaItemPreview
    {
        #region Private

        private AlfaReference reference = AlfaReference.Empty;        
        private AlfaNameValueCollection values = new AlfaNameValueCollection();
        
        #endregion

        #region Constructors

        public AlfaItemPreview(AlfaReference aRef, AlfaNameValueCollection aValues)
        {
            reference = aRef;
            values = aValues;	
        }

        public AlfaItemPreview(AlfaReference aRef)
        {
            reference = aRef;
        }
        #endregion
        #region Public

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public AlfaNameValueCollection Values
        {
            get { return values; }
        }
        #endregion

    }
}
