/*
 * Provides static helpers for data capture templates: moving selected dataset rows, validating
 * imported Excel rows by operation, building image-property and filter datasets, reconciling
 * organisation and person roles, and fetching budget data through a filter. The two import
 * validators load the runtime template and its primary-language culture, then split rows by
 * operation with GetDataSetOperationInfo. They flag rows whose operation is unknown or missing and
 * run checks only for operations the template allows and that have rows. The row-move methods
 * rebuild ds.SelectedIndexes so the moved rows stay selected at their new positions. The budget
 * methods turn a filter dataset's reference columns into reference arrays and pass them to
 * DCTDBQuery grouping queries.
 */
namespace Briritor.Extensions.Core.DCT
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using ITPlanSolution;
	using Briritor.Extensions.Helpers;
	using QuanoLix;
	using AlfaCore;

	// Summary:
	// Data Capture Template Utility methods
	public partial class Utility
	{
		/// <summary>
		/// Moves every selected row to the top of the dataset, keeping the selected rows in their
		/// relative order, and reselects them at indexes 0..n-1.
		/// </summary>
		public static void DoPropMoveToTop(AlfaDataSet ds)
		{
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;

			// Selection is sorted ascending so the moves run top-down and a block of adjacent
			// selected rows moves up together. For example, with rows 2 and 3 selected, row 2
			// moves to 0, then row 3 moves to 1, and they end at 0 and 1.
			int[] selectedIndexes = ds.SelectedIndexes.Cast<int>().OrderBy(i => i).ToArray();
			if (selectedIndexes.Count() == 0)
				return;

			// If the topmost selected row is already at index 0, nothing moves, even when other
			// selected rows sit further down.
			if (selectedIndexes.First() == 0)
				return;

			int newIndex = 0;

			AlfaIntArray lsIndex = new AlfaIntArray();

			// Each row is removed and reinserted at the next free top slot. The rows above it
			// shift down by one, so the sorted indexes of the later selections stay valid.
			foreach (int i in selectedIndexes)
			{
				// The flag is cleared on the row before it moves, because selection is rebuilt
				// afterwards from lsIndex alone.
				ds.Rows[i].IsSelected = false;
				AlfaDataSetRow row = ds.Rows[i];
				ds.Rows.RemoveAt(i);
				ds.Rows.Insert(newIndex, row);
				lsIndex.Add(newIndex++);
			}
			ds.SelectedIndexes = lsIndex;
		}

		/// <summary>
		/// Moves each selected row up one position by swapping it with the row above, then
		/// reselects the rows at their new indexes.
		/// </summary>
		public static void DoPropUp(AlfaDataSet ds)
		{
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			// Ascending order lets a block of adjacent selected rows shift together. For
			// selections 2 and 3, row 2 swaps into 1, then row 3 swaps into 2, and the selection
			// becomes 1 and 2.
			int[] selectedIndexes = ds.SelectedIndexes.Cast<int>().OrderBy(i => i).ToArray();
			if (selectedIndexes.Length == 0)
				return;
			// Nothing moves at all if any selected row is already at the top.
			if (selectedIndexes.First() <= 0)
				return;

			AlfaIntArray selectedArray = new AlfaIntArray(selectedIndexes.Length);
			// Selection is cleared before swapping, and selectedArray becomes the new selection
			// afterwards.
			ds.ClearSelect();

			foreach (int i in selectedIndexes)
			{
				int index = i - 1;
				AlfaDataSetRow row1 = ds[i];
				AlfaDataSetRow row2 = ds[i - 1];
				ds.Rows[index] = row1;
				ds.Rows[i] = row2;
				selectedArray.Add(index);
			}
			ds.SelectedIndexes = selectedArray;

		}

		/// <summary>
		/// Moves each selected row down one position by swapping it with the row below, then
		/// reselects the rows at their new indexes.
		/// </summary>
		public static void DoPropDown(AlfaDataSet ds)
		{
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;

			// Descending order processes the lowest row last, so a block of adjacent selections
			// shifts down together.
			int[] selectedIndexes = ds.SelectedIndexes.Cast<int>().OrderByDescending(i => i).ToArray();

			if (selectedIndexes.Length == 0)
				return;

			AlfaIntArray selectedArray = new AlfaIntArray(selectedIndexes.Length);
			ds.ClearSelect();

			foreach (int i in selectedIndexes)
			{
				int index = i + 1;
				// A row already at the last index cannot move down. It is skipped and is not added
				// to the new selection.
				if (index < ds.Count)
				{
					AlfaDataSetRow row1 = ds[i];
					AlfaDataSetRow row2 = ds[index];
					ds.Rows[index] = row1;
					ds.Rows[i] = row2;
					selectedArray.Add(index);
				}
			}
			ds.SelectedIndexes = selectedArray;
		}

		/// <summary>
		/// Checks imported class rows without writing them. Errors are recorded on the export
		/// dataset through DataValidation.SetValidationError, with the context in validation-only
		/// mode.
		/// </summary>
		public static void ValidateClassImportData(IAlfaContext aCntx, ExcelInfo excelInfo)
		{
			RuntimeDataCaptureTemplate rtTemplate = DBQuery.GetRTDCT(aCntx, excelInfo.RTTReference);
			CultureInfo cLang = GetPrimaryLanguageCulture(aCntx, rtTemplate.PrimaryLanguage);

			AlfaDataSet dsExport = excelInfo.dsExport;
			DCTCntx dctCntx = GetDCTCntx(aCntx, rtTemplate, excelInfo);

			// The validation-only flag is set on the context before any checks, and each error
			// call receives it.
			dctCntx.ValidationOnly = true;
			if (dsExport == null)
				throw new Exception(DCTErrorMsg.NoValidRecords.Tr());
			// Validation columns are added before the empty check, so even an empty export set
			// gets them.
			DataSetManager.AddAllValidationColumn(dsExport);

			if (dsExport.Count == 0)
				return;

			DataSetOpeartionInfo opInfo = GetDataSetOperationInfo(aCntx, dsExport, cLang.LCID);
			AlfaDataSetRowArray lsRowsWithNoOperation = opInfo.lsRowsWithNoOperation;
			AlfaDataSetRowArray lsRowsToCreate = opInfo.lsRowsToCreate;
			AlfaDataSetRowArray lsRowsToUpdate = opInfo.lsRowsToUpdate;
			AlfaDataSetRowArray lsRowsToDelete = opInfo.lsRowsToDelete;
			List<string> lsOpeartions = opInfo.lsOpeartions;

			// A row whose operation cell holds text outside the known operation names gets an
			// Operation error.
			foreach (AlfaDataSetRow row in dsExport.Rows)
			{
				string op = row.GetString(opInfo.opColIndex, true);
				if (!lsOpeartions.Contains(op))
				{
					string msg = DCTErrorMsg.NoOperation.Tr();
					DataValidation.SetValidationError(dsExport, row, ValidationType.Operation, msg, dctCntx.ValidationOnly);
				}
			}
			// Each check runs only when the template allows that operation and at least one row
			// requests it. Creates get the full insert checks, updates go to ValidateBeforUpdate,
			// and deletes get a reference check.
			if (rtTemplate.Operations.Contains(opInfo.opCreate.NativeValue) && lsRowsToCreate.Count > 0)
			{
				ValidateBeforInsert(dctCntx, dsExport, lsRowsToCreate);
			}

			if (rtTemplate.Operations.Contains(opInfo.opUpdate.NativeValue) && lsRowsToUpdate.Count > 0)
			{
				ValidateBeforUpdate(dctCntx, dsExport, lsRowsToUpdate, null);
			}
			if (rtTemplate.Operations.Contains(opInfo.opDelete.NativeValue) && lsRowsToDelete.Count > 0)
				DataValidation.ValidateReference(dctCntx, dsExport, lsRowsToDelete);
			// Rows that opInfo found to carry no operation are flagged with the same NoOperation
			// message.
			if (lsRowsWithNoOperation.Count > 0)
			{
				string msg = DCTErrorMsg.NoOperation.Tr();
				foreach (AlfaDataSetRow row in lsRowsWithNoOperation)
				{
					DataValidation.SetValidationError(dsExport, row, ValidationType.Operation, msg, dctCntx.ValidationOnly);
				}
			}
		}

		/// <summary>
		/// Validates imported reference rows. Unlike ValidateClassImportData, it writes IsValid and
		/// ErrorMsg cells directly and passes update and delete rows to ImportManager. There is no
		/// create path.
		/// </summary>
		public static void ValidateReferenceImportData(IAlfaContext aCntx, ExcelInfo excelInfo)
		{
			RuntimeDataCaptureTemplate rtTemplate = DBQuery.GetRTDCT(aCntx, excelInfo.RTTReference);
			CultureInfo cLang = GetPrimaryLanguageCulture(aCntx, rtTemplate.PrimaryLanguage);

			AlfaDataSet dsExport = excelInfo.dsExport;
			DCTCntx dctCntx = GetDCTCntx(aCntx, rtTemplate, excelInfo);
			// The context gets the live context, the template, the class's properties and the
			// primary-language culture, because the ImportManager calls read them from dctCntx.
			dctCntx.Cntx = aCntx;
			dctCntx.rtDCT = rtTemplate;
			dctCntx.oPropArray = GetBriritorProperties(aCntx, rtTemplate.Class);
			dctCntx.pCultureInfo = GetPrimaryLanguageCulture(aCntx, rtTemplate.PrimaryLanguage);

			// A null export set throws an exception that carries no message.
			if (dsExport == null)
				throw new Exception();

			DataSetManager.AddValidationColumn(dsExport);

			if (dsExport.Count == 0)
				return;

			// The column indexes are resolved once here and reused for every row flagged below.
			int validColIndex = dsExport.GetColIndex(DCTDBQuery.DCTColumnName.IsValid);
			int errMsgColIndex = excelInfo.dsExport.GetColIndex(DCTDBQuery.DCTColumnName.ErrorMsg);

			DataSetOpeartionInfo opInfo = GetDataSetOperationInfo(aCntx, dsExport, cLang.LCID);
			AlfaDataSetRowArray lsRowsWithNoOperation = opInfo.lsRowsWithNoOperation;
			AlfaDataSetRowArray lsRowsToUpdate = opInfo.lsRowsToUpdate;
			AlfaDataSetRowArray lsRowsToDelete = opInfo.lsRowsToDelete;
			List<string> lsOpeartions = opInfo.lsOpeartions;

			foreach (AlfaDataSetRow row in dsExport.Rows)
			{
				string op = row.GetString(opInfo.opColIndex, true);
				if (!lsOpeartions.Contains(op))
				{
					// An unknown operation marks the row invalid and stores the translated
					// NoOperation message in its error column.
					row.Values[validColIndex].Set(false);
					row.Values[errMsgColIndex].Set(DCTErrorMsg.NoOperation.Tr());
				}
			}

			if (rtTemplate.Operations.Contains(opInfo.opUpdate.NativeValue) && lsRowsToUpdate.Count > 0)
				ImportManager.UpdateReferenceObjects(dctCntx, excelInfo, lsRowsToUpdate);
			if (rtTemplate.Operations.Contains(opInfo.opDelete.NativeValue) && lsRowsToDelete.Count > 0)
				ImportManager.DeleteReferenceObjects(dctCntx, excelInfo, lsRowsToDelete);

			if (lsRowsWithNoOperation.Count > 0)
			{
				foreach (AlfaDataSetRow row in lsRowsWithNoOperation)
				{
					row.Values[validColIndex].Set(false);
					row.Values[errMsgColIndex].Set(DCTErrorMsg.NoOperation.Tr());

				}
			}
		}

		/// <summary>
		/// Returns the image property setting for a class, first looking up a "class:stereotype"
		/// key and otherwise the class name alone. For className "Demand" and stereotype "X", the
		/// key is "Demand:X". If that setting is blank or missing, the view manager's default for
		/// the class name is used.
		/// </summary>
		public static string GetImageProperties(IAlfaContext aCntx, string className, string stereotype)
		{
			string sType = className;
			if (!string.IsNullOrWhiteSpace(stereotype))
				sType = sType + ":" + stereotype;
			string imgProp = aCntx.GetClassSettings(sType)?.ImageProperties;
			if (string.IsNullOrWhiteSpace(imgProp))
				imgProp = aCntx.ModelSource.ViewManager.GetDefaultImageProperties(className);
			return imgProp;
		}

		public static AlfaDataSet GetImagePropertyDataSet(IAlfaContext aCntx, string className, string stereotype, int culture)
		{
			return DBQuery.GetImagePropertyDataSet(aCntx, className, stereotype, culture);
		}

		/// <summary>
		/// Builds the filter dataset according to the template's ClassFilterType. Stereotype limits
		/// it to the template's class and stereotype, Report takes the references from the report's
		/// value dataset, and All covers the whole class. Any other type, or a Report type with an
		/// empty ClassFilter, returns an empty dataset.
		/// </summary>
		public static AlfaDataSet GetBaseClassFilterValues(DCTCntx dctCntx)
		{
			IAlfaContext aCntx = dctCntx.Cntx;
			RuntimeDataCaptureTemplate rtTemplate = dctCntx.rtDCT;
			AlfaDataSet dsFilter = new AlfaDataSet();
			string classSelectType = rtTemplate.ClassFilterType;
			switch (classSelectType)
			{
				case "Stereotype":
					dsFilter = GetImagePropertyDataSet(aCntx, rtTemplate.Class, rtTemplate.ClassStereotype, dctCntx.pCultureInfo.LCID);
					break;
				case "Report":
					if (AlfaReference.IsNullOrEmpty(rtTemplate.ClassFilter))
						break;
					AlfaDataSet dsRepValue = aCntx.GetReportValueDataSet(rtTemplate.ClassFilter, 60000);
					dsFilter = GetImagePropertyDataSetFromReport(aCntx, dsRepValue, null, dctCntx.pCultureInfo.LCID);
					break;
				case "All":
					dsFilter = GetImagePropertyDataSet(aCntx, rtTemplate.Class, null, dctCntx.pCultureInfo.LCID);
					break;
			}
			return dsFilter;
		}

		/// <summary>
		/// Lists instances of the class created in the current in-memory transaction, with the
		/// reference string in column 0 and the image text in column 1. The image is built under
		/// the requested culture.
		/// </summary>
		public static AlfaDataSet GetActiveTransImagePropertyDataSet(IAlfaContext aCntx, string className, string stereotype, int culture)
		{
			// The current culture name is saved so the finally block can restore it, even when
			// building an image throws.
			string persistKey = aCntx.ModelSource.CurrentCulture.Name;
			AlfaDataSet ds = DataSetManager.CreateAlfaReferenceDataSet();
			try
			{
				DCTUtility.ChangeCulture(aCntx, culture);
				foreach (AlfaInstance ai in aCntx.ModelSource.MemTransaction.CreatedInstances)
				{
					// The class name must match exactly. The stereotype affects only which image
					// properties are used, not which instances are included.
					if (!ai.Class.Name.Equals(className))
						continue;
					AlfaDataSetRow row = ds.AddEmptyRow();
					row.Reference = ai.Reference;
					row.Values[0].Set(row.Reference.ToString());
					string imgProp = GetImageProperties(aCntx, className, stereotype);
					// The image is built from the image properties, with a single space passed as
					// the separator.
					string aiImage = aCntx.GetInstanceImage(ai, imgProp, " ");
					row.Values[1].Set(aiImage);
				}
			}
			finally
			{
				DCTUtility.ChangeCulture(aCntx, persistKey);
			}
			return ds;
		}

		/// <summary>
		/// Returns the indicator types linked to the class configuration through its
		/// EvaluationTypes relation. It returns an empty list when there is no configuration or no
		/// relation row.
		/// </summary>
		public static List<DCTIndicatorType> GetIndicators(IAlfaContext aCntx, string className, string stereotype)
		{
			List<DCTIndicatorType> lsInd = new List<DCTIndicatorType>();
			string strConfig = DBQuery.GetClassConfig(aCntx, className, stereotype);
			if (string.IsNullOrWhiteSpace(strConfig))
				return lsInd;
			AlfaDataSet dsConfig = aCntx.GetRelationsDataSet(new AlfaReference(strConfig), "EvaluationTypes");
			if (dsConfig.Count == 0)
				return lsInd;
			// Only the first relation row's EvaluationTypes references are read.
			AlfaRefArray ralsInd = dsConfig.GetRefArray(0, "EvaluationTypes");
			lsInd = DBQuery.GetIndicatorTypes(aCntx, ralsInd);
			return lsInd;
		}

		/// <summary>
		/// Reconciles organisation roles against the responsible organisation. The caller's
		/// orgsRols list is modified in place.
		/// </summary>
		public static void RemoveOrgaRoleAndCreate(IAlfaContext aCntx, AuthorizationManager authManager, List<OrgRoleInfo> orgsRols, AlfaReference refResponsible, AlfaInstance alfaInstance, AlfaReference roleType)
		{
			OrgRoleInfo exOrgRole = orgsRols.FirstOrDefault(o => o.OrgRef.Equals(refResponsible));
			// If the responsible organisation already holds a role, its entries are removed from
			// the list so they survive, and only the other roles are deleted.
			if (!AlfaReference.IsNullOrEmpty(exOrgRole?.OrgRef))
			{
				orgsRols.RemoveAll(r => r.OrgRef.Equals(exOrgRole?.OrgRef));
				DCTUtility.DeleteOrgaRole(aCntx, orgsRols);
			}
			else
			{
				// If the responsible organisation has no role yet, all listed roles are deleted
				// and a new one is created for it.
				DCTUtility.DeleteOrgaRole(aCntx, orgsRols);
				authManager.CreateRole(alfaInstance.Reference, refResponsible, roleType);
			}
		}

		/// <summary>
		/// Adds a role for the responsible organisation only when it has none. Existing roles are
		/// never deleted here.
		/// </summary>
		public static void UpdateOrgaRole(AuthorizationManager authManager, List<OrgRoleInfo> orgsRols, AlfaReference refResponsible, AlfaInstance alfaInstance, AlfaReference roleType)
		{
			OrgRoleInfo exOrgRole = orgsRols.FirstOrDefault(o => o.OrgRef.Equals(refResponsible));
			if (AlfaReference.IsNullOrEmpty(exOrgRole?.OrgRef))
			{
				authManager.CreateRole(alfaInstance.Reference, refResponsible, roleType);
			}
		}

		/// <summary>
		/// Works like RemoveOrgaRoleAndCreate for person roles. The person with the responsible
		/// reference keeps their role, other listed person roles are deleted, and a role is created
		/// only if that person had none. userRoleInfo is modified in place.
		/// </summary>
		public static void RemovePersonRoleAndCreate(IAlfaContext aCntx, AuthorizationManager authManager, List<PersonRoleInfo> userRoleInfo, AlfaReference refResponsible, AlfaInstance alfaInstance, AlfaReference roleType)
		{
			PersonRoleInfo exUserRole = userRoleInfo.FirstOrDefault(u => u.PersonRef.Equals(refResponsible));
			if (!AlfaReference.IsNullOrEmpty(exUserRole?.PersonRef))
			{
				userRoleInfo.RemoveAll(r => r.PersonRef.Equals(exUserRole?.PersonRef));
				DCTUtility.DeletePersonRole(aCntx, userRoleInfo);
			}
			else
			{
				DCTUtility.DeletePersonRole(aCntx, userRoleInfo);

				authManager.CreateRole(alfaInstance.Reference, refResponsible, roleType);
			}
		}

		/// <summary>
		/// Creates a person role only when the responsible person has none. Nothing is removed.
		/// </summary>
		public static void UpdatePersonRole(AuthorizationManager authManager, List<PersonRoleInfo> userRoleInfo, AlfaReference refResponsible, AlfaInstance alfaInstance, AlfaReference roleType)
		{
			PersonRoleInfo exUserRole = userRoleInfo.FirstOrDefault(u => u.PersonRef.Equals(refResponsible));
			if (AlfaReference.IsNullOrEmpty(exUserRole?.PersonRef))
			{
				authManager.CreateRole(alfaInstance.Reference, refResponsible, roleType);
			}
		}

		/// <summary>
		/// Collects the template details that link a row to its parent, each paired with a dataset
		/// of image properties where one applies. The lookup depends on the class.
		/// </summary>
		public static List<ParentPropertyInfo> GetParentPropertyInfo(DCTCntx dctCntx, SolutionManagerInfo smInfo)
		{
			List<ParentPropertyInfo> list = new List<ParentPropertyInfo>();
			AlfaDataSet ds = null;
			AlfaDataSet dsExportSet = dctCntx.ExcelInfo.dsExport;

			// BelongsTo is the default parent detail, used for classes that none of the named
			// branches below handle.
			RuntimeDataCaptureTemplateDetails propInfo = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("BelongsTo"));
			if (smInfo.ClassName.Equals("Project"))
			{
				// For Project, the Parent detail replaces BelongsTo.
				propInfo = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("Parent"));
				ds = GetReferenceImagePropertyDataSet(dctCntx.Cntx, dctCntx.pCultureInfo, propInfo);
				ParentPropertyInfo parent = new ParentPropertyInfo();
				parent.property = propInfo;
				parent.dsImage = ds;
				list.Add(parent);
			}
			else if (smInfo.ClassName.Equals("Demand"))
			{
				// For Demand, every detail whose Property is RedefinedDemands produces an entry
				// built from its reference array. ITPolicy below does the same with
				// RedefiningPolicies.
				var propInfoList = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.Property.Equals("RedefinedDemands")).ToList();
				foreach (RuntimeDataCaptureTemplateDetails template in propInfoList)
				{
					ds = GetReferenceArrayImagePropertyDataSet(dctCntx.Cntx, dctCntx.pCultureInfo, template);
					ParentPropertyInfo parent = new ParentPropertyInfo();
					parent.property = template;
					parent.dsImage = ds;
					list.Add(parent);
				}
			}
			else if (smInfo.ClassName.Equals("ITPolicy"))
			{
				var propInfoList = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.Property.Equals("RedefiningPolicies")).ToList();
				foreach (RuntimeDataCaptureTemplateDetails template in propInfoList)
				{
					ds = GetReferenceArrayImagePropertyDataSet(dctCntx.Cntx, dctCntx.pCultureInfo, template);
					ParentPropertyInfo parent = new ParentPropertyInfo();
					parent.property = template;
					parent.dsImage = ds;
					list.Add(parent);
				}
			}
			else if (smInfo.ClassName.Equals("ValueArc"))
			{
				// For ValueArc, one entry pairs Head as parent with Tail as child and has no image
				// dataset.
				RuntimeDataCaptureTemplateDetails head = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("Head"));
				RuntimeDataCaptureTemplateDetails tail = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("Tail"));
				ParentPropertyInfo parent = new ParentPropertyInfo();
				parent.parent = head;
				parent.child = tail;
				list.Add(parent);
			}
			else if (propInfo != null)
			{
				ds = GetReferenceImagePropertyDataSet(dctCntx.Cntx, dctCntx.pCultureInfo, propInfo);
				ParentPropertyInfo parent = new ParentPropertyInfo();
				parent.property = propInfo;
				parent.dsImage = ds;
				list.Add(parent);
			}
			return list;
		}

		/// <summary>
		/// Groups budget values by a two-column filter. The column whose first reference is a
		/// CostType becomes the object set and the other column becomes the subject set.
		/// </summary>
		public static AlfaDataSet GetBudgetByFilter(IAlfaContext aCntx, AlfaDataSet dsFilter, Budget budget)
		{
			AlfaClass costTypeClass = aCntx.FindClassByName("CostType");

			List<int> bucketArray = budget.Buckets;
			// The method returns null when the filter has fewer than two columns or no rows.
			if (dsFilter.Columns.Count < 2)
				return null;
			if (dsFilter.Rows.Count == 0)
				return null;
			AlfaRefArray raCostTypeSubject = null;
			AlfaRefArray raCostTypeObject = null;
			AlfaRefArray raObjectSet1 = dsFilter.GetColumnRefArray(1);
			AlfaRefArray raObjectSet2 = dsFilter.GetColumnRefArray(0);
			AlfaReference ra1 = raObjectSet1.First();
			AlfaReference ra0 = raObjectSet2.First();

			// Column 1 is checked first. For example, with projects in column 0 and cost types in
			// column 1, the objects are the distinct cost types and the subjects are the distinct
			// projects. If neither first reference is a CostType, the method returns null.
			if (ra1.ClassId == costTypeClass.Id)
			{
				raCostTypeObject = new AlfaRefArray(raObjectSet1.Distinct());
				raCostTypeSubject = new AlfaRefArray(raObjectSet2.Distinct());
			}
			else if (ra0.ClassId == costTypeClass.Id)
			{
				raCostTypeObject = new AlfaRefArray(raObjectSet2.Distinct());
				raCostTypeSubject = new AlfaRefArray(raObjectSet1.Distinct());
			}
			if (raCostTypeSubject == null || raCostTypeObject == null)
				return null;

			// The export monetary code is preferred, and the plain monetary code is used when the
			// export code is blank.
			string monetaryCode = string.IsNullOrWhiteSpace(budget.ExportMonetaryCodeId) ? budget.MonetaryCodeId : budget.ExportMonetaryCodeId;
			return DCTDBQuery.GroupBudgetValuesByFilter(aCntx, monetaryCode, raCostTypeSubject, raCostTypeObject, new AlfaRefArray(budget.CurrencyList), bucketArray);
		}

		/// <summary>
		/// Groups budget values for the projects in filter column 0, in the way chosen by the
		/// template's ProjectCostType. An unmatched cost type returns null.
		/// </summary>
		public static AlfaDataSet GetProjectBudgetByFilter(IAlfaContext aCntx, AlfaDataSet dsFilter, RuntimeDataCaptureTemplate rtTemplate)
		{
			Budget budget = rtTemplate.DCTARGS.Budget;
			string projectCostType = rtTemplate.ProjectCostType;

			int projectClassId = aCntx.GetClassId("Project");
			List<int> bucketList = budget.Buckets;

			if (dsFilter.Rows.Count == 0)
				return null;
			AlfaRefArray raProject = dsFilter.GetColumnRefArray(0);
			raProject.RemoveIfClass(projectClassId, false);
			if (raProject.Count == 0)
				return null;
			// When the type lookup returns rows, the reference list is replaced by only the rows
			// whose Type is "Project".
			AlfaDataSetRowArray lsProjects = aCntx.GetDataSetFromReferences(raProject, new AlfaStrArray(DCTDBQuery.DCTColumnName.Type)).FindRowsByValue(DCTDBQuery.DCTColumnName.Type, "Project");
			if (lsProjects != null)
			{
				raProject.Clear();
				foreach (AlfaDataSetRow row in lsProjects)
				{
					raProject.Add(row.Reference);
				}
			}
			AlfaDataSet dsBudget = null;
			switch (projectCostType)
			{
				case "BusinessCase":
					// For BusinessCase, budgets are grouped by each project's business case, and a
					// Project column is then filled in by matching each budget row's Owner back to
					// the project with that case.
					AlfaDataSet dsProj = aCntx.GetDataSetFromReferences(raProject, new AlfaStrArray(DCTDBQuery.DCTColumnName.BusinessCase));
					AlfaRefArray raCase = dsProj.GetColumnRefArray(0);
					dsBudget = DCTDBQuery.GroupBudgetValuesByFilter(aCntx, null, raCase, null, new AlfaRefArray(budget.CurrencyList), bucketList);
					dsBudget.AddColumn("Project", AlfaValueType.Reference, false);
					int costTypeColIndex = dsBudget.GetColIndex(DCTDBQuery.DCTColumnName.Owner);
					int projColIndex = dsBudget.GetColIndex("Project");
					foreach (AlfaDataSetRow row in dsBudget.Rows)
					{
						AlfaReference ra = row.GetReference(costTypeColIndex);
						AlfaReference raProj = dsProj.FindRowByValue(DCTDBQuery.DCTColumnName.BusinessCase, ra)?.Reference;
						// Budget rows whose owner matches no project keep an empty Project cell.
						if (!AlfaReference.IsNullOrEmpty(raProj))
						{
							row.Values[projColIndex].Set(raProj);
						}
					}
					break;
				case "CostAccrual":
					string sCostAccAccount = string.IsNullOrWhiteSpace(budget.ExportMonetaryCodeId) ? budget.MonetaryCodeId : budget.ExportMonetaryCodeId;
					dsBudget = DCTDBQuery.GroupBudgetValuesByFilter(aCntx, sCostAccAccount, raProject, null, new AlfaRefArray(budget.CurrencyList), bucketList);
					break;
				case "CashoutPlanning":
					string sAccount = string.IsNullOrWhiteSpace(budget.ExportMonetaryCodeId) ? budget.MonetaryCodeId : budget.ExportMonetaryCodeId;
					// Cashout values cover FiscalYear from January 1 through December 1.
					DateTime fromDate = new DateTime(rtTemplate.FiscalYear, 1, 1);
					DateTime todate = new DateTime(rtTemplate.FiscalYear, 12, 1);
					dsBudget = DCTDBQuery.GroupCashoutValuesByFilter(aCntx, sAccount, raProject, null, new AlfaRefArray(budget.CurrencyList), fromDate, todate);
					break;
			}
			return dsBudget;
		}

		/// <summary>
		/// Runs the insert checks on rows to create. The duplicate check receives the whole export
		/// set, while the other checks receive only the create rows.
		/// </summary>
		private static void ValidateBeforInsert(DCTCntx dctCntx, AlfaDataSet dsExport, AlfaDataSetRowArray lsRowsToCreate)
		{
			DataValidation.ValidateDuplicateEntries(dctCntx, dsExport);
			DataValidation.ValidateMandatory(dctCntx, dsExport, lsRowsToCreate);
			DataValidation.ValidateDataSize(dctCntx, dsExport, lsRowsToCreate);
			DataValidation.ValidateDateTime(dctCntx, dsExport, lsRowsToCreate);
			DataValidation.ValidateStereotype(dctCntx, dsExport, lsRowsToCreate);
			DataValidation.ValidateEnum(dctCntx, dsExport, lsRowsToCreate);
			DataValidation.ValidateIndicator(dctCntx, dsExport, lsRowsToCreate);
			DataValidation.ValidateInformationFlow(dctCntx, dsExport, lsRowsToCreate);
			DataValidation.ValidateStereotypeHierarchical(dctCntx, lsRowsToCreate);
			DataValidation.ValidateCyclicRelationship(dctCntx, lsRowsToCreate);
			// The image property columns are removed only after every check has run.
			DataSetManager.RemoveImagePropertyColumn(dctCntx.ExcelInfo.dsExport);
		}
	}
}
