/*
 * Builds a side by side comparison of two objects: the base reference and the object named by the
 * context's CompareTo value. For each object it gathers executing organizations, used
 * applications, business support usages, provided business services and business data usage. It
 * then writes a four column table: a title row for the first object with one section per non-empty
 * category, then the same for the second object. Every item that also appears for the other object
 * gets an "x" in Overlap and a highlighted background.
 */
using System;
using PrideRen;
using QuanoLix;
using AlfaCore;
using System.Drawing;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PROC_ComparisonReport : AlfaExecutable
	{
		public PROC_ComparisonReport() : base() { }

		#region OnGetData
		[AlfaMethod("PresentationObjectHandler", nameof(OnGetData))]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first; the table is assigned only at the very end, so an early return or
				// an exception leaves no data set.
				anObject.DataSet = null;

				string className = this.Cntx.GetClassName(anObject.BaseReference);

				AlfaReference item1 = anObject.BaseReference;
				// Without a second object there is nothing to compare, so no data set is produced.
				AlfaReference item2 = this.Cntx.GetRefValue(anObject.ContextReference, "CompareTo");
				if(item2.IsEmpty)
					return;

				// Both objects are read with the same columns so that their sections are built the
				// same way.
				AlfaDataSet item1Ds = this.Cntx.GetDataSet(item1, "LevelID,Name,ExecutingOrganizations,Applications", "");
				AlfaDataSet item2Ds = this.Cntx.GetDataSet(item2, "LevelID,Name,ExecutingOrganizations,Applications", "");

				// Organization names are sorted by name; the row references are the organizations
				// themselves, which the overlap checks compare.
				AlfaRefArray refArr = item1Ds.GetColumnRefArray("ExecutingOrganizations");
				AlfaDataSet item1Org = this.Cntx.GetDataSet(refArr, "Name", "Name");
				refArr = item2Ds.GetColumnRefArray("ExecutingOrganizations");
				AlfaDataSet item2Org = this.Cntx.GetDataSet(refArr, "Name", "Name");

				// Applications are sorted by name and version, and Status is included in the
				// displayed text.
				refArr = item1Ds.GetColumnRefArray("Applications");
				AlfaDataSet item1App = this.Cntx.GetDataSet(refArr, "Name,Version,Status", "Name,Version");
				refArr = item2Ds.GetColumnRefArray("Applications");
				AlfaDataSet item2App = this.Cntx.GetDataSet(refArr, "Name,Version,Status", "Name,Version");

				// Service overlap is judged on the Function reference, not on the service rows,
				// which differ between the two objects.
				AlfaDataSet item1BSDs = BusinessServiceManager.GetObjectProvidedServices(this.Cntx, item1);
				AlfaDataSet item2BSDs = BusinessServiceManager.GetObjectProvidedServices(this.Cntx, item2);
				AlfaRefArray item1BSRefs = item1BSDs.GetColumnRefArray("Function");
				AlfaRefArray item2BSRefs = item2BSDs.GetColumnRefArray("Function");

				// Business supports whose XObject is each object, with the application in Object
				// and the organization in YObject.
				AlfaSql aSql = new AlfaSql("BusinessSupport", "Object,YObject");
				aSql.Where = "XObject Contains '" + anObject.BaseReference.ToString() + "'";
				AlfaDataSet item1BSUsageDs = Cntx.GetDataSet(aSql);
				aSql = new AlfaSql("BusinessSupport", "Object,YObject");
				aSql.Where = "XObject Contains '" + item2.ToString() + "'";
				AlfaDataSet item2BSUsageDs = Cntx.GetDataSet(aSql);

				// Business objects reached through BusinessDataUsage rows whose Object is each
				// compared object.
				aSql = new AlfaSql("BusinessObject", "BusinessObject.Name", "BusinessObject.Name");
				aSql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessObject.REFSTR";
				aSql.Where = "BDU.Object = '" + anObject.BaseReference.ToString() + "'";
				AlfaDataSet item1BDataUse = Cntx.GetDataSet(aSql);
				// The prefix is removed so the later lookup can use the plain Name column.
				item1BDataUse.Columns.RemovePrefix("BusinessObject.");

				aSql = new AlfaSql("BusinessObject", "BusinessObject.Name", "BusinessObject.Name");
				aSql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessObject.REFSTR";
				aSql.Where = "BDU.Object = '" + item2.ToString() + "'";
				AlfaDataSet item2BDataUse = Cntx.GetDataSet(aSql);
				item2BDataUse.Columns.RemovePrefix("BusinessObject.");

				// The first column is named after the base object's class and captioned with its
				// translated class caption.
				AlfaDataSet retDs = Cntx.CreateDataSet("", "");
				retDs.AddColumn(className, AlfaValueType.String, false);
				retDs.AddColumn("Category", AlfaValueType.String, false);
				retDs.AddColumn("Objects", AlfaValueType.String, false);
				retDs.AddColumn("Overlap", AlfaValueType.String, false);

				retDs.Info = new AlfaDataSetInfo();
				retDs.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, className), 0, 30);
				retDs.Info.CreateColInfo("", 1, 20);
				retDs.Info.CreateColInfo("", 2, 60);
				retDs.Info.CreateColInfo(SolTr.Translate("Overlap"), 3, 10);

				// Title row for the first object: bold font, colored background, and level id plus
				// name in the first column.
				AlfaDataSetRow dsRow = retDs.AddEmptyRow();
				dsRow.RowInfo = new AlfaDataSetRowInfo(retDs.GetFont("Verdana", 8.0f, FontStyle.Bold));
				((DsInfoBase) dsRow.RowInfo).BgColor = Color.PowderBlue;
				dsRow[0].Set(item1Ds.GetCombinedString(0, "LevelID,Name", " "));

				// Each section is written only when it has entries: a gray row naming the
				// category, then one row per item.
				if(item1Org.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Executing Organizations"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item1Org.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item1Org[i].Reference);
						dsRow[2].Set(item1Org.GetCombinedString(i, "Name", " "));
						// Rows are keyed by the item reference, so the overlap test just looks
						// that reference up in the other object's set.
						if(item2Org.Rows.IndexOf(dsRow.Reference) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				if(item1App.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Used Applications"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item1App.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item1App[i].Reference);
						dsRow[2].Set(item1App.GetCombinedString(i, "Name,Version,Status", " "));
						if(item2App.Rows.IndexOf(dsRow.Reference) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				// The extra text in the Objects column of the category row labels the order of the
				// pair shown on each line.
				if(item1BSUsageDs.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Business Support"));
					dsRow[2].Set(SolTr.Translate("Organization / Application"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item1BSUsageDs.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item1BSUsageDs[i].Reference);
						AlfaReference yRef = item1BSUsageDs.GetReference(i, "YObject");
						AlfaReference xRef = item1BSUsageDs.GetReference(i, "Object");
						AlfaRefImage yImage = Cntx.ModelSource.GetRefImage(yRef);
						AlfaRefImage xImage = Cntx.ModelSource.GetRefImage(xRef);

						// Each line shows the display images of the organization and the
						// application.
						dsRow[2].Set(yImage.Image + " / " + xImage.Image);

						// Support records are separate for each process, so overlap means the
						// other object has a support with the same organization and the same
						// application.
						bool overlap = false;
						for(int j = 0; j < item2BSUsageDs.Count; j++)
						{
							AlfaReference yRef2 = item2BSUsageDs.GetReference(j, "YObject");
							AlfaReference xRef2 = item2BSUsageDs.GetReference(j, "Object");
							if(yRef.Equals(yRef2) && xRef.Equals(xRef2))
							{
								overlap = true;
								break;
							}
						}
						if(overlap)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				// Service rows are keyed by the service row reference but matched through their
				// Function reference.
				if(item1BSDs.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Business Services"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item1BSDs.Count; i++)
					{
						AlfaReference fRef = item1BSDs.GetReference(i, "Function");
						dsRow = retDs.AddEmptyRow(item1BSDs[i].Reference);
						dsRow[2].Set(item1BSDs.GetString(i, "Name"));
						if(item2BSRefs.IndexOf(fRef) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				// Business data rows are matched by the business object reference.
				if(item1BDataUse.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Business Data"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item1BDataUse.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item1BDataUse[i].Reference);
						dsRow[2].Set(item1BDataUse.GetCombinedString(i, "Name", " "));
						if(item2BDataUse.Rows.IndexOf(dsRow.Reference) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				// Title row for the second object, styled like the first one.
				dsRow = retDs.AddEmptyRow();
				dsRow.RowInfo = new AlfaDataSetRowInfo(retDs.GetFont("Verdana", 8.0f, FontStyle.Bold));
				((DsInfoBase) dsRow.RowInfo).BgColor = Color.PowderBlue;
				dsRow[0].Set(item2Ds.GetCombinedString(0, "LevelID,Name", " "));

				// The second block mirrors the first, with each overlap tested against the first
				// object's sets, so shared items are marked in both blocks.
				if(item2Org.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Executing Organizations"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item2Org.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item2Org[i].Reference);
						dsRow[2].Set(item2Org.GetCombinedString(i, "Name", " "));
						if(item1Org.Rows.IndexOf(dsRow.Reference) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				if(item2App.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Used Applications"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item2App.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item2App[i].Reference);
						dsRow[2].Set(item2App.GetCombinedString(i, "Name,Version,Status", " "));
						if(item1App.Rows.IndexOf(dsRow.Reference) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				if(item2BSUsageDs.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Business Support"));
					dsRow[2].Set(SolTr.Translate("Organization / Application"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item2BSUsageDs.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item2BSUsageDs[i].Reference);
						AlfaReference yRef = item2BSUsageDs.GetReference(i, "YObject");
						AlfaReference xRef = item2BSUsageDs.GetReference(i, "Object");
						AlfaRefImage yImage = Cntx.ModelSource.GetRefImage(yRef);
						AlfaRefImage xImage = Cntx.ModelSource.GetRefImage(xRef);

						dsRow[2].Set(yImage.Image + " / " + xImage.Image);

						bool overlap = false;
						// The same organization plus application pair test, run against the first
						// object's supports.
						for(int j = 0; j < item1BSUsageDs.Count; j++)
						{
							AlfaReference yRef2 = item1BSUsageDs.GetReference(j, "YObject");
							AlfaReference xRef2 = item1BSUsageDs.GetReference(j, "Object");
							if(yRef.Equals(yRef2) && xRef.Equals(xRef2))
							{
								overlap = true;
								break;
							}
						}
						if(overlap)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				// Services of the second object are marked when their Function is among the first
				// object's functions.
				if(item2BSDs.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Business Services"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item2BSDs.Count; i++)
					{
						AlfaReference fRef = item2BSDs.GetReference(i, "Function");
						dsRow = retDs.AddEmptyRow(item2BSDs[i].Reference);
						dsRow[2].Set(item2BSDs.GetString(i, "Name"));
						if(item1BSRefs.IndexOf(fRef) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				// Business data of the second object is matched by reference against the first
				// object's data.
				if(item2BDataUse.Count > 0)
				{
					dsRow = retDs.AddEmptyRow();
					dsRow[1].Set(SolTr.Translate("Business Data"));
					dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					for(int i = 0; i < item2BDataUse.Count; i++)
					{
						dsRow = retDs.AddEmptyRow(item2BDataUse[i].Reference);
						dsRow[2].Set(item2BDataUse.GetCombinedString(i, "Name", " "));
						if(item1BDataUse.Rows.IndexOf(dsRow.Reference) != -1)
						{
							dsRow[3].Set("x");
							dsRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.PapayaWhip);
						}
					}
				}

				// Only here does the caller receive the finished table.
				anObject.DataSet = retDs;
			}
			catch(Exception e)
			{
				// Any error is put into the presentation object's error state, and the data set
				// stays null.
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}

}
