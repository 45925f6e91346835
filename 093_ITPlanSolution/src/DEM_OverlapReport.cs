/*
 * Builds a three-level tree report of overlaps for the displayed demand. For each architecture
 * element related to it, the report lists the other demands linked to that element. OnGetData
 * collects the class names of the related elements, sorts them, and calls AddClassObjectOverlaps
 * once per class. That method adds a category row for the class, one sub-row per element that
 * overlaps, and demand rows beneath each element. An optional status set from the context limits
 * which other demands count.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_OverlapReport : AlfaExecutable
    {
        public DEM_OverlapReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // If the model has no Demand class, the method returns at once and the previous
                // data set stays unchanged.
                if (Cntx.ModelSource.FindClassByName("Demand") == null)
                {
                    return;
                }
                // The data set is cleared first, so if something throws later the view is left
                // without stale rows.
                anObject.DataSet = null;
                String statusSet = Cntx.GetStrValue(anObject.ContextReference, "StatusSet");
                AlfaStrArray arStatus = new AlfaStrArray();
                arStatus.SetFromText(statusSet);
                AlfaDataSet rslDs = Cntx.CreateDataSet("", "");
                // All three columns are display text. Row references carry the elements and
                // demands themselves.
                rslDs.IsTree = true;
                rslDs.AddColumn("Object", AlfaValueType.Enum, false);
                rslDs.AddColumn("Demand", AlfaValueType.Enum, false);
                rslDs.AddColumn("Status", AlfaValueType.Enum, false);
                rslDs.Info = new AlfaDataSetInfo();
                rslDs.Info.CreateColInfo(SolTr.Translate("Architecture Element"), rslDs.Columns.IndexOf("Object"), 35);
                rslDs.Info.CreateColInfo(SolTr.Translate("Demand"), rslDs.Columns.IndexOf("Demand"), 35);
                rslDs.Info.CreateColInfo(SolTr.Translate("Status"), rslDs.Columns.IndexOf("Status"), 10);
                AlfaRefArray dsRelated = DemandManager.GetArchitectureElements(Cntx, anObject.BaseReference);
                AlfaStrArray classNames = new AlfaStrArray();
                for (int i = 0; i < dsRelated.Count; i++)
                {
                    String className = Cntx.GetClassName(dsRelated[i]);
                    classNames.Adjoin(className);
                }
                // Sorting the class names sets the order of the category rows in the report.
                classNames.Sort();
                for (int i = 0; i < classNames.Count; i++)
                {
                    String className = classNames[i];
                    // Applications and ICT objects are shown and sorted by Name plus Version.
                    // Every other class uses Name only.
                    if (className == "Application" || className == "ICTObject")
                    {
                        AddClassObjectOverlaps(anObject.BaseReference, dsRelated, className, "Name,Version", "Name,Version", arStatus, rslDs);
                    }
                    else
                    {
                        AddClassObjectOverlaps(anObject.BaseReference, dsRelated, className, "Name", "Name", arStatus, rslDs);
                    }
                }
                // The tree depth of 3 matches the row levels built below: class category, then
                // element, then demand.
                rslDs.Info.TreeLevel = 3;
                anObject.DataSet = rslDs;
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }

        /// <summary>
        /// For every element of aClassName, this queries the demands linked to it through
        /// DemandArch, excluding aBaseRef itself. With statuses set, the query is for example "(AND
        /// DemandArch.Object CONTAINS 'e' Demand.REFSTR &lt;&gt; 'b' (OR Demand.Status = 'Open' )
        /// )". Elements with no such demand are skipped.
        /// </summary>
        protected void AddClassObjectOverlaps(AlfaReference aBaseRef, AlfaRefArray refs, String aClassName, String showProps, String sortProps, AlfaStrArray aStatuses, AlfaDataSet dsMain)
        {
            AlfaRefArray tmp = new AlfaRefArray(refs);
            tmp.RemoveIfClass(Cntx.GetClassId(aClassName), false);
            AlfaDataSet tmpDs = Cntx.GetDataSet(tmp, showProps, sortProps);
            AlfaDataSetRow row = null;
            AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(dsMain);
            for (int i = 0; i < tmpDs.Count; i++)
            {
                AlfaSql sql = new AlfaSql("Demand", "Demand.Name,Demand.Status", "Demand.Name");
                sql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
                sql.Where = "(AND DemandArch.Object CONTAINS '" + tmpDs[i].Reference + "' " + "Demand.REFSTR <> '" + aBaseRef + "' " + "";
                if (aStatuses.Count > 0)
                {
                    sql.Where += "(OR ";
                    for (int j = 0; j < aStatuses.Count; j++)
                    {
                        sql.Where += " Demand.Status = '" + AlfaSql.GetSqlString(aStatuses[j]) + "' ";
                    }
                    sql.Where += ") ";
                }
                sql.Where += ")";
                AlfaDataSet demandDs = Cntx.GetDataSet(sql);
                if (demandDs.Count == 0)
                {
                    continue;
                }
                // The category row is created lazily on the first overlapping element, so a class
                // with no overlaps leaves no empty header. The same row is reused for every later
                // element of the class.
                if (row == null)
                {
                    row = dsMain.AddEmptyRow();
                }
                String className = CommonUtil.GetClassTrCaption(Cntx, aClassName);
                dsMain.SetValue(row, "Object", className);
                row.RowInfo = catInfo;
                AlfaDataSetRow refRow = row.CreateSubRow();
                refRow.Reference = tmpDs[i].Reference;
                // The element's label joins its shown properties with spaces, for example Name and
                // Version for an application.
                dsMain.SetValue(refRow, "Object", tmpDs.GetCombinedString(i, showProps, " ", true));
                for (int j = 0; j < demandDs.Count; j++)
                {
                    AlfaDataSetRow demRow = refRow.CreateSubRow();
                    demRow.Reference = demandDs[j].Reference;
                    dsMain.SetValue(demRow, "Demand", demandDs.GetString(j, "Demand.Name"));
                    dsMain.SetValue(demRow, "Status", demandDs.GetString(j, "Demand.Status"));
                }
            }
        }
    }
}
