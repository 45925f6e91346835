/*
 * Builds a horizontal bar chart that compares, for each process linked to the base object, the
 * share of its functions backed by an active application in the selected year and in the year
 * before. Two date-overlap queries first collect the Applications active in each year. Then each
 * process's recursive ConsistsOf tree is expanded into provided services, their functions and
 * their providers. The SupportType context value decides how a function is matched to an
 * application. Any exception, including a non-numeric Year, is recorded on the presentation
 * object's ErrorState instead of propagating.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ProcessAutomationReportSvg : AlfaExecutable
    {
        public ORG_ProcessAutomationReportSvg()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                string type = Cntx.GetStrValue(anObject.ContextReference, "SupportType");
                // int.Parse throws if Year is empty or not a number; the catch below turns that
                // into an error state and no chart is produced.
                int year = int.Parse(Cntx.GetStrValue(anObject.ContextReference, "Year"));

                DateTime t1 = new DateTime(year - 1, 1, 1);
                DateTime t2 = new DateTime(year - 1, 12, 31);

                AlfaSql sql = new AlfaSql("Application", "StartDate,EndDate");
                // Overlap test: an application counts for a year if it starts on or before 31
                // December and ends on or after 1 January, so one spanning several years appears
                // in each of them.
                sql.Where = "(AND StartDate <= '" + Cntx.GetDateSqlString(t2) + "' EndDate >= '" + Cntx.GetDateSqlString(t1) + "')";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // applications1 holds the previous year's active applications and applications2
                // the selected year's; both are only used for Contains checks later.
                AlfaRefArray applications1 = ds.GetRowsReferences();

                t1 = new DateTime(year, 1, 1);
                t2 = new DateTime(year, 12, 31);
                sql = new AlfaSql("Application", "StartDate,EndDate");
                sql.Where = "(AND StartDate <= '" + Cntx.GetDateSqlString(t2) + "' EndDate >= '" + Cntx.GetDateSqlString(t1) + "')";
                ds = Cntx.GetDataSet(sql);
                AlfaRefArray applications2 = ds.GetRowsReferences();


                AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "Processes");
                // The Processes references become a dataset whose rows drive one chart label each,
                // in dataset order.
                ds = Cntx.GetDataSet(refs, "Name", "Name");

                AlfaBarchartGraphics chart = new AlfaBarchartGraphics();
                anObject.GraphicObject = chart;
                chart.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);
                chart.Horizontal = true;
                // Beside placement draws the two year series next to each other for every process.
                chart.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
                chart.XAxisName = SolTr.Translate("%");

                AlfaStrArray labels = new AlfaStrArray();
                AlfaRealArray data1 = new AlfaRealArray();
                AlfaRealArray data2 = new AlfaRealArray();

                // Class id used in the fallback query to keep only providers that are
                // Applications.
                int reqClassId = Cntx.GetClassId("Application");

                for (int i = 0; i < ds.Count; i++)
                {
                    refs = Cntx.GetAllObjectsRecursive(ds[i].Reference, "ConsistsOf");
                    AlfaDataSet tds = BusinessServiceManager.GetObjectProvidedServices(Cntx, refs);

                    refs = tds.GetRowsReferences();
                    // Each row pairs a provided service's Function references with the Providers
                    // of its consumed services.
                    tds = Cntx.GetDataSet(refs, "Function,ConsumedServices.Provider", "");

                    AlfaRefArray functions = tds.GetColumnRefArray("Function");
                    // Duplicates are removed so the percentage denominator counts each function
                    // once; with 4 distinct functions and 3 matched, the bar is 75.
                    functions.RemoveDuplications();

                    double c1 = 0;
                    double c2 = 0;

                    // In this mode c1 and c2 count distinct functions, so a function served by
                    // several rows still counts once.
                    if (type == "Fulfilled Business Service Requests")
                    {
                        for (int f = 0; f < functions.Count; f++)
                        {
                            bool found1 = false;
                            bool found2 = false;
                            for (int row = 0; row < tds.Count; row++)
                            {
                                if (!tds.GetRefArray(row, "Function").Contains(functions[f])) continue;
                                AlfaRefArray providers = tds.GetRefArray(row, "ConsumedServices.Provider");

                                // A function counts once per year if any provider of any of its
                                // rows is active.
                                for (int j = 0; j < providers.Count; j++)
                                {
                                    if (applications1.Contains(providers[j])) found1 = true;
                                    if (applications2.Contains(providers[j])) found2 = true;
                                }
                            }
                            if (found1) c1++;
                            if (found2) c2++;
                        }
                    }
                    else
                    {
                        // Fallback mode: for each function, look up business services that list it
                        // and are provided by an Application.
                        for (int row = 0; row < functions.Count; row++)
                        {
                            sql = new AlfaSql("BusinessService", "Provider");
                            sql.Where = "(AND Function Contains '" + functions[row] + "' Provider TypeOf '" + reqClassId + "')";
                            tds = Cntx.GetDataSet(sql);

                            // Only the first matching row's provider is checked, so a function
                            // counts for a year only when that one provider is active then.
                            if (tds.Count != 0)
                            {
                                AlfaReference provider = tds.GetReference(0, "Provider");

                                if (applications1.Contains(provider)) c1++;
                                if (applications2.Contains(provider)) c2++;
                            }
                        }
                    }

                    double cval1 = 0;
                    double cval2 = 0;
                    // A process with no functions keeps 0 for both years instead of dividing by
                    // zero.
                    if (functions.Count != 0)
                    {
                        cval1 = (c1 / (functions.Count * 1.0)) * 100.0;
                        cval2 = (c2 / (functions.Count * 1.0)) * 100.0;
                    }

                    string name = ds.GetString(i, "Name");

                    labels.Add(name);
                    data1.Add(cval1);
                    data2.Add(cval2);
                }


                chart.BarchartData.Labels = labels;

                // The previous year is added as the first series and the selected year as the
                // second, matching data1 and data2.
                AlfaBarchartSerie serie1 = new AlfaBarchartSerie((year - 1).ToString());
                chart.BarchartData.Series.Add(serie1);
                AlfaBarchartSerie serie2 = new AlfaBarchartSerie(year.ToString());
                chart.BarchartData.Series.Add(serie2);

                // labels, data1 and data2 were appended together in the process loop, so index i
                // refers to the same process in all three.
                for (int i = 0; i < labels.Count; i++)
                {
                    AlfaBarchartItem item1 = new AlfaBarchartItem(data1[i]);
                    serie1.Items.Add(item1);

                    AlfaBarchartItem item2 = new AlfaBarchartItem(data2[i]);
                    serie2.Items.Add(item2);
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
