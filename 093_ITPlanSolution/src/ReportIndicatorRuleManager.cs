/*
 * Gives report items indicator icons, pictures and value-based indicator pictures, driven by
 * indicator rules. Init loads every indicator type into a name-to-reference table. InitRules needs
 * that table and turns the rules into lookup tables: class names to indicator types, objects to
 * indicator types, object/type pairs to ready-made values, and objects to icon lists. ApplyRules
 * reads those tables for each item. Indicator types that an item needs but that have no ready-made
 * value are gathered, and each such type is then fetched from the Indicator table in one batched
 * query. The call order is Init, then InitRules, then ApplyRules, and each call clears what the
 * previous run left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    public class ReportIndicatorRuleManager : ReportRuleManager
    {
        /// <summary>
        /// Turns indicator type references into IndicatorType objects, which supply pictures,
        /// captions and semantic values for numeric values.
        /// </summary>
        EvaluationManager evm;
        /// <summary>
        /// These column names are used both to build the indicator type query and to find the
        /// column positions in its result.
        /// </summary>
        private const string EvaluationTypeNameCol = "EvaluationType.Name";
        private const string IndicatorTypeNameCol = "IndicatorType.Name";
        /// <summary>
        /// Maps a qualified evaluation/indicator name to the indicator type reference; ClassName
        /// and ObjectQuery rules resolve their type through it, and IsEmpty depends on it.
        /// </summary>
        Dictionary<string, AlfaReference> indTypeHash = new Dictionary<string, AlfaReference>();
        /// <summary>
        /// Holds a translated "evaluation / indicator" caption under the same qualified name key as
        /// indTypeHash.
        /// </summary>
        Hashtable indTypeTrHash = new Hashtable();
        /// <summary>
        /// When true, every matching indicator is also appended to items implementing
        /// IIndicatorsList; otherwise only the single IndicatorInfo is set, and a later match
        /// overwrites an earlier one.
        /// </summary>
        public bool ShowMultipleIndicators { get; set; }
        /// <summary>
        /// Maps a class name, either qualified with stereotype or plain, to the indicator types
        /// that ClassName rules attach to all objects of that class.
        /// </summary>
        private Dictionary<string, RefHashArray> classIndRefHash = new Dictionary<string, RefHashArray>();
        /// <summary>
        /// Maps an object reference to the indicator types that ObjectQuery and TypeQuery rules
        /// attach to that specific object.
        /// </summary>
        private Dictionary<AlfaReference, RefHashArray> objIndRefHash = new Dictionary<AlfaReference, RefHashArray>();
        /// <summary>
        /// Holds indicator infos already computed from TypeQuery rows that carried a numeric value;
        /// an object/type pair missing here makes ApplyRules query the Indicator table instead.
        /// </summary>
        private Dictionary<Tuple<AlfaReference, AlfaReference>, IndicatorInfo> objValueHash = new Dictionary<Tuple<AlfaReference, AlfaReference>, IndicatorInfo>();
        /// <summary>
        /// Remembers the rule index per indicator type from ClassName and ObjectQuery rules; the
        /// batched lookup in ApplyRules uses it and falls back to 1.
        /// </summary>
        private Dictionary<AlfaReference, int> indicatorIndexes = new Dictionary<AlfaReference, int>();
        /// <summary>
        /// Icon or picture infos per object, in the row order of IconQuery/PictureQuery results;
        /// ApplyRules takes the first entry as the item's indicator.
        /// </summary>
        Dictionary<AlfaReference,List<IndicatorInfo>> objIconHash = new Dictionary<AlfaReference,List<IndicatorInfo>>();

        /// <summary>
        /// Multiple indicators per item are off unless the caller asks for them.
        /// </summary>
        public ReportIndicatorRuleManager(IAlfaContext aCntx,IReportContext aReportContext,bool showMultipleIndicators=false) : base(aCntx,aReportContext)
        {
            evm = new EvaluationManager(aCntx);
            ShowMultipleIndicators = showMultipleIndicators;
        }
        /// <summary>
        /// True before Init runs or when the database holds no indicator types joined to an
        /// evaluation type.
        /// </summary>
        public override bool IsEmpty => indTypeHash.Count == 0;

        #region Initialisation
        /// <summary>
        /// Clears the rule-derived tables as well as the type catalogue, so results from an earlier
        /// rule set cannot survive a reload.
        /// </summary>
        public override void Init()
        {
            indTypeHash.Clear();
            indTypeTrHash.Clear();

            classIndRefHash.Clear();
            objIndRefHash.Clear();
            objValueHash.Clear();
            indicatorIndexes.Clear();
            objIconHash.Clear();

            CreateIndicatorHash();
        }

        /// <summary>
        /// Reads names in their untranslated form (false) to build the key, so rules match
        /// regardless of UI language, and keeps the translated form (true) for display; a repeated
        /// qualified name lets the later row overwrite the earlier one.
        /// </summary>
        private void CreateIndicatorHash()
        {
            AlfaSql sql = GetIndicatorTypesQuery();
            AlfaDataSet ds = (AlfaDataSet)Cntx.GetDataSet(sql);
            int evmIdx = ds.GetColIndex(EvaluationTypeNameCol);
            int itmIdx = ds.GetColIndex(IndicatorTypeNameCol);
            foreach (AlfaDataSetRow row in ds.Rows.Enumerate())
            {
                string evName = row.GetString(evmIdx, false);
                string indName = row.GetString(itmIdx, false);
                string qName = ReportIndicatorRule.GetQualifiedName(evName,indName);
                indTypeHash[qName] = row.Reference;
                indTypeTrHash[qName] = row.GetString(evmIdx,true) + " / " + row.GetString(itmIdx,true);
            }

        }

        /// <summary>
        /// The inner join drops indicator types whose evaluation type cannot be matched, so such
        /// types never receive a qualified name.
        /// </summary>
        private static AlfaSql GetIndicatorTypesQuery()
        {
            AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
            sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
            return sql;
        }

        /// <summary>
        /// Groups indicator type names under their evaluation type name, using a given model source
        /// rather than the instance context, so it can be called without a manager.
        /// </summary>
        public static Hashtable CreateIndicatorHashByEvaluationType(AlfaModelSource aMs)
        {
            Hashtable mainHash = new Hashtable();
            AlfaSql sql = GetIndicatorTypesQuery();
            AlfaDataSet ds = aMs.GetDataSet(sql);
            int evmIdx = ds.GetColIndex(EvaluationTypeNameCol);
            int itmIdx = ds.GetColIndex(IndicatorTypeNameCol);
            foreach (AlfaDataSetRow row in ds.Rows.Enumerate())
            {
                string evName = row.GetString(evmIdx, false);
                string indName = row.GetString(itmIdx, false);

                // The Hashtable indexer gives null for an unknown key, so the first indicator of
                // each evaluation type creates that type's array.
                AlfaStrArray arr = (AlfaStrArray)mainHash[evName];
                if (arr == null)
                {
                    arr = new AlfaStrArray();
                    mainHash[evName] = arr;
                }
                arr.Adjoin(indName);
            }

            return mainHash;

        }
        #endregion


        #region Rule handling
        /// <summary>
        /// Only rule-derived tables are cleared here; indTypeHash is left as Init filled it, which
        /// is why Init has to run first.
        /// </summary>
        public override void InitRules(ArrayList rules)
        {

            this.classIndRefHash.Clear();
            this.objIndRefHash.Clear();
            this.objValueHash.Clear();
            this.indicatorIndexes.Clear();
            objIconHash.Clear();


            // Sorts by IndicatorIndex and renumbers duplicate indices on the rule objects
            // themselves; the legend object is then shared by all icon and picture rules.
            List<ReportIndicatorRule> sortedRules = SortNormalizeRules(rules);
            var legend = CreateLegendObject();

            for (int i = 0; i < sortedRules.Count; i++)
            {
                ReportIndicatorRule rule = (ReportIndicatorRule)rules[i];
                // Resets per-rule runtime data such as indicator types and legend groups before
                // this pass fills them again.
                rule.ClearRuntimeInfo();
                ReportIndicatorRule.RuleType rt = rule.Type;
                switch (rt)
                {
                    // Icon and picture rules only fill objIconHash and legend entries; a query
                    // with no rows skips the rule.
                    case ReportIndicatorRule.RuleType.IconQuery:
                    case ReportIndicatorRule.RuleType.PictureQuery:
                        {
                            AlfaDataSet ds = GetRuleDataSet(rule.Query);
                            if (AlfaDataSet.IsNullOrEmpty(ds))
                                continue;
                            GetRuleIconsOrPictures(rule, ds, legend);
                            break;
                        }
                    #region Rule.Type.ClassName
                    // A rule whose qualified name is unknown is skipped. The index is recorded
                    // before the type object is loaded, so it is kept even when loading yields
                    // null.
                    case (ReportIndicatorRule.RuleType.ClassName):
                        {
                            string qName = ReportIndicatorRule.GetQualifiedName(rule.EvaluationType, rule.IndicatorType);
                            if (!this.indTypeHash.TryGetValue(qName, out AlfaReference indTypeRef) || indTypeRef == null)
                                continue;
                            this.indicatorIndexes[indTypeRef] = rule.IndicatorIndex;
                            IndicatorType indType = this.evm.GetIndicatorType(indTypeRef);
                            if (indType == null)
                                continue;
                            rule.IndType = indType;
                            // The set is keyed by the rule's class name exactly as written, so it
                            // must match either the qualified class/stereotype name or the plain
                            // class name used in ApplyRules.
                            if (!this.classIndRefHash.TryGetValue(rule.ClassName, out RefHashArray classTypes))
                                this.classIndRefHash[rule.ClassName] = classTypes = new RefHashArray();
                            classTypes.Adjoin(indTypeRef);
                            break;
                        }
                    #endregion
                    #region Rule.Type.ObjectQuery
                    // Unlike ClassName rules, the object table is filled even when the
                    // IndicatorType cannot be loaded, since only the reference is stored per
                    // object.
                    case (ReportIndicatorRule.RuleType.ObjectQuery):
                        {
                            string qName = ReportIndicatorRule.GetQualifiedName(rule.EvaluationType, rule.IndicatorType);
                            if (!this.indTypeHash.TryGetValue(qName, out AlfaReference indTypeRef) || indTypeRef == null)
                                continue;
                            this.indicatorIndexes[indTypeRef] = rule.IndicatorIndex;
                            IndicatorType indType = this.evm.GetIndicatorType(indTypeRef);
                            rule.IndType = indType;

                            AlfaDataSet ds = GetRuleDataSet(rule.Query);
                            if (AlfaDataSet.IsNullOrEmpty(ds))
                                continue;
                            for (int j = 0; j < ds.Count; j++)
                            {
                                // Each result row's own reference is the object that receives this
                                // rule's indicator type.
                                AlfaReference objRef = ds[j].Reference;
                                if (!this.objIndRefHash.TryGetValue(objRef, out RefHashArray objTypes))
                                    this.objIndRefHash[objRef] = objTypes = new RefHashArray();
                                objTypes.Adjoin(indTypeRef);
                            }
                            break;
                        }
                    #endregion
                    #region Rule.Type.TypeQuery
                    // Each row names its own indicator type and may carry the value. Unnamed or
                    // missing columns fall back to column 0 for the type and column 1 for the
                    // value. Example: an empty reference column name gives column 0, and a value
                    // column name absent from the result makes IndexOf return -1, which becomes
                    // column 1.
                    case (ReportIndicatorRule.RuleType.TypeQuery):
                        {
                            AlfaDataSet ds = GetRuleDataSet(rule.Query);
                            if (AlfaDataSet.IsNullOrEmpty(ds))
                                continue;
                            int indTypeRefColIndex =
                                String.IsNullOrEmpty(rule.IndicatorTypeReferenceColumn)
                                    ? -1
                                    : ds.Columns.IndexOf(rule.IndicatorTypeReferenceColumn);
                            if (indTypeRefColIndex < 0) indTypeRefColIndex = 0;
                            int indTypeValueColIndex =
                                String.IsNullOrEmpty(rule.IndicatorTypeValueColumn)
                                    ? -1
                                    : ds.Columns.IndexOf(rule.IndicatorTypeValueColumn);
                            if (indTypeValueColIndex < 0) indTypeValueColIndex = 1;
                            // The legend caption column is only used when it was named and found;
                            // otherwise the index stays -1.
                            int legendCaptionIndex = -1;
                            if (!String.IsNullOrEmpty(rule.LegendCaptionColumn))
                                legendCaptionIndex = ds.Columns.IndexOf(rule.LegendCaptionColumn);
                            // A value is read only when the value column is Integer or Real; for
                            // any other type no infos are stored, and ApplyRules later fetches
                            // those values through the batched Indicator query.
                            AlfaValueType indValueType = AlfaValueType.Unknown;
                            if (ds.ValueTypes.Length > indTypeValueColIndex)
                            {
                                if (ds.ValueTypes[indTypeValueColIndex] == AlfaValueType.Integer ||
                                    ds.ValueTypes[indTypeValueColIndex] == AlfaValueType.Real)
                                {
                                    indValueType = ds.ValueTypes[indTypeValueColIndex];
                                }
                            }

                            for (int j = 0; j < ds.Count; j++)
                            {
                                AlfaReference objRef = ds[j].Reference;
                                AlfaReference indTypeRef = ds[j].GetReference(indTypeRefColIndex);
                                // Rows without an indicator type reference, or whose type cannot
                                // be loaded, add nothing for that row.
                                if (indTypeRef.IsEmpty)
                                    continue;
                                IndicatorType indType = this.evm.GetIndicatorType(indTypeRef);
                                if (indType == null)
                                    continue;
                                if (legendCaptionIndex >= 0)
                                {
                                    // Writes this row's translated caption onto the loaded
                                    // IndicatorType for the legend.
                                    indType.CustomizedLegendCaption = ds[j].GetString(legendCaptionIndex, true);
                                }
                                rule.AddIndType(indType);

                                if (!this.objIndRefHash.TryGetValue(objRef, out RefHashArray objTypes))
                                    this.objIndRefHash[objRef] = objTypes = new RefHashArray();
                                objTypes.Adjoin(indTypeRef);
                                // double.MinValue marks "no value"; an integer of int.MinValue is
                                // treated as empty as well, so such rows store no precomputed
                                // info.
                                double indValue = double.MinValue;
                                if (indValueType == AlfaValueType.Integer)
                                {
                                    int indValueInt = ds[j].GetInt(indTypeValueColIndex);
                                    if (indValueInt != int.MinValue)
                                        indValue = indValueInt;
                                }
                                else if (indValueType == AlfaValueType.Real)
                                {
                                    indValue = ds[j].GetReal(indTypeValueColIndex);
                                }

                                if (indValue != double.MinValue)
                                {
                                    // Keyed by object and indicator type, so a later row for the
                                    // same pair replaces the earlier info.
                                    Tuple<AlfaReference, AlfaReference> key = new Tuple<AlfaReference, AlfaReference>(objRef, indTypeRef);
                                    IndicatorInfo info = new IndicatorInfo
                                    {
                                        IndicatorIndex = rule.IndicatorIndex,
                                        IndicatorName = indType.GetIndicatorPicture(indValue),
                                        IndicatorValue = indValue,
                                        Area = new AlfaItemActiveArea()
                                    };

                                    // The tooltip prefers the translated picture caption; when the
                                    // type has none for this value, the translated semantic value
                                    // is used, giving "TypeName : caption".
                                    string indPictureCap = indType.GetIndicatorPictureCaption(indValue);
                                    if (indPictureCap == "")
                                        indPictureCap = indType.GetSemanticValueTr(indValue).ToTranslatedString();
                                    else
                                        indPictureCap = Tr.TranslateMM(indPictureCap);

                                    info.Area.Image = Tr.TranslateMM(indType.Name) + " : " + indPictureCap;
                                    this.objValueHash[key] = info;
                                }
                            }
                            break;
                        }
                    #endregion
                    default:
                        continue;
                }
            }


        }


        /// <summary>
        /// Fills objIconHash from one IconQuery or PictureQuery result and, when a legend group
        /// column is set, adds legend entries. Without an object column, or without the icon column
        /// (icons) or picture column (pictures), the rule contributes nothing.
        /// </summary>
        private void GetRuleIconsOrPictures(ReportIndicatorRule aRule,AlfaDataSet ds,AlfaPOLegend aLegend)
        {
            bool isIcon = aRule.Type == ReportIndicatorRule.RuleType.IconQuery;
            if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(aRule.ObjectColumn) || 
                (isIcon && QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(aRule.IconColumn)) || 
                (!isIcon && QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(aRule.PictureColumn)))
                return;

            // A PictureFactory is created only for picture rules and is disposed in the finally
            // block, even if a row throws.
            PictureFactory pf = isIcon ? null : new PictureFactory(cntx.ModelSource, 0);
            try
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    // Rows with an empty object reference are ignored.
                    AlfaReference objRef = ds.GetReference(i, aRule.ObjectColumn);
                    if (objRef.IsEmpty)
                        continue;

                    // The list is created before the picture is known, so an object whose pictures
                    // all fail keeps an empty list; ApplyRules checks Count for that reason.
                    if (!this.objIconHash.TryGetValue(objRef, out List<IndicatorInfo> infoList))
                        this.objIconHash[objRef] = infoList = new List<IndicatorInfo>();


                    IndicatorInfo info = new IndicatorInfo();
                    string indIconName = String.Empty;
                    // The info is added to the list before the picture is loaded. A row whose
                    // picture cannot be loaded is taken out of the list again.
                    infoList.Add(info);

                    if (isIcon)
                    {
                        // The icon name is kept both as the indicator name and for the legend
                        // entry, which defaults to it.
                        string indName = ds.GetString(i, aRule.IconColumn, false);
                        info.IndicatorName = indName;
                        indIconName = indName;
                    }
                    else
                    {
                        AlfaImage img = pf.GetPictureAsAlfaImage(ds.GetValue(i, aRule.PictureColumn));
                        if (img == null)
                        {
                            infoList.Remove(info);
                            continue;
                        }
                        info.PictureImage = img;
                    }
                    info.IndicatorIndex = aRule.IndicatorIndex;

                    string toolTip = "";
                    string view = "";
                    AlfaReference nav = AlfaReference.Empty;
                    // The active area is created only when at least one of tooltip, view or
                    // navigation object has a value; otherwise Area is left unset on this info.
                    if (aRule.TooltipColumn != "")
                        toolTip = ds.GetString(i, aRule.TooltipColumn);
                    if (aRule.ViewColumn != "")
                        view = ds.GetString(i, aRule.ViewColumn);
                    if (aRule.NavigationObjectColumn != "")
                        nav = ds.GetReference(i, aRule.NavigationObjectColumn);

                    if (toolTip != "" || view != "" || !nav.IsEmpty)
                    {
                        AlfaItemActiveArea area = new AlfaItemActiveArea();
                        info.Area = area;
                        area.Image = toolTip;
                        area.NavigationUrl = view;
                        area.Reference = nav;
                    }

                    #region Legendeneintrag erzeugen

                    // Legend entries need a legend and a group column. The entry name defaults to
                    // the translated icon name, which stays empty for pictures unless an entry
                    // column is set; rows with an empty group or entry name are skipped.
                    if (aLegend != null && aRule.LegendGroupColumn != "")
                    {
                        string legendGroupName = Tr.TranslateMM(ds.GetString(i, aRule.LegendGroupColumn));
                        string legendEntryName = Tr.TranslateMM(indIconName);
                        if (aRule.LegendEntryColumn != "")
                            legendEntryName = Tr.TranslateMM(ds.GetString(i, aRule.LegendEntryColumn));


                        if (!String.IsNullOrEmpty(legendGroupName) && !String.IsNullOrEmpty(legendEntryName))
                        {
                            // Groups are cached per rule, so rows sharing a group name add to one
                            // legend group.
                            if (!aRule.LegendGroups.TryGetValue(legendGroupName, out AlfaPOLegendGroup legendGroup))
                            {
                                legendGroup = aLegend.CreateGroup(legendGroupName);
                                aRule.LegendGroups[legendGroupName] = legendGroup;
                            }

                            var legendTuple = new Tuple<string, string>(legendGroupName, legendEntryName);
                            // One legend item exists per (group, entry) pair within a rule; the
                            // first row with that pair decides its icon or image.
                            if (!aRule.LegendGroupEntries.TryGetValue(legendTuple, out AlfaPOLegendItem legendItem))
                            {
                                if (isIcon)
                                {
                                    // An icon row without an icon name gets a captioned 18x18
                                    // white rectangle with a dim grey border as its legend item.
                                    if (indIconName.HasContent())
                                        legendItem = legendGroup.CreateIcon(indIconName, AlfaIconType.Predefined, legendEntryName);
                                    else
                                        legendItem = legendGroup.CreateRectangleWithCaption(legendEntryName, "", Color.White, Color.DimGray, new Size(18, 18));
                                }
                                else
                                {
                                    legendItem = legendGroup.CreatePOImage(info.PictureImage, legendEntryName);
                                }
                                // A null legend item is not cached, so a later row with the same
                                // pair tries again.
                                if (legendItem != null)
                                    aRule.LegendGroupEntries[legendTuple] = legendItem;
                            }
                        }
                    }
                    #endregion
                }
            }
            finally
            {
                if (pf != null)
                {
                    pf.Dispose();
                    pf = null;
                }
            }
        }



        /// <summary>
        /// Returns the rules sorted by IndicatorIndex. When an index repeats the previous original
        /// index, it becomes one more than the previous, possibly renumbered, index. Example:
        /// 1,1,1,5 becomes 1,2,3,5, since the second 1 becomes 2 and the third becomes 3. An empty
        /// input gives an empty list.
        /// </summary>
        private static List<ReportIndicatorRule> SortNormalizeRules(ArrayList rules)
        {
            if (rules.Count > 0)
            {
                // LINQ orderby is a stable sort, so rules with equal indices keep their input
                // order and are renumbered in that order.
                var originalRules = from r in rules.Cast<ReportIndicatorRule>() orderby r.IndicatorIndex select r;
                List<ReportIndicatorRule> sortedRules=new List<ReportIndicatorRule>(originalRules);

                // Index-Normalisierung
                int lastIndex = (sortedRules.First()).IndicatorIndex;
                int lastOriginalIndex = lastIndex;
                foreach (var item in sortedRules.Skip(1))
                {
                    int originalIndex = item.IndicatorIndex;
                    if (originalIndex == lastOriginalIndex)
                        item.IndicatorIndex = lastIndex + 1;
                    lastOriginalIndex = originalIndex;
                    lastIndex = item.IndicatorIndex;
                }

                return sortedRules;
            }
            else
                return new List<ReportIndicatorRule>();
        }


        #endregion
        /// <summary>
        /// Appliziert die Layoutregeln
        /// </summary>
        public override void ApplyRules(ArrayList items)
        {
            // Bestimmung von Items, um den eine Zeile für Indikatoren hinzugefügt werden kann
            Dictionary<AlfaReference, List<Object>> missedItemHash = new Dictionary<AlfaReference, List<Object>>();
            // Only items that implement both IIndicatorValue and IReferencable take part; class
            // names for all of them are resolved in one batch from the model source.
            var itemEnumerator = items.OfType<IIndicatorValue>().OfType<IReferencable>();
            var itemArray = itemEnumerator.ToArray();
            var qcnMap = cntx.ModelSource.GetClassAndStereotypeName(itemArray.Select(itm => itm.Reference));

            // Items that carry their own stereotype (not -1) supply it here; DistinctBy keeps the
            // first item per reference.
            var items1 = itemArray.OfType<IRefStereotypable>().Where(stt => stt.Stereotype != -1);
            var hhh = items1.DistinctBy(itm => itm.Reference).ToDictionary(itm => itm.Reference, itm => itm.Stereotype);

            // References the model source could not name get a name built from their class,
            // qualified with the item's stereotype when one is known, so every item reference is
            // in qcnMap before the lookup in the main loop.
            foreach (var itemRef in itemArray.Select(itm=>itm.Reference).Where(itemRef=>!qcnMap.ContainsKey(itemRef)))
            {
                var aClass = cntx.FindClassById(itemRef.ClassId);
                qcnMap.TryAdd(itemRef, hhh.ContainsKey(itemRef) ? AlfaClass.ToFullClassName(aClass.Name, aClass.GetStereotypeName(hhh[itemRef])) : aClass.Name);
            }


            // For each item, icons are applied first, then rule-based indicator types are
            // collected; types without a precomputed value are queued in missedItemHash for a
            // batched lookup.
            for (int i = 0; i < items.Count; i++)
            {

                object o = items[i];
                if (o is IIndicatorValue)
                {
                    IReferencable ib = o as IReferencable;
                    if (ib != null)
                    {
                        AlfaReference iRef = ib.Reference;
                        // Nach Icons kann man direkt schauen - schnell!
                        if (this.objIconHash.TryGetValue(iRef, out List<IndicatorInfo> iconInfo))
                        {
                            if (iconInfo.Count > 0)
                            {
                                ((IIndicatorValue)o).IndicatorInfo = new IndicatorInfo(iconInfo[0]);
                            }
                            if (ShowMultipleIndicators && o is IIndicatorsList iList)
                            {
                                foreach (var info in iconInfo)
                                    iList.Indicators.Add(new IndicatorInfo(info));
                            }
                        }
                        // Indikatoren aufgrund der Regeln sammeln - und zwar nach den TypenO-R-C sortiert
                        RefHashArray allTypeHash = new RefHashArray();
                        if (this.objIndRefHash.TryGetValue(iRef, out RefHashArray typeHash))
                            allTypeHash.Adjoin(typeHash.RefArray);
                        string qcn = qcnMap[iRef];
                        if (this.classIndRefHash.TryGetValue(qcn, out typeHash))
                            allTypeHash.Adjoin(typeHash.RefArray);
                        string className = cntx.GetClassName(iRef);
                        if (this.classIndRefHash.TryGetValue(className, out typeHash))
                            allTypeHash.Adjoin(typeHash.RefArray);

                        if (allTypeHash.Count > 0)
                        {
                            // With several types holding values, the last one tried sets
                            // IndicatorInfo, while with ShowMultipleIndicators every one of them
                            // is appended.
                            foreach (AlfaReference type in (ArrayList)allTypeHash.RefArray)
                            {
                                var key = new Tuple<AlfaReference, AlfaReference>(iRef, type);
                                if (this.objValueHash.TryGetValue(key, out IndicatorInfo indInfo))
                                {
                                    ((IIndicatorValue)o).IndicatorInfo = new IndicatorInfo(indInfo);
                                    if (ShowMultipleIndicators && o is IIndicatorsList iList)
                                    {
                                        // Copies the fields and clones the active area, so list
                                        // entries never share an area with the cached info.
                                        IndicatorInfo newInfo = new IndicatorInfo
                                        {
                                            IndicatorIndex = indInfo.IndicatorIndex,
                                            IndicatorName = indInfo.IndicatorName,
                                            IndicatorValue = indInfo.IndicatorValue,
                                            PictureImage = indInfo.PictureImage
                                        };
                                        if (indInfo.Area != null)
                                            newInfo.Area = new AlfaItemActiveArea(indInfo.Area);
                                        iList.Indicators.Add(newInfo);
                                    }
                                }
                                else
                                {
                                    // Items are grouped per indicator type so each type costs a
                                    // single database query below.
                                    if (!missedItemHash.TryGetValue(type, out List<Object> missedItemList))
                                        missedItemHash[type] = missedItemList = new List<object>();
                                    missedItemList.Add(o);
                                }
                            }
                        }
                    }
                }
            }

            // Soll eine Zeile für Indikatoren hinzugefügt werden?
            foreach (var entry in missedItemHash)
            {
                AlfaReference indType = entry.Key;

                // TypeQuery rules record no index, so their types, and any others not recorded,
                // fall back to index 1.
                if (!this.indicatorIndexes.TryGetValue(indType, out int indicatorIndex))
                    indicatorIndex = 1;

                // Hauptobjekte für Indikatoren auswerten und einzeln mit dem Zielobjekt abgleichen, umso 
                // in Teilmengenabfragen die IndicatorValues zu finden
                var itemList = entry.Value;
                // Duplicate item references are merged, so each object appears once in the query.
                RefHashArray mainObjArray = new RefHashArray();
                for (int i = 0; i < itemList.Count; i++)
                {
                    var item = (IReferencable)itemList[i];
                    mainObjArray.Adjoin(item.Reference);
                }
                if (mainObjArray.Count > 0)
                {
                    // Fetches stored indicators of this one type for the collected objects,
                    // keeping only rows with a value and no aspect.
                    AlfaSql sql = new AlfaSql("Indicator", "Indicator.Object,Indicator.Value,Indicator.SemanticValue,Indicator.IndicatorType");
                    sql.SetVersion5();
                    sql.Where = "(AND Indicator.Object ContainsOR " + mainObjArray.RefArray.ToSqlString() +
                        " Indicator.Value IS NOT NULL " +
                        " Indicator.IndicatorType Contains " + indType.ToSqlString() + 
                        " Indicator.Aspect IS NULL " +                        
                        " )";
                    AlfaDataSet ds = (AlfaDataSet)Cntx.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        IndicatorType indTypeObj = evm.GetIndicatorType(indType);
                        if (indTypeObj != null)
                        {
                            // Rows are indexed by object; when an object has several matching
                            // rows, only the first is used.
                            var indHash = ds.CreateHashTableForColumn("Indicator.Object");
                            for (int i = 0; i < itemList.Count; i++)
                            {
                                var item = (IIndicatorValue)itemList[i];
                                AlfaIntArray rowIdxArr = (AlfaIntArray)indHash[((IReferencable)item).Reference];
                                if (rowIdxArr != null && rowIdxArr.Count > 0)
                                {
                                    int rowIdx = rowIdxArr[0];
                                    double value = ds.GetReal(rowIdx, "Indicator.Value");

                                    string pic = indTypeObj.GetIndicatorPicture(value);
                                    IIndicatorsList iList = item as IIndicatorsList;
                                    // The fetched value sets IndicatorInfo through the
                                    // picture/value constructor, and the list entry gets the same
                                    // translated tooltip form as TypeQuery rules.
                                    item.IndicatorInfo = new IndicatorInfo(pic, value);
                                    if (ShowMultipleIndicators && iList != null)
                                    {
                                        IndicatorInfo newInfo = new IndicatorInfo
                                        {
                                            IndicatorIndex = indicatorIndex,
                                            IndicatorName = pic,
                                            IndicatorValue = value,
                                            Area = new AlfaItemActiveArea()
                                        };

                                        string indPictureCap = indTypeObj.GetIndicatorPictureCaption(value);
                                        if (indPictureCap == "")
                                            indPictureCap = indTypeObj.GetSemanticValueTr(value).ToTranslatedString();
                                        else
                                            indPictureCap = Tr.TranslateMM(indPictureCap);

                                        newInfo.Area.Image = Tr.TranslateMM(indTypeObj.Name) + " : " + indPictureCap;

                                        iList.Indicators.Add(newInfo);
                                    }
                                }
                            }

                            

                        }
                    }
                }

            }
        }

    }
}
