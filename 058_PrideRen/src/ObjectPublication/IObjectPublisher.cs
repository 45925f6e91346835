/*
 * Publishes an object reference under a presentation profile and XML-serialized settings,
 * producing an AlfaRefImage either synchronously or asynchronously. The same three inputs also
 * drive a preparation check and a report of the database tables the publication uses, and DocInfo
 * exposes the publication info.
 */
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;

namespace PrideRen.ObjectPublication
{
	public interface IObjectPublisher
	{
		AlfaRefImage PublishObject(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings);

		Task<AlfaRefImage> PublishObjectAsync(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings);
		bool PreparePublishing(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings);
		ObjectPublishInfo DocInfo { get; }
		DatabaseTablesUsage GetPublishingObjectDatabaseTablesUsage(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings);
	}
}
