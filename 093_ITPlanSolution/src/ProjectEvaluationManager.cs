/*
 * Manages planned project indicators, stored as instances of the ProjectIndicator class, and adds
 * target and current values to the base evaluation model. CreateIndicatorDataSet extends the base
 * data set with TargetValue and CurrentValue columns and fills them from the stored indicators of
 * the object. IsIndicatorChanged also compares those two values. BeforeUpdateIndicator copies an
 * instance into a ProjectIndicatorTrace record when a tracked value differs and the last update is
 * at least a day old. UpdateIndicator writes the values and stamps them with user tracking info.
 * AddPictureColumn adds an icon, or a translated semantic value, to each row.
 */
using System;
using System.Data;
using Microsoft.Extensions.Logging.Abstractions;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace ITPlanSolution;

/// <summary>
/// Класс управляет моделью планируемых показателей.
/// </summary>
public class ProjectEvaluationManager: EvaluationManager
{
    public ProjectEvaluationManager(IAlfaContext aCntx) : base(aCntx)
    {
        // indClassName drives the indicator query in CreateIndicatorDataSet and the
        // evaluation-type lookup below.
        indClassName = "ProjectIndicator";
    }

    public override AlfaDataSet GetAvaliableEvaluationTypes(string aClassName)
    {
        // Reads the types from the "ProjectEvaluationTypes" configuration through the object
        // returned by GetHash, together with the indicator class, the context and the "Name"
        // column.
        return GetHash().GetAvaliableEvaluationTypes(aClassName, "ProjectEvaluationTypes", this.indClassName, this.cntx, "Name");
    }

    public override AlfaDataSet CreateIndicatorDataSet(AlfaReference aSemRef, bool bReadOnly, Func<IndicatorType,bool> indicatorsFilter)
    {
        AlfaDataSet ds = base.CreateIndicatorDataSet(aSemRef, bReadOnly, indicatorsFilter);

        // A null or empty base set is returned unchanged, without the value columns.
        if (ds == null || ds.Count==0) return ds;

        AlfaSql sql = new
            AlfaSql(indClassName, "TargetValue,CurrentValue,IndicatorType", "");
        sql.Where = "Object Contains '" + aSemRef + "'";
        AlfaDataSet indicatorValues = this.cntx.GetDataSet(sql);

        //Удаляем дублирующихся для одного и того же проекта показателей
        AlfaRefArray usedRes = new AlfaRefArray();
        // The loop walks backwards so that RemoveAt does not shift rows not yet visited, and the
        // last row per IndicatorType in query order survives. For example, with types A, B, A at
        // rows 0, 1, 2, row 2 keeps A, row 1 keeps B and row 0 is removed.
        for (int i = indicatorValues.Count - 1; i >= 0; i--)
        {
            AlfaReference tRef = indicatorValues.GetReference(i, "IndicatorType");
            if (!usedRes.Contains(tRef))
            {
                usedRes.Add(tRef);
            }
            else
            {
                indicatorValues.Rows.RemoveAt(i);
            }
        }

        ds.AddColumn("TargetValue", AlfaValueType.Real, false);
        ds.AddColumn("CurrentValue", AlfaValueType.Real, false);
        ds.Info.CreateColInfo(SolTr.Translate("Target Value"), ds.GetColIndex("TargetValue"), 10, bReadOnly);
        ds.Info.CreateColInfo(SolTr.Translate("Current Value"), ds.GetColIndex("CurrentValue"), 10, bReadOnly);

        for (int i = 0; i < ds.Count; i++)
        {
            // Computable rows get cell info with the flag set to true on both value columns.
            if (ds.GetBool(i, "Computable"))
            {
                ds.CreateCellInfo(i, ds.GetColIndex("TargetValue"), true);
                ds.CreateCellInfo(i, ds.GetColIndex("CurrentValue"), true);
            }
        }

        for (int i = 0; i < indicatorValues.Count; i++)
        {
            // Matches the stored indicator's own reference against the IndicatorRef column. The
            // break means only the last matching data-set row is filled.
            AlfaReference indicatorTypeRef = indicatorValues[i].Reference;
            for (int k = ds.Count - 1; k >= 0; k--)
            {
                AlfaReference DSindicatorTypeRef = ds.GetReference(k, "IndicatorRef");
                if (indicatorTypeRef.Equals(DSindicatorTypeRef))
                {
                    double val = indicatorValues.GetReal(i, "TargetValue");
                    ds.PutValue(k, "TargetValue", val);
                    val = indicatorValues.GetReal(i, "CurrentValue");
                    ds.PutValue(k, "CurrentValue", val);
                    break;
                }
            }
        }
        return ds;
    }

    protected override void BeforeUpdateIndicator(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
    {
        // По расчетам трейсинг не поддерживается
        if (ds.GetBool(dsIndex, "Computable")) return;
        // Tracing is skipped for computed rows, for rows with no recorded UpdateTime, and for
        // updates less than a full day apart. For example, a row updated 23 hours ago is not
        // traced.
        DateTime now = DateTime.Now;
        DateTime updTime = ds.GetDate(dsIndex, "UpdateTime");
        // Время последнего обновления значения показателя 
        // не определено, трейсинг не поддерживается.
        if (updTime == DateTime.MinValue) return;
        //Суточный трэйс не поддерживается
        TimeSpan ts = now.Subtract(updTime);
        if (ts.TotalDays < 1) return;
        // Any difference in these four values triggers a trace. The instance's SemanticValue is
        // compared with the data set's "Value" column.
        AlfaStrArray parms = new AlfaStrArray("SemanticValue,Comments,TargetValue,CurrentValue", ',');
        bool bTrace = false;
        for(int i=0; i< parms.Count; i++)
        {
            string parm = parms[i];
            AlfaValue parmValue1 = anInst.GetValue(parm);
            if(parm == "SemanticValue") parm = "Value";
            AlfaValue parmValue2 = ds.GetValue(dsIndex, parm);
            if (!parmValue1.Equals(parmValue2))
            {
                bTrace = true;
                break;
            }
        }

        if (!bTrace) return;
        // The new trace instance receives a copy of the instance's current values.
        AlfaInstance instValTrace = cntx.CreateInstance("ProjectIndicatorTrace");
        cntx.ModelSource.CopyInstance(anInst, instValTrace, "");
    }

    protected override void UpdateIndicator(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
    {        
        anInst.PutValue("TargetValue", ds.GetReal(dsIndex, "TargetValue"));
        anInst.PutValue("CurrentValue", ds.GetReal(dsIndex, "CurrentValue"));
        // Records the updating user and the current time on the instance through the tracked user
        // info.
        var ui = cntx.ModelSource.GetUserTrackingInfo();
        anInst.CreateUpdateInfo(ui.Item2, ui.Item1, DateTime.Now, true);
    }

    protected override bool IsIndicatorChanged(AlfaInstance anInst, AlfaDataSet ds, int dsIndex)
    {            
        // Target and current values are compared only when the base check finds no change, and the
        // comparison uses exact double equality.
        bool isChanged = base.IsIndicatorChanged(anInst, ds, dsIndex);
        if (!isChanged)
        {
            double anInstTarget = cntx.GetRealValue(anInst, "TargetValue");
            double anInstCurrent = cntx.GetRealValue(anInst, "CurrentValue");
            double dsTarget = ds.GetReal(dsIndex, "TargetValue");
            double dsCurrent = ds.GetReal(dsIndex, "CurrentValue");
            isChanged = dsTarget != anInstTarget || dsCurrent != anInstCurrent;
        }

        return isChanged;
    }
    
    /// <summary>
    /// Добавляет иконку показателя в набор данных
    /// </summary>
    /// <param name="aValueColName">наименование колонки со значением показателя,
    /// если значение колонки равно double.MinValue - иконка не добавляется</param>
    public  void AddPictureColumn(AlfaDataSet ds, string aValueColName)
    {
        ds.AddColumn("Icon", AlfaValueType.Picture, false);
        ds.Info.CreateColInfo(SolTr.Translate("Icon"), ds.GetColIndex("Icon"), 4).SubType = AlfaDataSetColSubType.Icon;
        for (int i = 0; i < ds.Count; i++)
        {
            double val = ds.GetReal(i, aValueColName);
            // double.MinValue marks a missing value, so such a row gets no Icon.
            if (val != double.MinValue)
            {
                AlfaReference aRef = ds[i].Reference;
                IndicatorType type = GetIndicatorType(aRef);
                // Rows whose reference resolves to no indicator type keep an empty Icon.
                if (type == null) continue;
                string picPath = type.GetIndicatorPicture(val);
                // A non-empty picture path is stored with an "Icon:" prefix. Without one, the
                // type's translated semantic value for the number is stored instead.
                if (picPath != "")
                {
                    picPath = "Icon:" + picPath;
                    ds.PutValue(i, "Icon", picPath);
                }
                else
                {
                    ds.PutValue(i, "Icon", type.GetSemanticValueTr(val));
                }
            }
        }
    }
}
