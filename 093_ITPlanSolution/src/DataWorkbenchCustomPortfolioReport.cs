/*
 * Builds a grid report over a data workbench's rows. OnGetReportData loads the report definition
 * saved in the workbench's current perspective. When none is saved, it picks X and Y columns from
 * the first two suitable visible properties, saves the definition back and records usage. It then
 * rebuilds the single report query, sets each axis caption and segment labels from the backing
 * property's value range, and maps P-axis values to labels for GetDecodedVal. Before the base
 * class draws, FillPortfolio appends one placeholder row per zone combination, first dropping a
 * leading zone that no row falls into. Init, OnGetReportData and CompleteDataSetData all read or
 * replace the shared zone arrays, column names, reportDef and the initialized flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrideRen.DataWorkbench;
using AlfaCore;
using AlfaCore.DataWorkbench;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Carries the same ViewHandler key that the AlfaMethod attribute on OnGetReportData uses.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class DataWorkbenchCustomPortfolioReport : CustomPortfolioReport
    {
        /// <summary>
        /// Supplies the current perspective, class, stereotype, query text, visible properties and
        /// usage config that every step here reads.
        /// </summary>
        private AlfaDataWorkbench _dw;
        /// <summary>
        /// Passed both to SetContext and to the EvaluationManager, so both work against the same
        /// context.
        /// </summary>
        private IAlfaContext _context;
        /// <summary>
        /// Resolves indicator types, whose range datasets become axis labels in
        /// GetRangeFromProperty.
        /// </summary>
        private AlfaCore.EvaluationManager em;
        /// <summary>
        /// Lists the status names for a Status property; it is initialised from the model source in
        /// the constructor.
        /// </summary>
        private AlfaCore.AlfaReleaseStatusManager mngr;

        /// <summary>
        /// Keys are integer P values and values are P zone labels. It is filled in OnGetReportData
        /// only when the P property yields a range. Entries are only added or overwritten, never
        /// removed.
        /// </summary>
        private Hashtable pDecodedVals = new Hashtable();
        /// <summary>
        /// Private and not reassigned, so it stays true. It controls whether ranges get a leading
        /// None label and whether CompleteDataSetData prunes unused leading zones.
        /// </summary>
        private bool bIncludeEmptyValue = true;

        /// <summary>
        /// Floors the value to an int key and returns the label stored under it, or the number with
        /// two decimals. Example: with pDecodedVals[2] = "High", 2.7 floors to 2 and returns
        /// "High", while 5.0 with no key 5 returns "5.00".
        /// </summary>
        public string GetDecodedVal(double pVal)
        {
            try
            {
                // Floor moves negatives down, so -0.5 looks up key -1; a NaN or a value outside
                // the int range makes Convert.ToInt32 throw.
                int lkey = Convert.ToInt32(Math.Floor(pVal));
                // A missing key gives null from the Hashtable, which fails the string pattern and
                // falls to the numeric text.
                if (pDecodedVals[lkey] is string currLabel && !string.IsNullOrEmpty(currLabel))
                    return currLabel;
                else
                    return pVal.ToString("F2");
            }
            catch (Exception)
            {
                // Reached when the conversion throws, for example for NaN or 1e12; the raw number
                // is still shown.
                return pVal.ToString("F2");
            }
        }

        /// <summary>
        /// SetContext is called before Cntx is read to initialise mngr, so that order must be kept.
        /// </summary>
        public DataWorkbenchCustomPortfolioReport(AlfaDataWorkbench dw, IAlfaContext cntx)
        {
            _dw = dw;
            _context = cntx;
            SetContext(cntx);
            em = new AlfaCore.EvaluationManager(_context);
            mngr = new AlfaCore.AlfaReleaseStatusManager();
            mngr.Init(Cntx.ModelSource);
        }

        /// <summary>
        /// The padding rows must exist before the base class draws, so CompleteDataSetData runs
        /// first; connectionsDs passes through unchanged.
        /// </summary>
        public override void FillPortfolio(AlfaPortfolioGraphics aGraphicObject, AlfaDataSet ds, AlfaDataSet connectionsDs)
        {
            CompleteDataSetData(ref ds);
            base.FillPortfolio(aGraphicObject, ds, connectionsDs);
        }

        /// <summary>
        /// Appends placeholder rows so every X/Y (and P) zone combination is present in ds. The
        /// dataset is changed in place; the ref parameter is never reassigned. Any exception is
        /// logged and swallowed, so rows added before the failure stay and drawing still goes
        /// ahead.
        /// </summary>
        private void CompleteDataSetData(ref AlfaDataSet ds)
        {
            try
            {
                // Null or empty data gets no padding at all.
                if (ds != null && ds.Count > 0)
                {
                    // True whenever any P zone exists. It gates both P pruning and the innermost P
                    // loop below.
                    var isPCurrentEmpty = pZones.Count > 0;
                    // True unless the axis zones equal the default Low/Medium/High/Very High list,
                    // compared by string form. A default axis is therefore never pruned, and the
                    // same test is repeated for Y on the next line.
                    var isXCurrentEmpty = !((new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',')).ToString() == xZones.ToString());
                    var isYCurrentEmpty = !((new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',')).ToString() == yZones.ToString());

                    // GetRangeFromProperty prepends the None label only when this flag is set, so
                    // pruning the first zone is tied to the same flag.
                    if (bIncludeEmptyValue)
                    {
                        if (isPCurrentEmpty)
                        {
                            // Becomes true as soon as one integer cell is undefined or zero, that
                            // is, a row that belongs in the None band. Values that are not
                            // AlfaIntValue are ignored. Example: values 2, 3, 0 set it at the
                            // third cell, so the None zone is kept.
                            bool isPNotEmpty = false;
                            AlfaValArray temp = ds.GetAllColData(pValColumn);
                            for (int i = 0; i < temp.Count; i++)
                            {
                                AlfaIntValue value = temp[i] as AlfaIntValue;
                                if (value != null)
                                {
                                    if (!value.Defined() || value.Datum == 0)
                                    {
                                        isPNotEmpty = true;
                                        break;
                                    }
                                }
                            }
                            // No row carries an empty or zero value, so the leading band is
                            // dropped, but only when the first zone is the empty band.
                            if (!isPNotEmpty && pZones[0] == Tr.Translate(AlfaUIControlTexts.None.GetDescription()))
                                pZones.RemoveAt(0);
                        }

                        if (isXCurrentEmpty)
                        {
                            // Same scan as for P, applied to the X column.
                            bool isXNotEmpty = false;
                            AlfaValArray temp = ds.GetAllColData(xValColumn);
                            for (int i = 0; i < temp.Count; i++)
                            {
                                AlfaIntValue value = temp[i] as AlfaIntValue;
                                if (value != null)
                                {
                                    if (!value.Defined() || value.Datum == 0)
                                    {
                                        isXNotEmpty = true;
                                        break;
                                    }
                                }
                            }
                            // Here the first X zone is removed whenever no row is empty or zero,
                            // without checking its label.
                            if (!isXNotEmpty)
                                xZones.RemoveAt(0);
                        }

                        if (isYCurrentEmpty)
                        {
                            bool isYNotEmpty = false;
                            AlfaValArray temp = ds.GetAllColData(yValColumn);
                            for (int i = 0; i < temp.Count; i++)
                            {
                                AlfaIntValue value = temp[i] as AlfaIntValue;
                                if (value != null)
                                {
                                    if (!value.Defined() || value.Datum == 0)
                                    {
                                        isYNotEmpty = true;
                                        break;
                                    }
                                }
                            }
                            // As for X, the first Y zone is removed without a label check.
                            if (!isYNotEmpty)
                                yZones.RemoveAt(0);
                        }
                    }

                    // Zone i is written as data value i + start. The start is 1 by default and 0
                    // when the first zone is None, so None lines up with the undefined/zero value.
                    // Example: zones None, Low, High map to 0, 1, 2; without None, Low and High
                    // map to 1 and 2.
                    int pStartIndex, xStartIndex, yStartIndex;
                    pStartIndex = xStartIndex = yStartIndex = 1;

                    if (bIncludeEmptyValue)
                    {
                        // The label test here runs after pruning, so a None zone that was removed
                        // no longer shifts the start to 0.
                        if (xZones.Count > 0 && xZones[0] == Tr.Translate(AlfaUIControlTexts.None.GetDescription()))
                        {
                            xStartIndex = 0;
                        }
                        if (yZones.Count > 0 && yZones[0] == Tr.Translate(AlfaUIControlTexts.None.GetDescription()))
                        {
                            yStartIndex = 0;
                        }
                        if (pZones.Count > 0 && pZones[0] == Tr.Translate(AlfaUIControlTexts.None.GetDescription()))
                        {
                            pStartIndex = 0;
                        }
                    }

                    // Both axes need zones. The loops add xZones.Count × yZones.Count rows,
                    // multiplied by pZones.Count when P zones exist. Example: 5 X, 5 Y and 3 P
                    // zones add 75 rows.
                    if (xZones.Count > 0 && yZones.Count > 0)
                    {
                        for (int i = 0; i < xZones.Count; i++)
                        {
                            for (int k = 0; k < yZones.Count; k++)
                            {
                                if (isPCurrentEmpty)
                                {
                                    for (int j = 0; j < pZones.Count; j++)
                                    {
                                        ds.AddEmptyRow();
                                        // AddEmptyRow appends, so the new row is the last one.
                                        int index = ds.Count - 1;
                                        ds.PutValue(index, xValColumn, i + xStartIndex);
                                        ds.PutValue(index, yValColumn, k + yStartIndex);
                                        ds.PutValue(index, pValColumn, j + pStartIndex);
                                        // Writes 100 to the column that OnGetReportData names as
                                        // the report's transparency column, which sets these
                                        // padding rows apart from real data.
                                        ds.PutValue(index, "ALFA_TRANSPARENCY_COL", 100);
                                    }
                                }
                                else
                                {
                                    // Without P zones, only X and Y are written and the P cell is
                                    // left unset.
                                    ds.AddEmptyRow();
                                    int index = ds.Count - 1;
                                    ds.PutValue(index, xValColumn, i + xStartIndex);
                                    ds.PutValue(index, yValColumn, k + yStartIndex);
                                    ds.PutValue(index, "ALFA_TRANSPARENCY_COL", 100);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, and FillPortfolio continues to the base drawing call.
                LogHelper.WriteDebug(LogSubjects.Event, ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies zone labels and column names from reportDef and sets initialized. OnGetReportData
        /// calls it only while initialized is false. Later calls therefore keep these values,
        /// except where OnGetReportData overwrites zones from property ranges or resets the tooltip
        /// and image columns.
        /// </summary>
        protected override void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            // In quadrant layout, the first two quadrant names are appended as X zones and the
            // next two as Y zones, giving a 2×2 grid.
            if (reportDef.QuadrantLayout)
            {
                //Disable and quadrant name ensure
                List<string> quadrants = reportDef.Quadrants.Select(q => Tr.TranslateMM(q)).ToList();
                // Pads the list to four entries so indexes 0 to 3 exist. With one quadrant name,
                // three blanks are added; names beyond the fourth are ignored.
                for (int i = quadrants.Count; i < 4; i++)
                    quadrants.Add("");

                this.xZones.Add(quadrants[0]);
                this.xZones.Add(quadrants[1]);
                this.yZones.Add(quadrants[2]);
                this.yZones.Add(quadrants[3]);
            }
            else
            {
                xZones.Set(reportDef.XAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());
                // An empty segment list falls back to the four-level default. CompleteDataSetData
                // recognises that default by its string form and skips pruning for it.
                if (xZones.Count == 0)
                    xZones = new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',');

                yZones.Set(reportDef.YAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());
                if (yZones.Count == 0)
                    yZones = new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',');
            }
            pZones.Set(reportDef.PAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray()); //NAROCNIK RABI VEDNO VREDNOSTI DEFINIRANE
            // P falls back to the default only when a P column is configured. With no P column,
            // pZones stays empty and padding rows carry no P value.
            if (pZones.Count == 0 && !string.IsNullOrEmpty(reportDef.PValColumn))
                pZones = new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',');

            xValColumn = reportDef.XValColumn;
            // Only the empty string triggers the default; a null column name is kept as null.
            if (xValColumn == "")
                xValColumn = "ALFA_XVALUE_COL";

            yValColumn = reportDef.YValColumn;
            if (yValColumn == "")
                yValColumn = "ALFA_YVALUE_COL";

            // The P column has no default and may stay empty.
            pValColumn = reportDef.PValColumn;

            imageColumn = reportDef.ImageColumn;
            // The image column defaults to the tooltip column name; OnGetReportData later forces
            // both to that name anyway.
            if (imageColumn == "")
                imageColumn = "ALFA_TOOLTIP_COL";

            tooltipColumn = reportDef.TooltipColumn;
            if (tooltipColumn == "")
                tooltipColumn = "ALFA_TOOLTIP_COL";

            initialized = true;
        }

        /// <summary>
        /// Builds the ordered label list for an axis from the property behind it. A None label is
        /// prepended when bIncludeEmptyValue is set. It returns null when no labels are found,
        /// including for a null property, so callers keep their current zones.
        /// </summary>
        private AlfaStrArray GetRangeFromProperty(AlfaQueryProperty qProp)
        {
            if (qProp == null)
                return null;

            var cls = _dw.GetClass();
            var stereotype = _dw.GetStereotype();

            // For an indicator, labels come from the Value column of the indicator type's range
            // dataset, one per row in dataset order. Undefined values become empty labels so later
            // positions do not shift.
            if (qProp.Type == "Indicator")
            {
                var pMap = Cntx.ModelSource.Solution.GetIndicatorVisualization(qProp.Name);
                if (pMap != null)
                {
                    var pType = em.GetIndicatorType(pMap.IndTypeRef);
                    // The indicator type must have a non-empty Range string before its range
                    // dataset is read.
                    if (pType != null && !string.IsNullOrEmpty(pType.Range))
                    {
                        AlfaStrArray strArray = new AlfaStrArray();
                        var dset = pType.RangeDataSet;
                        for (int j = 0; j < dset.Count; j++)
                        {
                            var value = dset.GetValue(j, "Value") as AlfaStrValue;
                            string strval = "";
                            if (value != null && value.Defined())
                                strval = value.ToTranslatedString();
                            strArray.Add(strval);
                        }
                        if (strArray.Count > 0)
                        {
                            if (bIncludeEmptyValue)
                                strArray.AddAt(Tr.Translate(AlfaUIControlTexts.None.GetDescription()), 0);
                            return strArray;
                        }
                    }
                }
                return null;
            }
            else if (qProp.Type == "Property")
            {
                AlfaProperty prop = cls.GetProperty(qProp.Name);
                if (prop != null)
                {
                    // EnumString and Enum properties return null here, so their axis keeps the
                    // segment names already set.
                    if (prop.Type == AlfaValueType.EnumString || prop.Type == AlfaValueType.Enum)
                    {
                        return null;
                    }
                    else if (prop.Type == AlfaValueType.Enum)
                    {
                        AlfaStrArray strArray = new AlfaStrArray();

                        if (!string.IsNullOrEmpty(prop.EnumInfo))
                        {
                            AlfaEnum enumInst2 = Cntx.ModelSource.EnumManager.FindEnum(prop.EnumInfo);
                            if (enumInst2 != null)
                            {
                                foreach (AlfaEnumItem item in enumInst2.Items)
                                {
                                    if (!string.IsNullOrEmpty(item.Caption))
                                        strArray.Add(Tr.TranslateMM(item.Caption));
                                    else
                                        strArray.Add(Tr.TranslateMM(item.NativeValue));
                                }
                            }
                        }
                        else if (prop.Name == "ObjectState")
                        {
                            strArray = ObjectStateManager.GetStateNames(Cntx.ModelSource.Context);
                            for (int j = 0; j < strArray.Count; j++)
                            {
                                strArray[j] = Tr.TranslateMM(strArray[j]);
                            }
                        }
                        else if (prop.Name == "Status")
                        {
                            strArray = mngr.GetObjectAllStatuses(_dw.Def.ClassName);
                            for (int j = 0; j < strArray.Count; j++)
                            {
                                strArray[j] = Tr.TranslateMM(strArray[j]);
                            }
                        }
                        if (strArray.Count > 0)
                        {
                            if (bIncludeEmptyValue)
                                strArray.AddAt(Tr.Translate(AlfaUIControlTexts.None.GetDescription()), 0);
                            return strArray;
                        }
                    }
                }
                return null;
            }
            else if (qProp.Type == "GenericAttribute")
            {
                AlfaStrArray strArray = new AlfaStrArray();
                var avGenAtts = _dw.GetAvailableGenericAttributes(string.Empty);
                var prop = qProp as AlfaDataWorkbencConfigProperty;
                // Labels are produced only when the attribute is available and defined for the
                // workbench's current stereotype.
                if ((avGenAtts?.TryGetValue(prop.GenericAttributeName, out var genDef) ?? false) && (genDef?.TryGetValue(stereotype, out var ga)) == true)
                {
                    if (ga.Type == AttributeType.StringEnum)
                    {
                        var rt = ga.RawType;
                        // The enum name is the second colon-separated part of the raw type;
                        // "a:b:c" gives "b", and a raw type without a colon yields no labels.
                        if (rt.Contains(":"))
                        {
                            var enumName = rt.Split(':')[1];
                            AlfaEnum enumInst2 = Cntx.ModelSource.EnumManager.FindEnum(enumName);
                            if (enumInst2 != null)
                            {
                                foreach (AlfaEnumItem item in enumInst2.Items)
                                {
                                    // The caption is preferred and the native value is used when
                                    // the caption is empty; both are translated.
                                    if (!string.IsNullOrEmpty(item.Caption))
                                        strArray.Add(Tr.TranslateMM(item.Caption));
                                    else
                                        strArray.Add(Tr.TranslateMM(item.NativeValue));
                                }
                            }
                        }
                    }
                }
                // An attribute that yields no labels returns null instead of a list holding only
                // None.
                if (strArray.Count > 0)
                {
                    if (bIncludeEmptyValue)
                        strArray.AddAt(Tr.Translate(AlfaUIControlTexts.None.GetDescription()), 0);
                    return strArray;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Vracamo index najdenega
        /// </summary>
        private int GetNextAvailableProp(AlfaQueryPropArray props, int index)
        {
            // Returns the index of the first property at or after index that can back an axis, or
            // -1 when props is null or none qualifies. Qualifying kinds are any indicator, a
            // Property of Enum or EnumString type, or a string-enum generic attribute for the
            // current stereotype.
            if (props == null)
                return -1;

            var cls = _dw.GetClass();
            var stereotype = _dw.GetStereotype();

            for (int i = index; i < props.Count; i++)
            {
                AlfaQueryProperty qProp = props[i];
                // Indicators are accepted without checking whether their type has a range.
                if (qProp.Type == "Indicator")
                {
                    return i;
                }
                else if (qProp.Type == "Property")
                {
                    AlfaProperty prop = cls.GetProperty(qProp.Name);
                    if (prop != null)
                    {
                        if (prop.Type == AlfaValueType.EnumString || prop.Type == AlfaValueType.Enum)
                        {
                            return i;
                        }
                        else if (prop.Type == AlfaValueType.Enum)
                        {
                            if (!string.IsNullOrEmpty(prop.EnumInfo))
                            {
                                return i;
                            }
                            else if (prop.Name == "ObjectState")
                            {
                                return i;
                            }
                            else if (prop.Name == "Status")
                            {
                                return i;
                            }
                        }
                    }
                }
                else if (qProp.Type == "GenericAttribute")
                {
                    // The available generic attributes are fetched again for each
                    // generic-attribute entry in the loop.
                    var avGenAtts = _dw.GetAvailableGenericAttributes(string.Empty);
                    var prop = qProp as AlfaDataWorkbencConfigProperty;
                    if ((avGenAtts?.TryGetValue(prop.GenericAttributeName, out var genDef) ?? false) && (genDef?.TryGetValue(stereotype, out var ga)) == true)
                    {
                        if (ga.Type == AttributeType.StringEnum)
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds the report into anObject.GraphicObject. Failures are reported through
        /// anObject.ErrorState instead of being thrown.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetReportData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                // Both early returns happen before GraphicObject is cleared, so the previous
                // graphic stays in place.
                if (_dw.CurrentPerspective == null)
                    return;

                if (!bExecute)
                    return;

                // Cleared first so that a failure or empty data later leaves no stale graphic.
                anObject.GraphicObject = null;
                var aBaseRef = AlfaReference.Empty;

                // A fresh definition is built on each call; a saved one is read back into it.
                reportDef = new DataWorkbenchCustomPortfolioReportDef(_dw);
                var dwDef = _dw.CurrentPerspective as DataWorkbenchPortfolioReportDef;

                //nismo se definirali
                bool bDefine = true;

                // Branje iz DW.Def.ReportDef razen ce ni se ni definirano
                if (dwDef != null && !string.IsNullOrEmpty(dwDef.ReportDef))
                {
                    reportDef.ReadXml(dwDef.ReportDef);
                    bDefine = false;
                }

                if (bDefine)
                {
                    //get DW visible and columns which are not null -> get min 2
                    AlfaQueryPropArray visibleProperties = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, _dw);
                    if (visibleProperties?.Count > 0)
                    {
                        int index = 0;
                        // The first qualifying property becomes X. Searching again from ++index
                        // makes Y a different, later property. Example: with visible properties
                        // [text, enum, indicator], X is the enum at 1 and the search from 2 picks
                        // the indicator for Y.
                        index = GetNextAvailableProp(visibleProperties, index);
                        if (index > -1)
                        {
                            var prop = visibleProperties[index];
                            reportDef.XValColumn = prop.Name;
                            // Generic attributes are keyed by the attribute name rather than the
                            // property name.
                            if (prop.Type == "GenericAttribute")
                            {
                                if (prop is AlfaDataWorkbencConfigProperty dbProp)
                                {
                                    reportDef.XValColumn = dbProp.GenericAttributeName;
                                }
                            }
                            index = GetNextAvailableProp(visibleProperties, ++index);
                            if (index > -1)
                            {
                                var prop2 = visibleProperties[index];
                                reportDef.YValColumn = prop2.Name;
                                if (prop2.Type == "GenericAttribute")
                                {
                                    if (prop2 is AlfaDataWorkbencConfigProperty dbProp)
                                    {
                                        reportDef.YValColumn = dbProp.GenericAttributeName;
                                    }
                                }
                            }
                        }

                        // The definition counts as complete only when both columns were found.
                        // Otherwise bDefine stays true and an error is raised further down, after
                        // the settings have already been saved.
                        if (!string.IsNullOrEmpty(reportDef.XValColumn) && !string.IsNullOrEmpty(reportDef.YValColumn))
                            bDefine = false;
                    }

                    // The definition is saved to the perspective even when it is incomplete.
                    if (dwDef != null)
                        dwDef.ReportDef = reportDef.WriteXmlContent();

                    // Init must run after the columns are chosen, because it copies them from
                    // reportDef.
                    if (!initialized)
                        Init(anObject, aBaseRef);

                    (string sqlNativeExpString, _) = _dw.GetQueryForPortfolioReport(false, string.Empty);
                    // Queries always ends up holding exactly one entry built from the workbench's
                    // native SQL.
                    reportDef.Queries.Clear();
                    var query = new ReportQueryDef();
                    query.Name = reportDef.Queries.GetUniqueName("Query");
                    query.NativeSqlEditor = sqlNativeExpString;
                    reportDef.Queries.Add(query);


                    if (dwDef != null)
                    {
                        dwDef.ReportDef = reportDef.WriteXmlContent();

                        // Saves the perspective with the serialised definition that now includes
                        // the query.
                        _dw.SetCurrentPerspective(dwDef);
                    }

                    var cnfg = Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(_dw.Def.Reference,
                                                                              _dw.Def.Name,
                                                                              Cntx.ModelSource.User?.Reference,
                                                                              _dw.Cnfg,
                                                                              false,
                                                                              _dw.Def.ConfigName,
                                                                              false);
                    // The stored usage configuration's reference is copied back onto the workbench
                    // config.
                    if (cnfg != null)
                    {
                        _dw.Cnfg.Reference = cnfg.Reference;
                    }
                }

                // Size, transparency column and shape type are fixed on every call, whatever the
                // saved definition holds.
                reportDef.Height = 700;
                reportDef.Width = 900;
                reportDef.TransparencyColumn = "ALFA_TRANSPARENCY_COL";
                reportDef.ShapeSourceDef.ItemShapeType = PortfolioItemShapeType.None;

                // Covers the path where the definition was read from the perspective and Init has
                // not yet run.
                if (!initialized)
                    Init(anObject, aBaseRef);

                (string sqlXNativeExpString, string sqlExpString) = _dw.GetQueryForPortfolioReport(false, string.Empty);
                // The query is rebuilt on every call, so the saved SQL is replaced by the
                // workbench's current query.
                reportDef.Queries.Clear();
                var query2 = new ReportQueryDef();
                query2.Name = reportDef.Queries.GetUniqueName("Query");
                query2.NativeSqlEditor = sqlXNativeExpString;
                reportDef.Queries.Add(query2);

                AlfaQueryProperty qProp = _dw.GetFirstVisibleProperty(reportDef.XValColumn, string.Empty);
                if (qProp != null)
                {
                    // The caption is the display name plus the measurement unit; when no visible
                    // property matches, the raw column name is used.
                    reportDef.XAxis.Caption = qProp.ShowName + qProp.MeasurmentUnitDisplay;
                }
                else // If not found use query properties
                {
                    reportDef.XAxis.Caption = reportDef.XValColumn;
                }

                // A null range leaves the X zones set by Init in place.
                AlfaStrArray range = GetRangeFromProperty(qProp);
                if (range != null)
                {
                    reportDef.XAxis.SegNames = range;
                    xZones.Set(reportDef.XAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());
                }

                qProp = _dw.GetFirstVisibleProperty(reportDef.YValColumn, string.Empty);
                if (qProp != null)
                {
                    reportDef.YAxis.Caption = qProp.ShowName + qProp.MeasurmentUnitDisplay;
                }
                else // If not found use query properties
                {
                    reportDef.YAxis.Caption = reportDef.YValColumn;
                }

                range = GetRangeFromProperty(qProp);
                if (range != null)
                {
                    reportDef.YAxis.SegNames = range;
                    yZones.Set(reportDef.YAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());
                }

                qProp = _dw.GetFirstVisibleProperty(reportDef.PValColumn, string.Empty);
                if (qProp != null)
                {
                    reportDef.PAxis.Caption = qProp.ShowName + qProp.MeasurmentUnitDisplay;
                }
                else // If not found use query properties
                {
                    reportDef.PAxis.Caption = reportDef.PValColumn;
                }

                range = GetRangeFromProperty(qProp);
                // An empty P range is treated like null and leaves pZones and pDecodedVals
                // unchanged.
                if (range != null && range.Count > 0)
                {
                    reportDef.PAxis.SegNames = range;
                    pZones.Set(reportDef.PAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());

                    // Uses the same start-index rule as CompleteDataSetData, so decoded labels
                    // match the values written to padding rows. Example: zones None, Low, High
                    // give keys 0, 1, 2; without None, Low starts at key 1.
                    int pStartIndex = 1;
                    if (pZones[0] == Tr.Translate(AlfaUIControlTexts.None.GetDescription()))
                    {
                        pStartIndex = 0;
                    }
                    for (int j = 0; j < pZones.Count; j++)
                        pDecodedVals[j + pStartIndex] = pZones[j];
                }

                // The tooltip and image columns are forced to the same fixed column, overriding
                // both the definition and Init.
                reportDef.TooltipColumn = "ALFA_TOOLTIP_COL";
                reportDef.ImageColumn = "ALFA_TOOLTIP_COL";

                imageColumn = "ALFA_TOOLTIP_COL";
                tooltipColumn = "ALFA_TOOLTIP_COL";

                if (bDefine)
                {
                    // Thrown after the settings were saved and the axes set, and caught below into
                    // the error state.
                    throw new AlfaSolutionException(SolTr.Translate("Please define the settings of the current visualization."));
                }

                wj = new AlfaReport();
                // Get data and create graphic object
                var ds = GetData(anObject, aBaseRef, anObject.ContextReference);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }

                // Get connections data
                AlfaDataSet dsConnections = null;
                // Connection data is fetched only when a connection query is defined.
                if (!reportDef.ConnectionQuery.Query.IsEmptyOrNull())
                {
                    dsConnections = GetDataSet(anObject, reportDef.ConnectionQuery.Query, aBaseRef, anObject.ContextReference);
                }

                var gObj = CreateGraphicObject(reportDef.ReportType);
                gObj.SelectionEnabled = true;
                gObj.SelectionOutlineColor = reportDef.SelectionOutlineColor;
                gObj.SelectionOutlineWidth = reportDef.SelectionOutlineWidth;
                // Pads the data with placeholder rows and then draws it through the base class.
                FillPortfolio(gObj, ds, dsConnections);
                anObject.GraphicObject = gObj;
                // The legend is built from the same dataset, which now includes the padding rows.
                CreateLegend(anObject, ds);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
            finally
            {
                // Runs on every exit, including early returns and errors. It blanks the Query text
                // of the first query while keeping its NativeSqlEditor text.
                if (reportDef.Queries.Count > 0)
                {
                    if (reportDef.Queries[0] is ReportQueryDef queryDef)
                    {
                        queryDef.Query = string.Empty;
                    }
                }
            }
        }
    }
}
