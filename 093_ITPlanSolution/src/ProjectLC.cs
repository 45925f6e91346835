/*
 * Builds two organization-centred views: a Gantt chart of application life cycles and a per-year
 * business-support data set arranged under an organization-unit tree. For the Gantt, OnGetFilter
 * fills the "cmbType" choices with two fixed references and one reference per role type; OnGetData
 * then reads that choice and "cmbStep", queries the matching applications, adds one row per
 * application and finishes with layout, milestones and the legend. ORG_ApplicationLC keeps
 * statusColorHash, objectColors and milestoneIcons across these calls, and they are reset or
 * replaced on every data load. In ORG_BusinessSupportCostHierarchy, CreateOrgaStructure appends
 * the unit references to the inherited objRefs. OnGetProcesses and GetSupportDataSet read objRefs,
 * so they depend on LoadObjects having run first.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Xml.Xsl;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ORG_ApplicationLC : AlfaExecutable 
    {    
        /// <summary>
        /// Recreated at the start of each OnGetData, and it collects row styles that
        /// CreateGanttLegend later turns into a legend group, so the legend code needs a load to
        /// have set it.
        /// </summary>
        protected ObjectClassColors objectColors;

        /// <summary>
        /// Maps an int class id to its ObjectLifeCycle and is filled lazily by GetLifeCycleDef;
        /// several class ids may point to the same ObjectLifeCycle instance, and the legend merges
        /// those into one group.
        /// </summary>
        protected System.Collections.Hashtable statusColorHash = new System.Collections.Hashtable();
		/// <summary>
		/// Replaced on each load by CreateEnterpriseMilestones; starting with an empty array keeps
		/// the Count check in CreateGanttLegend valid before any load.
		/// </summary>
		protected AlfaGanttItemArray milestoneIcons = new AlfaGanttItemArray();

        //====================================================================================================
        //  Event methods

        //----------------------------------------------------------------------------------------------------        
        [AlfaMethod("ViewHandler","OnGetPresentationData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)   
        {
            try
            {            
                // objectColors must be assigned before ClearGanttHashes, because that method calls
                // objectColors.Clear() and on the first call the field would still be null.
                objectColors = new ObjectClassColors(Cntx);

                //Clear hashtable every time new data is computed 
                this.ClearGanttHashes();

                // The choice is either class 1 with instance 1 or 2, the two fixed rows made in
                // OnGetFilter, or a role type reference; with nothing selected, no diagram is
                // built at all.
                AlfaReference lvType = anObject.View.GetCntxRefValue("cmbType");
                if(lvType.IsEmpty) return;

                // An unset step falls back to "Yearly", which is passed on as the time step of the
                // diagram.
                string lvStep = anObject.View.GetCntxStrValue("cmbStep");
                if(lvStep == "") lvStep = "Yearly";
                // The base object plus everything reached from it through ConsistsOf, recursively;
                // this list fills the IN clause of every query below.
                AlfaRefArray lvBaseRefs = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "ConsistsOf");
                AlfaDataSet lvDS = null;
                // Within class 1, instance ids other than 1 or 2 leave lvDS null, and the method
                // then stops at the empty check below.
                if(lvType.ClassId == 1)
                {
                    if(lvType.InstanceId == 1)
                    {                       
                        // Applications that some business support links to one of the units;
                        // DISTINCT collapses the repeats that arise when an application has
                        // several support records.
                        string lvSql =  "SELECT DISTINCT APP.REFSTR APPREF, APP.NAME APPNAME, APP.VERSION APPVER, APP.STARTDATE APPSTART, APP.ENDDATE APPEND, APP.STEREOTYPE APPST FROM APPLICATION APP\r\n" +
                                         "INNER JOIN BUSINESSSUPPORT BS ON BS.OBJECT = APP.REFSTR AND BS.YOBJECT IN {0} ORDER BY APPNAME, APPVER";                            
                    
                        lvSql =  string.Format(lvSql, lvBaseRefs.ToString_NativeSql());     
                        lvDS = Cntx.ModelSource.GetDataSetSql(lvSql);
                    }
                    if(lvType.InstanceId == 2)
                    {
                        // Applications whose ICT object is owned by one of the units.
                        string lvSql =  "SELECT DISTINCT APP.REFSTR APPREF, APP.NAME APPNAME, APP.VERSION APPVER, APP.STARTDATE APPSTART, APP.ENDDATE APPEND, APP.STEREOTYPE APPST FROM APPLICATION APP\r\n" +
                                        "INNER JOIN ICTOBJECT ICTO ON APP.ICTOBJECT = ICTO.REFSTR AND ICTO.OWNER IN {0} ORDER BY APPNAME, APPVER";                            
                    
                        lvSql =  string.Format(lvSql, lvBaseRefs.ToString_NativeSql());     
                        lvDS = Cntx.ModelSource.GetDataSetSql(lvSql);
                    }

                }
                else // By applications for Role
                {
                    // Applications on which one of the units holds a role of the selected role
                    // type.
                    string lvSql =  "SELECT DISTINCT  APP.REFSTR APPREF, APP.NAME APPNAME, APP.VERSION APPVER, APP.STARTDATE APPSTART, APP.ENDDATE APPEND, APP.STEREOTYPE APPST FROM APPLICATION APP\r\n" +
                                    "INNER JOIN ROLE ON ROLE.OBJECT = APP.REFSTR AND ROLE.RESPONSIBLE IN {0} AND ROLE.ROLETYPE = '{1}' ORDER BY APPNAME, APPVER";                            
                    
                    lvSql =  string.Format(lvSql, lvBaseRefs.ToString_NativeSql(), lvType);     
                    lvDS = Cntx.ModelSource.GetDataSetSql(lvSql);
                }
                
                // With no applications, neither the diagram nor the legend is created.
                if(AlfaDataSet.IsNullOrEmpty(lvDS)) return;

                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Time Schedule"), lvStep, AlfaGanttStyle.DetailedGantt);
              
                // The variable now holds the application references, so all their life cycles are
                // fetched in one call rather than one call per row.
                lvBaseRefs = lvDS.GetColumnRefArray("APPREF");


                System.Collections.Hashtable lvLifeCycles = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, lvBaseRefs);

                for(int i = 0; i < lvDS.Count; i++)
                {
                    AlfaReference lvObjRef = lvDS.GetReference(i, "APPREF");                
                    // Joins name and version with the " v." separator, so "CRM" with version "2"
                    // shows as "CRM v.2".
                    string lvName = lvDS.GetCombinedString(i, "APPNAME,APPVER", " v.", true);

                    DateTime lvBegin = lvDS.GetDate(i, "APPSTART");
                    DateTime lvEnd   = lvDS.GetDate(i, "APPEND");

                    // The result is discarded; the call exists to cache this class's life cycle in
                    // statusColorHash, so the legend gets a group for each class that appears.
                    GetLifeCycleDef(lvObjRef.ClassId);


                    AlfaGanttDiagramRow lvRow = anObject.GanttDiagram.CreateRow(new AlfaRefImage(lvObjRef, lvName));
                    
                    string stereotype = lvDS.GetString(i, "APPST");
                    objectColors.SetGanttRowStyle(lvRow, lvObjRef, stereotype);

                    // Draws the row's phases from the prefetched life cycle hash, with the
                    // application's own start and end dates as the active period.
                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, lvRow, lvObjRef, lvBegin, lvEnd, lvLifeCycles, true);    
                }

                AdjustDiagramBeginEnd(anObject); //Adjust the begin and end of the diagram here so that it corresponds to the input period

            
                // Must come before CreateGanttLegend, which reads the milestoneIcons that this
                // call replaces.
                CreateEnterpriseMilestones(anObject);            
                CreateGanttLegend(anObject);

            }
            catch(Exception e)
            {
                // Errors are recorded on the presentation object instead of being thrown, so the
                // view can report them.
                anObject.ErrorState.Set(e);
            }
        }

        protected void AdjustDiagramBeginEnd(AlfaPresentationGanttDiagram anObject)
        {
            if(anObject.GanttDiagram == null) return;
            
            // Layout runs first so that Begin and End reflect the rows before the span checks.
            AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

            TimeSpan lvPeriod = anObject.GanttDiagram.End.Subtract( anObject.GanttDiagram.Begin );
            
            // A span under 10 days is widened to a year from Begin; a chart beginning in March and
            // ending four days later then ends the following March.
            if (lvPeriod.Days < 10)
            {
                anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
            }

            DateTime lvBegin = anObject.GanttDiagram.Begin;
            DateTime lvEnd = anObject.GanttDiagram.End;
            // The test compares calendar years only, so a span from late in one year to early 41
            // years later also triggers it. End is capped at today plus 40 years, then Begin is
            // raised to at most 40 years before that End; if End was already earlier, only Begin
            // moves.
            if (lvEnd.Year - lvBegin.Year > 40)
            {
                DateTime lvLimit = DateTime.Today.AddYears(40);
                if (lvLimit < lvEnd) lvEnd = lvLimit;                    
                lvLimit = lvEnd.AddYears( -40);
                if (lvLimit > lvBegin) lvBegin = lvLimit;          
                anObject.GanttDiagram.Begin = lvBegin;
                anObject.GanttDiagram.End = lvEnd;
            }      
        }

       
        /// <summary>
        /// Returns null when there are no life cycles, object styles or milestones to show.
        /// </summary>
        protected virtual AlfaPOLegend CreateGanttLegend(AlfaPresentationObject anObject)
        {
            AlfaPOLegend lvLeg = null;
            if(statusColorHash.Count > 0 || !objectColors.IsEmpty || milestoneIcons.Count > 0)
                lvLeg = anObject.CreateLegend();

            // appobject statuses
            if(statusColorHash.Count != 0)
            {                
                // Collects each distinct life cycle once and records the captions of all classes
                // using it; TmpClassNames is cleared the first time a cycle is met so that names
                // from an earlier load do not pile up.
                AlfaObjectArray lvCycleArr = new AlfaObjectArray();

                System.Collections.IDictionaryEnumerator lvEnum = statusColorHash.GetEnumerator();
                while (lvEnum.MoveNext())
                {
                    int key = (int)lvEnum.Key;
                    string lvName = Tr.TranslateMM(Cntx.GetClassCaption(key));

                    ObjectLifeCycle lvCycle = (ObjectLifeCycle)lvEnum.Value;

                    if(lvCycleArr.IndexOfObject(lvCycle) == -1)
                    {
                        lvCycleArr.Add(lvCycle);
                        lvCycle.TmpClassNames.Clear();
                        lvCycle.TmpClassNames.Add(lvName);
                    }
                    else
                        lvCycle.TmpClassNames.Add(lvName);
                }

                for(int j = 0; j < lvCycleArr.Count; j++)
                {
                    ObjectLifeCycle lvCycle = (ObjectLifeCycle)lvCycleArr[j];
                    // When classes with captions A and B share a cycle, the group title is "A, B"
                    // followed by the translated "Lifecycle".
                    AlfaPOLegendGroup lvGrp = lvLeg.CreateGroup(lvCycle.TmpClassNames.ToString(", ") + " " + SolTr.Translate("Lifecycle"));
                    lvGrp.Layout = AlfaPOLegendLayoutType.Horizontal;
                    // Phases are laid out horizontally, six to a line.
                    lvGrp.ColumnCount = 6;

                    AlfaPOLegendItem lvItem = null;
                    // One colored rectangle per phase, in phase order; a phase hint is translated
                    // and attached only when one is defined.
                    for(int i = 0; i < lvCycle.Phases.Count; i++)
                    {
                        string lvPhaseTxt = lvCycle.Phases[i].NameTr;
                        System.Drawing.Color lvPhaseColor = lvCycle.Phases[i].Color;

                        lvItem = lvGrp.CreateRectangle(lvPhaseTxt, lvPhaseColor);
                        if(!string.IsNullOrEmpty(lvCycle.Phases[i].Hint))
                            lvItem.Hint = Tr.TranslateMM(lvCycle.Phases[i].Hint);
                    }

                    // Each life cycle group ends with the anchor icon that explains how the active
                    // period is drawn.
                    lvItem = lvGrp.CreateIcon("GantAnchor", AlfaIconType.Small, SolTr.Translate("Active Period"));
                    lvItem.Hint = SolTr.Translate("The Active Period corresponds to the object's start and end dates.");;
                }
            }

            // appobject object styles
            if(!objectColors.IsEmpty)
                objectColors.CreateLegendGroup(lvLeg);


            // Uses the milestoneIcons that the last CreateEnterpriseMilestones call produced.
            this.CreateMilestoneLegendGroup(lvLeg);

            return lvLeg;
        }

        protected void CreateMilestoneLegendGroup(AlfaPOLegend aLegend)
        {
            MilestoneManager.CreateGanttMilestoneLegendGroup(aLegend, milestoneIcons);
        }     


		protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
		{     
            
            milestoneIcons = MilestoneManager.CreateGanttEnterpriseMilestones(Cntx, anObject);
        }

        protected void ClearGanttHashes()
        {
            // Cleared on each load so that classes from an earlier selection leave no stale legend
            // groups.
            statusColorHash.Clear();
            objectColors.Clear();
        }

        /// <summary>
        /// Checks the cache first and returns null when the class has no name or no life cycle;
        /// null results are not cached, so those classes are looked up again on every call.
        /// </summary>
        protected ObjectLifeCycle GetLifeCycleDef(int aClassID)   
        {
            ObjectLifeCycle lvCycle = (ObjectLifeCycle)statusColorHash[aClassID];
            if(lvCycle != null) return lvCycle;

            string lvClassName = Cntx.GetClassName(aClassID);
            if(string.IsNullOrEmpty(lvClassName)) 
                 return null;

            lvCycle = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, lvClassName);
            if(lvCycle == null) return null;
            statusColorHash.Add(aClassID, lvCycle);

            return lvCycle;
        }

        //---------------------------------------------------------------------------------------------------- 
        [AlfaMethod("ViewHandler","OnGetControlData")]
        public void OnGetFilter(IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                // A single Name column; the references set on the fixed rows are what OnGetData
                // tests through ClassId and InstanceId.
                AlfaDataSet lvDS = Cntx.CreateDataSet();
                lvDS.AddColumn("Name", AlfaValueType.String, false);

                lvDS.AddRow("By Business Support");
                lvDS[lvDS.Count-1][0].TranslatedDatum = SolTr.Translate("By Business Support");
                lvDS[lvDS.Count-1].Reference = new AlfaReference(1, 1);    

                lvDS.AddRow("By ICT Object Owner");
                lvDS[lvDS.Count-1][0].TranslatedDatum = SolTr.Translate("By ICT Object Owner");
                lvDS[lvDS.Count-1].Reference = new AlfaReference(1, 2);                    

                AlfaRefArray lvBaseRefs = Cntx.GetAllObjectsRecursive(aView.BaseReference, "ConsistsOf");       
                AlfaClass lvCls = Cntx.FindClassByName("Application");
                // Role types used on Application objects by the units: the LIKE pattern matches
                // ROLE.OBJECT values that begin with the Application class id followed by a
                // hyphen.
                string lvSql = "SELECT RT.REFSTR RTREF, RT.NAME RTNAME FROM ROLETYPE RT\r\n" +         
                               "INNER JOIN ROLE ON ROLE.ROLETYPE = RT.REFSTR AND ROLE.OBJECT LIKE '{0}-%'\r\n" +
                               "INNER JOIN ORGAUNIT ORG ON ROLE.RESPONSIBLE = ORG.REFSTR AND ORG.REFSTR IN {1}";
                lvSql = string.Format(lvSql, lvCls.Id, lvBaseRefs.ToString_NativeSql());

                AlfaDataSet lvRoleDS = Cntx.ModelSource.GetDataSetSql(lvSql);
                if(!AlfaDataSet.IsNullOrEmpty(lvRoleDS))
                {
                    // lvBaseRefs is reused as a set of role types already seen; the query has no
                    // DISTINCT, so a role type returned once per matching role still gets only one
                    // row.
                    lvBaseRefs.Clear();
                    for(int i = 0; i < lvRoleDS.Count; i++)
                    {
                        AlfaReference lvArchRef = lvRoleDS.GetReference(i, "RTREF");
                        if(!lvBaseRefs.Contains(lvArchRef))
                        {
                            lvBaseRefs.Add(lvArchRef);
                            string lvName = lvRoleDS.GetString(i, "RTNAME");
                            // Unlike the two fixed rows, role rows get no translated datum; a role
                            // type named X shows as "By Role 'X'".
                            lvDS.AddRow("By Role '" + lvName + "'");
                            lvDS[lvDS.Count - 1].Reference = lvArchRef;
                        }
                    }
                }

                aCtrl.DataSet = lvDS;
                // Restores the selection saved in the context, so a refresh keeps the user's
                // choice.
                AlfaReference lvRef = aView.GetCntxRefValue("cmbType");
                if (!lvRef.IsEmpty)
                {
                    lvDS.Select(lvRef, true);
                }
            }
            catch(Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }       

    }


    
    /// <summary>
    /// Cost hierarchy whose rows are organization units and whose axis is the business process; the
    /// constructor sets the column names and captions that the base class uses.
    /// </summary>
    public class ORG_BusinessSupportCostHierarchy : BaseBusinessSupportCostHierarchy
    {  
        //*******************************   CONSTRUCTOR   *******************************
        public ORG_BusinessSupportCostHierarchy()
        {          
            axisColumnName = "BusinessProcess";  
            axisColumnCaption = SolTr.Translate("Business Process");
            nameColumnCaption = SolTr.Translate("Organization");         
        }

        //====================================================================================================
        //  Event methods

        //----------------------------------------------------------------------------------------------------        
        [AlfaMethod("ViewHandler","OnGetControlData")]
        public void OnGetProcesses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // objRefs is filled by CreateOrgaStructure; when it is empty, the control is left
                // without a data set.
                AlfaRefArray lvObjRefs = objRefs;
                if(lvObjRefs.Count < 1 ) return;

                AlfaClass lvCls = Cntx.ModelSource.FindClassByName("Application");

                string lvColNames = "BusinessProcess.LevelID,BusinessProcess.Name,BusinessProcess.LevelIDNum";
                string lvOrder = "BusinessProcess.LevelIDNum";
                AlfaSql lvSql = new AlfaSql("BusinessProcess", lvColNames, lvOrder );
                lvSql.Distinct = true;
                lvSql.Join = " InnerJoin BusinessSupport ON BusinessProcess.RefStr = BusinessSupport.XObject InnerJoin Application ON Application.RefStr = BusinessSupport.Object InnerJoin OrgaUnit ON OrgaUnit.RefStr = BusinessSupport.YObject";
                // Business processes supported by Application objects for any of the units.
                string lvWhere = " (AND BusinessSupport.Object TypeOf '" + lvCls.Id.ToString() + "' " +
                                 " BusinessSupport.YObject ContainsOR " + lvObjRefs.ToSqlString() + " )";
                lvSql.Where = lvWhere;

                AlfaDataSet lvDS = Cntx.GetDataSet(lvSql);

                // LevelID and Name are merged into the Name column; LevelIDNum served only for
                // ordering and is dropped.
                lvDS.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
                lvDS.RemoveColumn("BusinessProcess.LevelIDNum");
                
                // The blank first row stands for "no process", which matches the empty-reference
                // case in GetSupportDataSet where no process filter is applied.
                lvDS.InsertRow(0); // Empty row
                
                AlfaReference lvRef = Cntx.GetRefValue(aView.ContextReference, "BusinessProcess");
                lvDS.Select(lvRef, true);
                
                aCtrl.DataSet = lvDS;
            }
            catch(Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
        //----------------------------------------------------------------------------------------------------  

        protected override void LoadObjects(AlfaReference aBaseRef)
        {
            dsObjects = CreateOrgaStructure(aBaseRef);
        }

        /// <summary>
        /// Returns the business support records active in aYear for all units, restricted to one
        /// process when the view has one selected.
        /// </summary>
        protected override AlfaDataSet GetSupportDataSet(AlfaPresentationObject anObject, int aYear)           
        {
            AlfaRefArray lvObjRefs = objRefs;

            AlfaReference lvRefFilter = Cntx.GetRefValue(anObject.ContextReference, "BusinessProcess");

            AlfaClass lvCls = Cntx.ModelSource.FindClassByName("Application");
            
            string lvColNames = "BusinessSupport.Object,BusinessSupport.YObject,Application.Name,Application.Version,"+  
                                "Application.RefStr,BusinessProcess.RefStr,BusinessProcess.LevelID,BusinessProcess.Name";
            string lvWhat = "BusinessProcess.LevelIDNum,OrgaUnit.Name,Application.Name,Application.Version";
            AlfaDataSet lvDS = null;

            // Units are queried in groups of 100, so 250 references produce three queries covering
            // items 0–99, 100–199 and 200–249.
            int lvChunkSize = 100;
            AlfaRefArray lvChunk = new AlfaRefArray(lvChunkSize);

            for(int j = 0; j < lvObjRefs.Count; j += lvChunkSize )
            {
                lvChunk.Clear();
                for(int i = j; i < j + lvChunkSize && i < lvObjRefs.Count; i++)
                    lvChunk.Add(lvObjRefs[i]);

                if(lvChunk.Count == 0) break;

                AlfaSql lvSql = new AlfaSql("BusinessSupport", lvColNames, lvWhat);
                lvSql.Join = "InnerJoin Application ON Application.RefStr = BusinessSupport.Object "+
                             "InnerJoin BusinessProcess ON BusinessProcess.RefStr = BusinessSupport.XObject "+
                             "InnerJoin OrgaUnit ON OrgaUnit.RefStr = BusinessSupport.YObject";
                // A support record counts when it starts on or before the year's end and ends on
                // or after its start, meaning it overlaps the year at any point.
                string lvWhere = " (AND BusinessSupport.Object TypeOf '" + lvCls.Id.ToString() + "' " +
                                 " BusinessSupport.YObject ContainsOR " + lvChunk.ToSqlString() + " BusinessSupport.StartDate <= '" + Cntx.GetDateSqlString(mmDef.GetYearEnd(aYear)) + "'" +
                                 " BusinessSupport.EndDate >= '" + Cntx.GetDateSqlString(mmDef.GetYearStart(aYear)) + "'";

                if (!lvRefFilter.IsEmpty)
                    lvWhere += " BusinessSupport.XObject Contains " + lvRefFilter.ToSqlString();
                
                // Closes the AND group opened at the start, so it must come after the optional
                // process condition.
                lvWhere += " )";

                lvSql.Where = lvWhere;
                                                
                AlfaDataSet lvChunkDS = Cntx.GetDataSet(lvSql);
                
                lvChunkDS.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
                // Renamed so that the base class finds the axis under axisColumnName and the unit
                // under "AxisObject".
                lvChunkDS.RenameColumn("BusinessProcess.Name", axisColumnName);
                lvChunkDS.RenameColumn("BusinessSupport.YObject", "AxisObject");

                if(lvDS == null)
                    lvDS = lvChunkDS;
                else
                    lvDS.AddDataSet(lvChunkDS, false);
            }
            
            // Sorting happens once after all chunks are merged, since the order within each chunk
            // does not give a global order; with no units, an empty data set is returned instead
            // of null.
            if(lvDS != null)
                lvDS.Sort();
            else
                lvDS = Cntx.CreateDataSet("", "");

            return lvDS;
        }

        /// <summary>
        /// Loads every OrgaUnit, nests the rows by BelongsTo and keeps only the subtree under
        /// aBaseRef.
        /// </summary>
        public AlfaDataSet CreateOrgaStructure(AlfaReference aBaseRef)
        {
            // Maps each unit reference to its row so that parents can be found by the BelongsTo
            // reference.
            System.Collections.Hashtable lvUnits = new System.Collections.Hashtable();

            AlfaSql lvSql = new AlfaSql("OrgaUnit", "Name,BelongsTo", "Name");            
            AlfaDataSet lvDS = Cntx.GetDataSet(lvSql);
            
            for(int i = 0; i < lvDS.Count; i++)
            {
                AlfaReference aOrgRef = lvDS[i].Reference;
                lvUnits.Add(aOrgRef, lvDS[i]);
            }

            for(int i = 0; i < lvDS.Count; i++)
            {
                AlfaDataSetRow lvRow = lvDS[i];
                AlfaReference aParentRef = lvDS.GetReference(i, "BelongsTo");                   
           
                AlfaDataSetRow lvParentRow = (AlfaDataSetRow) lvUnits[aParentRef];
                if(lvParentRow == null) continue;

                bool lvFound = false;
                // Walks up from the intended parent; if the row itself is among its ancestors (for
                // example A belongs to B and B to A), attaching it would form a cycle, so the row
                // is skipped. This check relies on AddRow setting Parent.
                for(AlfaDataSetRow lvChildRow = lvParentRow; lvChildRow != null; lvChildRow = lvChildRow.Parent)
                {
                    if(lvChildRow == lvRow)
                    {
                        lvFound = true;
                        break;
                    }
                }
                if(lvFound) continue;

                lvParentRow.AddRow(lvRow);
                lvParentRow.HasChildren = true;
            }

            // A base reference that is not a loaded unit yields an empty data set, and objRefs
            // gets nothing added.
            if(lvUnits[aBaseRef] == null) // No data, empty DS
                lvDS.Rows.Clear();
            else
            {           
                AlfaDataSetRow lvRoot = (AlfaDataSetRow)lvUnits[aBaseRef];
                // The root is cut off from its own parent and becomes the only top row, then
                // levels are numbered from it.
                lvRoot.Parent = null;

                lvDS.Rows.Clear();
                lvDS.Rows.Add(lvRoot);
                lvDS.EnumerateLevels();

                AlfaDataSetRowArray lvRows = new AlfaDataSetRowArray();
                // Appends the references of the rows that GetAllChildRows returns; these are what
                // the support and process queries later filter on.
                lvRoot.GetAllChildRows(lvRows);
                for(int i = 0; i < lvRows.Count; i++)
                {
                    AlfaReference lvRef = lvRows[i].Reference;
                    objRefs.Add(lvRef);
                }
            }
            // BelongsTo was needed only to build the tree.
            lvDS.RemoveColumns("BelongsTo");

            return lvDS;
        }
    }
}
