using System;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Settings for one generation run: base references, single or split output, test mode and
	/// upload.
	/// </summary>
	[Obsolete("Not used yet")]
	public class AlfaPublicationGenerationInfo
	{
		AlfaPublicationDef publicationDef;
		
		AlfaRefArray baseRefArray;

		bool bUploadToIDocs; // if rendererd presentations should be uploaded to IDOCs
		bool bSingleDocument = true; //if single document should be created from the entire tree.

		bool bTestDocument = true; //if test document should be generated.
		public AlfaPublicationGenerationInfo(AlfaPublicationDef aPublicationDef)
		{
			this.publicationDef = aPublicationDef;
		}

		public AlfaRefArray BaseReferences
		{
			get { return this.baseRefArray; }
			set { this.baseRefArray = value; }
		}

		public bool SingleDocument
		{
			get { return this.bSingleDocument; }
			set { this.bSingleDocument = value; }
		}

		public bool IsTestDocument
		{
			get { return this.bTestDocument; }
			set { this.bTestDocument = value; }
		}
		
		public bool UploadToIDocs
		{
			get { return this.bUploadToIDocs; }
			set { this.bUploadToIDocs = value;}
		}

	}
}
