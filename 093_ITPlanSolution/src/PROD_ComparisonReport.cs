/*
 * Builds a side-by-side comparison between the base object and the object held in the context's
 * "CompareTo" reference. For each side it loads providing organizations, applications and provided
 * business services, then writes one block. The block starts with a bold header row holding the
 * object's name, then a grey heading row and one row per item for each non-empty category. An item
 * that also occurs on the other side gets an "x" in the Overlap column and a highlighted
 * background. Organizations and applications are matched by their own reference, services by their
 * Function reference.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PROD_ComparisonReport : AlfaExecutable
    {
        #region  Constructors

        public PROD_ComparisonReport()
            : base()
        {
        }

        #endregion

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                (anObject as PageableDataSetBasedPO).DataSet = null;

                // The class name becomes the name and header of the first column, where the object
                // names appear.
                string className = Cntx.GetClassName(anObject.BaseReference);

                AlfaReference targetReference = Cntx.GetRefValue(anObject.ContextReference, "CompareTo");
                // Without a comparison target nothing is built and the data set stays null.
                if (targetReference.IsEmpty)
                    return;

                AlfaRefArray sourceRefs = new AlfaRefArray();
                AlfaRefArray targetRefs = new AlfaRefArray();
                sourceRefs.Add(anObject.BaseReference);
                targetRefs.Add(targetReference);

                // Each ref array holds one reference, so each data set has a single row; row 0 is
                // read later for the block headers.
                AlfaDataSet sourceDs = Cntx.GetDataSet(sourceRefs, "Name,ProvidingOrganizations,Applications", "");
                AlfaDataSet targetDs = Cntx.GetDataSet(targetRefs, "Name,ProvidingOrganizations,Applications", "");

                // The ref arrays are reused and now hold the related objects taken from that
                // single row's column.
                sourceRefs = sourceDs.GetColumnRefArray("ProvidingOrganizations");
                AlfaDataSet sourcePoOrgDs = Cntx.GetDataSet(sourceRefs, "Name", "Name");
                targetRefs = targetDs.GetColumnRefArray("ProvidingOrganizations");
                AlfaDataSet targetPoOrgDs = Cntx.GetDataSet(targetRefs, "Name", "Name");

                sourceRefs = sourceDs.GetColumnRefArray("Applications");
                AlfaDataSet sourceAppDs = Cntx.GetDataSet(sourceRefs, "Name,Version,Status", "Name,Version");
                targetRefs = targetDs.GetColumnRefArray("Applications");
                AlfaDataSet targetAppDs = Cntx.GetDataSet(targetRefs, "Name,Version,Status", "Name,Version");

                // These service data sets are read below through their "Name" and "Function"
                // columns.
                AlfaDataSet sourceServiceDs = BusinessServiceManager.GetObjectProvidedServices(Cntx, anObject.BaseReference);
                AlfaDataSet targetServiceDs = BusinessServiceManager.GetObjectProvidedServices(Cntx, targetReference);

                // The four columns are the object name, the category heading, the item text and
                // the overlap marker.
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn(className, AlfaValueType.String);
                ds.AddColumn("Category", AlfaValueType.String);
                ds.AddColumn("Objects", AlfaValueType.String);
                ds.AddColumn("Overlap", AlfaValueType.String);

                ds.Info = new AlfaDataSetInfo();
                // Only the first and last columns get header text; the category and item columns
                // have empty headers.
                ds.Info.CreateColInfo(className, 0, 30);
                ds.Info.CreateColInfo("", 1, 20);
                ds.Info.CreateColInfo("", 2, 60);
                ds.Info.CreateColInfo(SolTr.Translate("Overlap"), 3, 10);

                // Bold header row on powder blue that opens the source object's block.
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.RowInfo = new AlfaDataSetRowInfo(ds.GetFont("Verdana", 8, System.Drawing.FontStyle.Bold));
                row.RowInfo.BgColor = System.Drawing.Color.PowderBlue;
                // GetCombinedString joins the listed columns of one row with the given separator;
                // here it is only the name from row 0.
                row[0].Set(sourceDs.GetCombinedString(0, "Name", " "));

                if (sourcePoOrgDs.Count > 0)
                {
                    row = ds.AddEmptyRow();
                    row[1].Set(SolTr.Translate("Providing Organizations"));
                    row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                    for (int i = 0; i < sourcePoOrgDs.Count; i++)
                    {
                        // The row carries the organization's reference so the overlap check can
                        // look that reference up among the target's rows.
                        row = ds.AddEmptyRow(sourcePoOrgDs[i].Reference);
                        row[2].Set(sourcePoOrgDs.GetCombinedString(i, "Name", " "));
                        // If both objects list the same organization, its reference is found in
                        // the target rows, so the row gets "x" and its plain row info is replaced
                        // by the PapayaWhip background.
                        if (targetPoOrgDs.Rows.IndexOf(row.Reference) != -1)
                        {
                            row[3].Set("x");
                            row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.PapayaWhip);
                        }
                    }
                }

                if (sourceAppDs.Count > 0)
                {
                    row = ds.AddEmptyRow();
                    row[1].Set(SolTr.Translate("Supporting Applications"));
                    row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                    for (int i = 0; i < sourceAppDs.Count; i++)
                    {
                        row = ds.AddEmptyRow(sourceAppDs[i].Reference);
                        // The item text is name, version and status separated by single spaces.
                        row[2].Set(sourceAppDs.GetCombinedString(i, "Name,Version,Status", " "));
                        if (targetAppDs.Rows.IndexOf(row.Reference) != -1)
                        {
                            row[3].Set("x");
                            row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.PapayaWhip);
                        }
                    }
                }

                if (sourceServiceDs.Count > 0)
                {
                    row = ds.AddEmptyRow();
                    row[1].Set(SolTr.Translate("Business Services"));
                    row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                    for (int i = 0; i < sourceServiceDs.Count; i++)
                    {
                        // Services count as overlapping when they share a Function, even if they
                        // are different service objects.
                        AlfaReference function = sourceServiceDs.GetReference(i, "Function");
                        row = ds.AddEmptyRow(sourceServiceDs[i].Reference);
                        row[2].Set(sourceServiceDs.GetString(i, "Name"));
                        // FindRowByValue gives null when no target service has this Function, and
                        // then the row stays unmarked.
                        if (targetServiceDs.FindRowByValue("Function", function) != null)
                        {
                            row[3].Set("x");
                            row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.PapayaWhip);
                        }
                    }
                }

                // The second block mirrors the first with source and target swapped, so every
                // overlapping item is marked in both blocks.
                row = ds.AddEmptyRow();
                row.RowInfo = new AlfaDataSetRowInfo(ds.GetFont("Verdana", 8, System.Drawing.FontStyle.Bold));
                row.RowInfo.BgColor = System.Drawing.Color.PowderBlue;
                // The header of the target block shows the compared object's name, read from the
                // single row of targetDs.
                row[0].Set(targetDs.GetCombinedString(0, "Name", " "));

                if (targetPoOrgDs.Count > 0)
                {
                    row = ds.AddEmptyRow();
                    row[1].Set(SolTr.Translate("Providing Organizations"));
                    row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                    for (int i = 0; i < targetPoOrgDs.Count; i++)
                    {
                        row = ds.AddEmptyRow(targetPoOrgDs[i].Reference);
                        row[2].Set(targetPoOrgDs.GetCombinedString(i, "Name", " "));
                        // The same reference lookup as in the first block, now checking the
                        // target's organizations against the source rows.
                        if (sourcePoOrgDs.Rows.IndexOf(row.Reference) != -1)
                        {
                            row[3].Set("x");
                            row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.PapayaWhip);
                        }
                    }
                }

                if (targetAppDs.Count > 0)
                {
                    row = ds.AddEmptyRow();
                    row[1].Set(SolTr.Translate("Supporting Applications"));
                    row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                    for (int i = 0; i < targetAppDs.Count; i++)
                    {
                        row = ds.AddEmptyRow(targetAppDs[i].Reference);
                        row[2].Set(targetAppDs.GetCombinedString(i, "Name,Version,Status", " "));
                        // Target applications are matched against the source application rows by
                        // reference.
                        if (sourceAppDs.Rows.IndexOf(row.Reference) != -1)
                        {
                            row[3].Set("x");
                            row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.PapayaWhip);
                        }
                    }
                }

                if (targetServiceDs.Count > 0)
                {
                    row = ds.AddEmptyRow();
                    row[1].Set(SolTr.Translate("Business Services"));
                    row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                    for (int i = 0; i < targetServiceDs.Count; i++)
                    {
                        AlfaReference function = targetServiceDs.GetReference(i, "Function");
                        row = ds.AddEmptyRow(targetServiceDs[i].Reference);
                        row[2].Set(targetServiceDs.GetString(i, "Name"));
                        // Target services are matched against the source services by Function.
                        if (sourceServiceDs.FindRowByValue("Function", function) != null)
                        {
                            row[3].Set("x");
                            row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.PapayaWhip);
                        }
                    }
                }

                (anObject as PageableDataSetBasedPO).DataSet = ds;
            }
            catch (System.Exception error)
            {
                // Any exception, including a failed cast of the presentation object, is stored as
                // an error state instead of being rethrown.
                anObject.ErrorState.Set(error, AppError.Error);
            }
        }
    }
}
