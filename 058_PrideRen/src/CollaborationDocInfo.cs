/*
 * Pairs a reference with a name in a mutable holder whose properties read and write the two fields
 * directly.
 */
using QuanoLix;

namespace PrideRen
{
    public class CollaborationDocInfo
    {

        /// <summary>
        /// The initializers give AlfaReference.Empty and an empty name wherever a constructor
        /// leaves a field unset.
        /// </summary>
        private AlfaReference reference = AlfaReference.Empty;
        private string name = "";

        public CollaborationDocInfo() { }

        public CollaborationDocInfo(AlfaReference aRef)
        {
            this.reference = aRef;
        }

        public CollaborationDocInfo(AlfaReference aRef, string aName)
        {
            this.reference = aRef;
            this.name = aName;
        }

        public AlfaReference Reference { get { return reference; } set { reference = value; } }

        public string Name { get { return name; } set { name = value; } }



    }
}
