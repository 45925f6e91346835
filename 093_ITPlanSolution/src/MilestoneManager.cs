/*
 * Loads milestone templates from an XML definition and uses them to build milestone data sets,
 * Gantt diagram items and legend groups, and to update, copy and shift stored milestone dates.
 * ReadXml fills the shared templates list, and FindTemplate, FindMilestone and the Gantt item
 * builders look templates up in it, so they find nothing until ReadXml has run. Date editing takes
 * two calls in order: CreateChangeDateDataSet loads Milestone and AdHocMilestone rows and
 * snapshots each date into PrevPlanDate, and UpdateChangeDateDataSet compares against that
 * snapshot to write changes and MilestoneHistory records. The static helpers copy or shift the
 * milestones of both classes for one owning object.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
    public class MilestoneManager : IMilestoneEditManager
    {
        /// <summary>
        /// Context for every query, update and instance creation in the instance methods; it is set
        /// only by the constructor.
        /// </summary>
        private IAlfaContext cntx = null;
        /// <summary>
        /// Used both as a data set column name and inside SQL update strings, so renaming it
        /// changes both; callers read it through PlanDateColumnNameInUpdateDataSet to find the
        /// edited date column.
        /// </summary>
        private const string PLAN_DATE_COLUMN_NAME = "PlanDate";

        /// <summary>
        /// Shared template list; ReadXml(string) clears and refills it, and every lookup in this
        /// class searches it.
        /// </summary>
        private MilestoneTemplateArray templates = new MilestoneTemplateArray();

        public MilestoneManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public IAlfaContext Cntx { get { return cntx; } }

        public MilestoneTemplateArray Templates { get { return templates; } }

        /// <summary>
        /// Returns the names in list order; the array is empty when ReadXml has not run or found no
        /// templates.
        /// </summary>
        public AlfaStrArray GetTemplateNames()
        {
            AlfaStrArray aArray = new AlfaStrArray();
            for (int i = 0; i < templates.Count; i++)
            {
                MilestoneTemplate t = templates[i];
                aArray.Add(t.Name);
            }
            return aArray;
        }
        


        /// <summary>
        /// Linear scan with an exact, case-sensitive name compare; with duplicate names the first
        /// match wins, and null is returned when nothing matches.
        /// </summary>
        public MilestoneTemplate FindTemplate(string aName)
        {
            for (int i = 0; i < templates.Count; i++)
            {
                MilestoneTemplate t = templates[i];
                if (t.Name == aName) { return t; }
            }
            return null;
        }

        /// <summary>
        /// Stops at the first template whose name matches and returns whatever that template's
        /// FindMilestone returns, even null; later templates with the same name are never searched.
        /// </summary>
        public MilestoneDef FindMilestone(string aTemplateName, string aName)
        {
            for (int i = 0; i < templates.Count; i++)
            {
                MilestoneTemplate t = templates[i];
                if (t.Name == aTemplateName)
                {
                    return t.FindMilestone(aName);
                }
            }
            return null;
        }



        #region XmlReader

        /// <summary>
        /// When the view manager has no "MilestoneManager" definition, nothing is read and the
        /// existing templates are kept, not cleared.
        /// </summary>
        public void ReadXml()
        {
            AlfaXmlObject aXml = cntx.ModelSource.ViewManager.GetXmlObjectDef("MilestoneManager");
            if (aXml != null) ReadXml(aXml.XmlDef);
        }

        /// <summary>
        /// Clears first, so an empty definition leaves zero templates. Only "MilestoneManager"
        /// elements are handed to the nested reader, and this loop stops at the first end tag it
        /// reads itself.
        /// </summary>
        private void ReadXml(string aDef)
        {
            templates.Clear();
            if (aDef == "") return;
            
            XmlTextReader reader = null;
            StringReader stringReader = null;

            try
            {
                stringReader = new StringReader(aDef);
                reader = new XmlTextReader(stringReader);
                // With no resolver, external resources such as DTDs referenced by the definition
                // are not fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "MilestoneManager")
                            {
                                ReadXml(reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Runs even when parsing throws, so both readers are closed on every path.
                if (stringReader != null) stringReader.Close();
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Called with the reader on the MilestoneManager start tag. MoveToElement returns from any
        /// attribute, and an empty element has no children, so it returns at once; reading on would
        /// walk into the following nodes.
        /// </summary>
        private void ReadXml(XmlTextReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Each template parses its own content through the same reader, which it
                        // advances; any other element name is skipped.
                        if (reader.Name == "MilestoneTemplate")
                        {
                            MilestoneTemplate t = new MilestoneTemplate();
                            t.ReadXml(reader);
                            templates.Adjoin(t);
                        }

                        break;

                    // Returns on the first end tag this loop reads, handing the reader back to the
                    // loop in ReadXml(string).
                    case XmlNodeType.EndElement:
                        return;
                }
            }



        }


        #endregion

        /// <summary>
        /// Builds a Name/PlanDate data set with one row per template milestone. Each milestone's
        /// date is the previous milestone's date plus its duration, so dates accumulate: with start
        /// S and Days durations 10 and 20 the rows get S+10 and S+30.
        /// </summary>
        public AlfaDataSet CreateDefaultMilestoneDataSet(MilestoneTemplate aTemplate, DateTime aStartDate, DateTime anEndDate)
        {
            AlfaDataSet aDataSet = cntx.CreateDataSet("", "");
            aDataSet.AddColumn("Name", AlfaValueType.String, false);
            aDataSet.AddColumn(PLAN_DATE_COLUMN_NAME, AlfaValueType.DateTime, false);

            // DateTime.MinValue stands for "not given": the start becomes today, and the end
            // becomes start plus one year when it is missing or earlier than the start.
            if (aStartDate == DateTime.MinValue) aStartDate = DateTime.Today;
            if (anEndDate < aStartDate || anEndDate == DateTime.MinValue)
            {
                anEndDate = aStartDate.AddYears(1);
            }


            // Whole days between start and end; this is the base for percentage durations.
            int t = (anEndDate - aStartDate).Days;
            DateTime aDate = aStartDate;

            for (int i = 0; i < aTemplate.Milestones.Count; i++)
            {
                MilestoneDef milestone = aTemplate.Milestones[i];
                // The row is keyed by milestone name, while the translated caption goes into
                // column 0's TranslatedDatum for display.
                AlfaDataSetRow row = aDataSet.AddRow(milestone.Name);
                (row[0] as AlfaStrValue).TranslatedDatum = Tr.TranslateMM(milestone.Caption);
                // If DurationType matches neither case, iDur stays 0 and the milestone gets the
                // same date as the one before it.
                int iDur = 0;

                switch (aTemplate.DurationType)
                {
                    case MilestoneDurationType.Days:
                        iDur = milestone.Duration;
                        break;
                    case MilestoneDurationType.Percents:
                        // Integer division truncates: 15 percent of a 200-day span is 3000/100 =
                        // 30 days, and 15 percent of a 10-day span is 150/100 = 1 day.
                        iDur = (milestone.Duration * t) / 100;
                        break;
                }

                aDate = aDate.AddDays(iDur);
                aDataSet.SetValue(row, PLAN_DATE_COLUMN_NAME, aDate);
            }


            // Only the target date column is explicitly set to ReadOnly = false.
            aDataSet.Info = new AlfaDataSetInfo();
            aDataSet.Info.CreateColInfo(SolTr.Translate("Name"), aDataSet.GetColIndex("Name"), 60);
            aDataSet.Info.CreateColInfo(SolTr.Translate("Target Date"), aDataSet.GetColIndex(PLAN_DATE_COLUMN_NAME), 15).ReadOnly = false;
            return aDataSet;
        }

        /// <summary>
        /// Create DataSet to be used for changing target date of multiple milestones
        /// To keep it simple the date is updated in Milestone database. 
        /// MilestoneHistory records will be created afterwards
        /// </summary>
        public AlfaDataSet CreateChangeDateDataSet(AlfaReference aBaseRef, bool bReadonly)
        {
            // Used below to tell ad hoc rows apart from regular milestones once the two data sets
            // are merged.
            int iAdHocMilestoneClassId = Cntx.GetClassId("AdHocMilestone");

            // One shared row style, assigned to completed rows when the set is editable.
            AlfaDataSetRowInfo lockedRowInfo = new AlfaDataSetRowInfo(Color.Silver, Color.Transparent);

            // Milestone only
            AlfaSql aSql = new AlfaSql("Milestone", "Name,Caption,PlanDate,OriginalPlanDate,Completed", PLAN_DATE_COLUMN_NAME);
            // Loads the regular milestones whose Object contains the base reference, ordered by
            // PlanDate.
            aSql.Where = "Object Contains " + aBaseRef.ToSqlString();
            AlfaDataSet ds = Cntx.GetDataSet(aSql);

            // Add Commited column
            ds.AddColumn("Commited", AlfaValueType.Boolean);  // Doesn't exist in Milestone - only used in MilestoneHistory
            ds.AddColumn("PrevPlanDate", AlfaValueType.DateTime);
            ds.AddColumn("Comment", AlfaValueType.Text);

            // Set all commited columns to true - Milestones in database are always commited
            int iCommColumn = ds.GetColIndex("Commited");
            // Marking regular milestones committed lets the per-row logic below treat them like
            // committed ad hoc milestones: their comment cell is highlighted and their original
            // date is kept.
            foreach (AlfaDataSetRow r in ds.Rows) r[iCommColumn].Set(true);

            ds.TranslateEnumValues("Caption");

            // AdHocMilestones only
            aSql = new AlfaSql("AdHocMilestone", "Name,Caption,PlanDate,OriginalPlanDate,Completed,Commited", PLAN_DATE_COLUMN_NAME);
            aSql.Where = "Object Contains " + aBaseRef.ToSqlString();
            // Ad hoc milestones load a real Commited column, and PrevPlanDate and Comment are
            // added so both sets carry those columns before AddDataSet merges ds2 into ds.
            AlfaDataSet ds2 = Cntx.GetDataSet(aSql);
            ds2.AddColumn("PrevPlanDate", AlfaValueType.DateTime);
            ds2.AddColumn("Comment", AlfaValueType.Text);
            ds.AddDataSet(ds2, true);


            // Column indexes are taken after the merge so they are valid for rows from both
            // sources.
            int iDateColIndex = ds.GetColIndex(PLAN_DATE_COLUMN_NAME);
            int iOriginalDateColIndex = ds.GetColIndex("OriginalPlanDate");
            for (int idx = 0; idx < ds.Count; idx++)
            {
                DateTime aPlanDate = ds.GetDate(idx, PLAN_DATE_COLUMN_NAME);
                // This snapshot is what UpdateChangeDateDataSet compares against to decide whether
                // the date was edited.
                ds.SetValue(idx, "PrevPlanDate", aPlanDate);


                // In read-only mode rows only get the snapshot; no cells are highlighted and no
                // rows are locked.
                if (!bReadonly)
                {
                    if (!ds.GetBool(idx, "Completed"))
                    {
                        // Honeydew marks the target date cell of each incomplete milestone.
                        ds.CreateCellInfo(idx, iDateColIndex).BgColor = Color.Honeydew;

                        // only adhoc milestones have Commited property set
                        if (ds.GetBool(idx, "Commited"))  // Don't allow to edit the comment cell if it is already commited
                        {
                            ds.CreateCellInfo(idx, ds.GetColIndex("Comment")).BgColor = Color.Honeydew;    
                        }
                        else if (ds[idx].Reference.ClassId == iAdHocMilestoneClassId)
                        {
                            // An uncommitted ad hoc milestone shows no original date here; on save
                            // both PlanDate and OriginalPlanDate receive the new date and no
                            // history is written, so its comment cell is not highlighted.
                            ds[idx][iOriginalDateColIndex].Clear();
                        }
                    }
                    else
                    {
                        // Completed milestones get the silver row style instead of highlighted
                        // cells.
                        ds[idx].RowInfo = lockedRowInfo;
                    }
                }
            }

            // Column info is created for Caption, PlanDate, PrevPlanDate, OriginalPlanDate,
            // Completed and Comment; Name and Commited get none.
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(SolTr.Translate("Milestone"), ds.GetColIndex("Caption"), 50);
            ds.Info.CreateColInfo(SolTr.Translate("Target Date"), ds.GetColIndex(PLAN_DATE_COLUMN_NAME), 15);
            ds.Info.CreateColInfo(SolTr.Translate("Previous Target Date"), ds.GetColIndex("PrevPlanDate"), 15);
            ds.Info.CreateColInfo(SolTr.Translate("Original Target Date"), ds.GetColIndex("OriginalPlanDate"), 15);
            ds.Info.CreateColInfo(SolTr.Translate("Completed"), ds.GetColIndex("Completed"), 15);

            ds.Info.CreateColInfo(SolTr.Translate("Comment"), ds.GetColIndex("Comment"), 50);

            return ds;
        }

        /// <summary>
        /// Expects a data set from CreateChangeDateDataSet, since it reads its PrevPlanDate,
        /// Commited and Comment columns. Only rows flagged Changed whose PlanDate differs from
        /// PrevPlanDate are written; a row where only the comment changed, or where the date was
        /// set back to its old value, writes nothing.
        /// </summary>
        public void UpdateChangeDateDataSet(AlfaDataSet ds)
        {
            int iAdHocMilestoneClassId = Cntx.GetClassId("AdHocMilestone");

            // The current person is fetched once for all rows; the ChangeUser relation is skipped
            // when it is empty.
            AlfaReference aPerson = PersonManager.GetCurrentPerson(Cntx);
            for (int idx = 0; idx < ds.Count; idx++)
            {
                if (ds[idx].Changed)
                {
                    AlfaReference aRef = ds[idx].Reference;
                    DateTime aNewDate = ds.GetDate(idx, PLAN_DATE_COLUMN_NAME);
                    DateTime aOldDate = ds.GetDate(idx, "PrevPlanDate");

                    if (aNewDate != aOldDate)
                    {
                        string sClass = "Milestone";
                        if (aRef.ClassId == iAdHocMilestoneClassId)
                        {
                            sClass = "AdHocMilestone";

                            // Uncommitted ad hoc milestone: both dates are overwritten with the
                            // new value, and continue skips the history record.
                            if (!ds.GetBool(idx, "Commited"))
                            {
                                AlfaObjectUpdateSql aOfhUpdate = new AlfaObjectUpdateSql(sClass, aRef);
                                // The date literal is formatted for the current database driver.
                                var aQuotedDate = AlfaSql.GetDateSql(aNewDate, cntx.ModelSource.DatabaseDriver);
                                aOfhUpdate.Update = $"{PLAN_DATE_COLUMN_NAME} = {aQuotedDate}, OriginalPlanDate = {aQuotedDate}";
                                Cntx.ModelSource.ExecuteCommandSql(aOfhUpdate);
                                continue;
                            }
                        }


                        // Regular milestones and committed ad hoc milestones update PlanDate only,
                        // keeping OriginalPlanDate, and then get a history record.
                        AlfaObjectUpdateSql aUpdate = new AlfaObjectUpdateSql(sClass, aRef);
                        aUpdate.Update = $"{PLAN_DATE_COLUMN_NAME} = " + AlfaSql.GetDateSql(aNewDate, cntx.ModelSource.DatabaseDriver);
                        Cntx.ModelSource.ExecuteCommandSql(aUpdate);

                        // Create MilestoneHistory
                        string sComment = ds.GetString(idx, "Comment");
                        // If the instance cannot be created this throws after the date update
                        // above has already executed, and this method does not undo updates made
                        // for earlier rows.
                        AlfaInstance anInstance = Cntx.CreateInstance("MilestoneHistory");
                        if (anInstance == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The milestone history cannot be created."));
                        }
                        anInstance.PutValue("Timestamp", DateTime.Now);
                        anInstance.PutValue("ChangeDate", DateTime.Today);
                        anInstance.PutValue("OldDate", aOldDate);
                        anInstance.PutValue("NewDate", aNewDate);
                        anInstance.PutValue("Comment", sComment);
                        // Links the history record to the milestone row that changed.
                        Cntx.AddRelation(anInstance.Reference, "Milestone", aRef);
                        if (!aPerson.IsEmpty)
                        {
                            Cntx.AddRelation(anInstance.Reference, "ChangeUser", aPerson);
                        }
                    }
                }
            }
        }

        public string PlanDateColumnNameInUpdateDataSet { get { return PLAN_DATE_COLUMN_NAME; } }


        #region Milestone gui and methods


        /// <summary>
        /// Inserts a white "Enterprise Milestones" row at the top of the diagram and adds one
        /// milestone item per EnterpriseMilestone record, ordered by Date and then Name. It returns
        /// the items for CreateGanttMilestoneLegendGroup; when there is no Gantt diagram it returns
        /// an empty array and adds no row.
        /// </summary>
        public static AlfaGanttItemArray CreateGanttEnterpriseMilestones(IAlfaContext aCntx, AlfaPresentationGanttDiagram anObject)
        {
            AlfaGanttItemArray aMilestoneIcons = new AlfaGanttItemArray();

            AlfaGanttDiagram aDiagram = anObject.GanttDiagram;
            if (aDiagram == null) return aMilestoneIcons;

            AlfaGanttDiagramRow aRow = new AlfaGanttDiagramRow(aCntx.ModelSource.GuiScheme, null);
            aRow.Caption = SolTr.Translate("Enterprise Milestones");
            aRow.Color = Color.White;
            aDiagram.Rows.Insert(0, aRow);

            // May be null, in which case items get no icon.
            AlfaIconGroupDef
                icons = aCntx.ModelSource.ViewManager.GetIconGroupDef("ENT_Milestones");

            AlfaSql aSql = new AlfaSql("EnterpriseMilestone", "Name,Date,Icon,Color", "Date,Name");
            AlfaDataSet ds = aCntx.GetDataSet(aSql);
            for (int i = 0; i < ds.Count; i++)
            {
                DateTime dt = ds.GetDate(i, "Date");
                string sName = ds.GetString(i, "Name");
                string sColor = ds.GetString(i, "Color");
                string sIcon = ds.GetString(i, "Icon");
                Color aColor = Color.DarkGray;
                // The colour is parsed as an HTML colour; an empty or unparseable value leaves
                // DarkGray.
                if (sColor != "")
                {
                    try
                    {
                        aColor = ColorTranslator.FromHtml(sColor);
                    }
                    catch
                    {
                        // Do nothing
                    }
                }



                AlfaGanttItem anItem = new AlfaGanttItem(aCntx.ModelSource.GuiScheme, null);
                anItem.RefImage = new AlfaRefImage(ds[i].Reference, sName);
                anItem.Begin = dt;
                anItem.Color = aColor;
                anItem.Caption = sName;
                anItem.ItemType = AlfaGanttItemType.Milestone;
                // The hint shows the name and the date in the current culture's short date format.
                anItem.Hint = sName + " : " + dt.ToShortDateString();

                // An icon is set only when the icon group exists, the name is found in it and its
                // picture is non-empty; otherwise Icon keeps its default, which the legend tests
                // against "".
                if ((sIcon != "") && (icons != null))
                {
                    AlfaIconDef anIconDef = icons.Icons.FindByName(sIcon);
                    if (anIconDef != null)
                    {
                        if (anIconDef.Picture != "")
                        {
                            anItem.Icon = anIconDef.Picture;
                        }
                    }
                }

                // The same item object goes into the returned array and into the diagram row.
                aMilestoneIcons.Add(anItem);

                aRow.Items.Add(anItem);
            }

            return aMilestoneIcons;
        }

        /// <summary>
        /// Adds no group when there are no items. Items without an icon appear as rectangles in
        /// their own colour with a DimGray border colour, and the rest as small icons with their
        /// caption.
        /// </summary>
        public static void CreateGanttMilestoneLegendGroup(AlfaPOLegend aLegend, AlfaGanttItemArray milestoneIcons)
        {

            // Milestone Legend items
            if (milestoneIcons.Count > 0)
            {
                AlfaPOLegendGroup aGroup = aLegend.CreateGroup(SolTr.Translate("Enterprise Milestones"));
                aGroup.Layout = AlfaPOLegendLayoutType.Vertical;
                aGroup.ColumnCount = 6;

                for (int i = 0; i < milestoneIcons.Count; i++)
                {
                    var anItem = milestoneIcons[i];
                    if (anItem.Icon == "")
                    {

                        aGroup.CreateRectangle(anItem.Caption, anItem.Color, Color.DimGray);
                    }
                    else
                    {
                        aGroup.CreateIcon(anItem.Icon, AlfaIconType.Small, anItem.Caption);
                    }
                }
            }
        }

        /// <summary>
        /// Each project template gets two groups, abbreviations and colour scheme. Ad hoc templates
        /// get only a colour scheme group, added after all project groups and only when no project
        /// template has the same name.
        /// </summary>
        public static void CreateProjectMilestoneLegendGroups(AlfaPOLegend aLegend,
            MilestoneTemplateArray msTemplates,
            MilestoneTemplateArray ahmsTemplates)
        {
            // add ah milestones template that doesn't exist in the current obj milestones
            var uniqueahmst = new MilestoneTemplateArray();
            for (int i = 0; i < ahmsTemplates.Count; i++)
            {
                // Matching is by template name only.
                var t1 = msTemplates.Find(t => t.Name == ahmsTemplates[i].Name);
                if (t1 == null)
                {
                    uniqueahmst.Add(ahmsTemplates[i]);
                }
            }

            // Milestone Legend items
            if (msTemplates.Count > 0)
            {
                // For each template the abbreviation group comes directly before its colour scheme
                // group.
                for (int i = 0; i < msTemplates.Count; i++)
                {
                    MilestoneTemplate aTemplate = msTemplates[i];

                    // create milestone description group
                    AlfaPOLegendGroup aGroup = aLegend.CreateGroup();
                    aGroup.Layout = AlfaPOLegendLayoutType.Vertical;
                    aGroup.ColumnCount = 6;
                    aGroup.Text = Tr.TranslateMM(aTemplate.Caption) + " - " + SolTr.Translate("Abbreviation");
                    

                    for (int j = 0; j < aTemplate.Milestones.Count; j++)
                    {
                        MilestoneDef aDef = aTemplate.Milestones[j];
                        // Each milestone shows its translated caption next to its short name.
                        aGroup.CreateRectangleWithCaption(Tr.TranslateMM(aDef.Caption), aDef.ShortName);
                    }

                    // create milestone color group
                    aGroup = aLegend.CreateGroup();
                    aGroup.Text = Tr.TranslateMM(aTemplate.Caption) + " - " + SolTr.Translate("Color scheme");

                    aGroup.Layout = AlfaPOLegendLayoutType.Vertical;
                    aGroup.ColumnCount = 6;

                    for (int j = 0; j < aTemplate.ColorDefs.Count; j++)
                    {
                        MilestoneColorDef aDef = aTemplate.ColorDefs[j];
                        aGroup.CreateRectangle(Tr.TranslateMM(aDef.Caption), aDef.BackColor, aDef.ForeColor);
                    }
                }
            }

            for (int i = 0; i < uniqueahmst.Count; i++)
            {
                // create milestone color group
                var aTemplate = uniqueahmst[i];
                AlfaPOLegendGroup aGroup = aLegend.CreateGroup();
                aGroup.Text = Tr.TranslateMM(aTemplate.Caption) + " - " + SolTr.Translate("Color scheme");

                aGroup.Layout = AlfaPOLegendLayoutType.Vertical;
                aGroup.ColumnCount = 6;

                for (int j = 0; j < aTemplate.ColorDefs.Count; j++)
                {
                    MilestoneColorDef aDef = aTemplate.ColorDefs[j];
                    aGroup.CreateRectangle(Tr.TranslateMM(aDef.Caption), aDef.BackColor, aDef.ForeColor);
                }
            }
        }

        /// <summary>
        /// Each row is sorted on its own; see SortMilestonesByPriority(AlfaGanttDiagramRow).
        /// </summary>
        public void SortMilestonesByPriority(AlfaGanttDiagramRowArray rows)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                var aRow = rows[i];
                SortMilestonesByPriority(aRow);
            }
        }

        /// <summary>
        /// Pulls out the milestone items whose Tag is set and sorts them with
        /// MilestonePriorityComparer. Other items, including milestones with a null Tag, keep their
        /// places, and the sorted milestones are appended after them in reverse comparer order.
        /// </summary>
        public void SortMilestonesByPriority(AlfaGanttDiagramRow aRow)
        {
            AlfaGanttItemArray milestonesItems = new AlfaGanttItemArray();
            // Iterating backwards keeps the remaining indexes valid while RemoveAt shrinks the
            // list.
            for (int i = aRow.Items.Count - 1; i >= 0; i--)
            {
                AlfaGanttItem aGanttItem = aRow.Items[i];
                if (aGanttItem.ItemType == AlfaGanttItemType.Milestone)
                {
                    if (aGanttItem.Tag != null)
                    {
                        milestonesItems.Add(aGanttItem);
                        aRow.Items.RemoveAt(i);
                    }
                }
            }

            var comparer = new MilestonePriorityComparer();
            milestonesItems.Sort(comparer);

            for (int i = milestonesItems.Count - 1; i >= 0; i--)
            {
                var aGanttItem = milestonesItems[i];
                aRow.Items.Add(aGanttItem);
            }
        }

        /// <summary>
        /// Builds one item from row i of a data set with "Milestone."-prefixed columns, using the
        /// given template rather than one named in the row; the per-row body of
        /// CreateMilestoneItemsForOneObject follows the same steps.
        /// </summary>
        public AlfaGanttItem CreateMilestoneItem(AlfaDataSet dsItems, int i, MilestoneTemplate currTemplate)
        {
            // The existing comment's row reference is what the item's RefImage points to.
            AlfaReference aRef = dsItems.GetReference(i, "Milestone.RefStr"); // Row reference, not referenced object reference
            string name = dsItems.GetString(i, "Milestone.Name");
            string caption = dsItems.GetString(i, "Milestone.Caption");
            bool bCompleted = dsItems.GetBool(i, "Milestone.Completed");
            DateTime dtPlan = dsItems.GetDate(i, "Milestone.OriginalPlanDate");
            DateTime dtTarget = dsItems.GetDate(i, "Milestone.PlanDate");
            string sShortname = dsItems.GetString(i, "Milestone.ShortName");

            // Whole days the target has moved from the original date: an original of D and a
            // target of D+5 give 5, and an earlier target gives a negative value. FindColor uses
            // this together with the completion flag to choose the colour.
            TimeSpan ts = dtTarget.Subtract(dtPlan);
            int iDaysDiff = ts.Days;

            MilestoneDef aMilestoneDef = null;

            if (currTemplate != null)
            {
                aMilestoneDef = currTemplate.FindMilestone(name);
            }

            // When the template defines this milestone, its short name and caption replace the
            // values stored in the row.
            if (aMilestoneDef != null)
            {
                sShortname = aMilestoneDef.ShortName;
                caption = aMilestoneDef.Caption;
            }

            caption = Tr.TranslateMM(caption);
            AlfaRefImage riMilestone = new AlfaRefImage(aRef, caption);

            MilestoneColorDef aColorDef = null;

            if (currTemplate != null)
            {
                aColorDef = currTemplate.FindColor(iDaysDiff, bCompleted);
            }
            // A default colour definition is used when there is no template or no matching colour
            // rule.
            if (aColorDef == null) aColorDef = new MilestoneColorDef();


            AlfaGanttItem anItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, null)
            { ItemType = AlfaGanttItemType.Milestone };
            anItem.RefImage = riMilestone;
            anItem.Begin = dtTarget;
            anItem.End = dtTarget;
            anItem.BackColor = aColorDef.BackColor;
            anItem.ForeColor = aColorDef.ForeColor;
            anItem.TextColor = aColorDef.TextColor;
            anItem.Caption = sShortname;
            anItem.Hint = caption + " : " + dtTarget.ToShortDateString();
            // The Tag is the template's definition or null; SortMilestonesByPriority moves only
            // items with a non-null Tag.
            anItem.Tag = aMilestoneDef;

            return anItem;
        }

        /// <summary>
        /// The template is taken from the first row with a non-empty Template that FindTemplate
        /// resolves, and it is reused for every later row. If a name does not resolve, later rows
        /// are tried, and rows before the first match get no template.
        /// </summary>
        public void CreateMilestoneItemsForOneObject(AlfaGanttDiagramRow aGanttRow, AlfaDataSet dsItems, MilestoneTemplateArray msTemplates, bool bSort = true)
        {
            MilestoneTemplate aTemplate = null;

            for (int i = 0; i < dsItems.Count; i++)
            {
                AlfaReference aRef = dsItems.GetReference(i, "Milestone.RefStr"); // Row reference, not referenced object reference

                if (aTemplate == null)
                {
                    string sTemplate = dsItems.GetString(i, "Milestone.Template");
                    if (sTemplate != "")
                    {
                        aTemplate = FindTemplate(sTemplate);
                        if (msTemplates != null && aTemplate != null)
                        {
                            // Collects the templates used so the caller can build legend groups
                            // for them.
                            msTemplates.Adjoin(aTemplate);
                        }
                    }
                }

                string name = dsItems.GetString(i, "Milestone.Name");
                string caption = dsItems.GetString(i, "Milestone.Caption");
                bool bCompleted = dsItems.GetBool(i, "Milestone.Completed");
                DateTime dtPlan = dsItems.GetDate(i, "Milestone.OriginalPlanDate");
                DateTime dtTarget = dsItems.GetDate(i, "Milestone.PlanDate");
                string sShortname = dsItems.GetString(i, "Milestone.ShortName");

                TimeSpan ts = dtTarget.Subtract(dtPlan);
                int iDaysDiff = ts.Days;

                MilestoneDef aMilestoneDef = null;
                if (aTemplate != null)
                {
                    aMilestoneDef = aTemplate.FindMilestone(name);
                }
                if (aMilestoneDef != null)
                {
                    sShortname = aMilestoneDef.ShortName;
                    caption = aMilestoneDef.Caption;
                }
                caption = Tr.TranslateMM(caption);
                AlfaRefImage riMilestone = new AlfaRefImage(aRef, caption);

                MilestoneColorDef aColorDef = null;
                if (aTemplate != null)
                {
                    aColorDef = aTemplate.FindColor(iDaysDiff, bCompleted);
                }
                if (aColorDef == null) aColorDef = new MilestoneColorDef();

                AlfaGanttItem anItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, null);
                anItem.ItemType = AlfaGanttItemType.Milestone;
                anItem.RefImage = riMilestone;
                anItem.Begin = dtTarget;
                anItem.End = dtTarget;
                anItem.BackColor = aColorDef.BackColor;
                anItem.ForeColor = aColorDef.ForeColor;
                anItem.TextColor = aColorDef.TextColor;
                anItem.Caption = sShortname;
                anItem.Hint = caption + " : " + dtTarget.ToShortDateString();
                anItem.Tag = aMilestoneDef;

                aGanttRow.Items.Add(anItem);
            }

            // Callers that add several batches pass false and sort once at the end.
            if (bSort)
            {
                SortMilestonesByPriority(aGanttRow);
            }
        }


        /// <summary>
        /// Unlike regular milestones, the template is looked up for every row, the caption is not
        /// translated, and the stored short name is always used. The row's own colour columns apply
        /// only when no template colour matches.
        /// </summary>
        public void CreateAdHocMilestoneItemsForOneObject(AlfaGanttDiagramRow aGanttRow,
            AlfaDataSet dsItems, MilestoneTemplateArray msTemplates, bool bSort = true)
        {


            for (int i = 0; i < dsItems.Count; i++)
            {
                AlfaReference aRef = dsItems.GetReference(i, "AdHocMilestone.RefStr"); // Row reference, not referenced object reference

                #region template
                MilestoneTemplate aTemplate = null;
                var sTemplate = dsItems.GetString(i, "AdHocMilestone.Template");
                if (sTemplate != "")
                {
                    aTemplate = FindTemplate(sTemplate);
                    if (msTemplates != null && aTemplate != null)
                    {
                        msTemplates.Adjoin(aTemplate);
                    }
                }
                #endregion

                #region read data

                string sCaption = dsItems.GetString(i, "AdHocMilestone.Caption");
                bool bCompleted = dsItems.GetBool(i, "AdHocMilestone.Completed");
                DateTime dtPlan = dsItems.GetDate(i, "AdHocMilestone.OriginalPlanDate");
                DateTime dtTarget = dsItems.GetDate(i, "AdHocMilestone.PlanDate");
                string sShortname = dsItems.GetString(i, "AdHocMilestone.ShortName");
                TimeSpan ts = dtTarget.Subtract(dtPlan);
                int iDaysDiff = ts.Days;
                #endregion

                #region color defs
                AlfaRefImage riMilestone = new AlfaRefImage(aRef, sCaption);

                MilestoneColorDef aColorDef = null;
                if (aTemplate != null)
                {
                    aColorDef = aTemplate.FindColor(iDaysDiff, bCompleted);
                }

                // Each of the three colours falls back to the default MilestoneColorDef value when
                // its column is empty or cannot be parsed.
                if (aColorDef == null)
                {
                    aColorDef = new MilestoneColorDef();

                    aColorDef.BackColor = GetDataSetColor(dsItems, i, "AdHocMilestone.Color", aColorDef.BackColor);
                    aColorDef.ForeColor =
                        GetDataSetColor(dsItems, i, "AdHocMilestone.ForeColor", aColorDef.ForeColor);
                    aColorDef.TextColor =
                        GetDataSetColor(dsItems, i, "AdHocMilestone.TextColor", aColorDef.TextColor);
                }
                #endregion

                // The non-null Tag makes SortMilestonesByPriority include ad hoc items, with the
                // lowest int value as their priority.
                MilestoneDef aMilestoneDef = new MilestoneDef();
                aMilestoneDef.Priority = int.MinValue;
                AlfaGanttItem anItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, null)
                {
                    ItemType = AlfaGanttItemType.Milestone,
                    RefImage = riMilestone,
                    Begin = dtTarget,
                    End = dtTarget,
                    BackColor = aColorDef.BackColor,
                    ForeColor = aColorDef.ForeColor,
                    TextColor = aColorDef.TextColor,
                    Caption = sShortname,
                    Hint = sCaption + " : " + dtTarget.ToShortDateString(),
                    Tag = aMilestoneDef
                };

                aGanttRow.Items.Add(anItem);

            }

            if (bSort)
            {
                SortMilestonesByPriority(aGanttRow);
            }
        }

        /// <summary>
        /// Loads both milestone kinds for one object, adds them unsorted and sorts the row once.
        /// msTemplates collects regular templates and ahmsTemplates ad hoc ones, which match the
        /// two template arrays CreateProjectMilestoneLegendGroups takes.
        /// </summary>
        public void CreateAllMilestoneItemsForObject(AlfaGanttDiagramRow aGanttRow,
            AlfaReference anObjRef, MilestoneTemplateArray msTemplates, MilestoneTemplateArray ahmsTemplates)
        {
            (AlfaDataSet dsItems, AlfaDataSet dsahmItems) = this.GetMilestonesForObject(anObjRef);

            if (dsItems.Count > 0)
            {
                CreateMilestoneItemsForOneObject(aGanttRow, dsItems, msTemplates, false);
            }

            if (dsahmItems.Count > 0)
            {
                CreateAdHocMilestoneItemsForOneObject(aGanttRow, dsahmItems, ahmsTemplates, false);
            }

            SortMilestonesByPriority(aGanttRow);
        }

        /// <summary>
        /// Joins the object's own class to Milestone and AdHocMilestone on Object = RefStr and
        /// filters to this object. The column names carry the class prefix that the item builders
        /// read, such as "Milestone.Name"; the ad hoc query also fetches three colour columns.
        /// </summary>
        private (AlfaDataSet dsItems, AlfaDataSet dsahmItems) GetMilestonesForObject(AlfaReference aRef)
        {
            AlfaStrArray columns = AlfaStrArray.FromCommaString("RefStr,Template,Name,ShortName,Caption,Completed,PlanDate,OriginalPlanDate");

            string objClass = Cntx.GetClassName(aRef);
            // Copies are made so the base column list can be reused unprefixed for the ad hoc
            // query.
            AlfaStrArray objColumns = new AlfaStrArray(columns);
            objColumns.AddPrefix("Milestone.");

            AlfaSql aSql = new AlfaSql(objClass, objColumns.ToCommaString(), "");
            aSql.Join = $"INNERJOIN Milestone ON Milestone.Object = {objClass}.RefStr";
            aSql.Where = objClass + ".REFSTR = " + aRef.ToSqlString();

            AlfaDataSet dsItems = Cntx.GetDataSet(aSql);


            // get adhoc milestone
            objColumns = new AlfaStrArray(columns);
            objColumns.Add("Color");
            objColumns.Add("ForeColor");
            objColumns.Add("TextColor");
            objColumns.AddPrefix("AdHocMilestone.");

            aSql = new AlfaSql(objClass, objColumns.ToCommaString(), "");
            aSql.Join = $"INNERJOIN AdHocMilestone ON AdHocMilestone.Object = {objClass}.RefStr";
            aSql.Where = objClass + ".REFSTR = " + aRef.ToSqlString();
            AlfaDataSet dsahmItems = Cntx.GetDataSet(aSql);

            return (dsItems, dsahmItems);
        }

        /// <summary>
        /// Multi-object variant: queries Milestone and AdHocMilestone directly with Object IN the
        /// list and includes Object so rows can be told apart by owner. The prefixes are added to
        /// the loaded column names afterwards to match the single-object naming. An empty list
        /// returns two empty data sets without querying.
        /// </summary>
        public (AlfaDataSet dsItems, AlfaDataSet dsahmItems) GetMilestonesForObjects(AlfaRefArray objRefs)
        {
            if (objRefs.Count == 0)
            {
                return (new AlfaDataSet(), new AlfaDataSet());
            }

            AlfaStrArray columns = AlfaStrArray.FromCommaString("Object,RefStr,Template,Name,ShortName,Caption,Completed,PlanDate,OriginalPlanDate");
            AlfaStrArray objColumns = new AlfaStrArray(columns);

            AlfaSql aSql = new AlfaSql("Milestone", objColumns.ToCommaString(), "");
            aSql.Where = $"Object IN {objRefs.ToString_AQL()}";
            var dsItems = Cntx.GetDataSet(aSql);
            dsItems.Columns.AddPrefix("Milestone.");


            // get adhoc milestone
            objColumns = new AlfaStrArray(columns);
            objColumns.Add("Color");
            objColumns.Add("ForeColor");
            objColumns.Add("TextColor");


            aSql = new AlfaSql("AdHocMilestone", objColumns.ToCommaString(), "");
            aSql.Where = $"Object IN {objRefs.ToString_AQL()}";
            var dsahmItems = Cntx.GetDataSet(aSql);
            dsahmItems.Columns.AddPrefix("AdHocMilestone.");

            return (dsItems, dsahmItems);
        }


        /// <summary>
        /// Returns aDefaultColor when the cell is empty or AlfaColorTranslator throws.
        /// </summary>
        private Color GetDataSetColor(AlfaDataSet ds, int anIndex, string aColumn, Color aDefaultColor)
        {
            string s = ds.GetString(anIndex, aColumn);
            if (String.IsNullOrEmpty(s)) return aDefaultColor;

            Color aRetColor = aDefaultColor;
            try
            {
                aRetColor = AlfaColorTranslator.FromHtml(s);
            }
            catch
            {
                // Do nothing
            }
            return aRetColor;
        }

        #endregion

        /// <summary>
        /// Copies the Milestone and then the AdHocMilestone rows of aFromRef into new instances
        /// owned by aToRef; ad hoc copies also take TextColor and Commited. When refHash is given,
        /// SubProjects references are translated through it.
        /// </summary>
        public static void CopyMilestones(IAlfaContext aCntx,
            AlfaReference aFromRef, AlfaReference aToRef, Hashtable refHash = null)
        {
            // copy milestone in Milestone class
            string aClassName = "Milestone";
            string copyProps = "Name,ShortName,Description,PlanDate,OriginalPlanDate,Template,Caption,Documents,Color,ForeColor";
            CopyMilestones(aCntx, aFromRef, aToRef, refHash, aClassName, copyProps);

            // copy ad hoc milestone in AdHocMilestone class
            aClassName = "AdHocMilestone";
            copyProps = copyProps + ",TextColor,Commited";
            CopyMilestones(aCntx, aFromRef, aToRef, refHash, aClassName, copyProps);
        }

        /// <summary>
        /// Loads every row of aClassName whose Object is the source, loads their instances in one
        /// batch and drops references whose instance did not load. It then creates one copy per
        /// remaining instance.
        /// </summary>
        static private void CopyMilestones(IAlfaContext aCntx,
            AlfaReference aFromRef, AlfaReference aToRef, Hashtable refHash, string aClassName, string copyProps)
        {

            AlfaSql aSql = new AlfaSql(aClassName, "");
            aSql.Where = "Object = " + aFromRef.ToSqlString();
            AlfaDataSet ds = aCntx.GetDataSet(aSql);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                AlfaInstRefArray refs = new AlfaInstRefArray(ds.GetRowsReferences());
                aCntx.ModelSource.GetInstances(refs);

                refs.RemoveNullInstances();

                for (int i = 0; i < refs.Count; i++)
                {
                    var inst = refs[i].Instance;
                    var cpy = aCntx.CreateInstance(aClassName);

                    // copy properties
                    aCntx.ModelSource.CopyInstance(inst, cpy, copyProps);
                    // The listed properties are copied first and the public properties after them.
                    aCntx.ModelSource.CopyInstancePublicProperties(inst, cpy);

                    // Set after the copies so the new instance belongs to the target object.
                    cpy.PutValue("Object", aToRef);

                    // Without a reference map, SubProjects are copied as they are. With a map,
                    // each reference is translated through refHash and related to the copy.
                    if (refHash == null)
                    {
                        aCntx.ModelSource.CopyInstance(inst, cpy, "SubProjects");
                    }
                    else
                    {
                        var origSubProjs = aCntx.GetRefArrayValue(inst, "SubProjects");
                        var revisedSubProjs = ArchitecturePlanManager.GetRevisedReferences(origSubProjs, refHash);
                        foreach (AlfaReference revisedref in revisedSubProjs)
                        {
                            aCntx.AddRelation(cpy.Reference, "SubProjects", revisedref);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Shift all milestones of an project by the user specified number of years, months and/or days
        /// </summary>
        /// <param name="aCntx">The current AlfaContext</param>
        /// <param name="anObjRef">Reference to the containing project</param>
        /// <param name="iYears">Number of years to shift. If iYears = int.MinValue then don't shift years</param>
        /// <param name="iMonths">Number of months to shift. If iMonths = int.MinValue then don't shift months</param>
        /// <param name="iDays">Number of days to shift. If iDays = int.MinValue then don't shift days</param>
        public static void ShiftMilestones(IAlfaContext aCntx, AlfaReference anObjRef, int iYears, int iMonths, int iDays)
        {
            // The documented int.MinValue "don't shift" marker becomes 0 so the Add calls below
            // leave that part unchanged.
            if (iYears == int.MinValue) iYears = 0;
            if (iMonths == int.MinValue) iMonths = 0;
            if (iDays == int.MinValue) iDays = 0;

            var aDbDriver = aCntx.ModelSource.DatabaseDriver;

            // Regular milestones of the object are shifted first, then ad hoc milestones with the
            // same rules.
            AlfaSql aSql = new AlfaSql("Milestone", $"{PLAN_DATE_COLUMN_NAME},OriginalPlanDate", "");
            aSql.Where = "Object = " + anObjRef.ToSqlString();

            AlfaDataSet ds = aCntx.GetDataSet(aSql);
            for (int i = 0; i < ds.Count; i++)
            {
                DateTime dtPlan = ds.GetDate(i, PLAN_DATE_COLUMN_NAME);
                DateTime dtOPlan = ds.GetDate(i, "OriginalPlanDate");

                // Rows without a plan date are skipped entirely, even when they have an original
                // date, and the original date is shifted only when it is set. Years, months and
                // days are added in that order, so month-end clamping happens before days are
                // added: the 31st of a month shifted by one month into a 30-day month becomes the
                // 30th.
                if (dtPlan != DateTime.MinValue)
                {
                    dtPlan = dtPlan.AddYears(iYears);
                    dtPlan = dtPlan.AddMonths(iMonths);
                    dtPlan = dtPlan.AddDays(iDays);

                    if (dtOPlan != DateTime.MinValue)
                    {
                        dtOPlan = dtOPlan.AddYears(iYears);
                        dtOPlan = dtOPlan.AddMonths(iMonths);
                        dtOPlan = dtOPlan.AddDays(iDays);
                    }

                    AlfaObjectUpdateSql anUpdate = new AlfaObjectUpdateSql("Milestone", ds[i].Reference);
                    anUpdate.Update = $"{PLAN_DATE_COLUMN_NAME} = " + AlfaSql.GetDateSql(dtPlan, aDbDriver);
                    // OriginalPlanDate is written only when the row had one, so a missing original
                    // date stays missing.
                    if (dtOPlan != DateTime.MinValue)
                    {
                        anUpdate.Update += ", OriginalPlanDate = " + AlfaSql.GetDateSql(dtOPlan, aDbDriver);
                    }
                    aCntx.ModelSource.ExecuteCommandSqlDirect(anUpdate, true);
                }
            }



            // do the same for ad hoc milestones
            aSql = new AlfaSql("AdHocMilestone", $"{PLAN_DATE_COLUMN_NAME},OriginalPlanDate", "");
            // Same owner filter as for regular milestones.
            aSql.Where = "Object = " + anObjRef.ToSqlString();

            ds = aCntx.GetDataSet(aSql);
            for (int i = 0; i < ds.Count; i++)
            {
                DateTime dtPlan = ds.GetDate(i, PLAN_DATE_COLUMN_NAME);
                DateTime dtOPlan = ds.GetDate(i, "OriginalPlanDate");

                // Same skip and shift rules as the regular milestone loop.
                if (dtPlan != DateTime.MinValue)
                {
                    dtPlan = dtPlan.AddYears(iYears);
                    dtPlan = dtPlan.AddMonths(iMonths);
                    dtPlan = dtPlan.AddDays(iDays);

                    if (dtOPlan != DateTime.MinValue)
                    {
                        dtOPlan = dtOPlan.AddYears(iYears);
                        dtOPlan = dtOPlan.AddMonths(iMonths);
                        dtOPlan = dtOPlan.AddDays(iDays);
                    }

                    AlfaObjectUpdateSql anUpdate = new AlfaObjectUpdateSql("AdHocMilestone", ds[i].Reference);
                    anUpdate.Update = $"{PLAN_DATE_COLUMN_NAME} = " + AlfaSql.GetDateSql(dtPlan, aDbDriver);
                    if (dtOPlan != DateTime.MinValue)
                    {
                        anUpdate.Update += ", OriginalPlanDate = " + AlfaSql.GetDateSql(dtOPlan, aDbDriver);
                    }

                    aCntx.ModelSource.ExecuteCommandSqlDirect(anUpdate, true);
                }
            }
        }


    }

}
