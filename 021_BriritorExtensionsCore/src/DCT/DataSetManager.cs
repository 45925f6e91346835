/*
 * Static helpers that either add columns to an AlfaDataSet the caller passes in or build a new
 * data set with a fixed column layout, returning it to the caller. Every column is paired with an
 * Info.CreateColInfo entry that carries its header and display settings, so AddColumn must run
 * before the matching CreateColInfo, which is keyed by the column's position. The methods share no
 * state with each other. Headers come from DCT column descriptor types (often passed through
 * ExtensionsTr.Tr) or from literal strings, and CreatePropertyDetailsDataSet also hides, unlocks
 * or locks columns according to a property-group string.
 */
using System;
using System.Globalization;

using Briritor.Extensions.Helpers;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
  /// <summary>
  /// Holds only static methods; none of them keep state between calls, so each result depends only
  /// on its arguments.
  /// </summary>
  public class DataSetManager
  {
    /// <summary>
    /// Adds the IsValid and ErrorMsg columns only when a column of that name is not already
    /// present, so repeated calls leave an existing layout unchanged.
    /// </summary>
    public static void AddValidationColumn(AlfaDataSet ds)
    {

      // Info is created only when missing, so col info already attached to other columns survives;
      // CreateColInfo below needs a non-null Info.
      ds.Info = ds.Info?? new AlfaDataSetInfo();
      
      // The code treats a negative index from GetColIndex as "column absent".
      if (ds.GetColIndex("IsValid") < 0)
      {
        ds.AddColumn("IsValid", AlfaValueType.Bindata, false);
        // The index is read back after AddColumn because the new column's position depends on how
        // many columns ds already had; for example, a data set with 5 columns gets IsValid at
        // index 5.
        ds.Info.CreateColInfo(DCTPresentationDataSetColumn.IsValid.Header, ds.GetColIndex("IsValid"));
        // Seeds the new flag column with true; ErrorMsg below gets no starting value.
        ds.SetColumnValue("IsValid",true);
      }
      if (ds.GetColIndex("ErrorMsg") < 0)
      {
        ds.AddColumn("ErrorMsg", AlfaValueType.String, false);
        ds.Info.CreateColInfo(DCTPresentationDataSetColumn.ErrorMsg.Header, ds.GetColIndex("ErrorMsg"));
      }
    }

    /// <summary>
    /// Adds eleven string columns (Error plus ten Val* columns) with headers from
    /// DCTValidationDataSetColumn, unconditionally and without checking whether the names already
    /// exist.
    /// </summary>
    public static void AddAllValidationColumn(AlfaDataSet ds)
    {
      ds.Info = ds.Info ?? new AlfaDataSetInfo();
      // Each pair adds a column, then creates its col info at the index looked up by name, so the
      // header follows the column wherever it lands.
      ds.AddColumn("Error", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.Error.Header, ds.GetColIndex("Error"));
      ds.AddColumn("ValOperation", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.Operation.Header, ds.GetColIndex("ValOperation"));
      ds.AddColumn("ValMandatory", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.Mandatory.Header, ds.GetColIndex("ValMandatory"));
      ds.AddColumn("ValDateTime", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.DateTime.Header, ds.GetColIndex("ValDateTime"));
      ds.AddColumn("ValDataSize", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.DataSize.Header, ds.GetColIndex("ValDataSize"));
      ds.AddColumn("ValStereotype", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.Stereotype.Header, ds.GetColIndex("ValStereotype"));
      ds.AddColumn("ValEnum", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.Enum.Header, ds.GetColIndex("ValEnum"));
      ds.AddColumn("ValIndicator", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.Indicator.Header, ds.GetColIndex("ValIndicator"));
      ds.AddColumn("ValInformationFlow", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.InformationFlow.Header, ds.GetColIndex("ValInformationFlow"));
      ds.AddColumn("ValAlfaReference", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.AlfaReference.Header, ds.GetColIndex("ValAlfaReference"));
      ds.AddColumn("ValDuplicateRecord", AlfaValueType.String, false);
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.DuplicateRecord.Header, ds.GetColIndex("ValDuplicateRecord"));
    }

    /// <summary>
    /// Adds the ImageProperty column without checking for an existing one; Info is ensured after
    /// AddColumn but before CreateColInfo, which is the only step that needs it.
    /// </summary>
    public static void AddImagePropertyColumn(AlfaDataSet ds)
    {
      ds.AddColumn("ImageProperty",AlfaValueType.String, false);
      ds.Info = ds.Info ?? new AlfaDataSetInfo();
      ds.Info.CreateColInfo(DCTValidationDataSetColumn.ImageProperty.Header, ds.GetColIndex("ImageProperty"));
    }

    /// <summary>
    /// Returns at once when the column is absent, so calling it on a data set without ImageProperty
    /// changes nothing.
    /// </summary>
    public static void RemoveImagePropertyColumn(AlfaDataSet ds)
    {
      if (ds.GetColIndex("ImageProperty") == -1) return;
      // The col info is removed by column name before the column itself is removed.
      ds.RemoveColInfo("ImageProperty");
      ds.RemoveColumn("ImageProperty");
    }
     
    

    /// <summary>
    /// Builds a seventeen-column property grid; col info is created only for positions 0 to 12, so
    /// ColumnOrder, CustomProperty, CustomerProperty and PropertyGroup get none. A null or unlisted
    /// propertyGroup matches no case and leaves the default layout.
    /// </summary>
    public static AlfaDataSet CreatePropertyDetailsDataSet(IAlfaContext aCntx, String propertyGroup = null)
    {
       AlfaDataSet pPropertyDs = aCntx.CreateDataSet();
       pPropertyDs.AddColumn("Name", AlfaValueType.String, true);
       pPropertyDs.AddColumn("Caption", AlfaValueType.String, false);
       pPropertyDs.AddColumn("Mandatory", AlfaValueType.Bindata, true);
       pPropertyDs.AddColumn("Property", AlfaValueType.String, true);
       pPropertyDs.AddColumn("Include", AlfaValueType.Bindata, true);
       pPropertyDs.AddColumn("PropertyType", AlfaValueType.String, true);
       pPropertyDs.AddColumn("PropertyDetails", AlfaValueType.Memo, false);
       pPropertyDs.AddColumn("ReferenceClassFilterType", AlfaValueType.String, false);
       pPropertyDs.AddColumn("ReferenceClassFilter", AlfaValueType.String, false);
       pPropertyDs.AddColumn("ReferenceClassStereotype", AlfaValueType.Memo, false);
       pPropertyDs.AddColumn("EditHint", AlfaValueType.Memo, false);
       pPropertyDs.AddColumn("AllowAdhocCreation", AlfaValueType.Bindata, false);
       pPropertyDs.AddColumn("ReplaceOnDataLoad", AlfaValueType.Bindata, false);
       pPropertyDs.AddColumn("ColumnOrder", AlfaValueType.Integer, false);
       pPropertyDs.AddColumn("CustomProperty", AlfaValueType.Bindata, false);
       pPropertyDs.AddColumn("CustomerProperty", AlfaValueType.Bindata, false);
       pPropertyDs.AddColumn("PropertyGroup", AlfaValueType.String, false);
       
       // Any Info from CreateDataSet is replaced, so only the settings made below apply.
       pPropertyDs.Info = new AlfaDataSetInfo();
       pPropertyDs.Info.FixedColCount = 1;
       // Positions here are literals and must follow the AddColumn order above (0 Name through 12
       // ReplaceOnDataLoad); reordering those calls would attach headers to the wrong columns.
       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.CName.Header), 0);
       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.Caption.Header), 1);
       // Mandatory and Include are made editable, and a change to either is set to trigger
       // ValueChangeAction.SubmitDataSet.
       AlfaDataSetColInfo lMandatoryDesc = pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.Mandatory.Header), 2);
       lMandatoryDesc.ReadOnly = false;
       lMandatoryDesc.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.Property.Header), 3);
       AlfaDataSetColInfo lUsedDesc = pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.Include.Header), 4);
       lUsedDesc.ReadOnly = false;
       lUsedDesc.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.PropertyType.Header), 5);

       // PropertyDetails is editable with a fixed-list choice style; some groups below set it back
       // to read-only.
       AlfaDataSetColInfo lPropertyDetailsDesc = pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.PropertyDetails.Header), 6);
       lPropertyDetailsDesc.ReadOnly = false;
       lPropertyDetailsDesc.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;

       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.ReferenceClassFilterType.Header), 7);
       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.ReferenceClassFilter.Header), 8);
       // ReferenceClassStereotype gets the fixed-list style, but its ReadOnly setting is left as
       // CreateColInfo made it.
       AlfaDataSetColInfo lRefereneClassStereotypePresentationList = pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.ReferenceClassStereotype.Header), 9);
       lRefereneClassStereotypePresentationList.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;

       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.EditHint.Header), 10);

       pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.AllowAdhocCreation.Header), 11);
       // The col info is kept in a variable because the pRoleType case changes it below.
       AlfaDataSetColInfo lReplaceOnLoadDesc = pPropertyDs.Info.CreateColInfo(ExtensionsTr.Tr(DCTPropertyDataSetColumn.ReplaceOnDataLoad.Header), 12);

       // The case bodies adjust only visibility and ReadOnly on the col info built above;
       // "pClassProperties" and any value without a case keep the full default layout.
       switch (propertyGroup)
       {
         case "pIndicatorType":
           // Replaces the Name column's ShowName with two texts joined by ": ", reached through
           // the data set's GetColInfo by name rather than through Info.
           pPropertyDs.GetColInfo("Name").ShowName = ExtensionsTr.Tr(ExtensionsTr.Translate("Evaluation Type Name", false)) + ": " + ExtensionsTr.Tr(ExtensionsTr.Translate("Indicator Type Name", false));
           // Hides every column with col info except Name, Caption, Mandatory, Include and
           // EditHint.
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.Property.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReplaceOnDataLoad.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.PropertyDetails.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.AllowAdhocCreation.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReferenceClassFilter.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReferenceClassFilterType.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReferenceClassStereotype.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.PropertyType.Index).IsVisible = false;
           break;
         case "pRoleType":
           // Hides Property, PropertyType and ReferenceClassFilterType, then unlocks
           // ReplaceOnDataLoad and locks PropertyDetails, reversing the ReadOnly = false set on it
           // earlier.
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.Property.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.PropertyType.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReferenceClassFilterType.Index).IsVisible = false;
           lReplaceOnLoadDesc.ReadOnly = false; //due to 20824 will not be disable this property for role type
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.PropertyDetails.Index).ReadOnly = true;
           break;
         case "pLifeCycle":
           // Hides the same columns as pIndicatorType except Property, and leaves the Name header
           // unchanged.
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReplaceOnDataLoad.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.AllowAdhocCreation.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.PropertyDetails.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReferenceClassFilter.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReferenceClassFilterType.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReferenceClassStereotype.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.PropertyType.Index).IsVisible = false;
           break;
         case "pCostClassProperties":
           // Hides only ReplaceOnDataLoad and AllowAdhocCreation; every other column keeps its
           // default settings.
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.ReplaceOnDataLoad.Index).IsVisible = false;
           pPropertyDs.Info.GetColInfo(DCTPropertyDataSetColumn.AllowAdhocCreation.Index).IsVisible = false;
           break;
         case "pGenericAttr":
           // Looks columns up by name instead of descriptor Index; hides six columns but leaves
           // PropertyType visible, and locks PropertyDetails.
           pPropertyDs.Info.GetColInfo(pPropertyDs.GetColIndex("Property")).IsVisible = false;
           pPropertyDs.Info.GetColInfo(pPropertyDs.GetColIndex("ReplaceOnDataLoad")).IsVisible = false;
           pPropertyDs.Info.GetColInfo(pPropertyDs.GetColIndex("AllowAdhocCreation")).IsVisible = false;
           pPropertyDs.Info.GetColInfo(pPropertyDs.GetColIndex("ReferenceClassFilter")).IsVisible = false;
           pPropertyDs.Info.GetColInfo(pPropertyDs.GetColIndex("ReferenceClassFilterType")).IsVisible = false;
           pPropertyDs.Info.GetColInfo(pPropertyDs.GetColIndex("ReferenceClassStereotype")).IsVisible = false;
           lPropertyDetailsDesc.ReadOnly = true;
           break;
         case "pClassProperties":
           break;
       }
      
       return pPropertyDs;

    }

    /// <summary>
    /// Headers are resolved with pCulture.LCID passed to ExtensionsTr.Tr, so a null pCulture throws
    /// NullReferenceException before any col info exists. Positions come from DCTHelpDataSetColumn
    /// descriptors and have to agree with the AddColumn order PropertyName, Description, Mandatory.
    /// </summary>
    public static AlfaDataSet CreateHelpDataSet(IAlfaContext aCntx, CultureInfo pCulture)
    {
      AlfaDataSet pHelpDS = aCntx.CreateDataSet();
      pHelpDS.AddColumn("PropertyName", AlfaValueType.String, false);
      pHelpDS.AddColumn("Description", AlfaValueType.Memo, false);
      pHelpDS.AddColumn("Mandatory", AlfaValueType.Bindata, false);
      pHelpDS.Info = new AlfaDataSetInfo();
      pHelpDS.Info.CreateColInfo(ExtensionsTr.Tr(DCTHelpDataSetColumn.PropertyName.Header, pCulture.LCID), DCTHelpDataSetColumn.PropertyName.Index);
      pHelpDS.Info.CreateColInfo(ExtensionsTr.Tr(DCTHelpDataSetColumn.Description.Header, pCulture.LCID), DCTHelpDataSetColumn.Description.Index);
      pHelpDS.Info.CreateColInfo(ExtensionsTr.Tr(DCTHelpDataSetColumn.Mandatory.Header, pCulture.LCID), DCTHelpDataSetColumn.Mandatory.Index);
      // The data set is named "Help".
      pHelpDS.Name = "Help";
      return pHelpDS;
    }

    /// <summary>
    /// Three string columns at literal positions 0 to 2; headers come from DCTDColumnInfo without
    /// passing through ExtensionsTr.Tr, and the set is named "DCTDReference".
    /// </summary>
    public static AlfaDataSet CreateDCTDDataSet(IAlfaContext aCntx)
    {
      AlfaDataSet pDCTDDataSet = aCntx.CreateDataSet();
      pDCTDDataSet.AddColumn("DCTRef", AlfaValueType.String, false);
      pDCTDDataSet.AddColumn("DCTDName", AlfaValueType.String, false);
      pDCTDDataSet.AddColumn("DCTDCaption", AlfaValueType.String, false);      
      pDCTDDataSet.Info = new AlfaDataSetInfo();
      pDCTDDataSet.Info.CreateColInfo(DCTDColumnInfo.DCTDRef.Header, 0);
      pDCTDDataSet.Info.CreateColInfo(DCTDColumnInfo.DCTDName.Header, 1);
      pDCTDDataSet.Info.CreateColInfo(DCTDColumnInfo.DCTDCaption.Header, 2);
      pDCTDDataSet.Name = "DCTDReference";
      return pDCTDDataSet;

    }
    /// <summary>
    /// A tree data set with ten columns; each header is placed by looking up its column by name, so
    /// the exact strings, including the space in "Class Stereotype", must match the AddColumn
    /// calls.
    /// </summary>
    public static AlfaDataSet CreateDCTPresentationDataSet(IAlfaContext aCntx)
    {
      AlfaDataSet pDCTPresentationDataSet = aCntx.CreateDataSet();
      pDCTPresentationDataSet.IsTree = true;
      pDCTPresentationDataSet.AddColumn("Class", AlfaValueType.String, true);
      pDCTPresentationDataSet.AddColumn("Class Stereotype", AlfaValueType.String, true);
      pDCTPresentationDataSet.AddColumn("Stereotype", AlfaValueType.String, true);
      pDCTPresentationDataSet.AddColumn("TemplateName", AlfaValueType.String, true);
      pDCTPresentationDataSet.AddColumn("AsyncTemplate", AlfaValueType.Bindata, true);
      pDCTPresentationDataSet.AddColumn("UploadedDate", AlfaValueType.DateTime, true);
      pDCTPresentationDataSet.AddColumn("TotalRecords", AlfaValueType.Integer, true);
      pDCTPresentationDataSet.AddColumn("ProcessedRecords", AlfaValueType.Integer, true);
      pDCTPresentationDataSet.AddColumn("DiscardedRecords", AlfaValueType.Integer, true);
      pDCTPresentationDataSet.AddColumn("DCTStatus", AlfaValueType.String, false);
      pDCTPresentationDataSet.Info = new AlfaDataSetInfo();
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.ClassName.Header), pDCTPresentationDataSet.GetColIndex("Class"));
      // Class Stereotype, Stereotype, AsyncTemplate and DCTStatus stay in the data but are hidden;
      // DCTStatus is the only header here not passed through ExtensionsTr.Tr.
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.ClassStereotype.Header), pDCTPresentationDataSet.GetColIndex("Class Stereotype")).IsVisible = false;
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.Stereotype.Header), pDCTPresentationDataSet.GetColIndex("Stereotype")).IsVisible = false;
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.TemplateName.Header), pDCTPresentationDataSet.GetColIndex("TemplateName"));
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.AsyncTemplate.Header), pDCTPresentationDataSet.GetColIndex("AsyncTemplate")).IsVisible = false;
      // UploadedDate is shown under the CreatedDate header and ProcessedRecords under
      // UploadedRecords.
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.CreatedDate.Header), pDCTPresentationDataSet.GetColIndex("UploadedDate"));
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.TotalRecords.Header), pDCTPresentationDataSet.GetColIndex("TotalRecords"));
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.UploadedRecords.Header), pDCTPresentationDataSet.GetColIndex("ProcessedRecords"));
      pDCTPresentationDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTPresentationDataSetColumn.DiscardedRecords.Header), pDCTPresentationDataSet.GetColIndex("DiscardedRecords"));
      pDCTPresentationDataSet.Info.CreateColInfo(DCTPresentationDataSetColumn.DCTStatus.Header, pDCTPresentationDataSet.GetColIndex("DCTStatus")).IsVisible = false;
      // TreeLevel is set to 2 after all col info exists.
      pDCTPresentationDataSet.Info.TreeLevel = 2;          
      return pDCTPresentationDataSet;
    }

    /// <summary>
    /// Created with new AlfaDataSet() instead of through a context; its ImageProperty column has
    /// the same name that AddImagePropertyColumn and RemoveImagePropertyColumn use.
    /// </summary>
    public static AlfaDataSet CreateAlfaReferenceDataSet()
    {
      AlfaDataSet pAlfaRefDataSet = new AlfaDataSet();
      pAlfaRefDataSet.AddColumn("AlfaReference", AlfaValueType.String, false);
      pAlfaRefDataSet.AddColumn("ImageProperty", AlfaValueType.String, false);
      pAlfaRefDataSet.Info = new AlfaDataSetInfo();
      pAlfaRefDataSet.Info.CreateColInfo(DCTDImagePropertyColumnInfo.AlfaReference.Header, 0);
      pAlfaRefDataSet.Info.CreateColInfo(DCTDImagePropertyColumnInfo.ImageProperty.Header, 1);
      return pAlfaRefDataSet;
    }
    /// <summary>
    /// Three string columns with literal English headers at positions 0 to 2, all left with their
    /// default ReadOnly setting.
    /// </summary>
    public static AlfaDataSet CreateReportParamDataSet()
    {
      AlfaDataSet pReportParamDataSet = new AlfaDataSet();
      pReportParamDataSet.AddColumn("ParameterName", AlfaValueType.String, false);
      pReportParamDataSet.AddColumn("ParameterValue", AlfaValueType.String, false);
      pReportParamDataSet.AddColumn("Hint", AlfaValueType.String, false);
      pReportParamDataSet.Info = new AlfaDataSetInfo();
      pReportParamDataSet.Info.CreateColInfo("Parameter Name", 0);
      pReportParamDataSet.Info.CreateColInfo("Parameter Value", 1);
      pReportParamDataSet.Info.CreateColInfo("Hint", 2);
      return pReportParamDataSet;
    }

    /// <summary>
    /// Like CreateReportParamDataSet without Hint, except that ParameterValue is made editable.
    /// </summary>
    public static AlfaDataSet CreateReportUIParamDataSet()
    {
      AlfaDataSet pReportUIParamDataSet = new AlfaDataSet();
      pReportUIParamDataSet.AddColumn("ParameterName", AlfaValueType.String, false);
      pReportUIParamDataSet.AddColumn("ParameterValue", AlfaValueType.String, false);
      pReportUIParamDataSet.Info = new AlfaDataSetInfo();
      pReportUIParamDataSet.Info.CreateColInfo("Parameter Name", 0);
      pReportUIParamDataSet.Info.CreateColInfo("Parameter Value", 1).ReadOnly = false;
      return pReportUIParamDataSet;
    }

    /// <summary>
    /// Two string columns whose headers come from DCTStatusDetailsDataSetColumn through
    /// ExtensionsTr.Tr.
    /// </summary>
    public static AlfaDataSet CreateDCTStatusDetailsDataSet()
    {
      AlfaDataSet pDCTStatusDetailsDataSet = new AlfaDataSet();
      pDCTStatusDetailsDataSet.AddColumn("Operation", AlfaValueType.String, false);
      pDCTStatusDetailsDataSet.AddColumn("Object", AlfaValueType.String, false);
      pDCTStatusDetailsDataSet.Info = new AlfaDataSetInfo();
      pDCTStatusDetailsDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTStatusDetailsDataSetColumn.Operation.Header), 0);
      pDCTStatusDetailsDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTStatusDetailsDataSetColumn.Object.Header), 1);
      return pDCTStatusDetailsDataSet;
    }
    /// <summary>
    /// Five columns with literal headers at positions 0 to 4, matching the order of the AddColumn
    /// calls above.
    /// </summary>
    public static AlfaDataSet CreateDCTStatusDataSet()
    {
      AlfaDataSet pDCTStatusDataSet = new AlfaDataSet();
      pDCTStatusDataSet.AddColumn("DCT", AlfaValueType.String, false);      
      pDCTStatusDataSet.AddColumn("CREATION_DATE", AlfaValueType.DateTime, false);
      pDCTStatusDataSet.AddColumn("TOTAL_RECORDS", AlfaValueType.Integer, false);
      pDCTStatusDataSet.AddColumn("UPLOADED_RECORDS", AlfaValueType.Integer, false);
      pDCTStatusDataSet.AddColumn("DISCARDED_RECORDS", AlfaValueType.Integer, false);
      pDCTStatusDataSet.Info = new AlfaDataSetInfo();
      pDCTStatusDataSet.Info.CreateColInfo("Data Capture Template Name", 0);
      pDCTStatusDataSet.Info.CreateColInfo("Timestamp of Upload", 1);
      pDCTStatusDataSet.Info.CreateColInfo("Total Records", 2);
      pDCTStatusDataSet.Info.CreateColInfo("Uploaded Records", 3);
      pDCTStatusDataSet.Info.CreateColInfo("Discarded Records", 4);

      return pDCTStatusDataSet;
    }
  }
}
