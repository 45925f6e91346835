/*
 * Attaches web links and documents to an object through the context: a web link becomes a new
 * ALFA_URI instance holding its title, URL and owning object, whose reference is returned for
 * later use with DeleteWebLink, while documents are linked and unlinked through the object's
 * Documents relation.
 */
using AlfaCore;
using QuanoLix;
using ObdaLix;

namespace ITPlanSolution
{
	[AlfaClass("SolutionManagerHandler")]
	public class AttachmentManager : SolutionManager
	{
		public AttachmentManager(AlfaCore.IAlfaContext aCntx) : base(aCntx)
		{
		}

		public AttachmentManager()
		{		
		}

		public QuanoLix.AlfaReference CreateWebLink( QuanoLix.AlfaReference objRef, string aTitle, string anURL )
		{
			AlfaCore.AlfaInstance anURI = this.Cntx.CreateInstance("ALFA_URI");
			anURI.PutValue("NAME", aTitle );
			anURI.PutValue("LINK", anURL );
			anURI.PutValue("OBJECT", objRef );
			return anURI.Reference;
		}

		public void DeleteWebLink( QuanoLix.AlfaReference webLinkRef )
		{
			this.Cntx.DeleteInstance(webLinkRef);
		}

		public void AttachIDoc( QuanoLix.AlfaReference objRef, QuanoLix.AlfaReference idocRef )
		{
			Cntx.AddRelation(objRef, "Documents", idocRef);
		}

		public void DetachIDoc( QuanoLix.AlfaReference objRef, QuanoLix.AlfaReference idocRef )
		{
			Cntx.RemoveRelation(objRef, "Documents", idocRef);
		}
	}
}
