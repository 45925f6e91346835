/*
 * Lists workflow templates for selection, replacing the standard simple-dataset handler. It
 * returns without assigning data when there is no dataset definition, the class is not found, or
 * there are no workflow categories. AQL and native SELECT queries go to the base query paths.
 * Otherwise it builds a property list, runs a query limited by mandate and capped at the class
 * entry's maximum, and drops rows whose template is not applicable for the API or not in a
 * workflow category. It then sets column captions, widths and sort order, and reports the row
 * count in the caption bar; any exception is shown there.
 */
using System;
using System.Data;
using System.Text;
using Briritor.Extensions.Core.JobSchedule;
using ITPlanSolution;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Utilities;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("ViewHandler")]
    public class JSWorkflow_Selector : StandardObjectSelector
    {
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (dsDef == null)
                {
                    return;
                }

                AlfaClass alfaClass = Cntx.ModelSource.FindClassByName(className);
                if (alfaClass == null)
                {
                    return;
                }

                // These categories are the filter applied to every row further down. With none,
                // nothing is shown.
                AlfaStrArray categories = MMUseCaseManager.GetCategories(Cntx.ModelSource, MMUseCaseManager.UseCases.Unspecified, MMUseCaseManager.Scopes.Workflow);
                if (categories.Count == 0)
                {
                    return;
                }

                // The two custom-query paths return right away, so the template and category
                // filtering below applies only to the simple query.
                if (AlfaSqlParser.IsAQL(dsDef.Query))
                {
                    GetExtendedQueryDataSet(anObject, dsDef.Query);
                    return;
                }

                if (NativeSqlParser.IsSelectStatement(dsDef.Query, Cntx.ModelSource, null))
                {
                    GetNativeQueryDataSet(anObject, dsDef.Query);
                    return;
                }

                // Starts from the configured ShowProperties and adds every public property of the
                // class that also appears in SearchProperties.
                AlfaStrArray searchProperties = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");
                AlfaStrArray properties = new AlfaStrArray(dsDef.ShowProperties, ",");
                AlfaStrArray prop = alfaClass.PublicPropertyNames;
                for (int i = 0; i < prop.Count; i++)
                {
                    if (searchProperties.Contains(prop[i]))
                    {
                        properties.Add(prop[i]);
                    }
                }
                // Walks backwards so that RemoveAt does not shift entries not yet visited. An
                // entry such as "Name:200" keeps only "Name". Entries that are unknown, reference,
                // static or non-persistent are dropped.
                for (int i = properties.Count - 1; i >= 0; i--)
                {
                    AlfaStrArray info = new AlfaStrArray(properties[i], ':');
                    AlfaProperty property = alfaClass.GetProperty(info[0]);
                    if (property == null || property.IsReference() || property.IsStatic || !property.IsPersistent)
                    {
                        properties.RemoveAt(i);
                    }
                    else
                    {
                        properties[i] = info[0];
                    }
                }

                var excludedProperties = Cntx.ModelSource.Solution.GetClassExcludedProperties(alfaClass.Name);
                // The solution's excluded properties for this class are removed before the SQL is
                // built.
                properties = properties.Difference(excludedProperties);

                AlfaSql sql = GetSimpleSql(anObject, properties.ToCommaString());
                sql.Mandates = Cntx.UserMandateMask;
                // The class entry's record limit caps the query; the caption bar logic below
                // compares the row count against this cap.
                sql.MaxRecCount = classEntry.MaxRecCount;
                CommonUtil.UpdateSolutionQuery(Cntx, sql);

                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // Iterates backwards because rows are removed during the loop. Each template is
                // looked up by the row's Name column.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    AlfaWorkflowTemplate template = Cntx.ModelSource.WorkflowManager.GetWorkflowTemplate(ds.GetString(i, "Name"));
                    if (!template.ApplicableForApi || !categories.Contains(template.Category))
                    {
                        ds.RemoveRow(ds[i].Reference);
                        continue;
                    }
                }

                ds.Info = new AlfaDataSetInfo();
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    int width = AlfaDataSet.GetDataSetColDefaultWidth(alfaClass, ds.Columns[i]);
                    string caption = CommonUtil.GetPropTrCaption(Cntx, alfaClass, ds.Columns[i]);
                    ds.Info.CreateColInfo(caption, i, width);
                }

                // Every column is set as a sort column.
                ds.SortColumns.Set(ds.Columns);
                anObject.DataSet = ds;
                anObject.MultiSelect = selInfo.MultiSelect;

                anObject.CaptionBarString = String.Format(SolTr.Translate("{0} objects have been found."), ds.Count);
                anObject.CaptionBarType = CaptionBarType.Info;
                // The count is taken after filtering; for example, with a cap of 500 and 500 rows
                // left, a warning says only the first 500 are shown.
                if (ds.Count > 0 && ds.Count == sql.MaxRecCount)
                {
                    anObject.CaptionBarString += " " + String.Format(SolTr.Translate("The first {0} results are displayed."), sql.MaxRecCount);
                    anObject.CaptionBarType = CaptionBarType.Warning;
                }
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }
    }
}
