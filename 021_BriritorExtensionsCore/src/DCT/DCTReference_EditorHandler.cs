/*
 * Edits a data capture template whose single detail record describes one reference property of a
 * chosen class. OnEnterView decides whether an existing template is being edited, loads it into
 * exDCT and caches the report list. The OnGetControlData handlers then fill the controls from the
 * base reference's values, from other controls' current selections and, in edit mode, from the
 * first detail of exDCT. OnExitView writes the language and operations to the template and creates
 * or updates the detail, clearing filter values that don't match the chosen filter types.
 * OnEnterView has to run first, since isEdit and exDCT are set only there.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Briritor.Extensions.Core.DCT
{
	/// <summary>
	/// Bound to the editor view through the AlfaClass attribute; Cntx and dctReportArray come from
	/// DCTArtifactEditorHandler.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class DCTReference_EditorHandler : DCTArtifactEditorHandler
	{
		/// <summary>
		/// True when the template already exists or already has a name and exDCT was found; decides whether controls
		/// are pre-selected from exDCT and whether OnExitView updates or creates the detail.
		/// </summary>
		private bool isEdit;

		/// <summary>
		/// Set in OnEnterView. Every edit-mode read uses index 0 of its DataCaptureTemplateDetails,
		/// so a loaded template is expected to hold at least one detail.
		/// </summary>
		private DataCaptureTemplate exDCT;

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);
			// A stored instance, or a new one that already has a name, starts out as a candidate
			// edit. For example, a new instance named "X" gives isEdit true here, and it stays
			// true only if a template is then found.
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Name");
			bool flag = !base.Cntx.IsInstanceNew(aView.BaseReference);
			this.isEdit = (flag || !string.IsNullOrWhiteSpace(strValue));
			if (this.isEdit)
			{
				this.exDCT = DBQuery.GetDCT(base.Cntx, aView.BaseReference);
				// The non-short-circuit & evaluates both sides. The class check applies only to
				// stored instances. It logs the problem and puts the view in error state, but the
				// method goes on.
				if (this.exDCT != null & flag)
				{
					AlfaClass alfaClass = base.Cntx.FindClassByName(this.exDCT.Class);
					if (!alfaClass.EnableForDataCaptureTemplates)
					{
						string text = string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), alfaClass.Name);
						FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(text, AlfaExtensions.CORE) , base.Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
						aView.ErrorState.Set(new Exception(text), AppError.Error);
					}
				}
				// If the lookup by reference finds nothing, the active template is tried next
				// through GetActiveTrDCT.
				if (this.exDCT == null)
				{
					this.exDCT = DBQuery.GetActiveTrDCT(base.Cntx, aView.BaseReference);
				}
				// Narrows isEdit to whether a template was actually found, so a named but
				// unmatched new instance is handled as a create.
				this.isEdit = (this.exDCT != null);
				if (this.exDCT != null)
				{
					// Validation failures only set the view's error state; the template stays
					// loaded for pre-selection.
					ErrorMsg errorMsg = DataValidation.ValidateDCTEnable(base.Cntx, this.exDCT);
					if (errorMsg != null && errorMsg.HasError)
					{
						aView.ErrorState.Set(new Exception(errorMsg.Msg), AppError.Error);
					}
				}
				((AlfaControl)aView.FindControl("cbClass")).Enabled = false;
			}
			// Loaded for every view, edit or not, because the report data sets and OnExitView's
			// caption lookup read it.
			base.dctReportArray = DCTUtility.GetDCTReportArray(base.Cntx);
		}

		/// <summary>
		/// Lists the classes that support data capture and pre-selects the class already stored on
		/// the template.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetBasicData(IAlfaView aView, IAlfaControl aCtrl)
		{
			List<string> dataCaptureSupportedClasses = Utility.GetDataCaptureSupportedClasses(base.Cntx);
			AlfaDataSet dataSet = base.Cntx.CreateStringDataSet(new AlfaStrArray(dataCaptureSupportedClasses), true, false, false);
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			dataSet.Select(strValue, true);
			aCtrl.DataSet = dataSet;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(strValue))
			{
				return;
			}
			string strValue2 = base.Cntx.GetStrValue(aView.BaseReference, "ClassStereotype");
			// Only the properties that are valid for the stored class and stereotype are offered.
			List<string> list = (from s in Utility.GetValidDCTRefProperties(base.Cntx, strValue, strValue2)
			select s.Name).ToList();
			AlfaDataSet dataSet = base.Cntx.CreateStringDataSet(new AlfaStrArray(list), true, false, false);
			AlfaControl alfaControl = (AlfaControl)aView.FindControl("cbProperty");
			alfaControl.DataSet = dataSet;
			if (this.isEdit)
			{
				// OnExitView stores the chosen property as both Name and Property, so the detail's
				// Name identifies the property to select.
				alfaControl.DataSet?.Select(this.exDCT.DataCaptureTemplateDetails[0].Name, true);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetSampleReport(IAlfaView aView, IAlfaControl aCtrl)
		{
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(strValue))
			{
				return;
			}
			// The one-entry map keyed by the template's class is the form GetDCTUIReportDataSet
			// takes to choose the reports offered.
			Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
			dictionary.Add(strValue, new List<string>
			{
				"REFSTR"
			});
			AlfaDataSet dctuireportDataSet = DCTUtility.GetDCTUIReportDataSet(base.Cntx, this.dctReportArray, dictionary, Condition.None);
			// Pre-selects the stored sample record among the offered reports.
			AlfaReference refValue = base.Cntx.GetRefValue(aView.BaseReference, "SampleRecord");
			dctuireportDataSet.Select(refValue, true);
			aCtrl.DataSet = dctuireportDataSet;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetBaseClassFilter(IAlfaView aView, IAlfaControl aCtrl)
		{
			// The report list applies only when the stored class filter type is "Report".
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "ClassFilterType");
			if (!"Report".Equals(strValue))
			{
				return;
			}
			string strValue2 = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(strValue2))
			{
				return;
			}
			Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
			dictionary.Add(strValue2, new List<string>
			{
				"REFSTR"
			});
			AlfaDataSet dctuireportDataSet = DCTUtility.GetDCTUIReportDataSet(base.Cntx, this.dctReportArray, dictionary, Condition.None);
			aCtrl.DataSet = dctuireportDataSet;
			AlfaReference refValue = base.Cntx.GetRefValue(aView.BaseReference, "ClassFilter");
			dctuireportDataSet.Select(refValue, true);
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetRefClassFilter(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Reads the filter type from the control's current selection instead of the stored
			// value, so it follows an unsaved choice. The raw selected value is compared here.
			string selectedValue = ((AlfaControl)aView.FindControl("cbFilterType")).DataSet.GetSelectedValue(0);
			if (!selectedValue.Equals("Report"))
			{
				return;
			}
			string text = aView.GetControlValue("cbRefClass", true);
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
			dictionary.Add(text, new List<string>
			{
				"REFSTR"
			});
			// Unlike the class filter, this uses GetDCTReportDataSet over the cached array, keyed
			// by the currently selected reference class.
			AlfaDataSet dctreportDataSet = DCTUtility.GetDCTReportDataSet(this.dctReportArray, dictionary, Condition.None);
			aCtrl.DataSet = dctreportDataSet;
			if (this.isEdit)
			{
				// ReferenceClassFilter is the stored report reference written by OnExitView.
				aCtrl.DataSet?.Select(this.exDCT.DataCaptureTemplateDetails[0].ReferenceClassFilter, true);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetRefClasses(IAlfaView aView, IAlfaControl aCtrl)
		{
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(strValue))
			{
				return;
			}
			AlfaControl alfaControl = (AlfaControl)aView.FindControl("cbProperty");
			string selectedProperty = alfaControl.DataSet.GetSelectedValue(0);
			if (string.IsNullOrWhiteSpace(selectedProperty))
			{
				return;
			}
			string strValue2 = base.Cntx.GetStrValue(aView.BaseReference, "ClassStereotype");
			// Looks up the selected property among the valid ones again so that its TypeInfo can
			// be read.
			AlfaProperty alfaProperty = Utility.GetValidDCTRefProperties(base.Cntx, strValue, strValue2).FirstOrDefault((AlfaProperty s) => s.Name.Equals(selectedProperty));
			AlfaControl alfaControl2 = (AlfaControl)aView.FindControl("cbRefClass");
			// The property's type info supplies the reference classes. If the property is not
			// found, the null-conditional passes a null TypeInfo to GetStringDataSet.
			alfaControl2.DataSet = (alfaProperty?.TypeInfo).GetStringDataSet(true);
			if (this.isEdit)
			{
				// PropertyDetails holds the reference class, since OnExitView writes cbRefClass's
				// selection there.
				alfaControl2.DataSet?.Select(this.exDCT.DataCaptureTemplateDetails[0].PropertyDetails, true);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetBaseClassColumnLabel(IAlfaView aView, IAlfaControl aCtrl)
		{
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(strValue))
			{
				return;
			}
			// The default label is the class caption, translated into the language picked in
			// cbPrimaryLanguage when both values are present.
			string text = base.Cntx.ModelSource.FindClassByName(strValue).Caption;
			string data = ((AlfaControl)aView.FindControl("cbPrimaryLanguage")).Data;
			if (!string.IsNullOrWhiteSpace(data) && !string.IsNullOrWhiteSpace(text))
			{
				CultureInfo cultureInfo = base.Cntx.GetCultureInfo(data);
				text = ExtensionsTr.TrMM(text, cultureInfo.LCID);
			}
			aCtrl.Data = text;
			// In edit mode the stored template caption replaces the computed label, even when a
			// translation was made.
			if (this.isEdit)
			{
				aCtrl.Data = this.exDCT.Caption;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetRefClassColumnLabel(IAlfaView aView, IAlfaControl aCtrl)
		{
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(strValue))
			{
				return;
			}
			AlfaClass alfaClass = base.Cntx.ModelSource.FindClassByName(strValue);
			string selectedValue = ((AlfaControl)aView.FindControl("cbProperty")).DataSet.GetSelectedValue(0);
			if (string.IsNullOrWhiteSpace(selectedValue))
			{
				return;
			}
			// The caption is null when the class lacks the selected property, and translation is
			// then skipped.
			string text = alfaClass.GetProperty(selectedValue)?.Caption;
			string data = ((AlfaControl)aView.FindControl("cbPrimaryLanguage")).Data;
			if (!string.IsNullOrWhiteSpace(data) && !string.IsNullOrWhiteSpace(text))
			{
				CultureInfo cultureInfo = base.Cntx.GetCultureInfo(data);
				text = ExtensionsTr.TrMM(text, cultureInfo.LCID);
			}
			aCtrl.Data = text;
			if (this.isEdit)
			{
				aCtrl.Data = this.exDCT.DataCaptureTemplateDetails[0].Caption;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetRefClassEditHint(IAlfaView aView, IAlfaControl aCtrl)
		{
			// New templates start with an empty hint; only edit mode pre-fills it.
			if (this.isEdit)
			{
				aCtrl.Data = this.exDCT.DataCaptureTemplateDetails[0].EditHint;
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetClassStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(strValue))
			{
				return;
			}
			// Stereotypes are listed only for the "Stereotype" filter type and only when the class
			// defines stereotypes.
			string strValue2 = base.Cntx.GetStrValue(aView.BaseReference, "ClassFilterType");
			if (!"Stereotype".Equals(strValue2))
			{
				return;
			}
			AlfaClass alfaClass = base.Cntx.ModelSource.FindClassByName(strValue);
			if (!alfaClass.HasStereotypes)
			{
				return;
			}
			AlfaDataSet stereotypeDateSet = base.Cntx.GetStereotypeDateSet(strValue, true);
			string strValue3 = base.Cntx.GetStrValue(aView.BaseReference, "ClassStereotype");
			stereotypeDateSet.Select(strValue3, true);
			aCtrl.DataSet = stereotypeDateSet;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetRefClassStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			string selectedValue = ((AlfaControl)aView.FindControl("cbRefClass")).DataSet.GetSelectedValue(0);
			if (string.IsNullOrWhiteSpace(selectedValue))
			{
				return;
			}
			// Compares the untranslated selection so that a localized display label still matches
			// "Stereotype". An empty selection compares as an empty string.
			List<string> nonTransalatedSelectedValues = Utility.GetNonTransalatedSelectedValues(((AlfaControl)aView.FindControl("cbFilterType")).DataSet);
			if (!((nonTransalatedSelectedValues.Count > 0) ? nonTransalatedSelectedValues[0] : string.Empty).Equals("Stereotype"))
			{
				return;
			}
			AlfaDataSet stereotypeDateSet = base.Cntx.GetStereotypeDateSet(selectedValue, true);
			// Pre-selects the template's own ClassStereotype, then in edit mode also selects each
			// stored reference stereotype.
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "ClassStereotype");
			stereotypeDateSet.Select(strValue, true);
			aCtrl.DataSet = stereotypeDateSet;
			if (this.isEdit)
			{
				foreach (string item in this.exDCT.DataCaptureTemplateDetails[0].ReferenceClassStereotype)
				{
					aCtrl.DataSet?.Select(item, true);
				}
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetRefClassFilterType(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Offers the filter types for the reference class and, in edit mode, selects the
			// stored one.
			AlfaDataSet enumDCTReferenceFilterType = DCTUtility.GetEnumDCTReferenceFilterType(base.Cntx, null);
			aCtrl.DataSet = enumDCTReferenceFilterType;
			if (this.isEdit)
			{
				aCtrl.DataSet?.Select(this.exDCT.DataCaptureTemplateDetails[0].ReferenceClassFilterType, true);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetPrimaryLanguage(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Text already in the control wins. Otherwise the default is the template's stored
			// language in edit mode, or the model's primary language for a new template.
			string data = aCtrl.Data;
			CultureInfo primaryLanguage = AlfaUtils.GetPrimaryLanguage(base.Cntx.ModelSource);
			string value = this.isEdit ? base.Cntx.GetCultureInfoUIDisplayName(this.exDCT.PrimaryLanguage) : primaryLanguage.GetCultureInfoUIDisplayName();
			AlfaDataSet dataSet = base.Cntx.CreateStringDataSet(base.Cntx.GetAllCultureUIDisplayNames(), true, true, false);
			if (string.IsNullOrWhiteSpace(data))
			{
				dataSet.Select(value, true);
			}
			else
			{
				dataSet.Select(data, true);
			}
			aCtrl.DataSet = dataSet;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
		{
			AlfaDataSet dctoperationsDataSet = base.Cntx.CreateEnumDataSet("DCTOperations", false, false);
			// "Create" is removed from the offered operations. The row is first given
			// DCTConstants.tempRef as its reference so that RemoveRow can address it.
			AlfaDataSetRow alfaDataSetRow = dctoperationsDataSet.FindRowByValue("Name", "Create");
			if (alfaDataSetRow != null)
			{
				alfaDataSetRow.Reference = DCTConstants.tempRef;
				dctoperationsDataSet.RemoveRow(alfaDataSetRow.Reference);
			}
			// Pre-selects each operation already stored on the template.
			foreach (string item in base.Cntx.GetStrArrayValue(aView.BaseReference, "Operations"))
			{
				dctoperationsDataSet.Select(item, true);
			}
			aCtrl.DataSet = dctoperationsDataSet;
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// The base handler runs first. Nothing is written when the view was left with a
			// negative result.
			base.OnExitView(aView, bRes);
			if (!bRes)
			{
				return;
			}
			// An empty reference column label aborts the exit by throwing, before anything is
			// written.
			if (string.IsNullOrWhiteSpace(aView.GetControlValue("efRefClassColLab", false)))
			{
				throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.ProvideRCL));
			}
			string data = ((AlfaControl)aView.FindControl("cbPrimaryLanguage")).Data;
			// The control shows a display name, which is converted back to a culture name for
			// storage.
			string cultureInfoName = base.Cntx.GetCultureInfoName(data);
			base.Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", cultureInfoName);
			AlfaStrArray nonTransalatedSelectedValues = Utility.GetNonTransalatedSelectedValues(((AlfaControl)aView.FindControl("clbOPeration")).DataSet);
			// Operations are overwritten only when at least one is selected, so clearing every box
			// keeps the previous value.
			if (nonTransalatedSelectedValues.Count > 0)
			{
				base.Cntx.PutValue(aView.BaseReference, "Operations", nonTransalatedSelectedValues);
			}
			AlfaControl alfaControl = (AlfaControl)aView.FindControl("cbProperty");
			string selectedProperty = alfaControl.DataSet.GetSelectedValue(0, false);
			string selectedValue = ((AlfaControl)aView.FindControl("cbRefClass")).DataSet.GetSelectedValue(0, false);
			string data2 = ((AlfaControl)aView.FindControl("efRefClassColLab")).Data;
			string data3 = ((AlfaControl)aView.FindControl("efRefClassEditHint")).Data;
			List<string> nonTransalatedSelectedValues2 = Utility.GetNonTransalatedSelectedValues(((AlfaControl)aView.FindControl("cbFilterType")).DataSet);
			string strFilterType = (nonTransalatedSelectedValues2.Count > 0) ? nonTransalatedSelectedValues2[0] : null;
			AlfaStrArray nonTransalatedSelectedValues3 = Utility.GetNonTransalatedSelectedValues(((AlfaControl)aView.FindControl("ccbRefClassStereotype")).DataSet);
			string selectedValue2 = ((AlfaControl)aView.FindControl("cbRefClassFilter")).DataSet.GetSelectedValue(0, false);
			AlfaControl alfaControl2 = (AlfaControl)aView.FindControl("cbAllowAdhocCreation");
			bool result = false;
			// An unparsable or empty checkbox value leaves AllowAdhocCreation false.
			bool.TryParse(alfaControl2.Data, out result);
			string strValue = base.Cntx.GetStrValue(aView.BaseReference, "Class");
			string strValue2 = base.Cntx.GetStrValue(aView.BaseReference, "ClassStereotype");
			// The selected property must still be valid for the stored class and stereotype; if it
			// is not, the method throws before any instance is touched.
			AlfaProperty alfaProperty = Utility.GetValidDCTRefProperties(base.Cntx, strValue, strValue2).FirstOrDefault((AlfaProperty s) => s.Name.Equals(selectedProperty));
			if (alfaProperty == null)
			{
				throw new Exception(string.Format(DCTErrorMsg.InvalidTypeInfoProperty, strValue, selectedProperty));
			}
			AlfaInstance alfaInstance = null;
			// Edit mode reopens the existing detail through its RefStr; otherwise a new
			// ALFA_DCT_DETAILS instance is created.
			if (this.isEdit)
			{
				alfaInstance = base.Cntx.GetInstanceForUpdate(new AlfaReference(this.exDCT.DataCaptureTemplateDetails[0].RefStr));
			}
			else
			{
				alfaInstance = base.Cntx.CreateInstance("ALFA_DCT_DETAILS");
			}
			alfaInstance.PutValue("Name", selectedProperty);
			alfaInstance.PutValue("Property", selectedProperty);
            alfaInstance.PutValue("Caption", data2);
			alfaInstance.PutValue("PropertyDetails", selectedValue);
			alfaInstance.PutValue("PropertyType", alfaProperty.Type.ToString());
			// Links the detail back to the template being edited.
			alfaInstance.PutValue("DataCaptureTemplate", aView.BaseReference);
			alfaInstance.PutValue("ReferenceClassFilterType", strFilterType);
			alfaInstance.PutValue("EditHint", data3);
			alfaInstance.PutValue("AllowAdhocCreation", result);
			// Stereotypes are written only when some are selected. Otherwise the previous value
			// stays unless the filter-type switch below clears it.
			if (nonTransalatedSelectedValues3.Count > 0)
			{
				alfaInstance.PutValue("ReferenceClassStereotype", nonTransalatedSelectedValues3);
			}
			// Enum.Parse throws ArgumentException when the property's type name is not a
			// SupportedPropertyType member.
			SupportedPropertyType supportedPropertyType = (SupportedPropertyType)Enum.Parse(typeof(SupportedPropertyType), alfaProperty.Type.ToString());
			if (supportedPropertyType == SupportedPropertyType.Reference || supportedPropertyType == SupportedPropertyType.ReferenceArray)
			{
				string propName = selectedProperty;
				// For reference properties, the selected reference class must appear in the valid
				// type info for that property.
				List<string> validTypeInfo = DataValidation.GetValidTypeInfo(base.Cntx, propName, new AlfaStrArray(selectedValue));
				if (validTypeInfo.Count == 0)
				{
					// A newly created detail record is deleted before throwing so a rejected save
					// leaves no partly written detail behind.
					if (!this.isEdit)
					{
						base.Cntx.DeleteInstance(alfaInstance.Reference);
					}
					throw new Exception(string.Format(DCTErrorMsg.InvalidTypeInfoProperty, strValue, propName));
				}
			}
			// The selected filter value is a report caption. It is matched against the cached
			// reports, which are fetched again if the cache is null, to store the report
			// reference. A caption with no match leaves the filter unwritten.
			string reportCaption = selectedValue2;
			if (!string.IsNullOrWhiteSpace(reportCaption))
			{
				this.dctReportArray = (this.dctReportArray ?? DCTUtility.GetDCTReportArray(base.Cntx));
				ExReport exReport = this.dctReportArray.FirstOrDefault((ExReport s) => s.Caption.Equals(reportCaption));
				if (exReport != null)
				{
					alfaInstance.PutValue("ReferenceClassFilter", new AlfaReference(exReport.RefStr));
				}
			}
			// Clears the value that doesn't belong to the chosen type. For example, "Stereotype"
			// keeps the stereotypes and clears the report filter. A null or unknown type clears
			// nothing.
			switch (strFilterType)
			{
			case "Stereotype":
				alfaInstance.ClearValue("ReferenceClassFilter", false);
				break;
			case "Report":
				alfaInstance.ClearValue("ReferenceClassStereotype", false);
				break;
			case "All":
				alfaInstance.ClearValue("ReferenceClassStereotype", false);
				alfaInstance.ClearValue("ReferenceClassFilter", false);
				break;
			}
			// Applies the same rule to the template's own class filter and stereotype, using the
			// stored ClassFilterType.
			switch (base.Cntx.GetStrValue(aView.BaseReference, "ClassFilterType"))
			{
			case "Stereotype":
				base.Cntx.ClearValue(aView.BaseReference, "ClassFilter");
				break;
			case "Report":
				base.Cntx.ClearValue(aView.BaseReference, "ClassStereotype");
				break;
			case "All":
				base.Cntx.ClearValue(aView.BaseReference, "ClassFilter");
				base.Cntx.ClearValue(aView.BaseReference, "ClassStereotype");
				break;
			}
		}

		/// <summary>
		/// Restores the checkbox as the text of the stored bool, which bool.TryParse in OnExitView
		/// reads back.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnInitComplete")]
		public void OnInitComplete(IAlfaView aView)
		{
			if (this.isEdit)
			{
				AlfaControl alfaControl = (AlfaControl)aView.FindControl("cbAllowAdhocCreation");
				alfaControl.Data = this.exDCT.DataCaptureTemplateDetails[0].AllowAdhocCreation.ToString();
			}
		}
	}
}
