/*
 * Handles external evaluations for a class. It looks up the evaluation types configured for the
 * class and returns them as a data set, and it can remove one evaluation type from the class. The
 * overloads that take a semantic reference read its "Object" reference, take that object's class
 * name and pass it to the class-name overloads. RemoveEvaluationType first deletes the user-group
 * settings for the type and class. It then deletes that type's Indicator records for the class's
 * ExternalEvaluation objects, in batches.
 */
using System;
using System.Xml.Schema;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution;

/// <summary>
/// Класс управляет моделью внешних оценок.
/// </summary>
public class ExternalEvaluationManager : EvaluationManager
{
    public ExternalEvaluationManager(IAlfaContext aCntx) : base(aCntx)
    { 
    }

    public override AlfaDataSet GetAvaliableEvaluationTypes(AlfaReference aSemRef)
    {
        AlfaReference objRef = this.Cntx.GetRefValue(aSemRef, "Object");
        string className = this.Cntx.GetClassName(objRef);
        return this.GetAvaliableEvaluationTypes(className);
    }

    public override AlfaDataSet GetAvaliableEvaluationTypes(string aClassName)
    {
        ClassConfigurationManager ccm = new ClassConfigurationManager(this.Cntx);
        AlfaRefArray evaTypes = ccm.GetConfRefArray(aClassName, "ExternalEvaluationTypes");
        //ограничение: для класса не определены типы оценок
        if (evaTypes.Count == 0)
        {
            // Callers get null, not an empty set, when the class configures no
            // ExternalEvaluationTypes, so they must check for null.
            return null;
        }

        // Builds the result from the configured type references with the "Name" column. A second
        // empty check follows, because the references can yield no rows.
        AlfaDataSet ds = this.Cntx.GetDataSet(evaTypes, "Name", "Name");
        //ограничение: для класса не определены типы оценок
        if (ds.Count == 0) return null;
        return ds;
    }

    public override AlfaDataSet GetAvaliableIndicatorTypes(AlfaReference aSemRef, Func<IndicatorType,bool> filterFunc = null)
    {
        ClassConfigurationManager ccm = new ClassConfigurationManager(this.Cntx);
        AlfaReference objRef = this.Cntx.GetRefValue(aSemRef, "Object");
        string className = this.Cntx.GetClassName(objRef);
        return GetAvaliableIndicatorTypes(className, filterFunc);
    }

    public static void RemoveEvaluationType(IAlfaContext aCntx, string aClassName, AlfaReference evTypeRef)
    {
        AlfaDeleteSql delSql = new AlfaDeleteSql("UserGroupExternalEvalSettings");
        // Single quotes in the class name are doubled so the name stays inside the SQL string
        // literal. A null class name concatenates as an empty string, giving N''.
        delSql.Where = "(AND EvaluationType Contains " + evTypeRef.ToSqlString() + " ClassName = N'" + aClassName?.Replace("'", "''") + "')";
        aCntx.ModelSource.ExecuteCommandSql(delSql);

        int aClassId = aCntx.GetClassId(aClassName);
        // Indicator cleanup runs only when the class resolves to a positive id; otherwise only the
        // settings rows are deleted.
        if (aClassId > 0)
        {
            AlfaSql aSql = new AlfaSql("ExternalEvaluation", "");
            aSql.Where = " Object TypeOf '" + aClassId + "'";
            AlfaDataSet evaInds = aCntx.GetDataSet(aSql);
            // References are sent in groups of 100 per delete command. For example, 250
            // evaluations produce batches of 100, 100 and 50, so three commands run.
            int batch = 100;
            for (int j = 0; j < evaInds.Count; j += batch)
            {
                AlfaRefArray indRefs = new AlfaRefArray(batch);
                for (int i = j; i < j + batch && i < evaInds.Count; i++)
                    indRefs.Add(evaInds[i].Reference);
                delSql = new AlfaDeleteSql("Indicator");
                delSql.Where = "(AND EvaluationType Contains " + evTypeRef.ToSqlString() + " Object CONTAINSOR " + indRefs.ToSqlString() + ")";
                aCntx.ModelSource.ExecuteCommandSql(delSql);
            }
        }
    }
}
