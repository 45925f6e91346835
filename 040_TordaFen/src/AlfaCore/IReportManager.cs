using QuanoLix;
using MibeNor;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace AlfaCore
{
    /// <summary>
    /// Byte-backed; Success is 0 and every other value is its own bit, so results can be combined,
    /// e.g. Locked | Changed = 36.
    /// </summary>
    public enum IRFlag : byte
	{
		Success   = 0, 
		Deleted   = 1,
		NotFound  = 2,
		Locked    = 4,
		New       = 8,
		BadRef    = 16,
		Changed   = 32,
	}
	//==========================
	public interface IReportDesignManager: IReportRuntimeManager, IAlfaXmlSerializable 
	{
		/// <summary>
		/// Extends IReportRuntimeManager and IAlfaXmlSerializable, so implementations also provide
		/// runtime lookup, Clear and XML serialization.
		/// </summary>
		AlfaReportArray   Reports { get; }
		AlfaReportFolderArray ReportFolders { get; }
		AlfaReportTemplateArray Templates{ get; }
		AlfaRefArray RemovedObjects{get;}

		void ReadFromDatabase();
		void SaveIntoDatabase();
		void SaveIntoDatabase (bool bTranslate);                                // Overload with the option of translation the report and its folders
		/// <summary>
		/// updateInfo is optional and defaults to null.
		/// </summary>
		void MergeContent(IReportDesignManager srcManager, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null);
		AlfaReportTree RescanHierarchyByParentNames();                              // Deduce hierarchy from parent names; user names are not touched
		void GetRootFolders(AlfaReportFolderArray rootFolders);                     // returns root folders from the property hierarchy and seqId
		void GetRootReports(AlfaReportArray rootReports);                           // returns root reports from the property hierarchy and seqId
		void AddFolder(AlfaReportFolder aFolder);                                   // No parent assigned.
		void RemoveFolder(AlfaReportFolder aFolder);                                // It is removed only from the memory! No DB calls inside
		void AddReport(AlfaReport aReport);                                         // No folder assigned.
		void RemoveReport(AlfaReport aReport);                                      // It is removed only from the memory! No DB calls inside
		void MakeRoot(AlfaReportBase anObj);
		void ChangeParent(AlfaReportBase anObj, AlfaReportFolder newParent);
		void RenameReportUsedInOtherReports(string oldName, string newName);        // recursively
		
		void RescanParentNamesByHierarchy();                                        // ignore current parent names and set them according to the hierarchical structure
		void UpdateTranslation();                                                   // Save content translation template to vocabulary
		
		// Following functions are needed just because of PowerReports, because they implement the class reports differently.
		void ChangeObject(object anObj);			// Notify that the object was changed by the class designer, e.g. the table on which it is based is introduced now.	
								
		void WriteXml(string aPath);                // Output contents as xml file - for analysis and archivation purpose

		IEnumerable<MetamodelObjectIdentifier> GetReportsUseByEditableClassViewReport(AlfaReport aReport);
		IEnumerable<MetamodelObjectIdentifier> GetReportsUseByCaptureReport(AlfaReport aReport);
		void ClearReportHash();
		/// <summary>
		/// toDelete defaults to null, so IsEmpty() can be called with no arguments.
		/// </summary>
		bool IsEmpty (AlfaMMUpdateObjectInfoArray toDelete = null);
		void RenameClass(string anOldName, string aNewName);
		string GetUniqueReportName(string aName);
		string GetUniqueFolderName(string aName);
		/// <summary>
		/// fromCulture is optional and defaults to null.
		/// </summary>
		string UpdateConfigTexts(AlfaMMCulture fromCulture = null);

		void RemoveConfiguration();
	}

	//==========================
	public interface IReportRuntimeManager 
	{
		void ReadFromDatabaseForRuntime();
		void Clear();
		/// <summary>
		/// Overloaded: a report is looked up either by name or by AlfaReference.
		/// </summary>
		AlfaReport GetReport(string aReportName);
		AlfaReport GetReport(AlfaReference aReportRef);
		bool HasAssistant(AlfaReport aReport);
		/// <summary>
		/// Takes the new resolver and hands an ILoadedReportsResolver back to the caller.
		/// </summary>
		AlfaReportManager.ILoadedReportsResolver ReplaceLoadedReportResolver(AlfaReportManager.ILoadedReportsResolver aNewResolver);
		/// <summary>
		/// These are get-only strings; this interface offers no way to set them.
		/// </summary>
		string Assembly { get; }
		string SqlReportAssemblyClass { get; }
		string CustomReportAssemblyClass { get; }
		string ExplorerReportAssemblyClass { get; }
		string CaptureReportAssemblyClass { get; }
		string DataWorkbenchAsmClass { get; }
	}
}
