using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Plain holder pairing a bookmark reference with its display name. Nothing is validated, so
    /// either property may be set to any value, including null.
    /// </summary>
    public class CollaborationBookmarkInfo
    {

        /// <summary>
        /// Defaults to TorlafenReference.Empty and an empty name, so a default-built instance never
        /// returns null.
        /// </summary>
        private AlfaReference reference = AlfaReference.Empty;
        private string name = "";

        public CollaborationBookmarkInfo() { }

        public CollaborationBookmarkInfo(AlfaReference aRef)
        {
            this.reference = aRef;
        }

        public CollaborationBookmarkInfo(AlfaReference aRef, string aName)
        {
            this.reference = aRef;
            this.name = aName;
        }

        public AlfaReference Reference { get { return reference; } set { reference = value; } }

        public string Name { get { return name; } set { name = value; } }



    }
}
