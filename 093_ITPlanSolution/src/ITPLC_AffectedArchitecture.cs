/*
 * Shows, for one policy object, the architecture objects linked to it by ITPolicyArch records of
 * type 'Is Affected', and handles adding, detaching, editing and bulk removal of those links.
 * OnInitObject must run before OnGetData or OnGetSelector, because it creates the
 * AffectedArchManager they use and sets the add buttons from the architecture classes allowed by
 * the policy's Stereotype. OnGetData queries the link records, has the manager sort the linked
 * objects into named groups, and builds a two-level tree in which each object row also holds its
 * link reference in the ITPolicyArch column. OnDetachInstance and OnBeforeEdit read that column
 * back, so they act on the link record and not on the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	 public class ITPLC_AffectedArchitecture : ObjectRelationDataSet
	{

		/// <summary>
		/// Created only once per handler instance, on the first OnInitObject call that finds it
		/// null.
		/// </summary>
		private ITPolicyManager mngr;
		/// <summary>
		/// Recreated on every OnInitObject call. OnGetData and OnGetSelector use it, so they depend
		/// on OnInitObject having run first.
		/// </summary>
		private AffectedArchManager aam;

		public ITPLC_AffectedArchitecture() :base()
		{
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public override void OnInitObject(AlfaPresentationObject anObject)
		{
			base.OnInitObject(anObject);

			aam = new AffectedArchManager(Cntx);

			var arr = new AlfaStrArray();
			// Only the first call loads the allowed architecture classes. Later calls find mngr
			// already set, so UpdateButtons receives the empty array.
			if (mngr == null)
			{
				mngr = new ITPolicyManager(Cntx);
				mngr.Init();
				var pol = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
				arr = mngr.GetArchitectureClasses(pol);
			}
			aam.UpdateButtons(anObject, arr);

		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The data set is cleared first, so a failure or an early return below leaves the
				// view with no data rather than stale rows.
				anObject.DataSet = null;
				var policy = anObject.BaseReference;
				AlfaSql mrSql = null;
				AlfaDataSet objDs = null;

				ReadDefinition(anObject);
				// Without an ITPolicyArch entry in the view definition there are no columns to
				// choose, so the method returns with DataSet still null.
				AlfaClassEntry cem = vx.Entries.Find("ITPolicyArch");
				if (cem == null)
					return;
				var psShowProps = new AlfaStrArray(cem.ShowProps, ',');
				// "Object" is added only so the query fetches each link's target reference. It is
				// removed again before the display columns are built.
				psShowProps.Adjoin("Object");

				// Defaults to ID and Name when the definition has no Artifact entry. This list
				// only decides which of those two base columns get column info.
				AlfaStrArray objShowProps = AlfaStrArray.FromCommaString("ID,Name");
				AlfaClassEntry objCem = vx.Entries.Find("Artifact");
				if (objCem != null)
					objShowProps = AlfaStrArray.FromCommaString(objCem.ShowProps);
				mrSql = new AlfaSql("ITPolicyArch", psShowProps.ToCommaString())
				{
					Where = "(AND Type = 'Is Affected' Policy = '" + policy + "')"
				};

				AlfaDataSet ds = Cntx.GetDataSet(mrSql);
				// Maps each object reference to the indexes of the link rows that point to it.
				// Only the first index is used later, so one link per object feeds the row's
				// values.
				Hashtable record = ds.CreateHashTableForColumn("Object");
				AlfaRefArray refs = ds.GetColumnRefArray("Object");
				// Removes repeated references, so an object linked more than once is placed in the
				// tree only once.
				refs.RemoveDuplications();

				objDs = aam.CreateEmptyObjectDataSet();
				var tuple = aam.FillObjectDataSet(objDs, refs);
				var gContainers = tuple.Item1;
				var goupDs = tuple.Item2;

				AlfaDataSet res = Cntx.CreateDataSet();
				// VisibleRoot together with TreeLevel 2 gives group header rows with the object
				// rows nested beneath them.
				res.IsTree = true;
				res.TreeInfoType = DSTreeInfoType.VisibleRoot;
				res.AddColumn("Name", AlfaValueType.String);
				res.AddColumn("ID", AlfaValueType.String);
				res.AddColumn("ITPolicyArch", AlfaValueType.Reference, false);
				res.Info = new AlfaDataSetInfo()
				{ FixedColCount = vx.NumberOfFixedColumns, TreeLevel = 2 };

				if (objShowProps.Contains("Name"))
				{
					AlfaDataSetColInfo objColInfo = res.Info.CreateColInfo(SolTr.Translate("Name"), res.GetColIndex("Name"), 50);
					// Rename is not good if we are in a composite architec screen - its supported though.
					if (anObject.View.RescanMode == PORescanMode.Normal)
						objColInfo.SubType = AlfaDataSetColSubType.None;
				}
				if (objShowProps.Contains("ID"))
					res.Info.CreateColInfo(SolTr.Translate("ID"), res.GetColIndex("ID"), 10);

				var customRow = DSStyle.GetCategoryInfo(res);

				psShowProps.Remove("Object");

				var cls = Cntx.ModelSource.FindClassByName("ITPolicyArch");

				// A property from the definition that the ITPolicyArch class does not have (cp is
				// null) gets neither a column nor a caption.
				for (int i = 0; i < psShowProps.Count; i++)
				{
					var cp = cls.GetProperty(psShowProps[i]);
					if (cp != null)
					{
						res.AddColumn(psShowProps[i], cp.Type);
						res.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, cp, true), res.GetColIndex(psShowProps[i]), 20);
					}
				}

				AlfaRefArray items = new AlfaRefArray();
				for (int i = 0; i < gContainers.Count; i++)
				{
					string name = gContainers[i];
					// The header row is added before the checks below. A group with no indexes, or
					// one whose first object's class is not found, therefore stays in the tree as
					// an empty, unnamed row.
					var resRow = res.AddEmptyRow();
					resRow.RowInfo = customRow;
					AlfaIntArray objIndexes = null;
					if (!goupDs.TryGetValue((string)name, out objIndexes))
						continue;

					if (objIndexes.Count == 0)
						continue;

					// Liste Referanslarına en üstteki objenin static class'ı verilir.
					AlfaClass elementClass = Cntx.ModelSource.FindClassById(objDs[objIndexes[0]].Reference.ClassId);
					if (elementClass == null)
						continue;

					res.PutValue(res.Count - 1, "Name", name);

					for (int j = 0; j < objIndexes.Count; j++)
					{
						var objIndex = objIndexes[j];
						var row = aam.CreateSubRowWithBasicValues(res, resRow, objDs, objIndex);
						items.Adjoin(objDs[objIndex].Reference);
						row.Category = "PRIM";

						// If the object has no entry here, its row keeps only the basic values and
						// gets no link reference. Detach and edit then have no link to act on.
						AlfaIntArray objIndexes2 = (AlfaIntArray)record[objDs[objIndex].Reference];
						if (objIndexes2 != null)
						{
							row[res.GetColIndex("ITPolicyArch")].Set(ds[objIndexes2[0]].Reference);
							for (int k = 0; k < psShowProps.Count; k++)
							{
								var val = ds.GetValue(objIndexes2[0], psShowProps[k]);
								row[res.GetColIndex(psShowProps[k])].Set(val);
							}
						}
					}
				}


				if (anObject.View.ObjectViewMode == ObjectViewMode.Compact)
				{
					// Walking down from the last column to index 1 leaves only column 0. For
					// example, with 5 columns the loop removes indexes 4, 3, 2 and 1.
					for (int i = res.Info.Columns.Count - 1; i > 0; i--)
						res.Info.Columns.RemoveAt(i);

					res.CollapseAllRows();
				}
				else
					res.ExpandAllRows();

				if (anObject.View.RescanMode == PORescanMode.Normal)
				{
					res.CreateRefImageColumn("Object", "Name");
				}
				anObject.DataSet = res;
			}
			catch (Exception e)
			{
				// Errors are recorded on the presentation object rather than thrown to the caller.
				// This holds for every handler in this class.
				anObject.ErrorState.Set(e);
			}

		}
 
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				ITPolicyManager.AssignAffectedArchitecture(Cntx, anObject.BaseReference, anInfo.RefBlock);

			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaDataSet res = ((AlfaPresentationDataSet)anObject).DataSet;
				// The row is found by the selected object's reference. The delete then removes the
				// ITPolicyArch link record, not the architecture object.
				int row = res.Rows.IndexOf(anInfo.Reference);
				if (row != -1)
				{
					var r = res.GetReference(row, "ITPolicyArch");
					Cntx.DeleteInstance(r);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}



		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaDataSet res = anObject.DataSet;
				int row = res.Rows.IndexOf(anInfo.Reference);
				if (row != -1)
				{
					var r = res.GetReference(row, "ITPolicyArch");
					// Switching the reference makes the edit open the link record, whose
					// properties are the extra columns. If the row is not found, the original
					// object is edited.
					anInfo.Reference = r;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}


		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{

		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "RemoveAll")
				{
					// Single quotes are doubled so the value fits in the SQL literal, for example
					// a'b becomes a''b. The statement deletes every 'Is Affected' link of this
					// policy at once.
					var policy = anObject.BaseReference?.ToString().Replace("'", "''");
					var cmd = $"DELETE FROM ITPOLICYARCH WHERE POLICY = '{policy}' AND A_TYPE = 'Is Affected'";
					Cntx.ModelSource.ExecuteNativeSqlDirect(cmd, true);					
				}
				else
				{
					base.OnExecuteAction(anObject, anInfo);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
		public string OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				return "";
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
				return "";
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the dynamic add buttons set up by UpdateButtons get their selector changed
				// here. Other buttons are left as they are.
				if (aam.IsDynamicAddButton(anInfo.Button))
				{
					// This method updates selector for dynamic add buttons.
					aam.UpdateSelectorInfo(anInfo);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}


	}
}
