using AlfaCore;
using QuanoLix;

namespace PrideRen.ObjectPublication
{
    /// <summary>
    /// Publishes the object a profile shows: creates the publisher for the profile (the object
    /// profile publisher, which hands a PowerPoint document on to the PowerPoint publisher itself)
    /// and runs it on the profile's base object.
    /// </summary>
    public class ObjectViewPublishingManager
    {
        private readonly IAlfaContext cntx;

        public ObjectViewPublishingManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        /// <summary>The publisher for the profile; null without a profile.</summary>
        public IObjectPublisher CreatePublisher(AlfaPresentationProfile aProfile)
        {
            if (aProfile == null)
                return null;
            return new ObjectProfilePublisher(cntx);
        }

        /// <summary>
        /// Publishes the profile's base object with the default publication settings and returns
        /// the published document (its reference and image).
        /// </summary>
        public AlfaRefImage PublishObject(AlfaPresentationProfile aProfile)
        {
            IObjectPublisher publisher = CreatePublisher(aProfile);
            if (publisher == null)
                throw new AlfaException(Tr.Translate("Could not publish the object."));
            return publisher.PublishObject(aProfile.BaseReference, aProfile, null);
        }
    }
}
