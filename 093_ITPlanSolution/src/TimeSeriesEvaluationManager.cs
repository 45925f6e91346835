/*
 * Evaluates indicators across time series for an object. The constructor loads the ungrouped
 * series once, and every later method reads that cached dataset. CreateIndicatorDataSet builds a
 * grid with one row per indicator type and one column per series, filled with stored values.
 * UpdateEvaluation writes changed cells back, and ComputeAutoIndicator and CreateDefaultIndicators
 * write computed or default values. All writes go through the model source with the
 * AspectIndicator class.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.Data;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for TimeSeriesEvaluationManager.
    /// </summary>
    public class TimeSeriesEvaluationManager : EvaluationManager
    {
        /// <summary>
        /// Series rows sorted by date; this order sets the order of the series columns in the grid
        /// and in CreateDefaultIndicators.
        /// </summary>
        private AlfaDataSet dsSeries	= null;
        private string		startSeries = "";
        private string		endSeries	= "";


        public TimeSeriesEvaluationManager(IAlfaContext aCntx) : base(aCntx)
        {
            indClassName			= "AspectIndicator";
            evClassSettingsKey		= "TimeSeriesEvaluationTypes";
            AlfaSql sqlSeries		= new AlfaSql("IndicatorTimeSeries","Name,Date,Visible","Date");
            // Only series without a group are loaded.
            sqlSeries.Where			= "Group IS NULL";
            dsSeries				= Cntx.GetDataSet(sqlSeries);
        }


        public AlfaDataSet SeriesDataSet
        {
            get
            {
                return dsSeries;
            }
        }

        public string StartSeries
        {
            get
            {
                return startSeries;
            }
            set
            {
                startSeries = value;
            }
        }

        public string EndSeries
        {
            get
            {
                return endSeries;
            }
            set
            {
                endSeries = value;
            }
        }

        /// <summary>
        /// Returns null when there are no series, no available evaluation types, or none after
        /// profile filtering. aComputeable is only ever set to true here, never reset, so callers
        /// should pass it in as false.
        /// </summary>
        public AlfaDataSet CreateIndicatorDataSet(AlfaReference aSemRef,bool bReadOnly,ref bool aComputeable	)
        {
            if(AlfaDataSet.IsNullOrEmpty(dsSeries)) 
                return null;

            AlfaDataSet dsEvTypes = GetAvaliableEvaluationTypes(aSemRef);
            if(AlfaDataSet.IsNullOrEmpty(dsEvTypes)) 
                return null;

            AlfaDataSet dsEvTypes2= new AlfaDataSet();
            dsEvTypes2.CopyFrom(dsEvTypes);
            // Filtering runs on dsEvTypes2, filled by CopyFrom, not on the dataset
            // GetAvaliableEvaluationTypes returned.
            FilterEvaluationTypesByUserProfiles(dsEvTypes2);

            if(AlfaDataSet.IsNullOrEmpty(dsEvTypes2)) 
                return null;

            AlfaSql sqlTypes		= new AlfaSql("IndicatorType","EvaluationType.Name,IndicatorType.Name,EvaluationType.REFSTR",
                                                                  "EvaluationType.Name,IndicatorType.Name");
            sqlTypes.Join			= "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
            // Builds a prefix OR over the allowed evaluation types, e.g. "(OR
            // EvaluationType.REFSTR = 'r1' EvaluationType.REFSTR = 'r2')".
            sqlTypes.Where			= "(OR";
            for (int i = 0; i < dsEvTypes2.Count; i++)
                sqlTypes.Where		+= " EvaluationType.REFSTR = '" + dsEvTypes2[i].Reference + "'";
            sqlTypes.Where			+= ")";

            // The grid is replaced by indicator type rows; each row's reference is used as an
            // indicator type reference below.
            dsEvTypes2				= Cntx.GetDataSet(sqlTypes);
            if(AlfaDataSet.IsNullOrEmpty(dsEvTypes2)) 
                return null;

            AlfaRefArray refArray	= new AlfaRefArray();

            dsEvTypes2.Info			= new AlfaDataSetInfo();
            // Only the evaluation and indicator name columns get captions; the REFSTR column has
            // none.
            dsEvTypes2.Info.CreateColInfo(SolTr.Translate("Evaluation"),dsEvTypes2.GetColIndex("EvaluationType.Name"),40); 
            dsEvTypes2.Info.CreateColInfo(SolTr.Translate("Indicator"),dsEvTypes2.GetColIndex("IndicatorType.Name"),40); 
            // Columns up to here are the three queried ones; every later column is a series, which
            // UpdateEvaluation depends on.
            int baseCount			= dsEvTypes2.Columns.Count;

            for (int i = 0; i < dsSeries.Count; i++)
            {
                string reference	= dsSeries[i].Reference.ToString();
                refArray.Add(dsSeries[i].Reference);
                // Each series column is named by its reference string, so values and updates can
                // find the series by name; only visible series get a bold caption.
                dsEvTypes2.AddColumn(reference,AlfaValueType.String,false);
                if(dsSeries.GetBool(i,"Visible"))
                {
                    AlfaDataSetColInfo colInfo	= dsEvTypes2.Info.CreateColInfo(dsSeries.GetString(i,"Name"),dsEvTypes2.GetColIndex(reference),10);
                    colInfo.CaptionFont		= dsEvTypes2.GetFont(cntx.ModelSource.GuiScheme.DSFont.Name,cntx.ModelSource.GuiScheme.DSFont.Size,System.Drawing.FontStyle.Bold);
                }
            }

            // Called on the evaluation name column after the series columns exist.
            dsEvTypes2.MakeUniqueValue(dsEvTypes2.GetColIndex("EvaluationType.Name"));

            for (int i = 0; i < dsEvTypes2.Count; i++)
            {
                // Non-editable types get shaded rows and may flag the grid as computable; editable
                // types in a writable grid get the type's value range on every series cell.
                IndicatorType indType			= GetIndicatorType(dsEvTypes2[i].Reference);
                if(indType!=null)
                {
                    if(indType.IsEditable==false) 
                    {
                        if(indType.IsComputable==true)
                            aComputeable			= true;
                        dsEvTypes2[i].RowInfo	= new AlfaDataSetRowInfo(System.Drawing.Color.Black,System.Drawing.Color.Bisque);
                    }
                    else if(!bReadOnly)
                    {
                        for (int j = baseCount; j < dsEvTypes2.Columns.Count; j++)
                        {
                            AlfaDataSetCellInfo cellInfo = dsEvTypes2.CreateCellInfo(i,j,false);
                            cellInfo.Range		= indType.RangeDataSet;
                        }
                    }
                }
            }

            // Loads every stored indicator value of the object, with its indicator type and series
            // references.
            sqlTypes				= new AlfaSql("AspectIndicator","IndicatorType.REFSTR,IndicatorTimeSeries.REFSTR,AspectIndicator.Value,AspectIndicator.SemanticValue","");
            sqlTypes.Join			= "INNERJOIN IndicatorType ON AspectIndicator.IndicatorType = IndicatorType.REFSTR\r\nINNERJOIN IndicatorTimeSeries ON AspectIndicator.Aspect = IndicatorTimeSeries.REFSTR";
            sqlTypes.Where			= "AspectIndicator.Object = '" + aSemRef + "'";
            AlfaDataSet dsEv			= Cntx.GetDataSet(sqlTypes);
            // With no stored values the grid is returned with empty series cells.
            if(AlfaDataSet.IsNullOrEmpty(dsEv)) 
                return dsEvTypes2;

            for (int i = 0; i < dsEv.Count; i++)
            {
                AlfaReference evaluationTypeRef = dsEv.GetReference(i,"IndicatorType.REFSTR");
                IndicatorType indType			= GetIndicatorType(evaluationTypeRef);
                if(indType!=null)
                {
                    // A value is shown only when its indicator type has a row and its series has a
                    // column; others are skipped.
                    int row					= dsEvTypes2.Rows.IndexOf(evaluationTypeRef);
                    if(row!=-1)
                    {
                        string columnRef		= dsEv.GetString(i,"IndicatorTimeSeries.REFSTR");
                        int    column			= dsEvTypes2.GetColIndex(columnRef);
                        if(column!=-1)
                        {
                            double value		= dsEv.GetReal(i,"AspectIndicator.Value");
                            // The numeric value is turned into the type's translated semantic text
                            // before it goes into the cell.
                            AlfaStrValue strVal	= indType.GetSemanticValueTr(value);
                            dsEvTypes2[row][column].Set(strVal);
                        }
                    }
                }
            }

            dsEvTypes2.SortColumns.Clear();

            // Keeps the first two columns, the evaluation and indicator names, fixed.
            dsEvTypes2.Info.FixedColCount = 2;
            return dsEvTypes2;
        }

        /// <summary>
        /// Expects the grid from CreateIndicatorDataSet: series columns start right after
        /// EvaluationType.REFSTR. If that column is missing, GetColIndex gives -1, so column
        /// becomes 0 and nothing is written.
        /// </summary>
        public override void UpdateEvaluation(AlfaReference aSemRef,AlfaDataSet ds,bool bSetDate)
        {
            int column					= ds.GetColIndex("EvaluationType.REFSTR") + 1;
            if(column==0) 
                return;

            for (int i = 0; i < ds.Count; i++)
            {
                IndicatorType indType	= GetIndicatorType(ds[i].Reference);
                if(indType!=null)
                    if(indType.IsEditable==true)
                        for (int j = column; j < ds.Columns.Count; j++)
                        {
                            // The column name is the series reference string set when the grid was
                            // built.
                            AlfaReference aAspect= new AlfaReference(ds.Columns[j]);
                            AlfaValue oVal		= ds[i][j];
                            // Only changed cells of editable types are written; a cleared cell
                            // deletes the indicator and any other value updates it.
                            if(oVal.IsChanged())
                            {
                                if(oVal.Defined()==false) 
                                    DeleteIndicator(indType,aAspect,aSemRef);
                                else UpdateIndicator(indType,aAspect,aSemRef,oVal);
                            }

                        }
            }
        }

        public void DeleteIndicator(IndicatorType anIndType,AlfaReference anAspect,AlfaReference aSemRef)
        {
            Cntx.ModelSource.DeleteIndicator(indClassName,anIndType.Reference,anAspect,aSemRef);
        }

        /// <summary>
        /// Stores a numeric value along with its semantic text, stamped with the current time.
        /// </summary>
        public void UpdateIndicator(IndicatorType anIndType,AlfaReference anAspect,AlfaReference aSemRef,double aVal)
        {
            string semVal				= anIndType.GetSemanticValue(aVal);
            Cntx.ModelSource.UpdateIndicator(indClassName,anIndType.EvTypeReference,anIndType.Reference,anAspect,aSemRef,
                                             aVal,semVal,"",DateTime.Now);
        }

        /// <summary>
        /// Takes the cell's string datum, or its trimmed text for other value types, then derives
        /// the number from that text, so the stored number always follows the text.
        /// </summary>
        public void UpdateIndicator(IndicatorType anIndType,AlfaReference anAspect,AlfaReference aSemRef,AlfaValue aVal)
        {
            string  semVal				= "";
            if(aVal.Type==AlfaValueType.String && aVal.Defined()==true)
                semVal					= ((AlfaStrValue)aVal).Datum;
            else semVal					= aVal.ToString().Trim();
            double	val					= anIndType.GetNumericValue(semVal);

            Cntx.ModelSource.UpdateIndicator(indClassName,anIndType.EvTypeReference,anIndType.Reference,anAspect,aSemRef,
                                             val,semVal,"",DateTime.Now);
        }

        /// <summary>
        /// Recomputes each given indicator type for the object on the inherited aspect. The
        /// calculator cache is cleared and bCompute is set only for the duration of the call, and
        /// the finally block resets both even if a step throws.
        /// </summary>
        public override void ComputeAutoIndicator(AlfaReference aSemRef,IndicatorTypeArray 	anIndTypes)
        {
            calculatorHash.Clear();
            bCompute				= true;

            try
            {
                AlfaSql sql					= new AlfaSql(indClassName,"IndicatorType");
                sql.Where					= "(AND Object = '" + aSemRef + "' Aspect = '" + aspect 
                                              + "' IndicatorType CONTAINSOR '" + anIndTypes.GetReferences().ToCommaString() + "')";
                AlfaDataSet ds				= Cntx.GetDataSet(sql);
                Hashtable hash				= new Hashtable();
                // Maps each indicator type to its first existing indicator record, marking which
                // types already have a stored value.
                for(int i=0;i<ds.Count;i++)
                {
                    AlfaReference  reference	= ds.GetReference(i,"IndicatorType");
                    if(hash.ContainsKey(reference)==false)
                        hash.Add(reference,ds[i].Reference);
                }

                for (int i = 0; i < anIndTypes.Count; i++)
                {
                    IndicatorType indType	= anIndTypes[i];
                    AlfaReference  reference= (AlfaReference)hash[indType.Reference];
                    double aValue			= GetIndicatorComputedValue(aSemRef,indType,null,false);
                    string semValue			= indType.GetSemanticValue(aValue);

                    // double.MinValue means no computed value: an existing record is deleted, and
                    // a missing one is left alone.
                    if(aValue==double.MinValue)
                    {
                        if(reference!=null)
                            DeleteIndicator(indType,aspect,aSemRef);
                    }
                    else 
                        Cntx.ModelSource.UpdateIndicator(indClassName,indType.EvTypeReference,indType.Reference,aspect,
                                                         aSemRef,aValue,semValue,"",DateTime.Now);
                }
            }
            finally
            {
                bCompute				= false;
                calculatorHash.Clear();
            }
        }

        /// <summary>
        /// Writes each editable indicator type's default value into every cached series that has no
        /// stored value yet; types whose default is double.MinValue are skipped.
        /// </summary>
        public void CreateDefaultIndicators(AlfaReference aSemRef)
        {
            if(AlfaDataSet.IsNullOrEmpty(dsSeries)) 
                return;

            AlfaDataSet dsEvTypes			= GetAvaliableEvaluationTypes(aSemRef);
            if(AlfaDataSet.IsNullOrEmpty(dsEvTypes)) 
                return;

            AlfaSql sqlTypes				= new AlfaSql("AspectIndicator","IndicatorType.REFSTR,IndicatorTimeSeries.REFSTR,AspectIndicator.Value,AspectIndicator.SemanticValue","");
            sqlTypes.Join					= "INNERJOIN IndicatorType ON AspectIndicator.IndicatorType = IndicatorType.REFSTR\r\nINNERJOIN IndicatorTimeSeries ON AspectIndicator.Aspect = IndicatorTimeSeries.REFSTR";
            sqlTypes.Where					= "AspectIndicator.Object = '" + aSemRef + "'";
            AlfaDataSet dsEv				= Cntx.GetDataSet(sqlTypes);

            // Keys existing values as indicator type reference, a space, then series reference,
            // e.g. "typeRef seriesRef", matching the key built in the loop below.
            Hashtable ht					= new Hashtable();
            for (int i = 0; i < dsEv.Count; i++)
            {
                string ref1				= dsEv.GetString(i,"IndicatorType.REFSTR");
                string ref2				= dsEv.GetString(i,"IndicatorTimeSeries.REFSTR");
                string aKey				= ref1 + " " + ref2;

                ht[aKey]				= dsEv[i].Reference;
            }

            for (int i = 0; i < dsEvTypes.Count; i++)
            {
                EvaluationType evType		= GetEvaluationType(dsEvTypes[i].Reference);
                if(evType!=null)
                {
                    for (int j = 0; j < evType.IndicatorTypes.Count; j++)
                    {
                        IndicatorType indType	= evType.IndicatorTypes[j];

                        if(indType.IsEditable==true && indType.DefaultValue!=double.MinValue)
                            for (int k = 0; k < dsSeries.Count; k++)
                            {
                                AlfaReference refSeries	= dsSeries[k].Reference;
                                string  aKey		= indType.Reference + " " + refSeries;
                                // Existing values are never overwritten, so calling this again
                                // adds only the missing ones.
                                if(ht.Contains(aKey)==false)
                                {
                                    UpdateIndicator(indType,refSeries,aSemRef,indType.DefaultValue);
                                }
                            }
                    }
                }
            }
        }
    }
}
