/*
 * Loads and saves numeric measures for a chosen object and a set of measure types. The constructor
 * fetches the time series of the value manager's group. CreateMeasuresDataSet then builds a grid
 * with one row per measure type and, for each visible series, a plan and/or fact column. Which
 * columns appear and which can be edited depends on the ShowPlan, ShowFact, EditPlan and EditFact
 * flags, so these must be set first. The grid's Tag holds a map from cell key to stored measure,
 * which UpdateEvaluation uses after editing to create, update or delete VMMeasure instances.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Хранение и вычисление количественных оценок эффективности ЕМ.
    /// </summary>
    public class VMMeasureManager
    {
        /// <summary>
        /// Context used for every query and for instance create, update and delete calls.
        /// </summary>
        IAlfaContext cntx;
        /// <summary>
        /// Created on first access to VM; the constructor already touches VM, so it is set once
        /// construction finishes.
        /// </summary>
        ValueManager _vm = null;
        /// <summary>
        /// Time series of the value manager's group, ordered by Date; the default column set, and
        /// the set that decides which cells stay editable for measure types without sub-series.
        /// </summary>
        AlfaDataSet dsSeries;
        bool bShowPlan = false;
        bool bShowFact = false;
        bool bEditPlan = false;
        bool bEditFact = false;
   
        /// <summary>
        /// The group name comes from VM, which creates the value manager lazily at this point.
        /// </summary>
        public VMMeasureManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
            string str = VM.TimeSeriesGroup;

            AlfaSql sq = new AlfaSql("IndicatorTimeSeries", "Name,Date,Visible", "Date");
            sq.Where = "Group = '" + str + "'";
            dsSeries = cntx.GetDataSet(sq);
        }

        public AlfaDataSet CreateMeasuresDataSet(AlfaReference aSemRef, AlfaRefArray aMeasureTypes)
        {
            if (aMeasureTypes.Count == 0)
                return null;

            // Without an object, plan values cannot be loaded or saved, so plan display and
            // editing are switched off; the fields stay cleared for later calls until the
            // properties are set again.
            if (aSemRef.IsEmpty)
            {
                bShowPlan = false;
                bEditPlan = false;
            }

            AlfaSql sq = new AlfaSql("VMMeasureType", "Name,Unit,IndicatorSubTimeSeries", "Name");
            sq.Where = "REFSTR IN " + aMeasureTypes.ToString_AQL();

            AlfaDataSet ds = cntx.GetDataSet(sq);
            Hashtable htRef = new Hashtable();
            // The map is attached before the empty-result return, so UpdateEvaluation can always
            // cast Tag to a Hashtable.
            ds.Tag = htRef;

            if (AlfaDataSet.IsNullOrEmpty(ds))
                return ds;

            ds.Info = new AlfaDataSetInfo();
            ds.Info.ShowRowNumbers = true;

            AlfaDataSetColInfo sci = ds.Info.CreateColInfo(SolTr.Translate("Measure"), -1, 10);
            sci.CreateColInfo("Name", ds.GetColIndex("Name"), 40);
            sci.CreateColInfo("Unit", ds.GetColIndex("Unit"), 10);
            // The Name and Unit columns stay fixed while series columns scroll.
            ds.Info.FixedColCount = 2;

            //Подмножества временных рядов
            AlfaRefArray refsSubSeries = ds.GetColumnRefArray("IndicatorSubTimeSeries");

            // True when the column yields fewer references than there are rows, e.g. 5 measure
            // types with 3 sub-series references gives true; the group series are then shown
            // alongside the sub-series.
            bool bExistsSubSeries = (refsSubSeries.Count < ds.Count);

            Dictionary<AlfaReference, AlfaRefArray> dictMeasureSeries = new Dictionary<AlfaReference, AlfaRefArray>();
            AlfaClass clsTimeSeries = cntx.ModelSource.FindClassByName("IndicatorTimeSeries");
            AlfaRefArray multiSeries = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaRefArray series = new AlfaRefArray();
                AlfaReference refMeasureType = ds[i].Reference;
                AlfaReference refSubSeries = ds.GetReference(i, "IndicatorSubTimeSeries");

                if (AlfaReference.IsNullOrEmpty(refSubSeries))
                    continue;

                // A sub-series is either a single time series, used directly, or a group whose
                // member series must be looked up.
                if (clsTimeSeries != null && refSubSeries.ClassId == clsTimeSeries.Id)
                {
                    multiSeries.Add(refSubSeries);
                    series.Add(refSubSeries);
                }
                else
                {
                    string strSQL;
                    // The group stores its series as a comma-separated list; wrapping both sides
                    // in commas makes LIKE match whole items only, e.g. ',A,B,' LIKE '%,B,%'. SQL
                    // Server concatenates with + and other drivers with ||.
                    if (cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        strSQL = "SELECT I.REFSTR FROM INDTIMESERIES I, INDTIMESERIESGROUP G WHERE G.REFSTR = '" + refSubSeries + "' AND G.INDTIMESERIES IS NOT NULL AND ','+G.INDTIMESERIES+',' LIKE '%,'+ I.REFSTR +',%'";
                    else
                        strSQL = "SELECT I.REFSTR FROM INDTIMESERIES I, INDTIMESERIESGROUP G WHERE G.REFSTR = '" + refSubSeries + "' AND G.INDTIMESERIES IS NOT NULL AND ','||G.INDTIMESERIES||',' LIKE '%,'|| I.REFSTR ||',%'";
                    AlfaDataSet lds = cntx.ModelSource.GetDataSetSql(strSQL);
                    for (int j = 0; j < lds.Count; j++)
                    {
                        multiSeries.Add(lds.GetReference(j, "REFSTR"));
                        series.Add(lds.GetReference(j, "REFSTR"));
                    }
                }
                // Records which series each measure type owns; used below to lock cells outside
                // those series.
                dictMeasureSeries.Add(refMeasureType, series);
            }
            // Merges directly referenced series with series expanded from groups, once each.
            refsSubSeries.AddRange(multiSeries);
            refsSubSeries.RemoveDuplications();

            AlfaDataSet dsOrderedSeries = new AlfaDataSet("Name,Date,Visible", "Date");
            if (refsSubSeries.Count > 0)
            {
                sq = new AlfaSql("IndicatorTimeSeries", "Name,Date,Visible", "Date");
                sq.Where = "REFSTR IN " + refsSubSeries.ToString_AQL();
                dsOrderedSeries = cntx.GetDataSet(sq);
            }

            AlfaDataSet dsShowSeries = new AlfaDataSet("Name,Date,Visible", "Date");
            dsShowSeries.AddDataSet(dsSeries, true);
            // With every measure type having a sub-series, only the sub-series are shown;
            // otherwise the group series come first and the sub-series are appended.
            if (!bExistsSubSeries)
            {
                dsShowSeries.Clear();
                if (dsOrderedSeries.Count > 0)
                    dsShowSeries = dsOrderedSeries;
            }
            else if (dsOrderedSeries.Count > 0)
                dsShowSeries.AddDataSet(dsOrderedSeries, true);

            if (AlfaDataSet.IsNullOrEmpty(dsShowSeries))
                return ds;

            AlfaRefArray visibleSeries = new AlfaRefArray();

            // Columns are added only for Visible series, and only if plan or fact display is on;
            // each series gets a bold header with Target and/or Rated sub-columns.
            for (int i = 0; i < dsShowSeries.Count; i++)
            {
                if (dsShowSeries.GetBool(i, "Visible"))
                {
                    if (bShowPlan || bShowFact)
                    {
                        AlfaReference refSer = dsShowSeries[i].Reference;
                        visibleSeries.Add(refSer);

                        sci = ds.Info.CreateColInfo(dsShowSeries.GetString(i, "Name"), -1, 10);
                        sci.CaptionFont = ds.GetFont(cntx.ModelSource.GuiScheme.DSFont.Name, cntx.ModelSource.GuiScheme.DSFont.Size, FontStyle.Bold);
                        if (bShowPlan)
                        {
                            // Plan and fact columns of one series share class and instance and
                            // differ only in the third component, 1 for plan and 2 for fact; the
                            // column name is this reference's string form.
                            AlfaReference colPlanRef = new AlfaReference(refSer.ClassId, refSer.InstanceId, 1);    //для периода
                            ds.AddColumn(colPlanRef.ToString(), AlfaValueType.Real, false);
                            sci.CreateColInfo(SolTr.Translate("Target"), ds.GetColIndex(colPlanRef.ToString()), 10);
                        }
                        if (bShowFact)
                        {
                            AlfaReference colFactRef = new AlfaReference(refSer.ClassId, refSer.InstanceId, 2);    //для точки времени
                            ds.AddColumn(colFactRef.ToString(), AlfaValueType.Real, false);
                            sci.CreateColInfo(SolTr.Translate("Rated"), ds.GetColIndex(colFactRef.ToString()), 10);
                        }
                    }
                }
            }
            // Cell info is created only for the kinds of column whose editing flag is on.
            for (int i = 0; i < ds.Count; i++)
                for (int j = 0; j < visibleSeries.Count; j++)
                {
                    AlfaReference colPlanRef = new AlfaReference(visibleSeries[j].ClassId, visibleSeries[j].InstanceId, 1);
                    int col = ds.GetColIndex(colPlanRef.ToString());
                    if (col != -1)
                    {
                        if (bEditPlan) ds.CreateCellInfo(i, col, false);
                    }

                    colPlanRef = new AlfaReference(visibleSeries[j].ClassId, visibleSeries[j].InstanceId, 2);
                    col = ds.GetColIndex(colPlanRef.ToString());
                    if (col != -1)
                    {
                        if (bEditFact) ds.CreateCellInfo(i, col, false);
                    }
                }

            // Locks cells per row: a measure type with no series of its own may edit only the
            // group series' columns, while one with series may edit only its own series' plan and
            // fact columns. Name and Unit are never in either set, so they always become
            // read-only.
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference refMsType = ds[i].Reference;
                AlfaRefArray aSeries = new AlfaRefArray();
                // TryGetValue leaves aSeries null when the measure type has no entry, which the
                // following check handles.
                dictMeasureSeries.TryGetValue(refMsType, out aSeries);
                if (aSeries == null || aSeries.Count == 0)
                {
                    aSeries = new AlfaRefArray();
                    aSeries.Add(AlfaReference.Empty);
                }
                for (int j = 0; j < aSeries.Count; j++)
                {
                    if (AlfaReference.IsNullOrEmpty(aSeries[j]))
                    {
                        for (int k = 0; k < ds.Columns.Count; k++)
                        {
                            bool bExists = false;
                            for (int x = 0; x < dsSeries.Count; x++)
                            {
                                AlfaReference colPlanRef = new AlfaReference(dsSeries[x].Reference.ClassId, dsSeries[x].Reference.InstanceId, 1);
                                AlfaReference colFactRef = new AlfaReference(dsSeries[x].Reference.ClassId, dsSeries[x].Reference.InstanceId, 2);
                                if (ds.Columns[k] == colPlanRef.ToString() || ds.Columns[k] == colFactRef.ToString())
                                {
                                    bExists = true;
                                    break;
                                }
                            }
                            if (!bExists)
                            {
                                AlfaDataSetCellInfo cei = ds[i].GetCellInfo(k);
                                if (cei == null)
                                    cei = ds[i].CreateCellInfo(k);
                                cei.ReadOnly = true;
                            }
                        }
                        continue;
                    }
                    else
                    {
                        AlfaStrArray goodColumns = new AlfaStrArray();

                        for (int x = 0; x < aSeries.Count; x++)
                        {
                            AlfaReference serie = aSeries[x];
                            AlfaReference colPlanRef = new AlfaReference(serie.ClassId, serie.InstanceId, 1);
                            AlfaReference colFactRef = new AlfaReference(serie.ClassId, serie.InstanceId, 2);
                            goodColumns.Add(colPlanRef.ToString());
                            goodColumns.Add(colFactRef.ToString());
                        }

                        for (int x = 0; x < ds.Columns.Count; x++)
                        {
                            if (!goodColumns.Contains(ds.Columns[x]))
                            {
                                AlfaDataSetCellInfo cei = ds[i].GetCellInfo(x);
                                if (cei == null)
                                    cei = ds[i].CreateCellInfo(x);
                                cei.ReadOnly = true;
                            }
                        }
                        continue;
                    }
                }
            }

            // Plan values are the measures stored against the given object; each goes to its
            // measure type's row and to the plan column built from its time point.
            if (bShowPlan)
            {
                AlfaClass clstsg = cntx.ModelSource.FindClassByName("IndicatorTimeSeriesGroup");

                sq = new AlfaSql("VMMeasure", "VMMeasure.MeasureType,VMMeasure.TimePoint,VMMeasure.Value", "");
                sq.SetVersion5();
                sq.Where = "(AND VMMeasure.MeasureType CONTAINSOR '" + aMeasureTypes.ToCommaString() + "' VMMeasure.Object = '" + aSemRef + "')";

                AlfaDataSet dsPlan = cntx.GetDataSet(sq);
                for (int i = 0; i < dsPlan.Count; i++)
                {
                    AlfaReference refMeasureType = dsPlan.GetReference(i, "VMMeasure.MeasureType");
                    // Measures whose type or time point has no row or column in the grid are
                    // skipped.
                    int row = ds.Rows.IndexOf(refMeasureType);
                    if (row != -1)
                    {
                        AlfaReference refTimePoint = dsPlan.GetReference(i, "VMMeasure.TimePoint");
                        AlfaReference refColPlan = new AlfaReference(refTimePoint.ClassId, refTimePoint.InstanceId, 1); // период
                        int col = ds.GetColIndex(refColPlan.ToString());
                        if (col != -1)
                        {
                            double pv = dsPlan.GetReal(i, "VMMeasure.Value");
                            ds[row][col].Set(pv);
                            // Remembers the stored measure behind the cell so UpdateEvaluation can
                            // update or delete it; the key is measure type, underscore, column
                            // name.
                            htRef[refMeasureType.ToString() + "_" + refColPlan] = dsPlan[i].Reference;
                        }
                    }
                }
            }
            // Fact values are the measures with no object, placed in the column with third
            // component 2.
            if (bShowFact)
            {
                sq = new AlfaSql("VMMeasure", "VMMeasure.MeasureType,VMMeasure.TimePoint,VMMeasure.Value", "");
                sq.SetVersion5();
                sq.Where = "(AND VMMeasure.MeasureType CONTAINSOR '" + aMeasureTypes.ToCommaString() + "' VMMeasure.Object IS NULL)";

                AlfaDataSet dsFact = cntx.GetDataSet(sq);
                for (int i = 0; i < dsFact.Count; i++)
                {
                    AlfaReference refMeasureType = dsFact.GetReference(i, "VMMeasure.MeasureType");
                    int row = ds.Rows.IndexOf(refMeasureType);
                    if (row != -1)
                    {
                        AlfaReference refTimePoint = dsFact.GetReference(i, "VMMeasure.TimePoint");
                        AlfaReference refColFact = new AlfaReference(refTimePoint.ClassId, refTimePoint.InstanceId, 2); // точка времени
                        int col = ds.GetColIndex(refColFact.ToString());
                        if (col != -1)
                        {
                            double fv = dsFact.GetReal(i, "VMMeasure.Value");
                            ds[row][col].Set(fv);
                            htRef[refMeasureType + "_" + refColFact] = dsFact[i].Reference;
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Writes edited cells back; ds must come from CreateMeasuresDataSet, so its Tag map and
        /// column layout match. Series columns are those after Unit.
        /// </summary>
        public void UpdateEvaluation(AlfaReference aSemRef, AlfaDataSet ds)
        {
            int iMeasuresCount = ds.GetColIndex("Unit") + 1;

            if (iMeasuresCount == -1)
                return;
            AlfaClass cls = cntx.FindClassByName("VMMeasure");
            Hashtable htRef = (Hashtable)ds.Tag;

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference refMeasureType = ds[i].Reference;
                for (int j = iMeasuresCount; j < ds.Columns.Count; j++)
                {
                    // Rebuilds the reference from the column name; third component 0 turns it into
                    // the time point itself.
                    AlfaReference refSeries = new AlfaReference(ds.Columns[j]);
                    AlfaReference refTimePointPeriod = new AlfaReference(refSeries.ClassId, refSeries.InstanceId, 0);
                    AlfaValue v = ds[i][j];
                    // Only cells the user changed are written.
                    if (!v.IsChanged())
                        continue;
                    string key = refMeasureType + "_" + refSeries;
                    AlfaReference refMeasure = ((AlfaReference)htRef[key]);

                    // A cleared cell deletes its stored measure, if one was loaded.
                    if (!v.Defined())
                    {
                        if (!AlfaReference.IsNullOrEmpty(refMeasure))
                            cntx.DeleteInstance(refMeasure);
                        continue;
                    }

                    // No stored measure for this cell, so a new VMMeasure is created.
                    if (refMeasure == null)
                    {
                        AlfaInstance newInstance = cntx.CreateInstance(cls.Name);
                        newInstance.PutValue("MeasureType", refMeasureType);
                        newInstance.PutValue("TimePoint", refTimePointPeriod);
                        newInstance.PutValue("Value", v);
                        // Only plan columns, which carry 1 as the reference's third component, tie
                        // the measure to the object; fact measures stay without Object, matching
                        // the IS NULL filter used when loading them.
                        if (refSeries.CompanyId == 1)
                            newInstance.PutValue("Object", aSemRef);
                    }
                    else
                    {
                        AlfaInstance inst = cntx.GetInstanceForUpdate(refMeasure);
                        if (inst != null)
                            inst.PutValue("Value", v);
                    }
                }
            }

        }

        /// <summary>
        /// Created once from the context and reused afterwards.
        /// </summary>
        public ValueManager VM
        {
            get
            {
                if (_vm == null)
                    _vm = SolutionFactory.CreateValueManager(cntx);
                return _vm;
            }
        }

        /// <summary>
        /// Read by CreateMeasuresDataSet to add plan columns and load plan values; set before
        /// building the grid.
        /// </summary>
        public bool ShowPlan
        {
            get { return bShowPlan; }
            set { bShowPlan = value; }
        }

        /// <summary>
        /// Read by CreateMeasuresDataSet to add fact columns and load fact values.
        /// </summary>
        public bool ShowFact
        {
            get { return bShowFact; }
            set { bShowFact = value; }
        }

        /// <summary>
        /// Only takes effect where plan columns exist; cleared when the object reference is empty.
        /// </summary>
        public bool EditPlan
        {
            get { return bEditPlan; }
            set { bEditPlan = value; }
        }

        /// <summary>
        /// Only takes effect where fact columns exist.
        /// </summary>
        public bool EditFact
        {
            get { return bEditFact; }
            set { bEditFact = value; }
        }
        /// <summary>
        /// The group series loaded once in the constructor.
        /// </summary>
        public AlfaDataSet Series
        {
            get { return dsSeries; }
        }
    }
}
