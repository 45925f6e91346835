/*
 * Lists the objects tied to a policy through ITPolicyArch records of type 'Implements' as a
 * grouped tree, and manages those link records. OnInitObject creates the AffectedArchManager that
 * OnGetData needs and sets the add buttons for the policy's Stereotype. OnGetData fetches the
 * links, groups their target objects through the manager, and copies each link's reference and
 * shown properties onto the object's row. Detaching, editing and RemoveAll then work on those link
 * records, not on the objects.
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
	public class ITPLC_ImplementingArchitecture : ObjectRelationDataSet
	{
		/// <summary>
		/// Set only on the first OnInitObject call, so the architecture class list is loaded just
		/// once.
		/// </summary>
		private ITPolicyManager mngr;
		/// <summary>
		/// Protected, unlike the field beside it. It is replaced on every OnInitObject call and
		/// must exist before OnGetData runs.
		/// </summary>
		protected AffectedArchManager aam;

		public ITPLC_ImplementingArchitecture() : base()
		{
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public override void OnInitObject(AlfaPresentationObject anObject)
		{
			base.OnInitObject(anObject);

			aam = new AffectedArchManager(Cntx);


			var arr = new AlfaStrArray();
			// When mngr already exists, arr stays empty and UpdateButtons gets no classes.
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
				anObject.DataSet = null;
				var policy = anObject.BaseReference;
				AlfaSql mrSql = null;
				AlfaDataSet objDs = null;

				ReadDefinition(anObject);
				// If the view definition has no ITPolicyArch entry, the method returns and DataSet
				// stays null.
				AlfaClassEntry cem = vx.Entries.Find("ITPolicyArch");
				if (cem == null)
					return;
				var psShowProps = new AlfaStrArray(cem.ShowProps, ',');
				// Appended so the query returns each link's target object. It is taken out again
				// before the columns are added.
				psShowProps.Adjoin("Object");

				AlfaStrArray objShowProps = AlfaStrArray.FromCommaString("ID,Name");
				AlfaClassEntry objCem = vx.Entries.Find("Artifact");
				if (objCem != null)
					objShowProps = AlfaStrArray.FromCommaString(objCem.ShowProps);
				// The filter keeps only this policy's links whose Type is 'Implements'.
				mrSql = new AlfaSql("ITPolicyArch", psShowProps.ToCommaString())
				{
					Where = "(AND Type = 'Implements' Policy = '" + policy + "')"
				};

				AlfaDataSet ds = Cntx.GetDataSet(mrSql);
				// Looks up link row indexes by target object. A later lookup reads only index 0,
				// so when several links point to one object the first supplies the values.
				Hashtable record = ds.CreateHashTableForColumn("Object");
				AlfaRefArray refs = ds.GetColumnRefArray("Object");
				// Without this, an object linked twice would be placed twice in the grouped data.
				refs.RemoveDuplications();

				objDs = aam.CreateEmptyObjectDataSet();
				var tuple = aam.FillObjectDataSet(objDs, refs);
				var gContainers = tuple.Item1;
				var goupDs = tuple.Item2;

				AlfaDataSet res = Cntx.CreateDataSet();
				// Tree data: header rows for the groups, with object rows one level down
				// (TreeLevel 2).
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
				
				for (int i = 0; i < psShowProps.Count; i++)
				{
					// Show properties that the ITPolicyArch class lacks are skipped, so they get
					// no column.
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
					// Added before the checks that follow. A skipped group stays as an empty
					// header row without a name.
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

						// A null entry means the object has no matching link row. Its row then
						// lacks the link reference that detach and edit rely on.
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
					// Compact mode keeps only the first column. With 4 columns, indexes 3, 2 and 1
					// are removed.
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
				// Any error is stored on the presentation object instead of being rethrown.
				anObject.ErrorState.Set(e);
			}

		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				ITPolicyManager.AssignImplementingArchitecture(Cntx, anObject.BaseReference, anInfo.RefBlock);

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
				// If the selected reference is not a row of the shown data set, nothing is
				// deleted.
				int row = res.Rows.IndexOf(anInfo.Reference);
				if (row != -1)
				{
					// The row's link record is deleted, which unlinks the object from the policy.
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
					// Redirects the edit from the shown object to its link record.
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
					// Quotes are doubled for the SQL literal, for example x'y becomes x''y. Every
					// 'Implements' link of this policy is deleted in one statement.
					var policy = anObject.BaseReference?.ToString().Replace("'", "''");
					var cmd = $"DELETE FROM ITPOLICYARCH WHERE POLICY = '{policy}' AND A_TYPE = 'Implements'";
					Cntx.ModelSource.ExecuteNativeSqlDirect(cmd, true);
				}
				else
				{
					// Any other action falls back to the base handler.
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

	}
}
