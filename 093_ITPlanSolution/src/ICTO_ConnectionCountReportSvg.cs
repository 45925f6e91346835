/*
 * Draws a horizontal bar chart of how many information flows touch the ICT objects of each item,
 * for the context's Year and the year before. The items are the base object's ConsistsOf members,
 * or the base object alone if it has none. A category or group expands to all ICT objects below
 * it, and only Applications and Components among them are counted. An object counts for a year
 * only when both of its dates are set and the year lies between them; its flows are those where it
 * is FROMOWNER or TOOWNER.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_ConnectionCountReportSvg : AlfaExecutable
    {
        public ICTO_ConnectionCountReportSvg()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                // A Year that is not a whole number makes int.Parse throw, which ends in
                // ErrorState with no chart built.
                int year = int.Parse(Cntx.GetStrValue(anObject.ContextReference, "Year"));
                AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");

                // Without members, the base object itself becomes the only bar.
                if (refs.Count == 0)
                {
                    refs.Add(anObject.BaseReference);
                }

                AlfaDataSet dataSet = Cntx.GetDataSet(refs, "Name", "Name");

                AlfaBarchartGraphics graph = new AlfaBarchartGraphics();
                anObject.GraphicObject = graph;
                graph.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);
                graph.Horizontal = true;
                graph.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
                graph.XAxisName = SolTr.Translate("Count");

                AlfaStrArray names = new AlfaStrArray();
                AlfaRealArray lastMarkerValue = new AlfaRealArray();
                AlfaRealArray markerValue = new AlfaRealArray();
                AlfaRefArray itemRefs = new AlfaRefArray();

                for (int i = 0; i < dataSet.Count; i++)
                {
                    string className = Cntx.GetClassName(dataSet[i].Reference.ClassId);

                    if (className == "ICTObject")
                    {
                        refs = new AlfaRefArray(dataSet[i].Reference);
                    }
                    else if ((className == "ICTObjectCategory") ||
                        (className == "ICTObjectGroup"))
                    {
                        // Categories and groups are walked recursively through ConsistsOf, their
                        // ICTObjects are collected and duplicates are removed. Any other class
                        // yields no objects and a zero count.
                        refs = Cntx.GetAllObjectsRecursive(dataSet[i].Reference, "ConsistsOf");
                        AlfaDataSet dsObjects = Cntx.GetDataSet(refs, "ICTObjects", "");
                        refs = dsObjects.GetColumnRefArray("ICTObjects");
                        refs.RemoveDuplications();
                    }
                    else
                    {
                        refs = new AlfaRefArray();
                    }
                    AlfaDataSet dsICTObjects, dsICTObjectsLast;
                    dsICTObjects = ICTObjectManager.GetObjectsDataSet(Cntx, refs, "Application", "", "");
                    AlfaRefArray refArrayICT = dsICTObjects.GetRowsReferences();
                    dsICTObjectsLast = ICTObjectManager.GetObjectsDataSet(Cntx, refs, "Component", "", "");
                    refArrayICT.Add(dsICTObjectsLast.GetRowsReferences());

                    AlfaRefArray refsConnection = new AlfaRefArray(100);
                    AlfaRefArray refsConnectionLast = new AlfaRefArray(100);

                    AlfaDataSet ds = Cntx.GetDataSet(refArrayICT, "StartDate,EndDate", "");
                    for (int j = 0; j < ds.Count; j++)
                    {
                        DateTime startDate = ds.GetDate(j, "StartDate");
                        DateTime endDate = ds.GetDate(j, "EndDate");

                        // Objects whose StartDate or EndDate equals DateTime.MinValue are left out
                        // of both counts.
                        if ((startDate != DateTime.MinValue) && (endDate != DateTime.MinValue))
                        {
                            string sql = string.Format("SELECT REFSTR FROM INFORMATIONFLOW WHERE FROMOWNER = '{0}' OR TOOWNER = '{0}'", ds[j].Reference);
                            AlfaDataSet dsIF = Cntx.ModelSource.GetDataSetSql(sql);

                            // The date range is compared by year only. For example, with Year Y,
                            // an object running from Y-3 to Y adds its flows to both Y and Y-1,
                            // while one starting in Y adds them to Y alone.
                            if ((startDate.Year <= year) && (endDate.Year >= year))
                            {
                                refsConnection.Adjoin(dsIF.GetColumnRefArray("REFSTR"));
                            }
                            if ((startDate.Year <= year - 1) && (endDate.Year >= year - 1))
                            {
                                refsConnectionLast.Adjoin(dsIF.GetColumnRefArray("REFSTR"));
                            }
                        }
                    }
                    string strTechName = dataSet.GetString(i, "Name");
                    names.Add(strTechName);
                    // markerValue holds the previous-year counts and lastMarkerValue the
                    // current-year counts, matching the series each one feeds below.
                    markerValue.Add(refsConnectionLast.Count);
                    lastMarkerValue.Add(refsConnection.Count);
                    itemRefs.Add(dataSet[i].Reference);
                }
                // Two consecutive colors tell the series apart, and the previous year's series is
                // added first.
                ColorCollection colors = new ColorCollection();
                graph.BarchartData.Labels = names;
                AlfaBarchartSerie serie = new AlfaBarchartSerie((year - 1).ToString());
                serie.Color = colors.NextColor();
                graph.BarchartData.Series.Add(serie);
                AlfaBarchartSerie lastSerie = new AlfaBarchartSerie(year.ToString());
                lastSerie.Color = colors.NextColor();
                graph.BarchartData.Series.Add(lastSerie);

                for (int i = 0; i < names.Count; i++)
                {
                    // Each bar carries the item's reference, and index i lines up the labels,
                    // counts and references collected in the first loop.
                    AlfaBarchartItem item = new AlfaBarchartItem(markerValue[i], itemRefs[i]);
                    serie.Items.Add(item);
                    AlfaBarchartItem lastItem = new AlfaBarchartItem(lastMarkerValue[i], itemRefs[i]);
                    lastSerie.Items.Add(lastItem);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
