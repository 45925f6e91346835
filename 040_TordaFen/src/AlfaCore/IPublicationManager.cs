/*
 * Publication managers, plus two handler delegates: one takes a publication node and the other a
 * publication definition. The design manager extends the runtime manager, so any design
 * implementation must also provide Clear. The design side holds the in-memory list of
 * publications, reads it from the database and saves it back, and merges content from another
 * manager with replace and system flags. It also supplies unique publication and template names,
 * template lookup by guid, the publication groups, entries by template, and parent entries.
 */
using QuanoLix;

namespace AlfaCore
{
    public delegate void PublicationNodeEventHandler(IAlfaPublicationNode aNode);
	public delegate void PublicationInfoEventHandler(AlfaPublicationDef aPublication);
    
	#region IPublicationDesignManager

	/// <summary>
	/// Summary description for IPublicationDesignManager.
	/// </summary>
	public interface IPublicationDesignManager : IPublicationRuntimeManager
	{
		AlfaPublicationDefArray Publications { get; }

		void ReadFromDatabase();
		void SaveIntoDatabase(bool bTranslate = false);
		/// <summary>
		/// Saves a single publication; unlike the bulk overload, it returns a bool and has no
		/// default for the translate flag.
		/// </summary>
		bool SaveIntoDatabase(AlfaPublicationDef aPublication, bool bTranslate);
		void RemoveTemplateAssociations(AlfaPublicationTemplateInfo aTemplateInfo, bool bRemoveTemplateFromPublication);
		void RemovePublication(AlfaPublicationDef aPublication);
		void MergeContent(AlfaPublicationManager srcManager, bool bReplace, bool bSystem);
		string GetUniqueTemplateName(AlfaPublicationDef aParentPublication, AlfaPublicationTemplateInfo aTemplate);
		string GetUniquePublicationName(AlfaPublicationDef aReferencePublication);
		AlfaPublicationTemplateInfo GetTemplateByGuid(string aGuid);
		AlfaStrArray GetPublicationGroups();
		AlfaPublicationEntryArray GetPublicationEntriesByTemplate(AlfaPublicationTemplateInfo tInfo);
		AlfaPublicationEntry GetParentEntry(AlfaMappingInfo aMappingInfo);
		void EnsureEntryNames(AlfaPublicationDef aPublication, AlfaPublicationEntry aReferenceEntry);
		AlfaPublicationDef AddPublication();
	}
	#endregion // IPublicationDesignManager

	#region IPublicationRuntimeManager

	/// <summary>
	/// Summary description for IPublicationRuntimeManager.
	/// </summary>
	public interface IPublicationRuntimeManager
	{
		void Clear();
	}
	#endregion // IPublicationRuntimeManager
}
