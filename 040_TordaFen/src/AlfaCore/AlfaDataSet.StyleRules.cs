/*
 * Turns parsed styling instructions into filter objects that attach visual rules to dataset
 * columns or rows. Each handler checks the argument count and resolves column names through
 * DecodeColumnNames and GetColIndex. It rejects unknown columns and, for column rules, columns
 * whose info has child columns, then fills an AlfaDsFilter from the remaining arguments. Column
 * rules go into the column info's Filters list and are applied at once through ApplyFilter, so
 * rows already present pick them up. The row rule is applied to existing top-level rows and kept
 * in rowFilters for rows added later, and the class-name and class-caption handlers only validate
 * columns and pass their indexes on.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDataSet : IDisposable
    {
        #region Execution Private Methods

        /// <summary>
        /// Args[0] may list several columns separated by commas, and each gets its own
        /// COLORASSIGNMENT filter with the same operation, argument and colors. Args[1] is an
        /// AlfaDsFilterOperation name, Args[2] its argument, and Args[3] and Args[4] the foreground
        /// and background colors in HTML notation. Five or six arguments are accepted; this method
        /// reads only the first five itself, and the legend helper is given the whole instruction.
        /// </summary>
        protected void CreateColumnColorRule(AlfaDataSetInstruction anInstr)
        {
            //syntax: X_CreateColumnColorRule(VcColumns, VcOperation, VcArg, VcFgColor, VcBgColor)
            if (anInstr.Args.Count < 5 || anInstr.Args.Count > 6)
                throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid number of arguments in instruction {0}."), anInstr.Expression));
                
            // Decoding happens before splitting, so the comma list is split on the decoded text
            // and the lookups below use the split names as they are.
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            AlfaStrArray columnNames = new AlfaStrArray(columnName, ',');
            for (int j = 0; j < columnNames.Count; j++)
            {
                columnName = columnNames[j];

                // Validation runs per column inside the loop, so a bad name later in the list
                // throws after earlier columns already received their filters; nothing is rolled
                // back.
                if (GetColIndex(columnName) == -1)
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid column name in instruction {0}."), anInstr.Expression));

                AlfaDataSetColInfo colInfo = GetColInfo(columnName);
                // Rules attach only to leaf columns: a column with child columns, or one with no
                // info object, is refused.
                if (colInfo == null || colInfo.Columns.Count > 0)
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Cannot create color rule for column {0} in {1}. Column information does not exist or has children."),
                                                columnName, anInstr.Expression));

                //create filter
                AlfaDsFilter filter = new AlfaDsFilter(@"COLORASSIGNMENT");
                filter.ColumnName = columnName; //filter.ColIndex will be later calculated by the appropriate function, based on ColumnName
                //filter.StatisticalFilterOperation not set; it's default Operation is none
                try
                {
                    // The name is parsed ignoring case, and Enum.Parse also accepts a numeric
                    // string; any failure becomes an AlfaCoreException naming the bad value.
                    filter.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), anInstr.Args[1], true);
                }
                catch (Exception ex)
                {
                    // The parser's own message goes only to the debug log; callers see the
                    // translated AlfaCoreException, which does not carry the original exception.
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid filter operation {0} in {1}."),
                                                anInstr.Args[1], anInstr.Expression));
                }
                // This return ends the whole method, not just the current pass. Because every
                // column shares Args[1], None is seen on the first pass before any filter has been
                // added, so the instruction creates nothing at all.
                if (filter.Operation == AlfaDsFilterOperation.None)
                    return;
                // Arg is stored as the raw string, unparsed; the operation decides how it is used.
                filter.Arg = anInstr.Args[2];
                try
                {
                    // FromHtml accepts forms such as #FF0000 or a named color like Red; text it
                    // cannot parse throws and is reported as an invalid color naming Args[3].
                    filter.FgColor = ColorTranslator.FromHtml(anInstr.Args[3]);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid color {0} in {1}."),
                                                anInstr.Args[3], anInstr.Expression));
                }

                try
                {
                    filter.BgColor = ColorTranslator.FromHtml(anInstr.Args[4]);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid color {0} in {1}."),
                                                anInstr.Args[4], anInstr.Expression));
                }

                // The legend is built from the whole instruction by the filter's static helper and
                // then passed through Tr.TranslateMM before being stored.
                filter.LegendText = Tr.TranslateMM(AlfaDsFilter.GetLegendTextForDatasetColorAssignmentFilter(anInstr));

                //add filter to column info filters
                colInfo.Filters.Add(filter);
                //apply the filter because of the possibility of some of the rows to be already added to the dataset
                ApplyFilter(colInfo, filter);
            }
        }

        /// <summary>
        /// Builds one DYNAMICCOLORASSIGNMENT filter whose colors are taken from other columns
        /// rather than fixed values. Args[0] names the target column and may be empty, Args[1]
        /// (background color column) is required, and Args[2] (foreground) and Args[3] (legend
        /// text) are optional and skipped when empty. With an empty target the same filter object
        /// is shared by every visible end column except those used as sources.
        /// </summary>
        protected void CreateDynamicColumnColorRule(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: CreateDynamicColumnColorRule(ColumnName, BackColorCol, ForeColorCol, LegendTextCol)
            if (anInstr.Args.Count < 2)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            int iIndex;
            string columnName = anInstr.Args[0];
            AlfaDataSetColInfo colInfo = null;
            // An empty Args[0] leaves colInfo null, which selects the all-columns branch further
            // down.
            if (!string.IsNullOrEmpty(columnName))
            {
                columnName = DecodeColumnNames(columnName);

                iIndex = GetColIndex(columnName);
                if (iIndex == -1)
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));

                colInfo = GetColInfo(columnName);
                if (colInfo == null || colInfo.Columns.Count > 0)
                    throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} in {1} does not exist or has children."),
                                                columnName, anInstr.Expression));
            }

            //create filter
            AlfaDsFilter filter = new AlfaDsFilter(@"DYNAMICCOLORASSIGNMENT");

            //read background color column
            iIndex = GetColIndex(anInstr.Args[1]);
            // The source column names in Args[1] to Args[3] are looked up as given, without
            // DecodeColumnNames, unlike the target column.
            if (iIndex == -1)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid background color column name in instruction {0}."), anInstr.Expression));
            // Indexes, not names, are stored for the source columns.
            filter.DynamicCellColor.BackColorCol = iIndex;

            //read optional foreground color column
            if (anInstr.Args.Count > 2)
            {
                // The optional arguments are nested: Args[3] is only examined when Args[2] exists,
                // though either may be an empty string to skip it.
                string columnNameDynamic = anInstr.Args[2];
                if (!string.IsNullOrEmpty(columnNameDynamic))
                {
                    iIndex = GetColIndex(columnNameDynamic);
                    if (iIndex == -1)
                        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid foreground color column name in instruction {0}."), anInstr.Expression));
                    filter.DynamicCellColor.ForeColorCol = iIndex;
                }

                //read optional legend text column
                if (anInstr.Args.Count > 3)
                {
                    columnNameDynamic = anInstr.Args[3];
                    if (!string.IsNullOrEmpty(columnNameDynamic))
                    {
                        iIndex = GetColIndex(columnNameDynamic);
                        if (iIndex == -1)
                            throw new AlfaCoreException(string.Format(Tr.Translate("Invalid legend text column name in instruction {0}."), anInstr.Expression));
                        filter.DynamicCellColor.LegendCol = iIndex;
                    }
                }
            }

            //add column name to filter or all columns?
            List<AlfaDataSetColInfo> colInfoList = new List<AlfaDataSetColInfo>();
            // Example: with visible end columns 0 to 4, background source 3, foreground source 4
            // and legend source 2, the filter is added to columns 0 and 1 only.
            if (colInfo == null) //no column name set - add all columns
            {
                // The candidate set is whatever GetVisibleEndColumns returns; columns outside it
                // are not touched by this rule.
                AlfaDataSetColInfoArray colInfoArray = Info.GetVisibleEndColumns();
                for (int j = 0; j < colInfoArray.Count; j++)
                {
                    AlfaDataSetColInfo item = colInfoArray[j];
                    if (item.ColIndex != filter.DynamicCellColor.BackColorCol
                        && item.ColIndex != filter.DynamicCellColor.ForeColorCol
                        && item.ColIndex != filter.DynamicCellColor.LegendCol)
                    {
                        colInfoList.Add(item);
                    }
                }
            }
            else
                colInfoList.Add(colInfo);

            //add filter to column info filters and apply filter
            foreach(AlfaDataSetColInfo item in colInfoList)
            {
                // The same filter instance is added to each chosen column, so any later change to
                // that object is seen by all of them.
                item.Filters.Add(filter);
                //apply the filter because of the possibility of some of the rows to be already added to the dataset
                ApplyFilter(item, filter);
            }
        }

        /// <summary>
        /// Colors whole rows instead of single cells: the condition is tested on one column given
        /// by Args[0], which is not split on commas. Unlike the column rules, the filter is not put
        /// on a column's Filters list; it is applied to existing top-level rows through
        /// ApplyRowColorFilter with the condition column index, and stored in rowFilters.
        /// </summary>
        protected void ExecuteRowColorRule(AlfaDataSetInstruction anInstr)
        {
            //syntax: X_ExecuteRowColorRule(VcColumns, VcOperation, VcArg, VcFgColor, VcBgColor, VcLegendText)
            if (anInstr.Args.Count < 5 || anInstr.Args.Count > 6)
                throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid number of arguments in instruction {0}."), anInstr.Expression));
            
            int j;
            // The decoded text is used as a single column name and must resolve to one index.
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            int iColIndex = GetColIndex(columnName);
            if (iColIndex == -1)
                throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid column name in instruction {0}."), anInstr.Expression));

            //create filter
            AlfaDsFilter filter = new AlfaDsFilter(@"ROWCOLORASSIGNMENT");
            filter.ColumnName = columnName; //filter.ColIndex will be later calculated by the appropriate function, based on ColumnName
            //filter.StatisticalFilterOperation not set; it's default Operation is none

            try
            {
                // Same case-insensitive parse and error reporting as the column rules.
                filter.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), anInstr.Args[1], true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid filter operation {0} in {1}."),
                                            anInstr.Args[1], anInstr.Expression));
            }
            // None makes the instruction a no-op: no rows are touched and nothing is stored in
            // rowFilters.
            if (filter.Operation == AlfaDsFilterOperation.None)
                return;
            filter.Arg = anInstr.Args[2];
            try
            {
                filter.FgColor = ColorTranslator.FromHtml(anInstr.Args[3]);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid color {0} in {1}."),
                                            anInstr.Args[3], anInstr.Expression));
            }

            try
            {
                filter.BgColor = ColorTranslator.FromHtml(anInstr.Args[4]);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid color {0} in {1}."),
                                            anInstr.Args[4], anInstr.Expression));
            }

            filter.LegendText = Tr.TranslateMM(AlfaDsFilter.GetLegendTextForDatasetRowColorAssignmentFilter(anInstr));

            // Rows already loaded get the rule now; the loop walks the flat rows list and leaves
            // out any row whose Level is not 0.
            for (j = 0; j < rows.Count; j++)
            {
                if (rows[j].Level == 0) //don't execute this instruction on child rows
                    rows[j].ApplyRowColorFilter(filter, iColIndex);
            }
            rowFilters.Add(filter); //save these filters too, so all new rows will get the assigned colors
        }

        /// <summary>
        /// Creates PICTUREASSIGNMENT filters, one per comma-separated column in Args[0], that
        /// attach the picture data in Args[3] to cells matching the operation in Args[1] and
        /// argument in Args[2]. The subtype is chosen in three steps: Icon by default, then a
        /// prefix on the data, then an explicit Args[4] if it parses to something other than None.
        /// At least four arguments are required and the count check sets no upper limit.
        /// </summary>
        protected void CreateColumnPictureRule(AlfaDataSetInstruction anInstr)
        {
            //syntax: X_CreateColumnPictureRule(VcColumns, VcOperation, VcArg, VcData, VcSubType)
            if (anInstr.Args.Count < 4)
                throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid number of arguments in instruction {0}."), anInstr.Expression));

            string columnName = DecodeColumnNames(anInstr.Args[0]);
            AlfaStrArray columnNames = new AlfaStrArray(columnName, ',');
            for (int j = 0; j < columnNames.Count; j++)
            {
                columnName = columnNames[j];

                // As in the color rule, a bad name part-way through the list throws after earlier
                // columns already have their picture filters.
                if (GetColIndex(columnName) == -1)
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid column name in instruction {0}."), anInstr.Expression));

                AlfaDataSetColInfo colInfo = GetColInfo(columnName);
                if (colInfo == null || colInfo.Columns.Count > 0)
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Cannot create color rule for column {0} in {1}. Column information does not exist or has children."),
                                                columnName, anInstr.Expression));

                //create filter
                AlfaDsFilter filter = new AlfaDsFilter(@"PICTUREASSIGNMENT");
                filter.ColumnName = columnName; //filter.ColIndex will be later calculated by the appropriate function, based on ColumnName
                //filter.StatisticalFilterOperation not set; it's default Operation is none
                try
                {
                    filter.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), anInstr.Args[1], true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate(@"Invalid filter operation {0} in {1}."),
                                                anInstr.Args[1], anInstr.Expression));
                }
                // Every column shares Args[1], so None stops the method on the first column before
                // any filter is added.
                if (filter.Operation == AlfaDsFilterOperation.None)
                    return;
                filter.Arg = anInstr.Args[2];
                // Data may still carry a prefix here; the prefix is stripped further down.
                filter.Data = anInstr.Args[3];
                filter.SubType = AlfaDataSetColSubType.Icon;
                // The flag records whether Args[4] parsed at all, so a parsed subtype can override
                // the prefix below.
                bool fPictureSubTypeFound = false;
                AlfaDataSetColSubType pictureSubType = AlfaDataSetColSubType.None;

                //read optional picture subtype argument
                if (anInstr.Args.Count > 4)
                {
                    try
                    {
                        pictureSubType = (AlfaDataSetColSubType)Enum.Parse(typeof(AlfaDataSetColSubType), anInstr.Args[4], true);
                        fPictureSubTypeFound = true;
                    }
                    catch (Exception ex)
                    {
                        // Unlike the operation argument, a bad subtype is not an error: it is
                        // logged and the prefix or default subtype stays in place.
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }

                //localize legend text and icon alt text
                filter.LegendText = Tr.TranslateMM(AlfaDsFilter.GetLegendTextForDatasetPictureAssignmentFilter(anInstr));
                // Both the legend and the alt text are computed from anInstr rather than from the
                // filter, so the prefix stripping below does not affect them.
                filter.IconAltText = Tr.TranslateMM(AlfaDsFilter.GetAltTextForDatasetPictureAssignmentFilter(anInstr));

                //determine picture subtype
                //this is the old code, left to be backward compatible with old stored forms
                if (filter.Data.StartsWith(@"Icon:", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The four prefix checks run in sequence on the Data already stripped by
                    // earlier checks, and Replace removes every occurrence of the prefix text, not
                    // only the leading one. Example: "IconText:flag" matches only the third test,
                    // giving subtype IconText and data "flag".
                    filter.SubType = AlfaDataSetColSubType.Icon;
                    filter.Data = filter.Data.Replace(@"Icon:", "");
                }
                if (filter.Data.StartsWith(@"SmallIcon:", StringComparison.InvariantCultureIgnoreCase))
                {
                    filter.SubType = AlfaDataSetColSubType.Icon;
                    filter.Data = filter.Data.Replace(@"SmallIcon:", "");
                }
                if (filter.Data.StartsWith(@"IconText:", StringComparison.InvariantCultureIgnoreCase))
                {
                    filter.SubType = AlfaDataSetColSubType.IconText;
                    filter.Data = filter.Data.Replace(@"IconText:", "");
                }
                if (filter.Data.StartsWith(@"TextIcon:", StringComparison.InvariantCultureIgnoreCase))
                {
                    filter.SubType = AlfaDataSetColSubType.TextIcon;
                    filter.Data = filter.Data.Replace(@"TextIcon:", "");
                }

                // An explicit subtype wins over any prefix. Example: Data "IconText:flag" with
                // Args[4] "TextIcon" ends as subtype TextIcon with data "flag".
                if (fPictureSubTypeFound && pictureSubType != AlfaDataSetColSubType.None)
                {
                    filter.SubType = pictureSubType;
                }

                // Alignment is read only for the plain Icon subtype; other subtypes keep whatever
                // alignment the filter already has.
                if (filter.SubType == AlfaDataSetColSubType.Icon)
                {
                    filter.Alignment = AlfaDsFilter.GetAlignmentForDatasetPictureAssignmentFilter(anInstr);
                }

                //add filter to column info filters
                colInfo.Filters.Add(filter);

                //apply the filter because of the possibility of some of the rows to be already added to the dataset
                ApplyFilter(colInfo, filter);
            }
        }

        /// <summary>
        /// Builds a single DYNAMICPICTUREASSIGNMENT filter for one target column whose picture and
        /// display settings come from other columns. Args[1], the picture column, is required. The
        /// legend text, render style, alignment and alt text columns follow in Args[2] to Args[5];
        /// each is optional, is skipped when empty, and is only examined when every earlier
        /// argument position is present.
        /// </summary>
        protected void CreateDynamicColumnPictureRule(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: CreateDynamicColumnPictureRule(ColumnName, IconCol, LegendTextCol, RenderStyleCol, AlignmentCol, AltTextCol)
            if (anInstr.Args.Count < 2)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            int iIndex;
            // Args[0] is a single column here, not a comma list, and unlike in the dynamic color
            // rule it may not be empty.
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            iIndex = GetColIndex(columnName);
            if (iIndex == -1)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));

            AlfaDataSetColInfo colInfo = GetColInfo(columnName);
            if (colInfo == null || colInfo.Columns.Count > 0)
                throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} in {1} does not exist or has children."),
                                            columnName, anInstr.Expression));

            //create filter
            AlfaDsFilter filter = new AlfaDsFilter(@"DYNAMICPICTUREASSIGNMENT");
            // As in the static rules, the column index is left to be worked out later from
            // ColumnName.
            filter.ColumnName = columnName;

            //read icon column
            iIndex = GetColIndex(anInstr.Args[1]);
            if (iIndex == -1)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid icon column name in instruction {0}."), anInstr.Expression));
            // Source columns are looked up by their names as given, without DecodeColumnNames, and
            // stored as indexes.
            filter.DynamicCellPicture.PictureCol = iIndex;

            //read optional legend text column
            if (anInstr.Args.Count > 2)
            {
                string legendTextColumn = anInstr.Args[2];
                if (!String.IsNullOrEmpty(legendTextColumn))
                {
                    iIndex = GetColIndex(legendTextColumn);
                    if (iIndex == -1)
                        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid legend tetx column name in instruction {0}."), anInstr.Expression));
                    filter.DynamicCellPicture.LegendCol = iIndex;
                }

                //read optional renderstyle column
                if (anInstr.Args.Count > 3)
                {
                    string renderStyleCol = anInstr.Args[3];
                    if (!String.IsNullOrEmpty(renderStyleCol))
                    {
                        iIndex = GetColIndex(renderStyleCol);
                        if (iIndex == -1)
                            throw new AlfaCoreException(string.Format(Tr.Translate("Invalid rendering style column name in instruction {0}."), anInstr.Expression));
                        // RenderStyle holds a column index like the other fields, not a style
                        // value.
                        filter.DynamicCellPicture.RenderStyle = iIndex;
                    }

                    //read optional alighnemt column
                    if (anInstr.Args.Count > 4)
                    {
                        string alignmentCol = anInstr.Args[4];
                        if (!String.IsNullOrEmpty(alignmentCol))
                        {
                            iIndex = GetColIndex(alignmentCol);
                            if (iIndex == -1)
                                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid alignment column name in instruction {0}."), anInstr.Expression));
                            filter.DynamicCellPicture.AlignemtCol = iIndex;
                        }

                        //read optional alt text column
                        if (anInstr.Args.Count > 5)
                        {
                            string altTextCol = anInstr.Args[5];
                            if (!String.IsNullOrEmpty(altTextCol))
                            {
                                iIndex = GetColIndex(altTextCol);
                                if (iIndex == -1)
                                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid alt text column name in instruction {0}."), anInstr.Expression));
                                filter.DynamicCellPicture.AltTextCol = iIndex;
                            }
                        }
                    }
                }
            }

            //add filter to column info filters
            colInfo.Filters.Add(filter);
            //apply the filter because of the possibility of some of the rows to be already added to the dataset
            ApplyFilter(colInfo, filter);
        }

        /// <summary>
        /// Works like the column color rule but assigns a font style instead of colors: one
        /// FontStyleAssignment filter per comma-separated column, with Args[3] parsed by the
        /// filter's FontStyle object. Four or five arguments are accepted.
        /// </summary>
        protected void CreateFontStyleRule(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: CreateFontStyleRule(ColumnName, Operation, Arg, FontStyle)
            if (anInstr.Args.Count < 4 || anInstr.Args.Count > 5)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            int iIndex;
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            AlfaStrArray columnNames = new AlfaStrArray(columnName, ',');
            for (int j = 0; j < columnNames.Count; j++)
            {
                columnName = columnNames[j];

                // The index is only checked for -1; the info lookup by name then decides whether
                // the column can take a rule.
                iIndex = GetColIndex(columnName);
                if (iIndex == -1)
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));

                AlfaDataSetColInfo colInfo = GetColInfo(columnName);
                if (colInfo == null || colInfo.Columns.Count > 0)
                    throw new AlfaCoreException(string.Format(Tr.Translate("Cannot create color rule for column {0} in {1}. Column information does not exist or has children."),
                                                columnName, anInstr.Expression));

                //create filter
                AlfaDsFilter filter = new AlfaDsFilter(@"FontStyleAssignment");
                filter.ColumnName = columnName; //filter.ColIndex will be later calculated by the appropriate function, based on ColumnName
                //filter.StatisticalFilterOperation not set; it's default Operation is none
                try
                {
                    filter.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), anInstr.Args[1], true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid filter operation {0} in {1}."),
                                                anInstr.Args[1], anInstr.Expression));
                }
                // None stops the method on the first column, since every column shares Args[1].
                if (filter.Operation == AlfaDsFilterOperation.None)
                    return;
                filter.Arg = anInstr.Args[2];
                try
                {
                    // Any exception from GetFromString becomes an invalid-font-styles error naming
                    // Args[3].
                    filter.FontStyle.GetFromString(anInstr.Args[3]);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid font styles {0} in {1}."),
                                                anInstr.Args[3], anInstr.Expression));
                }
               
                filter.LegendText = Tr.TranslateMM(AlfaDsFilter.GetLegendTextForDatasetFontStyleAssignmentFilter(anInstr));

                //add filter to column info filters
                colInfo.Filters.Add(filter);
                //apply the filter because of the possibility of some of the rows to be already added to the dataset
                ApplyFilter(colInfo, filter);
            }
        }

        /// <summary>
        /// Combines the font style and color rules into one FontStyleColorAssignment filter per
        /// column: Args[3] is the font style, and Args[4] and Args[5] are the foreground and
        /// background colors, with six or seven arguments in all. Parsing happens inside the column
        /// loop, so the same strings are parsed again for every column, and a bad value is reported
        /// on the first column before any filter is added.
        /// </summary>
        protected void CreateFontStyleColorRule(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: CreateFontStyleColorRule(ColumnName, Operation, Arg, FontStyle, FgColor, BgColor)
            if (anInstr.Args.Count < 6 || anInstr.Args.Count > 7)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            int iIndex;
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            AlfaStrArray columnNames = new AlfaStrArray(columnName, ',');
            for (int j = 0; j < columnNames.Count; j++)
            {
                columnName = columnNames[j];

                iIndex = GetColIndex(columnName);
                if (iIndex == -1)
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name in instruction {0}."), anInstr.Expression));

                AlfaDataSetColInfo colInfo = GetColInfo(columnName);
                if (colInfo == null || colInfo.Columns.Count > 0)
                    throw new AlfaCoreException(string.Format(Tr.Translate("Cannot create color rule for column {0} in {1}. Column information does not exist or has children."),
                                                columnName, anInstr.Expression));

                //create filter
                AlfaDsFilter filter = new AlfaDsFilter(@"FontStyleColorAssignment");
                filter.ColumnName = columnName; //filter.ColIndex will be later calculated by the appropriate function, based on ColumnName
                //filter.StatisticalFilterOperation not set; it's default Operation is none
                try
                {
                    filter.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), anInstr.Args[1], true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid filter operation {0} in {1}."), 
                                                anInstr.Args[1], anInstr.Expression));
                }
                if (filter.Operation == AlfaDsFilterOperation.None)
                    return;
                filter.Arg = anInstr.Args[2];
                try
                {
                    filter.FontStyle.GetFromString(anInstr.Args[3]);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid font styles {0} in {1}."),
                                                anInstr.Args[3], anInstr.Expression));
                }

                try
                {
                    // Colors are parsed only after the font style succeeds, so errors are reported
                    // in argument order.
                    filter.FgColor = ColorTranslator.FromHtml(anInstr.Args[4]);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid color {0} in {1}."),
                                                anInstr.Args[4], anInstr.Expression));
                }

                try
                {
                    filter.BgColor = ColorTranslator.FromHtml(anInstr.Args[5]);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid color {0} in {1}."),
                                                anInstr.Args[5], anInstr.Expression));
                }

                filter.LegendText = Tr.TranslateMM(AlfaDsFilter.GetLegendTextForDatasetFontStyleColorAssignmentFilter(anInstr));

                //add filter to column info filters
                colInfo.Filters.Add(filter);
                //apply the filter because of the possibility of some of the rows to be already added to the dataset
                ApplyFilter(colInfo, filter);
            }
        }

        /// <summary>
        /// Checks that Args[0] names an existing column and hands its index to SetClassNameByRow;
        /// unlike SetClassName, no value-type check is made here.
        /// </summary>
        private void ExecuteSetClassNameByRowInstruction(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: SetClassNameByRow(strClassNameColName)
            if (anInstr.Args.Count != 1)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            //0. column
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            int iColIndex = GetColIndex(columnName);
            if (iColIndex == -1)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), anInstr.Args[0], anInstr.Expression));

            SetClassNameByRow(iColIndex);
        }

        /// <summary>
        /// Same validation as the class-name variant; the index is passed to SetClassCaptionByRow.
        /// </summary>
        private void ExecuteSetClassCaptionByRowInstruction(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: SetClassCaptionByRow(strClassCaptionColName)
            if (anInstr.Args.Count != 1)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            //0. column
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            int iColIndex = GetColIndex(columnName);
            if (iColIndex == -1)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name {0} in instruction {1}."), anInstr.Args[0], anInstr.Expression));

            SetClassCaptionByRow(iColIndex);
        }

        /// <summary>
        /// Takes two column names, Args[0] for the class name and Args[1] for the defining column,
        /// and passes both indexes to SetClassName. Both columns must exist and be of Text type;
        /// anything else throws with a message naming the offending argument.
        /// </summary>
        protected void ExecuteSetClassNameInstruction(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: SetClassName(ClassNameColName, DefiningColNamesList)
            if (anInstr.Args.Count != 2)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            //0. column
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            int iColIndex = GetColIndex(columnName);
            // The || short-circuits, so valueTypes is indexed only after the -1 case has been
            // ruled out.
            if (iColIndex == -1 || valueTypes[iColIndex] != AlfaValueType.Text && valueTypes[iColIndex] != AlfaValueType.Text)
                throw new AlfaCoreException(string.Format(Tr.Translate("Set Class Name: Invalid column name/type {0}."), anInstr.Args[0]));

            //1. column
            columnName = DecodeColumnNames(anInstr.Args[1]);
            // Args[1] is decoded and resolved through GetColIndex to one index.
            int iColIndex2 = GetColIndex(columnName);
            if (iColIndex2 == -1 || valueTypes[iColIndex2] != AlfaValueType.Text)
                throw new AlfaCoreException(string.Format(Tr.Translate("Set Class Name: Invalid column name/type {0}."), anInstr.Args[1]));

            SetClassName(iColIndex, iColIndex2);
        }

        /// <summary>
        /// Mirrors ExecuteSetClassNameInstruction for captions: both columns must exist and be
        /// Text, and its error messages omit the "Set Class Name:" prefix.
        /// </summary>
        protected void ExecuteSetClassCaptionInstruction(AlfaDataSetInstruction anInstr)
        {
            //syntax: instruction: SetClassCaption(ClassCaptionColName, DefiningColNamesList)
            if (anInstr.Args.Count != 2)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));

            //0. column
            string columnName = DecodeColumnNames(anInstr.Args[0]);
            int iColIndex = GetColIndex(columnName);
            if (iColIndex == -1 || valueTypes[iColIndex] != AlfaValueType.Text && valueTypes[iColIndex] != AlfaValueType.Text)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name/type {0}."), anInstr.Args[0]));

            //1. column
            columnName = DecodeColumnNames(anInstr.Args[1]);
            int iColIndex2 = GetColIndex(columnName);
            if (iColIndex2 == -1 || valueTypes[iColIndex2] != AlfaValueType.Text)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name/type {0}."), anInstr.Args[1]));

            SetClassCaption(iColIndex, iColIndex2);
        }
        #endregion //Execution Private Methods
    }
}
