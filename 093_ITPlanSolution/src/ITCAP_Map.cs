using System;


using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Builds the capability tree once and keeps it in this handler, so later data requests hand
    /// back the same dataset and only react to a new search string.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ITCAP_Map : AlfaExecutable
    {
        /// <summary>
        /// Once this is set, OnGetData never rebuilds it, so capabilities or usages changed
        /// afterwards are not shown through this handler instance.
        /// </summary>
        protected AlfaDataSet curDataSet = null;
        /// <summary>
        /// Deepest capability Level that has at least one technology row. It is reset to 1 on every
        /// build and drives the tree depth below.
        /// </summary>
        protected int maxTreeLevel = 0;
        protected string searchStr = "";
        
        public ITCAP_Map()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.CaptionBarString = "";

                anObject.DataSet = null;

                String sSearchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
                // An empty result means no search was asked for. Any other value is searched with
                // wildcards added by the search manager.
                sSearchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(sSearchStr);

                // Om vi har ett aktivt dataset skall vi återanvända detta annars behöver vi skapa
                // ett nytt datset genom att läsa in den information som förväntas. Målet med detta
                // är att möjliöggöra en minimal uppdatering av det grafiska gränssnittet genom att
                // endast detaljerna under den högsta trädnivån uppdateras.
                if (curDataSet != null)
                {
                    // The cached tree is reused as it stands, and only the selection and expansion
                    // follow the search.
                    anObject.DataSet = curDataSet;

                    if (sSearchStr != "")
                    {
                        SetToSearchString(anObject, curDataSet, sSearchStr);
                    }

                    return;
                }

                ITCapabilityManager manager = new ITCapabilityManager(Cntx);
                ITCapabilityArray caps = manager.ReadCapabilityTree();

                AlfaDataSet newDS = Cntx.CreateDataSet();
                newDS.IsTree = true;
                newDS.TreeInfoType = DSTreeInfoType.RowId;

                newDS.AddColumn("Capability", AlfaValueType.String, false);
                newDS.AddColumn("Technology", AlfaValueType.String, false);
                newDS.AddColumn("StartDate", AlfaValueType.Date, false);
                newDS.AddColumn("EndDate", AlfaValueType.Date, false);

                newDS.Info = new AlfaDataSetInfo();
                newDS.Info.CreateColInfo(SolTr.Translate("IT Capability"), newDS.GetColIndex("Capability"), 50).IsTreeColumn = true;
                newDS.Info.CreateColInfo(SolTr.Translate("Technology"), newDS.GetColIndex("Technology"), 30).IsTreeColumn = true;
                newDS.Info.CreateColInfo(SolTr.Translate("Start Date"), newDS.GetColIndex("StartDate"), 10).IsTreeColumn = true;
                newDS.Info.CreateColInfo(SolTr.Translate("End Date"), newDS.GetColIndex("EndDate"), 10).IsTreeColumn = true;

                // Start at 1, so a tree with no technologies still gets a depth of 3.
                maxTreeLevel = 1;

                for (int i = 0; i < caps.Count; i++)
                {
                    ITCapability cap = caps[i];

                    // PutValue addresses the row just appended, which is always the last one,
                    // Count - 1.
                    AlfaDataSetRow row = newDS.AddEmptyRow(cap.Reference);
                    newDS.PutValue(newDS.Count - 1, "Capability", cap.Name);

                    CreateCapabilitySubRows(cap, newDS, row);
                }

                // The depth is the deepest level with technologies plus 2. For example, if that
                // deepest level is 3, TreeLevel becomes 5.
                newDS.Info.TreeLevel = maxTreeLevel + 2;

                if (sSearchStr != "")
                {
                    SetToSearchString(anObject, newDS, sSearchStr);
                }

                curDataSet = newDS;

                anObject.DataSet = curDataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Recursive: under each capability, its technology rows come first, then one row per child
        /// capability, each filled the same way.
        /// </summary>
        protected void CreateCapabilitySubRows(ITCapability aCap, AlfaDataSet ds, AlfaDataSetRow aCapRow)
        {
            // Processa de tekniker som är kopplat till förmågan
            for (int i = 0; i < aCap.Usage.Count; i++) 
            { 
                var usage = aCap.Usage[i];

                // Levels only count here, inside the usage loop, so a capability with no
                // technologies never raises the depth.
                maxTreeLevel = Math.Max(maxTreeLevel, aCap.Level); 

                AlfaDataSetRow newRow = aCapRow.CreateSubRow();
                // Technology rows carry the technology reference, so a capability search can only
                // match capability rows.
                newRow.Reference = usage.TechnologyRef;
                newRow[ds.GetColIndex("Technology")].Set(usage.Name);
                newRow[ds.GetColIndex("StartDate")].Set(usage.Start);
                newRow[ds.GetColIndex("EndDate")].Set(usage.End);
            }

            // Processa de av förmågans funktioner som är kopplat till förmågan
            for (int i = 0; i < aCap.Children.Count; i++)
            {
                AlfaDataSetRow newRow = aCapRow.CreateSubRow();
                newRow.Reference = aCap.Children[i].Reference;
                newRow[ds.GetColIndex("Capability")].Set(aCap.Children[i].Name);

                CreateCapabilitySubRows(aCap.Children[i], ds, newRow);
            }
        }

        /// <summary>
        /// Matches LevelID or Name against the database and uses only the first hit in LevelIDNum
        /// order. The tree is then searched for the row with that reference.
        /// </summary>
        protected virtual void SetToSearchString(AlfaPresentationObject anObject, AlfaDataSet ds, String aSearchStr)
        {
            // Om sökningen är på LevelID eller ett namn skall vi expandera trädet på lämpligt sett
            // och välja ut det som hittas, funktionen skall inte placera aSearchStr nu.
            String sValidSearchStr = AlfaSql.GetSqlString(aSearchStr);

            AlfaSql sql = new AlfaSql("ITCapability", "LevelIDNum", "LevelIDNum");
            sql.Where = "(OR LevelID like '" + sValidSearchStr + "' Name like '" + sValidSearchStr + "')";

            AlfaDataSet sqlResult = Cntx.GetDataSet(sql);

            if (sqlResult.Count == 0)
            {
                // No hit leaves the tree untouched and only reports the miss in the caption bar.
                anObject.CaptionBarString = SolTr.Translate("No IT capabilities have been found to match the ID or Name defined.");

                return;
            }

            AlfaReference capabilityRef = sqlResult[0].Reference;

            for (int i = 0; i < ds.Count; i++)
            {
                // Den efterlyste förmågan hittades på denna nivå av trädet, visa den.
                if (ds[i].Reference.Equals(capabilityRef))
                {
                    // Found on the top level: collapse everything, open and select just this row.
                    anObject.RunTimeSettings.Clear();
                    ds.CollapseAllRows();
                    ds.ExpandRow(i);
                    ds.ClearSelect();
                    ds.Select(i, true);
                    return;
                }

                // Sök i träd från denna nod och nedåt!
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                // Collects every descendant of this top-level row, including technology rows.
                ds[i].GetAllChildRows(rows);

                for (int j = 0; j < rows.Count; j++)
                {
                    AlfaDataSetRow row = rows[j];

                    if (rows[j].Reference.Equals(capabilityRef))
                    {
                        // Den efterlyste förmågan hittades, expandera trädet och visa den.
                        anObject.RunTimeSettings.Clear();
                        ds.CollapseAllRows();
                        ds.ClearSelect();

                        // rows is reused for the path. Index 0 is the found row, and the last
                        // entry is its top-level ancestor.
                        rows = GetAllRowParents(row);

                        // Walks from the root downwards so each parent is open before its child is
                        // looked up. The position is looked up again for every row, since
                        // expanding can change it.
                        for (int k = rows.Count - 1; k >= 0; k--)
                        {
                            int curPos = ds.Rows.IndexOfObject(rows[k]);

                            // Vi har ändrat i trädet efter att detta anrop initierats, vi kan nu inte
                            // avgöra var samtliga expanderade noder finns, vi avbryter därför 
                            if (curPos == -1) return;

                            ds.ExpandRow(curPos);

                            // Markera den ursprungligen efterfrågade noden!
                            if (k == 0) ds.Select(curPos, true);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the row followed by each ancestor in turn, nearest first. A null row gives an
        /// empty array.
        /// </summary>
        protected AlfaDataSetRowArray GetAllRowParents(AlfaDataSetRow aRow)
        {
            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();

            while (aRow != null)
            {
                rows.Add(aRow);

                aRow = aRow.Parent;
            }

            return rows;
        }    
    }
}
