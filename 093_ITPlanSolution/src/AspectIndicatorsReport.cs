/*
 * Builds a grid of indicator values over three dimensions (objects, aspects and indicator types)
 * and writes edits in that grid back as Indicator instances. CreateListInfos assigns the three
 * lists to the lead, sub and group roles from the report definition. CreateReport fills the lists
 * from queries, loads the matching Indicator rows and pivots them into a data set: one row per
 * lead/sub pair, and a block of four columns per group item. UpdateEvaluation reads changed rows
 * back through the same column layout and groupInfoDict, so it needs CreateReport to have run
 * first on the same instance. CopyIndicators clones one object's indicators onto other objects,
 * limited to the currently loaded aspect and indicator type lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using AlfaCore ;
using QuanoLix ;
using QuanoLix.Utilities;
using PrideRen;

namespace ITPlanSolution
{
    public class AspectIndicatorsReport:CustomReportBase
    {
        /// <summary>
        /// Supplies the grouping, leading, layout and visibility flags and the queries that fill
        /// the three lists.
        /// </summary>
        AspectIndicatorsReportDef reportDef ;
        /// <summary>
        /// Indicator rows matching all three lists; CreateResultDataSet refers to them by row
        /// index.
        /// </summary>
        AlfaDataSet dsIndicators ;
        /// <summary>
        /// Resolves references to IndicatorType objects; a null result means the reference is not a
        /// usable indicator type.
        /// </summary>
        EvaluationManager evm ;

        /// <summary>
        /// Sub rows get references with this class id, paired with the counter pseudoInstId.
        /// CreateReport resets the counter to 0, so the first sub row of each report gets instance
        /// id 1.
        /// </summary>
        const int pseudoClassId = -98 ;
        int pseudoInstId ;

        /// <summary>
        /// The three roles. Each wraps one of the lists below, and all three are set once by the
        /// constructor.
        /// </summary>
        ListInfo leadInfo;
        ListInfo subInfo;
        ListInfo groupInfo;

        /// <summary>
        /// Refilled by the Load methods on every CreateReport call. List order gives row order for
        /// lead and sub, and column order for group.
        /// </summary>
        List<AlfaRefImage> objectList = new List<AlfaRefImage>();
        List<AlfaRefImage> aspectList = new List<AlfaRefImage>();
        List<AlfaRefImage> indicatorTypeList = new List<AlfaRefImage>();

        /// <summary>
        /// Maps each distinct group reference to the index of its IRef column. The value, comment
        /// and date columns sit at +1, +2 and +3 from that index.
        /// </summary>
        Dictionary<AlfaReference, int> groupInfoDict = new Dictionary<AlfaReference, int>() ;

        public AspectIndicatorsReport(IAlfaContext aCntx, AspectIndicatorsReportDef aReportDef)
            : base(aCntx)
        {
            reportDef = aReportDef ;
            evm = new EvaluationManager(aCntx);
            CreateListInfos() ;
        }

        /// <summary>
        /// Starts with lead = Object, sub = IndicatorType, group = Aspect, then applies two swaps.
        /// Example: with ByIndicatorType and ObjectLeading false, the first swap gives sub = Aspect
        /// and group = IndicatorType, and the second gives lead = Aspect and sub = Object. Object
        /// therefore never ends up as the group.
        /// </summary>
        private void CreateListInfos() 
        {
            ListInfo objInfo = new ListInfo()
            {
                List = objectList,
                Caption = SolTr.Translate("Object"),
                Property = "Object",
            };

            ListInfo aspInfo = new ListInfo()
            {
                List = aspectList,
                Caption = SolTr.Translate("Aspect"),
                Property = "Aspect",
        };

            ListInfo indInfo = new ListInfo()
            {
                List = indicatorTypeList,
                Caption = SolTr.Translate("Indicator Type"),
                Property = "IndicatorType",
                IsIndicatorType = true
            };

            subInfo = indInfo;
            groupInfo = aspInfo;
            // Grouping by indicator type exchanges sub and group, so indicator types become the
            // columns and aspects become the sub rows.
            if (reportDef.IndicatorGrouping == AspectIndicatorsReportDef.IndicatorGroupingType.ByIndicatorType)
            {
                ListInfo swInfo = subInfo;
                subInfo = groupInfo;
                groupInfo = swInfo ;
            }

            leadInfo = objInfo;
            // When objects do not lead, lead and the current sub exchange places. Object then
            // becomes the sub dimension.
            if (!reportDef.ObjectLeading)
            {
                ListInfo swInfo = subInfo;
                subInfo = leadInfo;
                leadInfo = swInfo;
            }
        }

        /// <summary>
        /// Reads indicatorTypeList, so it only has content after CreateReport has loaded that list.
        /// It adds one legend group for each entry that resolves to an indicator type.
        /// </summary>
        public void CreateLegend(AlfaPresentationObject anObject)
        {
            if (!reportDef.ShowAsIcon || indicatorTypeList.Count == 0)
            {
                return ;
            }
            AlfaPOLegend legend = anObject.CreateLegend();
            foreach (AlfaRefImage item in indicatorTypeList) 
            {
                IndicatorType indType = evm.GetIndicatorType(item.Reference);
                if (indType != null) 
                {
                    ReportIndicatorRule.CreateIndicatorTypeLegendGroup(legend, indType, "", 1);
                }
            }
        }

        /// <summary>
        /// The base fields are set first because GetDataSet reads baseRef, contextRef and pObject.
        /// All three lists must be loaded before LoadIndicators, because its query filter is built
        /// from them.
        /// </summary>
        public AlfaDataSet CreateReport(AlfaReference aBaseRef, AlfaReference aContextRef, AlfaPresentationObject anObject, bool bReadOnly = true)
        {
            baseRef = aBaseRef;
            contextRef = aContextRef ;
            pObject = anObject;
            pseudoInstId = 0;
            LoadIndicatorTypeList();
            LoadAspectList();
            LoadObjectList();
            LoadIndicators();
            return CreateResultDataSet(bReadOnly);
        }

        /// <summary>
        /// Pivots dsIndicators into the report grid and sets captions, fixed columns, cell colours
        /// and editors according to the definition flags.
        /// </summary>
        private AlfaDataSet CreateResultDataSet(bool bReadOnly)
        {
            // Index from (lead ref, sub ref) to group ref to row number in dsIndicators. Rows with
            // any of the three references empty are skipped. When two rows share the same triple,
            // the later row index overwrites the earlier one.
            Dictionary<Tuple<AlfaReference, AlfaReference>, Dictionary<AlfaReference, int>> mapLeadSubGroup
                = new Dictionary<Tuple<AlfaReference, AlfaReference>, Dictionary<AlfaReference, int>>();
            for (int r = 0; r < dsIndicators.Count; r++)
            {
                AlfaReference leadRef = dsIndicators.GetReference(r, leadInfo.Property);
                AlfaReference subRef = dsIndicators.GetReference(r, subInfo.Property);
                AlfaReference groupRef = dsIndicators.GetReference(r, groupInfo.Property);
                if (!leadRef.IsEmpty && !subRef.IsEmpty && !groupRef.IsEmpty)
                {
                    Tuple<AlfaReference, AlfaReference> rk = new Tuple<AlfaReference, AlfaReference>(leadRef, subRef);
                    Dictionary<AlfaReference, int> ds ;
                    if (!mapLeadSubGroup.TryGetValue(rk, out ds))
                    {
                        ds = new Dictionary<AlfaReference, int>();
                        mapLeadSubGroup.Add(rk, ds);
                    }
                    ds[groupRef] = r;
                }
            }
            // The four fixed columns occupy indices 0 to 3. Later code relies on LeadRef being
            // Lead + 1 and SubRef being Sub + 1.
            AlfaDataSet dsRep = Cntx.CreateDataSet();
            dsRep.Info = new AlfaDataSetInfo() ;
            dsRep.AddColumn("Lead", AlfaValueType.String, false);
            dsRep.AddColumn("LeadRef", AlfaValueType.Reference, false);
            dsRep.AddColumn("Sub", AlfaValueType.String, false);
            dsRep.AddColumn("SubRef", AlfaValueType.Reference, false);

            // When neither comments nor last update are shown, each group has only a value column
            // and the headers stay flat. Otherwise column infos with caption and index -1 act as
            // header bands above the real columns.
            bool bOnlyValue = (!reportDef.CommentVisible && !reportDef.LastUpdateVisible) ;
            AlfaDataSetColInfo invisiCol = null;
            int fixedColCount = 0 ;
            if (!bOnlyValue)
            {
                invisiCol = dsRep.Info.CreateColInfo("", -1);
                // SingleObject leaves the lead column without a column info. fixedColCount is
                // therefore 1 or 2.
                if (!reportDef.SingleObject)
                {
                    invisiCol.CreateColInfo(leadInfo.Caption, dsRep.GetColIndex("Lead"));
                    fixedColCount ++ ;
                }
                invisiCol.CreateColInfo(subInfo.Caption, dsRep.GetColIndex("Sub"));
                fixedColCount++;
            }
            else
            {
                if (!reportDef.SingleObject)
                {
                    dsRep.Info.CreateColInfo(leadInfo.Caption, dsRep.GetColIndex("Lead"));
                    fixedColCount++;
                }
                dsRep.Info.CreateColInfo(subInfo.Caption, dsRep.GetColIndex("Sub"));
                fixedColCount++;
            }

            dsRep.Info.FixedColCount = fixedColCount ;

            groupInfoDict.Clear();
            for (int i = 0; i < groupInfo.List.Count; i++)
            {
                AlfaRefImage item = groupInfo.List[i];
                // The suffix uses the list position, not a running count. A skipped duplicate
                // therefore leaves a gap in the suffix numbers, for example IRef_0 and IRef_2.
                string suff = "_" + i.ToString(CultureInfo.InvariantCulture);
                // The same reference can appear twice in the group list when two queries return
                // the same item. It gets only one block of columns.
                if (groupInfoDict.ContainsKey(item.Reference))
                {
                    continue;
                }
                // With the four fixed columns, the first group block starts at 4 (IRef_0, IVal_0,
                // ICom_0, IDate_0), the next at 8, and so on.
                int colIndex = dsRep.Columns.Count ;
                groupInfoDict.Add(item.Reference, colIndex);
                dsRep.AddColumn("IRef" + suff, AlfaValueType.Reference, false);
                dsRep.AddColumn("IVal" + suff, AlfaValueType.String, false);
                dsRep.AddColumn("ICom" + suff, AlfaValueType.Memo, false);
                dsRep.AddColumn("IDate" + suff, AlfaValueType.Date, false);
                AlfaDataSetColInfo colInfo = null;
                if (!bOnlyValue)
                {
                    // In banded mode each group item gets its own band captioned with its image,
                    // and the value, comment and date headers sit beneath it.
                    invisiCol = dsRep.Info.CreateColInfo(item.Image, -1);
                    // Only the value, comment and date columns get column infos here; the IRef
                    // column gets none.
                    colInfo = invisiCol.CreateColInfo(SolTr.Translate("Value"), colIndex + 1, 20, bReadOnly);
                }
                else
                {
                    colInfo = dsRep.Info.CreateColInfo(item.Image, colIndex + 1, 20, bReadOnly);
                }

                // Marks the value column as a picture column. Values are later written as "Icon:"
                // strings when the type supplies a picture.
                if (reportDef.ShowAsIcon)
                {
                    colInfo.SubType = AlfaDataSetColSubType.Picture;
                }

                // invisiCol is null only when bOnlyValue is true, and that case implies both flags
                // are false. These two branches therefore always have a band to attach to.
                if (reportDef.CommentVisible)
                {
                    invisiCol.CreateColInfo(SolTr.Translate("Comments"), colIndex + 2, 30, bReadOnly);
                }
                if (reportDef.LastUpdateVisible)
                {
                    // Last Update is always created with the flag true, whatever bReadOnly is.
                    invisiCol.CreateColInfo(SolTr.Translate("Last Update"), colIndex + 3, 10, true );
                }
            }
            int leadIndex = dsRep.GetColIndex("Lead");
            int subIndex = dsRep.GetColIndex("Sub");
            // Black on bisque, used for rows whose indicator type is not editable.
            AlfaDataSetRowInfo indDSRowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Bisque);
            if (reportDef.ReportLayout == AspectIndicatorsReportDef.ReportLayoutType.Tree)
            {
                dsRep.IsTree = true;
                dsRep.Info.TreeLevel = 2;
            }
            // Each lead row takes the lead item's reference as its own, and stores the same
            // reference in LeadRef.
            foreach (AlfaRefImage leadItem in leadInfo.List)
            {
                AlfaDataSetRow leadRow = dsRep.AddEmptyRow(leadItem.Reference);
                leadRow[leadIndex].Set(leadItem.Image);
                leadRow[leadIndex + 1].Set(leadRow.Reference);
                leadRow.Category = "OBJREF";
                for (int s = 0; s < subInfo.List.Count; s++)
                {
                    AlfaRefImage subItem = subInfo.List[s];
                    // A pseudo reference is taken for every sub item, even in Compact layout where
                    // the first sub reuses the lead row. The counter still advances in that case.
                    AlfaReference rPseudo = GetNextPseudoRef();
                    AlfaDataSetRow subRow;
                    // Compact puts the first sub on the lead row and the rest on flat rows of
                    // their own. The other layouts make every sub a child row of the lead.
                    if (reportDef.ReportLayout == AspectIndicatorsReportDef.ReportLayoutType.Compact)
                    {
                        if (s == 0)
                        {
                            subRow = leadRow;
                        }
                        else
                        {
                            subRow = dsRep.AddEmptyRow(rPseudo);
                        }
                    }
                    else
                    {
                        subRow = leadRow.CreateSubRow();
                        subRow.Reference = rPseudo;
                    }
                    subRow.Category = "OBJREF" ;
                    // Every sub row carries LeadRef and SubRef, even Compact rows whose Lead text
                    // is blank. GetLeadReference and UpdateEvaluation read these columns.
                    subRow[leadIndex + 1].Set(leadRow.Reference);
                    subRow[subIndex].Set(subItem.Image);
                    subRow[subIndex + 1].Set(subItem.Reference);
                    // The indicator type defaults to the sub item, is replaced by the lead item
                    // when indicator types lead, and is replaced per column further down when
                    // indicator types are the group.
                    AlfaReference indTypeRef = subItem;
                    if (leadInfo.IsIndicatorType)
                    {
                        indTypeRef = leadItem;
                    }
                    Tuple<AlfaReference, AlfaReference> rkLeadSub = new Tuple<AlfaReference, AlfaReference>(leadItem.Reference, subItem.Reference);
                    Dictionary<AlfaReference, int> dsLeadSub;
                    // The lead row is tagged HASIND only when objects lead. The sub row is tagged
                    // whenever the pair has any indicator.
                    bool hasIndicator = mapLeadSubGroup.TryGetValue(rkLeadSub, out dsLeadSub);
                    if (hasIndicator)
                    {
                        if (reportDef.ObjectLeading)
                        {
                            leadRow.AddCategory("HASIND") ;
                        }
                        subRow.AddCategory("HASIND");
                    }
                    // Every item in groupInfo.List is a key of groupInfoDict. A duplicate item
                    // therefore writes the same column block a second time.
                    foreach (AlfaRefImage groupItem in groupInfo.List)
                    {
                        AlfaReference groupRef = groupItem.Reference;
                        int groupIndex;
                        if (groupInfoDict.TryGetValue(groupRef, out groupIndex))
                        {
                            if (groupInfo.IsIndicatorType)
                            {
                                indTypeRef = groupRef;
                            }

                            // An unresolvable type leaves this column block empty and creates no
                            // cell infos for it.
                            IndicatorType indicatorType = evm.GetIndicatorType(indTypeRef);
                            if (indicatorType != null)
                            {
                                // Colouring the whole row fits only when the type is fixed for the
                                // row, which is when it comes from the lead or sub. When the group
                                // holds the type, only the cells are coloured below.
                                if( !indicatorType.IsEditable)
                                {
                                    if (leadInfo.IsIndicatorType || subInfo.IsIndicatorType)
                                    {
                                        subRow.RowInfo = indDSRowInfo;
                                    }
                                }
                                int iRow;
                                if (hasIndicator && dsLeadSub.TryGetValue(groupRef, out iRow))
                                {
                                    // The IRef column receives the Indicator's reference.
                                    // UpdateEvaluation uses it to choose between updating and
                                    // creating an instance.
                                    subRow[groupIndex].Set(dsIndicators[iRow].Reference);
                                    if (indicatorType != null)
                                    {
                                        double val = dsIndicators.GetReal(iRow, "Value");
                                        AlfaStrValue semanticValue = null;
                                        // If the type returns no picture for the value, the cell
                                        // falls back to the translated semantic value.
                                        if (reportDef.ShowAsIcon)
                                        {
                                            string img = indicatorType.GetIndicatorPicture(val);
                                            if (!string.IsNullOrEmpty(img))
                                            {
                                                semanticValue = new AlfaStrValue("Icon:" + img);
                                            }
                                        }
                                        if (semanticValue == null)
                                        {
                                            semanticValue = indicatorType.GetSemanticValueTr(val);
                                        }
                                        subRow[groupIndex + 1].Set(semanticValue);
                                    }
                                    else
                                    {
                                        subRow[groupIndex + 1].Set(dsIndicators.GetValue(iRow, "Value"));
                                    }
                                    if (reportDef.CommentVisible)
                                    {
                                        subRow[groupIndex + 2].Set(dsIndicators.GetValue(iRow, "Comments"));
                                    }
                                    if (reportDef.LastUpdateVisible)
                                    {
                                        DateTime dt = dsIndicators.GetDate(iRow, "UpdateTime");
                                        subRow[groupIndex + 3].Set(dt);
                                    }
                                }
                                // Non-editable types get cell infos with the flag true on the
                                // value cell, and on the comment and date cells when shown. When
                                // indicator types are the group, these cells are also coloured
                                // black on bisque.
                                if (!indicatorType.IsEditable)
                                {
                                    AlfaDataSetCellInfo ci = subRow.CreateCellInfo(groupIndex + 1, true);
                                    if (groupInfo.IsIndicatorType)
                                    {
                                        ci.FgColor = System.Drawing.Color.Black ;
                                        ci.BgColor = System.Drawing.Color.Bisque ;
                                    }
                                    if (reportDef.CommentVisible)
                                    {
                                        ci = subRow.CreateCellInfo(groupIndex + 2, true);
                                        if (groupInfo.IsIndicatorType)
                                        {
                                            ci.FgColor = System.Drawing.Color.Black;
                                            ci.BgColor = System.Drawing.Color.Bisque;
                                        }
                                    }
                                    if (reportDef.LastUpdateVisible)
                                    {
                                        ci = subRow.CreateCellInfo(groupIndex + 3, true);
                                        if (groupInfo.IsIndicatorType)
                                        {
                                            ci.FgColor = System.Drawing.Color.Black;
                                            ci.BgColor = System.Drawing.Color.Bisque;
                                        }
                                    }
                                }
                                else if (!bReadOnly)
                                {
                                    // For editable types in a writable report, the value cell gets
                                    // its own copy of the type's RangeDataSet. Without a range it
                                    // gets a plain cell info with the flag false. The comment cell
                                    // gets false too.
                                    AlfaDataSet dsEdit = CustomEvaluationReport.GetDataSetCopy(indicatorType.RangeDataSet);
                                    if (dsEdit != null)
                                    {
                                        subRow.CreateCellInfo(groupIndex + 1, dsEdit);
                                    }
                                    else
                                    {
                                        subRow.CreateCellInfo(groupIndex + 1, false);
                                    }
                                    if (reportDef.CommentVisible)
                                    {
                                        subRow.CreateCellInfo(groupIndex + 2, false) ;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (reportDef.ReportLayout == AspectIndicatorsReportDef.ReportLayoutType.Tree)
            {
                dsRep.ExpandAllRows();
            }
            return dsRep;
        }

        /// <summary>
        /// Returns the LeadRef of the first selected row. The result is empty when ds is null,
        /// nothing is selected, or the column is missing. Every sub row carries LeadRef, so any
        /// selected row works.
        /// </summary>
        public AlfaReference GetLeadReference(AlfaDataSet ds)
        {
            AlfaReference leadRef = AlfaReference.Empty;
            if (ds != null)
            {
                AlfaDataSetRow selRow = ds.GetFirstSelectedRow();
                if (selRow != null)
                {
                    int colLeadRef = ds.GetColIndex("LeadRef");
                    if (colLeadRef != -1)
                    {
                        leadRef = selRow.GetReference(colLeadRef);
                    }

                }
            }
            return leadRef;
        }

        /// <summary>
        /// Lists objectList minus the excluded references, in one Name column with each row's
        /// reference set to the object. An object listed twice in objectList appears twice here.
        /// </summary>
        public AlfaDataSet GetObjectDataSet(AlfaRefArray excluded) 
        {
            AlfaDataSet dsObjs = Cntx.CreateDataSet();
            dsObjs.AddColumn("Name", AlfaValueType.String, false);
            foreach (AlfaRefImage item in objectList) 
            {
                if( !excluded.Contains( item.Reference))
                {
                    AlfaDataSetRow row = dsObjs.AddRow(item.Image);
                    row.Reference = item.Reference;
                }
            }
            return dsObjs;
        }

        /// <summary>
        /// Walks the changed rows of a grid built by CreateResultDataSet and creates, updates or
        /// deletes one Indicator per group column.
        /// </summary>
        public void UpdateEvaluation(AlfaDataSet ds)
        {
            // One timestamp is shared by every instance written in this call.
            DateTime asOfDateTime = DateTime.Now;

            int colLead = ds.GetColIndex("Lead");
            int colSub = ds.GetColIndex("Sub");

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow dsRow = ds[i];
                if (dsRow.Changed)
                {
                    // These read the LeadRef and SubRef columns, which sit one column after Lead
                    // and Sub.
                    AlfaReference leadRef = dsRow.GetReference(colLead + 1);
                    AlfaReference subRef = dsRow.GetReference(colSub + 1);
                    AlfaReference indTypeRef = subRef;
                    if (leadInfo.IsIndicatorType)
                    {
                        indTypeRef = leadRef;
                    }
                    // Iterates distinct group references only, so a duplicated group item is
                    // processed once.
                    foreach (AlfaReference groupRef in groupInfoDict.Keys)
                    {
                        if (groupInfo.IsIndicatorType)
                        {
                            indTypeRef = groupRef;
                        }
                        int colIndex = groupInfoDict[groupRef];
                        IndicatorType indType = evm.GetIndicatorType(indTypeRef);
                        if (indType != null)
                        {
                            AlfaReference indRef = dsRow.GetReference(colIndex);
                            string sVal = dsRow.GetString(colIndex + 1, false);
                            sVal = sVal.Trim() ;
                            string comments = dsRow.GetString(colIndex + 2, true);
                            // A blank value deletes the existing indicator, if there is one. A
                            // blank value with no indicator changes nothing.
                            if (sVal == "")
                            {
                                if (!indRef.IsEmpty)
                                {
                                    Cntx.DeleteInstance(indRef);
                                }
                            }
                            else
                            {
                                // The text is parsed to a number and rendered again. The stored
                                // SemanticValue is therefore derived from the number, not from the
                                // text as typed.
                                double val = indType.GetNumericValue(sVal);
                                sVal = indType.GetSemanticValue(val);

                                AlfaInstance instInd = null;
                                // A new Indicator gets the type's name and evaluation type. The
                                // three role properties together set Object, Aspect and
                                // IndicatorType from the row and the column.
                                if (indRef.IsEmpty)
                                {
                                    instInd = Cntx.CreateInstance("Indicator");
                                    instInd.PutValue("Name", indType.Name);
                                    instInd.PutValue("EvaluationType", indType.EvaluationType.Reference);
                                    instInd.PutValue(leadInfo.Property, leadRef );
                                    instInd.PutValue(subInfo.Property, subRef);
                                    instInd.PutValue(groupInfo.Property, groupRef);
                                    EvaluationManager.CreateIndicatorScanInstance(Cntx, instInd.Reference);
                                }
                                else
                                {
                                    // If the instance cannot be obtained for update, this column
                                    // is skipped.
                                    instInd = Cntx.GetInstanceForUpdate(indRef);
                                    if (instInd == null)
                                    {
                                        continue;
                                    }
                                    EvaluationManager.UpdateIndicatorScanInstance(Cntx.ModelSource, instInd.Reference);

                                    // With the value and comments both unchanged, nothing is
                                    // written and UpdateTime keeps its old value. The scan
                                    // instance update above has already run by then.
                                    double oldVal = Cntx.GetRealValue(instInd, "Value");
                                    if (oldVal == val)
                                    {
                                        string oldComments = cntx.GetStrValue(instInd, "Comments");
                                        if (comments == oldComments)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                instInd.PutValue("Comments", comments);
                                instInd.PutValue("Value", val);
                                instInd.PutValue("SemanticValue", sVal);
                                instInd.PutValue("UpdateTime", asOfDateTime);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The filter is an AND of three IN clauses built by ToString_AQL. An empty list yields the
        /// clause "IN ()".
        /// </summary>
        private void LoadIndicators()
        {
            AlfaSql sql = new AlfaSql( "Indicator", "IndicatorType,Object,Aspect,Value,Comments,UpdateTime");
            sql.Where = "(AND Object IN " + ToString_AQL(objectList);
            sql.Where += " Aspect IN " + ToString_AQL(aspectList);
            sql.Where += " IndicatorType IN " + ToString_AQL(indicatorTypeList);
            sql.Where += ")";
            dsIndicators = Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// In single-object mode with objects leading, the only object is baseRef with an empty
        /// caption; the lead column has no header in that mode. Otherwise the rows of every object
        /// query are appended in order, and duplicates are kept.
        /// </summary>
        private void LoadObjectList()
        {
            objectList.Clear() ;
            if (reportDef.SingleObject && reportDef.ObjectLeading)
            {
                objectList.Add(new AlfaRefImage(baseRef, ""));
                return ;
            }

            foreach (ReportQueryDef queryDef in reportDef.ObjectQueries)
            {
                AlfaDataSet ds = GetDataSet(queryDef) ;
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    AddToList(ds, objectList);
                }
            }
        }

        private void LoadAspectList()
        {
            aspectList.Clear() ;
            // This is the single-object case in which aspects lead: ByIndicatorType with
            // ObjectLeading false places Aspect in the lead role.
            if (reportDef.SingleObject && !reportDef.ObjectLeading && reportDef.IndicatorGrouping == AspectIndicatorsReportDef.IndicatorGroupingType.ByIndicatorType)
            {
                aspectList.Add(new AlfaRefImage(baseRef, ""));
                return ;
            }
            foreach (ReportQueryDef queryDef in reportDef.AspectQueries)
            {
                AlfaDataSet ds = GetDataSet(queryDef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    AddToList(ds, aspectList);
                }
            }
        }

        private void LoadIndicatorTypeList()
        {
            indicatorTypeList.Clear() ;
            // ByAspect with ObjectLeading false places IndicatorType in the lead role, so baseRef
            // becomes the only indicator type.
            if (reportDef.SingleObject && !reportDef.ObjectLeading && reportDef.IndicatorGrouping == AspectIndicatorsReportDef.IndicatorGroupingType.ByAspect)
            {
                indicatorTypeList.Add(new AlfaRefImage(baseRef, ""));
                return ;
            }

            foreach (ReportQueryDef queryDef in reportDef.IndicatorTypeQueries)
            {
                AlfaDataSet ds = GetDataSet(queryDef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    // Query rows are resolved through evm, and those that are not indicator types
                    // are dropped. The caption is the type's Name, not the ImageColumn.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        IndicatorType indType = evm.GetIndicatorType(ds[i].Reference);
                        if (indType != null)
                        {
                            indicatorTypeList.Add(new AlfaRefImage(indType.Reference, indType.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the source from toObjs, which changes the caller's array, and returns early when
        /// no targets remain. It uses aspectList and indicatorTypeList, so those must already be
        /// loaded by CreateReport.
        /// </summary>
        public void CopyIndicators(AlfaReference aFromObj, AlfaRefArray toObjs)
        {
            int i = toObjs.IndexOf(aFromObj);
            if (i != -1)
            {
                toObjs.RemoveAt(i);
            }
            if (toObjs.Count == 0)
            {
                return;
            }
            AlfaSql sql = new AlfaSql("Indicator", "");
            sql.Where = "(AND Object = " + aFromObj.ToSqlString();
            sql.Where += " Aspect IN " + ToString_AQL(aspectList);
            sql.Where += " IndicatorType IN " + ToString_AQL(indicatorTypeList);
            sql.Where += ")";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }
            AlfaInstRefArray citems = new AlfaInstRefArray(ds.GetRowsReferences()) ;
            // Fills each item's Instance; items left without an instance are skipped below.
            cntx.ModelSource.GetInstances(citems) ;
            // Source indicators are keyed by (indicator type, aspect). If two share a key, the
            // later one wins.
            Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaInstance> mapFrom = new Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaInstance>() ;
            foreach (AlfaInstRef item in citems) 
            {
                if (item.Instance != null)
                {
                    AlfaReference aspectRef = cntx.GetRefValue(item.Instance, "Aspect") ;
                    Tuple<AlfaReference, AlfaReference> rk = new Tuple<AlfaReference, AlfaReference>(cntx.GetRefValue(item.Instance, "IndicatorType"), aspectRef) ;                    
                    mapFrom[rk] = item.Instance;
                }
            }
            sql = new AlfaSql("Indicator", "");
            sql.Where = "(AND Object IN " + toObjs.ToString_AQL() ;            
            sql.Where += " Aspect IN " + ToString_AQL(aspectList);
            sql.Where += " IndicatorType IN " + ToString_AQL(indicatorTypeList);
            sql.Where += ")";
            ds = Cntx.GetDataSet(sql);
            AlfaInstRefArray citemsTo = new AlfaInstRefArray(ds.GetRowsReferences());
            cntx.ModelSource.GetInstancesForUpdate(citemsTo);
            // Target indicators are grouped by object and then keyed by the same (type, aspect)
            // pair, so each source entry can find its counterpart on each target.
            Dictionary<AlfaReference, Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaInstance>> mapTo = new Dictionary<AlfaReference, Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaInstance>>();
            foreach (AlfaInstRef item in citemsTo)
            {
                if (item.Instance != null)
                {
                    AlfaReference objectRef = cntx.GetRefValue(item.Instance, "Object");
                    AlfaReference aspectRef = cntx.GetRefValue(item.Instance, "Aspect");
                    AlfaReference indTypeRef = cntx.GetRefValue(item.Instance, "IndicatorType");
                    Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaInstance> dsSecond;
                    if (!mapTo.TryGetValue(objectRef, out dsSecond))
                    {
                        dsSecond = new Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaInstance>();
                        mapTo[objectRef] = dsSecond;
                    }
                    Tuple<AlfaReference, AlfaReference> rk = new Tuple<AlfaReference, AlfaReference>(indTypeRef, aspectRef);
                    dsSecond[rk] = item.Instance;
                }
            }
            // For every target and every source key, an existing target indicator is reused or a
            // new one is created. A scan instance is created in both cases. The source's values
            // are copied over, and then Object is pointed at the target.
            foreach (AlfaReference toRef in toObjs) 
            {
                Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaInstance> dsTo;
                bool hasRef = mapTo.TryGetValue(toRef, out dsTo);
                foreach (Tuple<AlfaReference, AlfaReference> rkTo in mapFrom.Keys)
                {
                    AlfaInstance iFrom = mapFrom[rkTo];
                    AlfaInstance iTo;
                    if (!hasRef || !dsTo.TryGetValue(rkTo, out iTo))
                    {
                        iTo = cntx.CreateInstance("Indicator");
                    }
                    EvaluationManager.CreateIndicatorScanInstance(Cntx, iTo .Reference) ;
                    cntx.ModelSource.CopyInstance(iFrom, iTo, "");
                    cntx.AddRelation(iTo.Reference, "Object", toRef);
                }
            }
        }

        /// <summary>
        /// Each row's caption comes from the definition's ImageColumn when one is named and present
        /// in ds. Otherwise it comes from the row's GetImage.
        /// </summary>
        private void AddToList(AlfaDataSet ds, List<AlfaRefImage> aList)
        {
            int col = -1;
            if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(reportDef.ImageColumn))
            {
                col = ds.GetColIndex(reportDef.ImageColumn);
            }
            for (int r = 0; r < ds.Count; r++)
            {
                string str = "";
                if (col != -1)
                {
                    str = ds[r].GetString(col, true);
                }
                else
                {
                    str = ds[r].GetImage(" ");
                }
                aList.Add(new AlfaRefImage(ds[r].Reference, str));
            }
        }

        /// <summary>
        /// A blank query returns null, and the Load methods skip that result. The executor gets the
        /// report owning the current view, or null when there is no presentation object or view.
        /// </summary>
        private AlfaDataSet GetDataSet(ReportQueryDef aQueryDef)
        {
            string sql = aQueryDef.Query.Trim();
            if (sql == "")
            {
                return null;
            }
            var view = pObject?.View;
            AlfaViewDef vd = view?.ViewDef;
            AlfaReport report = vd?.OwnerTag as AlfaReport;
            var executor = new CustomReportExecutor(cntx.ModelSource, AlfaDbRestrictedUserType.Report, report);

            AlfaDataSet ds = null;
            // With a presentation object, the query runs against it with the base and context
            // references, and row stereotypes are set when the query needs them. Without one, the
            // parameters are substituted into the text before it runs.
            if (pObject != null)
            {
                ds = executor.ExecuteQuery(pObject, sql, "", baseRef, contextRef) ;
                if (CommonUtil.RequireRowStereotypes(sql))
                {
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
                }
            }
            else
            {
                sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql, baseRef, contextRef, null) ;
                ds= executor.GetDataSetByBriritorQuery(sql);
            }
            NormalizeDataSet(ds);
            return ds ;
        }

        /// <summary>
        /// Quotes each reference string and joins them with ", " inside parentheses. Two items give
        /// ('a', 'b'), and an empty list gives ().
        /// </summary>
        private string ToString_AQL(List<AlfaRefImage> aList)
        {
            string d = "(" ;
            for (int i = 0; i < aList.Count; i++)
            {
                if (i > 0)
                {
                    d += ", " ;
                }
                d += "'" + aList[i].ToRefString() + "'" ;
            }
            d += ")";
            return d;
        }

        /// <summary>
        /// Increments before building the reference, so after the reset in CreateReport the first
        /// reference has instance id 1.
        /// </summary>
        public AlfaReference GetNextPseudoRef()
        {
            pseudoInstId ++;
            return new AlfaReference(pseudoClassId, pseudoInstId);
        }

        /// <summary>
        /// Property names the Indicator attribute that holds this dimension's reference.
        /// IsIndicatorType is set only for the indicator type list.
        /// </summary>
        class ListInfo 
        {
            public List<AlfaRefImage> List;
            public string Property ;
            public string Caption ;
            public bool IsIndicatorType ;
        }
    }
}
