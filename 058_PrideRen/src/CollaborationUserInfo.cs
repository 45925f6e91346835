using QuanoLix;
using System;

namespace PrideRen
{
    /// <summary>
    /// Cached display data of a user taking part in a topic: the user's reference, the name shown
    /// and the file name of the user's picture in the runtime temp folder ("" when none).
    /// </summary>
    public class CollaborationUserInfo
    {
        public CollaborationUserInfo(AlfaReference aRef)
        {
            reference = aRef;
        }

        protected AlfaReference reference = AlfaReference.Empty;
        protected string name = "";
        protected string picture = "";

        public AlfaReference Reference
        {
            get { return reference; }
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public string Picture
        {
            get { return picture; }
            set { picture = value ?? ""; }
        }
    }
}
