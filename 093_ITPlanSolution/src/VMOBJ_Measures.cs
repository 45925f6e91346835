/*
 * Serves the measures view of an object and draws its measures as a bar chart. OnGetData fills the
 * grid through a VMMeasureManager that is created lazily with plan and fact shown, and it enables
 * or disables buttons from the result. OnBeforeEdit stores Target and Rated flags in the
 * presentation Globals according to the edit action. OnGetGraphic runs two queries over visible
 * time points. The first gets values recorded for the base object and the second gets values whose
 * OBJECT is null. It draws them side by side as a "Target" series and a "Rated" series. The
 * ValueManager in VM is also created lazily, and here it only supplies the time series group.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class VMOBJ_Measures: AlfaExecutable
    {
        /// <summary>
        /// Created on the first OnGetData call and reused by later calls on the same handler
        /// instance, so ShowPlan and ShowFact are set only once.
        /// </summary>
        private VMMeasureManager mngr;

        // ------------------------------------------------------------------------
        public ValueManager VM
        {
            get
            {
                // Built from Cntx on first access, and every later read returns the same instance.
                if (_vm == null)
                    _vm = SolutionFactory.CreateValueManager(Cntx);
                return _vm;
            }
        }
        private ValueManager _vm;

        // ------------------------------------------------------------------------
        public VMOBJ_Measures()
        {
        }

        // ------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        // ------------------------------------------------------------------------
        /// <summary>
        /// obtencion del dataset de valores(medidas) para un objeto
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if(mngr == null) 
                { 
                    mngr = new VMMeasureManager(Cntx);
                    mngr.ShowPlan = true;
                    mngr.ShowFact = true;
                }

                // The base object's "MeasureTypes" reference array is passed to the manager, which
                // builds the dataset for those measure types.
                AlfaRefArray types = Cntx.GetRefArrayValue(anObject.BaseReference, "MeasureTypes");
                anObject.DataSet = mngr.CreateMeasuresDataSet(anObject.BaseReference, types);
                // With a null or empty dataset, all buttons are disabled and the method returns
                // before IsSortable is touched.
                if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
                {
                    anObject.EnableAllButtons(false);
                    return;
                }
                //forzado por si el viewdef no es redefinido
                anObject.DataSet.IsSortable = false;
                // GroupEdit is enabled only when the dataset has at least one row.
                if (anObject.DataSet != null && anObject.DataSet.Count > 0)
                {
                    anObject.EnableButton("GroupEdit", true);
                }
                else
                {
                    anObject.EnableButton("GroupEdit", false);
                }
            }
            catch (Exception e)
            {
                // Exceptions are recorded in the presentation object's error state rather than
                // propagated to the caller.
                anObject.ErrorState.Set(e);
            }
        }

        // ------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string action = anInfo.Name;
                
                switch (action)
                {
                    case "SetDefaultValues":
                        break;

                    case "ComputeIndicators":
                        break;
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Without a dataset, the Globals flags are left as they were.
                if (anObject.DataSet == null)
                    return;

                // "EditPlanFact" sets both Target and Rated to true, and "EditPlan" sets only
                // Target. Any other action name leaves earlier values in Globals untouched.
                switch (anInfo.Name)
                {
                    case "EditPlanFact":
                        anObject.Globals["Target"] = true;
                        anObject.Globals["Rated"] = true;
                        break;

                    case "EditPlan":
                        anObject.Globals["Target"] = true;
                        anObject.Globals["Rated"] = false;
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        // ------------------------------------------------------------------------
        private static string SqlText(object aValue)
        {
            // Null becomes an empty string, and otherwise every single quote is doubled so the
            // text fits inside a quoted SQL literal. For example, it's becomes it''s.
            return aValue == null ? "" : aValue.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Bound to the same event name as OnGetData, but it takes a business graphics object
        /// instead of a dataset.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetGraphic(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                // Cleared first, so an early return or an exception leaves no chart from an
                // earlier call.
                anObject.GraphicObject = null;
                if (anObject.MasterReference.IsEmpty)
                    return;

                AlfaReference objref = anObject.MasterReference;

                // objStr is used as the VMMEASURE.MEASURETYPE value, and baseStr as the
                // VMMEASURE.OBJECT value.
                string timeSeriesGoup = SqlText(VM.TimeSeriesGroup); //DEFAULT
                string objStr = SqlText(objref);
                string baseStr = SqlText(anObject.BaseReference);
                bool bSubIndicator = false;
                // For any class id other than 9999, bSubIndicator becomes true when a
                // VMMEASURETYPE row with this REFSTR has a null INDSUBTIMESERIES.
                if (objref.ClassId != 9999)
                {
                    string sqlssw = "SELECT 1 FROM VMMEASURETYPE WHERE REFSTR = '" + objStr + "' AND INDSUBTIMESERIES IS NULL";
                    if (Cntx.ModelSource.GetDataSetSql(sqlssw).Count > 0)
                        bSubIndicator = true;
                }


                string sql = null;
                // There are three query shapes. Class 9999 gets visible points of the group
                // ordered by date. bSubIndicator wraps that query in a derived table with an extra
                // left join. Otherwise a union of two point sets is used.
                if (objref.ClassId == 9999)
                {
                    sql = string.Format(@"SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value FROM INDTIMESERIES
LEFT JOIN VMMEASURE ON (VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '{0}' AND VMMEASURE.OBJECT = '{1}') 
WHERE (INDTIMESERIES.A_GROUP = N'{2}' AND INDTIMESERIES.VISIBLE = 1) ORDER BY INDTIMESERIES.A_DATE", objStr, baseStr, timeSeriesGoup);
                }
                else if (bSubIndicator)
                {

                    sql = string.Format(@"SELECT Name, Value FROM (SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value, INDTIMESERIES.A_DATE FROM INDTIMESERIES
LEFT JOIN VMMEASURE ON (VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '{0}' AND VMMEASURE.OBJECT = '{1}') 
LEFT JOIN VMMEASURETYPE ON (VMMEASURE.MEASURETYPE = VMMEASURETYPE.REFSTR AND VMMEASURETYPE.INDSUBTIMESERIES IS NULL ) 
WHERE (INDTIMESERIES.A_GROUP = N'{2}' AND INDTIMESERIES.VISIBLE = 1) ", objStr, baseStr, timeSeriesGoup);
                    // The outer select keeps only Name and Value but still orders by the inner
                    // A_DATE.
                    sql += "\r\n ) TMP ORDER BY TMP.A_DATE \r\n";
                }
                else
                {
                    //comprobar si tiene posibles subindicadores
                    sql = " SELECT Name, Value FROM( ";
                    // The first union branch takes time points whose REFSTR equals the measure
                    // type's INDSUBTIMESERIES. The group condition sits inside an SQL comment, so
                    // it is not applied.
                    sql += string.Format(@" SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value, INDTIMESERIES.A_DATE FROM INDTIMESERIES
LEFT JOIN VMMEASURE ON (VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '{0}' AND VMMEASURE.OBJECT = '{1}') 
JOIN VMMEASURETYPE ON (INDTIMESERIES.REFSTR = VMMEASURETYPE.INDSUBTIMESERIES AND VMMEASURETYPE.REFSTR = '{0}' ) 
WHERE (/*INDTIMESERIES.A_GROUP = N'{2}' AND*/ INDTIMESERIES.VISIBLE = 1) ", objStr, baseStr, timeSeriesGoup);
                    sql += @"
 UNION 
";
                    sql += @" SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value, INDTIMESERIES.A_DATE FROM 
";
                    sql += "  ( \r\n";
                    sql += " SELECT I.NAME, I.REFSTR, I.A_DATE, I.VISIBLE, I.A_GROUP \r\n";
                    // The second union branch takes points whose REFSTR is listed in the
                    // comma-separated INDTIMESERIES column of the group that the measure type
                    // names.
                    sql += @" FROM INDTIMESERIES I, INDTIMESERIESGROUP G, VMMEASURETYPE V	
 WHERE G.REFSTR = V.INDSUBTIMESERIES AND  G.INDTIMESERIES IS NOT NULL 	
";
                    // Wrapping the list and the item in commas makes LIKE match whole entries
                    // only. For REFSTR "1", the list "10,1" becomes ",10,1," and matches "%,1,%",
                    // while "10,11" does not. SQL Server concatenates with +, and other drivers
                    // use ||.
                    if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += @" AND ',' +G.INDTIMESERIES+',' LIKE '%,' + I.REFSTR + ',%' 
";
                    else
                        sql += @" AND ',' ||G.INDTIMESERIES||',' LIKE '%,' || I.REFSTR || ',%' 
";
                    sql += @" AND V.REFSTR = '" + objStr + @"'	 
";
                    sql += " ) INDTIMESERIES\t  \r\n";
                    sql += @" LEFT JOIN VMMEASURE ON(VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '" + objStr + @"' AND VMMEASURE.OBJECT = '" + baseStr + @"')	
";
                    sql += @" WHERE(/*INDTIMESERIES.A_GROUP = N'" + timeSeriesGoup + @"' AND*/ INDTIMESERIES.VISIBLE = 1)	
";
                    sql += "\r\n ) TMP ORDER BY TMP.A_DATE \r\n";
                }

                // dataSet1 holds the values stored for the base object.
                AlfaDataSet dataSet1 = Cntx.ModelSource.GetDataSetSql(sql);


                // Same three shapes as above, but matching VMMEASURE rows whose OBJECT is null
                // instead of the base object.
                if(objref.ClassId == 9999)
                {
                    sql = string.Format("SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value FROM INDTIMESERIES\r\nLEFT JOIN VMMEASURE ON (VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '{0}' AND VMMEASURE.OBJECT IS NULL) \r\nWHERE (INDTIMESERIES.A_GROUP = N'{1}' AND INDTIMESERIES.VISIBLE = 1) ORDER BY INDTIMESERIES.A_DATE", objStr, timeSeriesGoup);
                }
                else if (bSubIndicator)
                {

                    sql = string.Format(@"SELECT Name, Value FROM (SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value, INDTIMESERIES.A_DATE FROM INDTIMESERIES
LEFT JOIN VMMEASURE ON (VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '{0}' AND VMMEASURE.OBJECT IS NULL ) 
LEFT JOIN VMMEASURETYPE ON (VMMEASURE.MEASURETYPE = VMMEASURETYPE.REFSTR AND VMMEASURETYPE.INDSUBTIMESERIES IS NULL ) 
WHERE (INDTIMESERIES.A_GROUP = N'{1}' AND INDTIMESERIES.VISIBLE = 1) ", objStr, timeSeriesGoup);
                    sql += "\r\n ) TMP ORDER BY TMP.A_DATE \r\n";
                }
                else
                {
                    sql = " SELECT Name, Value FROM( ";
                    sql += string.Format(@" SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value, INDTIMESERIES.A_DATE FROM INDTIMESERIES
LEFT JOIN VMMEASURE ON (VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '{0}' AND VMMEASURE.OBJECT IS NULL ) 
JOIN VMMEASURETYPE ON (INDTIMESERIES.REFSTR = VMMEASURETYPE.INDSUBTIMESERIES AND VMMEASURETYPE.REFSTR = '{0}' ) 
WHERE (/*INDTIMESERIES.A_GROUP = N'{1}' AND*/ INDTIMESERIES.VISIBLE = 1) ", objStr, timeSeriesGoup);
                    sql += @"
 UNION 
";
                    sql += @" SELECT INDTIMESERIES.NAME Name, VMMEASURE.VALUE Value, INDTIMESERIES.A_DATE FROM 
";
                    sql += "  ( \r\n";
                    sql += " SELECT I.NAME, I.REFSTR, I.A_DATE, I.VISIBLE, I.A_GROUP \r\n";
                    sql += @" FROM INDTIMESERIES I, INDTIMESERIESGROUP G, VMMEASURETYPE V	
 WHERE G.REFSTR = V.INDSUBTIMESERIES	AND  G.INDTIMESERIES IS NOT NULL 
";
                    if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += @" AND ',' +G.INDTIMESERIES+',' LIKE '%,' + I.REFSTR + ',%' 
";
                    else
                        sql += @" AND ',' ||G.INDTIMESERIES||',' LIKE '%,' || I.REFSTR || ',%' 
";
                    sql += @" AND V.REFSTR = '" + objStr + @"'	 
";
                    sql += " ) INDTIMESERIES\t  \r\n";
                    sql += @" LEFT JOIN VMMEASURE ON(VMMEASURE.TIMEPOINT = INDTIMESERIES.REFSTR AND VMMEASURE.MEASURETYPE = '" + objStr + @"' AND VMMEASURE.OBJECT IS NULL )	
";
                    sql += @" WHERE(/*INDTIMESERIES.A_GROUP = N'" + timeSeriesGoup + @"' AND*/ INDTIMESERIES.VISIBLE = 1)	
";
                    sql += "\r\n ) TMP ORDER BY TMP.A_DATE \r\n";
                }

                // dataSet2 holds the values stored without an object, and they feed the second
                // series.
                AlfaDataSet dataSet2 = Cntx.ModelSource.GetDataSetSql(sql);


                // Labels come only from dataSet1. Each series gets one item per row of its own
                // dataset, so bars line up with labels when both queries return the same points in
                // the same order.
                AlfaStrArray Labels = dataSet1.GetColumnStrArray("Name", false);

                // Create the barchart object
                AlfaBarchartGraphics bargs = new AlfaBarchartGraphics();
                bargs.BarchartData.Labels.Set(Labels); 

               
                // Both series are created with Labels.Count as their size before any items are
                // added.
                AlfaBarchartSerie serie1 = new AlfaBarchartSerie(SolTr.Translate("Target"), Labels.Count);
                bargs.BarchartData.Series.Add(serie1);

                AlfaBarchartSerie serie2 = new AlfaBarchartSerie(SolTr.Translate("Rated"), Labels.Count);
                bargs.BarchartData.Series.Add(serie2);

                for (int i = 0; i < dataSet1.Count; i++)
                {
                    AlfaBarchartItem item1 = new AlfaBarchartItem(dataSet1.GetReal(i, "Value"));
                    serie1.Items.Add(item1);
                }

                for (int i = 0; i < dataSet2.Count; i++)
                {
                    AlfaBarchartItem item2 = new AlfaBarchartItem(dataSet2.GetReal(i, "Value"));
                    serie2.Items.Add(item2);
                }

                bargs.Horizontal = false;
                bargs.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
                // The header reads "base object name: measure type name", and the Y axis shows the
                // measure type's Unit.
                bargs.Header = Cntx.GetStrValue(anObject.BaseReference, "Name", true) + ": " + Cntx.GetStrValue(objref, "Name", true);
                bargs.XAxisName = SolTr.Translate("Years");
                bargs.YAxisName = Cntx.GetStrValue(objref, "Unit", true);

                // ControlParameters holds "WIDTHxHEIGHT". For example, "640x480" gives a width of
                // 640 and a height of 480. It is used only when splitting on 'x' yields exactly
                // two parts. Each part is parsed separately, so "640xabc" sets only the width and
                // a failed parse leaves that dimension unchanged.
                if (anObject.ControlParameters != "")
                {
                    AlfaStrArray sizeDevice = new AlfaStrArray(anObject.ControlParameters, 'x');
                    if (sizeDevice.Count == 2)
                    {
                        try
                        {
                            bargs.Width = int.Parse(sizeDevice[0]);
                        }
                        catch { };
                        try
                        {
                            bargs.Height = int.Parse(sizeDevice[1]);
                        }
                        catch { };
                    }
                }

                // The chart is assigned only after it is fully built, so an exception leaves the
                // null set at the start.
                anObject.GraphicObject = bargs;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }
}
