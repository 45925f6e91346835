/*
 * Handles dataset instructions and dataset helpers, and holds a nested serializer that writes and
 * reads a dataset's structure and rows to and from a buffer. Each instruction handler checks its
 * column arguments with DecodeColumnNames, GetColIndex and valueTypes. The stereotype-caption and
 * object-icon handlers then build an AlfaDsFilter, apply it, and attach it to the column info only
 * when the filter reports it was applied. Fonts are cached per dataset in the shared
 * disposableFonts table. The serializer's SerializeImpl and DeserializeImpl must read and write
 * fields in the same order. Large row sets can be split into fixed-size segments kept in a
 * separate rows buffer, with a directory of offsets.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using System.Text.Json;

namespace AlfaCore
{
	public partial class AlfaDataSet : IDisposable
	{
		#region ## Instructions execution logic

		/// <summary>
		/// Execiutes GetClassSettingInfo instruction - gets information how to handle class/type setting
		/// </summary>
		/// <param name="anInstr"></param>
		protected void ExecuteGetClassSettingInfoInstruction(AlfaDataSetInstruction anInstr)
		{
			// All five arguments must be present. Only the first column is mandatory; the other
			// four may be blank.
			if (anInstr.Args.Count != 5)
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
			//source col
			string colS = DecodeColumnNames(anInstr.Args[0]);
			// A name that does not resolve gives -1 and throws. The column must also have an
			// Unknown value type, so typed value columns are rejected.
			int rowAliasJustPassiveFlagCol = GetColIndex(colS);
			if (rowAliasJustPassiveFlagCol == -1 || valueTypes[rowAliasJustPassiveFlagCol]!=AlfaValueType.Unknown)
				throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name/type {0}."), anInstr.Args[0]));

			//source col
			colS = DecodeColumnNames(anInstr.Args[1]);
			int valueCol = GetColIndex(colS);
			// A blank argument skips the check, and whatever index GetColIndex returned for it is
			// passed on unchanged to GetClassSettingInfo.
			if (!string.IsNullOrEmpty(anInstr.Args[1].Trim()))
			{
				if (valueCol == -1 || valueTypes[valueCol] != AlfaValueType.Unknown)
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name/type {0}."), anInstr.Args[1]));
			}

			//source col
			colS = DecodeColumnNames(anInstr.Args[2]);
			int valueClassIdCol = GetColIndex(colS);
			if (!string.IsNullOrEmpty(anInstr.Args[2].Trim()))
			{
				if (valueClassIdCol == -1 || valueTypes[valueClassIdCol] != AlfaValueType.Unknown)
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name/type {0}."), anInstr.Args[2]));
			}

			//source col
			colS = DecodeColumnNames(anInstr.Args[3]);
			int valueClassNumCol = GetColIndex(colS);
			if (!string.IsNullOrEmpty(anInstr.Args[3].Trim()))
			{
				if (valueClassNumCol == -1 || valueTypes[valueClassNumCol] != AlfaValueType.Unknown)
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name/type {0}."), anInstr.Args[3]));
			}

			//source col
			colS = DecodeColumnNames(anInstr.Args[4]);
			int classDescriptionCol = GetColIndex(colS);
            if (!string.IsNullOrEmpty(anInstr.Args[4].Trim()))
            {
                if (classDescriptionCol == -1 || valueTypes[classDescriptionCol] != AlfaValueType.Unknown)
					throw new AlfaCoreException(string.Format(Tr.Translate("Invalid column name/type {0}."), anInstr.Args[4]));
			}

			// The five indexes are passed in argument order. Blank optional arguments reach this
			// call unchecked.
			GetClassSettingInfo(rowAliasJustPassiveFlagCol, valueCol, valueClassIdCol, valueClassNumCol, classDescriptionCol);

        }

		/// <summary>
		/// Needs at least three columns: value, stereotype name and target. An optional fourth
		/// argument names a sub type.
		/// </summary>
		protected void ExecuteSetStereotypeCaptionInstruction(AlfaDataSetInstruction anInstr)
		{
            if (anInstr.Args.Count < 3)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
            //source value col
            string colS = DecodeColumnNames(anInstr.Args[0]);
            int valueCol = GetColIndex(colS);
            // The value column is optional here: an index of -1 is accepted. If the column exists,
            // it must be untyped or of the Statuses type.
            if (valueCol != -1 && valueTypes[valueCol] != AlfaValueType.Unknown && valueTypes[valueCol] != AlfaValueType.Statuses)
                throw new AlfaCoreException(string.Format(Tr.Translate("SetStereotypeCaption Invalid column name/type {0}."), anInstr.Args[0]));
            //column with names of stereotypes to match with value
            colS = DecodeColumnNames(anInstr.Args[1]);
            int stereotypeCol = GetColIndex(colS);
            if (stereotypeCol == -1 || valueTypes[stereotypeCol] != AlfaValueType.Unknown)
                throw new AlfaCoreException(string.Format(Tr.Translate("SetStereotypeCaption Invalid column name/type {0}."), anInstr.Args[1]));

            //targetColInfo
            colS = DecodeColumnNames(anInstr.Args[2]);
				// The target needs column info with no child columns, because the filter is
				// attached to this column info.
				AlfaDataSetColInfo colInfo = GetColInfo(colS);
				if (colInfo == null || colInfo.Columns.Count > 0)
					throw new AlfaCoreException(string.Format(Tr.Translate(
                        "Cannot set stereotype caption for column {0} in {1}. Column information does not exist or has children."), colS, anInstr.Expression));
                            
                //Index of virtual (output) col to put caption to
                int targetCol = GetColIndex(colS);
                if (targetCol == -1 || valueTypes[targetCol] != AlfaValueType.Unknown)
                    throw new AlfaCoreException(string.Format(Tr.Translate("SetStereotypeCaption Invalid column name/type {0}."), anInstr.Args[2]));

            // The filter carries the three column indexes and the column info that
            // SetStereotypeCaption works from.
            AlfaDsFilter filter = new AlfaDsFilter("SetStereotypeCaption");
                filter.StereotypeCaptionData.ReferenceCol = valueCol;
                filter.StereotypeCaptionData.StereotypeCol = stereotypeCol;
                filter.StereotypeCaptionData.TargetCol = targetCol;
                filter.StereotypeCaptionData.ColInfo = colInfo;
                //valueSubType
				AlfaDataSetColSubType theValueSubType = AlfaDataSetColSubType.None;
                if (anInstr.Args.Count > 3)
                {
                    try
                    {
                        // Parsing ignores case. An unknown sub type name is only logged and the
                        // filter keeps None, whereas SetObjectIcon throws in the same case.
                        theValueSubType = (AlfaDataSetColSubType)Enum.Parse(typeof(AlfaDataSetColSubType), anInstr.Args[3], true);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
                filter.SubType = theValueSubType;
				SetStereotypeCaption(filter);
				// Only a filter that SetStereotypeCaption marked as applied is kept on the column.
				if (filter.IsApplied)
					colInfo.Filters.Add(filter);
		}

        protected void ExecuteSetObjectIconInstruction(AlfaDataSetInstruction anInstr)
        {
            // Takes a target column and an optional icon layout. Any other argument count throws.
            if (anInstr.Args.Count < 1 || anInstr.Args.Count > 2)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
            //targetColInfo
            string colS = DecodeColumnNames(anInstr.Args[0]);
            //Index of virtual (output) col to put icon have setted
            int targetCol = GetColIndex(colS);
            if (targetCol == -1 || valueTypes[targetCol] != AlfaValueType.Unknown)
                throw new AlfaCoreException(string.Format(Tr.Translate("SetObjectIcon: Invalid column name/type {0}."), anInstr.Args[0]));

            AlfaDataSetColInfo colInfo = GetColInfo(colS);
            if (colInfo == null || colInfo.Columns.Count > 0)
                throw new AlfaCoreException(string.Format(Tr.Translate(
                    "Cannot set object icon for column {0} in {1}. Column information does not exist or has children."), colS, anInstr.Expression));

            AlfaDsFilter filter = new AlfaDsFilter("SetObjectIcon");
            filter.ObjectIconData.TargetCol = targetCol;
            filter.ObjectIconData.ColInfo = colInfo;
            // Without a second argument the column shows the icon alone.
            AlfaDataSetColSubType valSubType = AlfaDataSetColSubType.Icon;
            if (anInstr.Args.Count > 1)
            {
                try
                {
                    valSubType = (AlfaDataSetColSubType)Enum.Parse(typeof(AlfaDataSetColSubType), anInstr.Args[1], true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid icon setting {0} in instruction {1}."), anInstr.Args[1], anInstr.Expression));
                }
                // Only the three gallery icon layouts are allowed. Other valid enum names, such as
                // SysIcon, are rejected even though they parse.
                if (valSubType != AlfaDataSetColSubType.Icon && valSubType != AlfaDataSetColSubType.IconText && valSubType != AlfaDataSetColSubType.TextIcon)
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid icon setting {0} in instruction {1}."), anInstr.Args[1], anInstr.Expression));
            }
            filter.SubType = valSubType;
            SetObjectIcon(filter);
            if (filter.IsApplied)
                colInfo.Filters.Add(filter);
        }
        #endregion

        //implementation
		#region ## Misc

		/// <summary>
		/// Returns all distinct classes, referenced in the dataset
		/// </summary>
		/// <returns></returns>
		public AlfaStrArray GetRowRefClassNames()
		{
			// The Hashtable keyed by class name removes duplicates; classNames keeps the order in
			// which names were first found until it is sorted.
			Hashtable uniqueClasses = new Hashtable();
			AlfaStrArray classNames = new AlfaStrArray();

			AlfaDataSetRowArray rowsQueue = new AlfaDataSetRowArray();

			for (int i = 0; i < rows.Count; i++)
			{
				AlfaDataSetRow r = (AlfaDataSetRow)rows[i];
				// Only root rows start a walk; GetAllChildRows then fills rowsQueue from each
				// root.
				if (r.Parent == null)
				{
					// The same array is reused for each root, so it is cleared first.
					rowsQueue.Clear();
					r.GetAllChildRows(rowsQueue);
					for (int j = 0; j < rowsQueue.Count; j++)
					{
						AlfaReference reference = rowsQueue[j].Reference;
						if (!reference.IsEmpty)
						{
							// Empty references and class ids that the model source cannot resolve
							// are skipped.
							AlfaClass c = ms.FindClassById(reference.ClassId);
							if (c != null && uniqueClasses[c.Name] == null)
							{
								classNames.Add(c.Name);
								uniqueClasses.Add(c.Name, c);
							}
						}
					}
				}
			}

			// The result is sorted by class name, not by the order of first appearance.
			classNames.Sort();
			return classNames;
		}

		/// <summary>
		/// Returns font withing scope of dataset, with Auto-dispose at dataset dispose time
		/// </summary>
		/// <param name="aSrcFont"></param>
		/// <returns></returns>
		public Font GetFont(Font aSrcFont)
		{
			// The cache is created on first use.
			if (disposableFonts == null)
				disposableFonts = new Hashtable();

			// The key combines name, size and style. For example, Arial at 9.5 points in bold
			// gives "Arial 9.5 Bold".
			string hashKey = GetKeyStringForFont(aSrcFont.Name, aSrcFont.Size, aSrcFont.Style);
			Font f = (Font)disposableFonts[hashKey];
			if (f == null)
			{
				// A new Font is built instead of storing aSrcFont, so the cached instance belongs
				// to the dataset and not to the caller.
				f = new Font(aSrcFont.Name, aSrcFont.Size, aSrcFont.Style);
				disposableFonts[hashKey] = f;
			}
			return f;
		}

		/// <summary>
		/// Returns font within scope of dataset, with Auto-dispose at dataset dispose time
		/// </summary>
		/// <param name="aTextAttr"></param>
		/// <returns></returns>
		public Font GetFont(TextAttributes aTextAttr)
		{
			// Same lookup as the Font overload, with the key built from the text attributes.
			if (disposableFonts == null)
				disposableFonts = new Hashtable();

			string hashKey = GetKeyStringForFont(aTextAttr.Name, aTextAttr.Size, aTextAttr.Style);
			Font f = (Font)disposableFonts[hashKey];
			if (f == null)
			{
				f = new Font(aTextAttr.Name, aTextAttr.Size, aTextAttr.Style);
				disposableFonts[hashKey] = f;
			}
			return f;
		}

		/// <summary>
		/// Returns font withing scope of dataset, with Auto-dispose at dataset dispose time
		/// </summary>
		/// <param name="aFontName"></param>
		/// <param name="aFontSize"></param>
		/// <param name="aFontStyle"></param>
		/// <returns></returns>
		public Font GetFont(string aFontName, float aFontSize, FontStyle aFontStyle)
		{
			// Same lookup as the other overloads, with the key built from the explicit values.
			if (disposableFonts == null)
				disposableFonts = new Hashtable();

			string hashKey = GetKeyStringForFont(aFontName, aFontSize, aFontStyle);
			Font f = (Font)disposableFonts[hashKey];
			if (f == null)
			{
				f = new Font(aFontName, aFontSize, aFontStyle);
				disposableFonts[hashKey] = f;
			}
			return f;
		}

		private string GetKeyStringForFont(string aFontName, float aFontSize, FontStyle aFontStyle)
		{
			// The invariant culture keeps the size part of the key stable, so 9.5 never becomes
			// "9,5" under another locale and the same font is found again.
			return "" + aFontName + " " + aFontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + aFontStyle.ToString();
		}

		/// <summary>
		/// Moves AlfaDataSet disposableFonts to 'this'
		/// </summary>
		/// <param name="aFromDS"></param>
		public void MoveDisposableFonts(AlfaDataSet aFromDS)
		{
			// A source with no cache has nothing to move.
			if (aFromDS.disposableFonts == null)
				return;
			if (disposableFonts == null)
				disposableFonts = new Hashtable();

			var e = aFromDS.disposableFonts.GetEnumerator();
			while (e.MoveNext())
			{
				string hashKey = (string)e.Key;
				Font f = (Font)e.Value;
				// On a key clash the moved font goes under a GUID-suffixed key, so the existing
				// entry is not overwritten and both instances stay in the table. Later GetFont
				// calls with the plain key still return the original entry.
				if (disposableFonts[hashKey] != null)
					hashKey += " " + AlfaGuid.New();

				disposableFonts[hashKey] = f;
			}

			// The source table is emptied, so the moved fonts are held only by this dataset's
			// table.
			aFromDS.disposableFonts.Clear();
		}

		/// <summary>
		/// Resolves the icon for a cell into a DSIconInfo holding name, type, paths, size and alt
		/// text. If no icon name is found, an empty DSIconInfo is returned.
		/// </summary>
		public static DSIconInfo GetIconName(AlfaModelSource aMS, AlfaDataSetCellInfo aCellInfo, string aStr)
		{
            DSIconInfo myIconInfo = new DSIconInfo();

			// Explicit cell data wins. Otherwise aStr is used only if it starts with the sub type
			// name and a colon. For example, with SubType SysIcon, "SysIcon:folder" is kept and
			// "folder" becomes empty.
			string iconName = aCellInfo.Data;
			if (string.IsNullOrEmpty(iconName))
			{
				iconName = aStr;
				string subtype = aCellInfo.SubType.ToString() + ":";
				if (iconName.IndexOf(subtype) != 0)
					iconName = "";
			}

			if (!string.IsNullOrEmpty(iconName))
			{
                myIconInfo.picName = iconName;
                if (aCellInfo.IconFilter != null)
                {
                    // Alt text is chosen in this order: the filter's alt text, the cell's alt
                    // text, the filter's legend text, then the cell's legend text.
                    myIconInfo.altText = !string.IsNullOrEmpty(aCellInfo.IconFilter.IconAltText) 
                        ? aCellInfo.IconFilter.IconAltText 
                        : !string.IsNullOrEmpty(aCellInfo.IconAltText)
                            ? aCellInfo.IconAltText
                            : (!string.IsNullOrEmpty(aCellInfo.IconFilter.LegendText) 
                                ? aCellInfo.IconFilter.LegendText 
                                : aCellInfo.LegendText);
				}
                // Sub types not listed below get only picName and, when there is an icon filter,
                // altText.
                switch (aCellInfo.SubType)
				{
					case AlfaDataSetColSubType.Icon:
					case AlfaDataSetColSubType.IconText:
					case AlfaDataSetColSubType.TextIcon:
						{
                            (AlfaIconType iconType, string iconId) = AlfaIconManager.ParseIconFullName(iconName);
                            if (iconType == AlfaIconType.User)
								iconType = AlfaIconType.System;
							myIconInfo.picType = iconType;
							myIconInfo.picName = iconId;
							myIconInfo.picPath = AlfaRunTimeEnv.GetGalleryIconFullPath(iconId, iconType);
							myIconInfo.picPhysPath = AlfaRunTimeEnv.GetGalleryIconPhysPath(iconId, iconType);
							AlfaIcon icon = aMS.IconManager.GetIcon(iconId, iconType);

							if (icon != null && icon.Image != null)
							{
                                // Width and Height are read while holding a lock on the image
                                // object, because System.Drawing images must not be used from
                                // several threads at once.
                                lock (icon.Image)
                                {
                                    myIconInfo.width = icon.Image.Width;
                                    myIconInfo.height = icon.Image.Height;
                                }
                            }
						}
						break;

					case AlfaDataSetColSubType.SysIconText:
					case AlfaDataSetColSubType.TextSysIcon:
					case AlfaDataSetColSubType.SysIcon:
						{
							// picName keeps the prefixed name set above; only picPath is built
							// from the stripped name.
							string subtype = aCellInfo.SubType.ToString() + ":";
							// The "SysIcon:"-style prefix is removed before the system path is
							// built.
							if (iconName.IndexOf(subtype) == 0)
								iconName = iconName.Substring(subtype.Length);

							myIconInfo.picPath = AlfaRunTimeEnv.GetSystemIconFullPath(iconName);
						}
						break;
				}
			}

			return myIconInfo;
		}

		public bool IsSumRow(int iRow)
		{
			// A negative SumRow means the dataset has no sum row.
			return (Info != null && Info.SumRow >= 0 && iRow == Info.SumRow);
		}

		//inline filtering - applies filters from ColInfo to DSRows 
		public AlfaDataSet CreateFilteredCopy(InplaceColumnFilterSet inplFilters)
		{
			// Returns null when there are no in-place filters, so callers must handle a missing
			// copy.
			AlfaDataSet res = null;
			if (inplFilters.Count > 0)
			{
				//prepare copy
				res = new AlfaDataSet();
				// The copy is shallow: reference-type fields here are shared with this dataset,
				// and kept rows are the same row objects.
				res.dsInfo = this.dsInfo;
				res.ms = this.ms;
				res.name = this.name;
				res.bTree = this.bTree;
				res.headerRows = this.headerRows;
				res.columns = this.columns;
				res.sortCols = this.sortCols;
				res.bSortable = this.bSortable;
				res.sortOrder = this.sortOrder;
				res.curSortColumn = this.curSortColumn;
				res.sortRanges = this.sortRanges;
				res.bOverflow = this.bOverflow;
				res.caption = this.caption;
				res.selMode = this.selMode;
				res.bHasStatusCol = this.bHasStatusCol;
				res.bHasInfoCol = this.bHasInfoCol;
				res.valueTypes = 	this.valueTypes;
				res.bThrowValueException = this.bThrowValueException;
				res.baseReferences = (AlfaRefArray)this.baseReferences;
				res.bIgnoreRights = this.bIgnoreRights;
				res.tag = this.tag;
				res.selectedCells = this.selectedCells;
				res.treeInfoType = this.treeInfoType;
				res.currentRowIndex = this.currentRowIndex;
				res.bInlineNavigation = this.bInlineNavigation;
				res.rowFilters = this.rowFilters;
				res.internalHash = this.internalHash;
				res.instructions = this.instructions;
				res.formattedColumns = this.formattedColumns;
				// The counter starts at zero and counts only the rows that pass the filters.
				res.calculatedTotalRowsNumber = 0;
				//apply filtering
				inplFilters.GetApplicableFilters(); //need list preconstruction
                // Rows are tested in the order of this dataset's flat rows list, and rows that
                // pass keep that order.
                for (int i = 0; i < this.rows.Count; i++)
				{
					AlfaDataSetRow rw = this.rows[i];
					if (InplaceColumnFilterSet.ApplyInplaceFilters(this, inplFilters, rw))
					{
						res.rows.Add(rw);
						res.calculatedTotalRowsNumber++;
					}
				}
			}
			return res;
		}

		public void CreateClassBasedDSInfo(AlfaStrArray dsColumns, string aBaseClassName, bool bUseClassCaption)
		{
			// Any previous Info is replaced. One column info is created for each entry of
			// dsColumns, in order.
			Info = new AlfaDataSetInfo(); 
			for (int i = 0; i < dsColumns.Count; i++)
			{
				// A dotted entry names class and property. For example, "Order.Number" gives class
				// Order and property Number, while "Number" uses aBaseClassName. Segments after
				// the second are ignored.
				AlfaStrArray parPath = new AlfaStrArray(dsColumns[i], '.');
				string colClassName = aBaseClassName;
				string colPropName = parPath[0];
				string colHeaderText = dsColumns[i];
				if (parPath.Count > 1)
				{
					colClassName = parPath[0];
					colPropName = parPath[1];
				}

				// With no model source or unknown class, the header stays the raw column string.
				AlfaClass cls = ModelSource?.FindClassByName(colClassName); 
				if (cls != null) //we can make it work w/o model
				{
					AlfaProperty prop = cls.GetProperty(colPropName);
					if (prop != null)
					{
						colHeaderText = "";
						// With bUseClassCaption the header reads "<class caption> <property
						// caption>"; otherwise it is just the translated property caption.
						if (bUseClassCaption)
							colHeaderText = Tr.TranslateMM(cls.Caption) + " ";
						colHeaderText += Tr.TranslateMM(cls.GetPropertyCaption(prop, true));
					}
				}
				// The column index is resolved from the full, unsplit column string.
				Info.CreateColInfo(colHeaderText, GetColIndex(dsColumns[i]), 10);
			}
		}

		/// <summary>
		/// Walks rows breadth-first: all level-0 rows first, then each queued child list in the
		/// order it was found. For example, roots A and B, where A has child A1, yield A, B, A1.
		/// </summary>
		public IEnumerable<AlfaDataSetRow> TraverseAllRows()
		{
			if (rows.Count == 0)
			{
				yield break;
			}
			var recursionQueue = new Queue<IEnumerable<AlfaDataSetRow>>();
			recursionQueue.Enqueue(rows.Where((rw) => rw.Level == 0));
			// The "is var" pattern always matches, so the loop ends only when the queue is empty.
			while (recursionQueue.Count > 0 && recursionQueue.Dequeue() is var aRows)
			{
				foreach (var row in aRows)
				{
					yield return row;
					if (row.Rows?.Count > 0)
					{
						recursionQueue.Enqueue(row.Rows);
					}
				}
			}
		}

		/// <summary>
		///  If this cell is not supplied with some setting, use inherited values
		///  If no value, but has inherited ref, get it
		/// </summary>
		/// <param name="aRow"></param>
		/// <param name="aColInfo"></param>
		/// <returns></returns>
		public static AlfaDataSetCellInfo GetOrCreateCellInfo(AlfaDataSetRow aRow, AlfaDataSetColInfo aColInfo)
		{
			// A new cell info is returned in both branches. In the first, it is built from the
			// column's defaults and marked as inherited; in the second, it is copied from the
			// stored one and gaps are filled from the column.
			AlfaDataSetCellInfo theNewCellInfo = aRow.GetCellInfo(aColInfo.ColIndex);
			if (theNewCellInfo == null)
			{
				theNewCellInfo = new AlfaDataSetCellInfo(aColInfo.ColIndex);
				theNewCellInfo.ReadOnly = aColInfo.ReadOnly;
				theNewCellInfo.Range = aColInfo.Range;
				theNewCellInfo.SubType = aColInfo.SubType;
				theNewCellInfo.Alignment = aColInfo.Alignment;
				theNewCellInfo.IsAlignmentExplicitlySet = false;
				theNewCellInfo.ValueFormat = aColInfo.ValueFormat;
				theNewCellInfo.ReadOnly = aColInfo.ReadOnly;
				theNewCellInfo.FontStyle.Set(aColInfo.FontStyle);
				theNewCellInfo.ChoicePresentationStyle = aColInfo.ChoicePresentationStyle;
				theNewCellInfo.ValueChangeBehaviour = aColInfo.ValueChangeBehaviour;
				theNewCellInfo.ObjectSelector = aColInfo.ObjectSelector;
				theNewCellInfo.IsInherited = true;
			}
			else
			{
				// Range is saved before the copy and put back afterwards, so the copy points to
				// the same range dataset as the stored cell info.
				AlfaDataSet oldRange = theNewCellInfo.Range;
				theNewCellInfo = new AlfaDataSetCellInfo(theNewCellInfo);
				theNewCellInfo.Range = oldRange;
				// A missing format or range falls back to the column's value.
				if (string.IsNullOrEmpty(theNewCellInfo.ValueFormat))
					theNewCellInfo.ValueFormat = aColInfo.ValueFormat;

				if (theNewCellInfo.Range == null)
					theNewCellInfo.Range = aColInfo.Range;
			}

			// A choice presentation style that is not set in either branch is taken from the
			// column.
			if (!theNewCellInfo.ChoicePresentationStyle.HasValue)
				theNewCellInfo.ChoicePresentationStyle = aColInfo.ChoicePresentationStyle;
            //rowinfo
            AlfaDataSetRowInfo rwInfo = aRow.RowInfo;
			// Rectangle cells keep their own colors. For the others, a Transparent or Empty color
			// counts as unset and is taken from the row info.
			if (theNewCellInfo.SubType != AlfaDataSetColSubType.Rectangle && rwInfo != null)
			{
				if (theNewCellInfo.FgColor == Color.Transparent || theNewCellInfo.FgColor == Color.Empty)
					theNewCellInfo.FgColor = rwInfo.FgColor;
				if (theNewCellInfo.BgColor == Color.Transparent || theNewCellInfo.BgColor == Color.Empty)
					theNewCellInfo.BgColor = rwInfo.BgColor;
			}
			return theNewCellInfo;
		}

        public string[] GetAllRowIdsByRef(HashSet<AlfaReference> alfaReference)
        {
            List<string> res = new List<string>();
            // Scans the flat rows list for matching references. IDs are formatted with the
            // invariant culture, and duplicates are dropped while first-seen order is kept.
            for (int kk = 0; kk < rows.Count; kk++)
                if (alfaReference.Contains(rows[kk].Reference))
				{
					string idStr = Convert.ToString(rows[kk].RowID, CultureInfo.InvariantCulture);
                    if (!res.Contains(idStr))
                        res.Add(idStr);
                }
            return res.ToArray();
        }

        //orders top level rows by the given order number, keeps the other rows after them and reorders child rows
        public void ReorderRows(Func<AlfaDataSetRow, int> getOrderNumber)
        {
            // OrderBy is a stable sort, so top-level rows with equal order numbers keep their
            // relative order. All deeper rows follow in their original order.
            AlfaDataSetRowArray reorderedRows = new AlfaDataSetRowArray(
                rows.Where((rw) => rw.Level == 0).OrderBy(getOrderNumber)
                .Concat(rows.Where((rw) => rw.Level != 0)));
            rows = reorderedRows;

            //children
			foreach (var child in rows.Where((row) => row.Rows?.Count > 0))
			{
				// Each row that has children reorders them with the same key function.
				child.ReorderRows(getOrderNumber);
			}
        }

        public partial class AlfaDataSetBufferSerializer : IDisposable
		{
			/// <summary>
			/// A negative marker written ahead of the version byte at the start of every stream,
			/// followed by the current format version.
			/// </summary>
			const int FormatIndicator = -20;
			const byte CurrentFormatVersion = 10;
			const byte MinimalCompatibleVersion = 2;
			/// <summary>
			/// Both defaults are 100. More than that many top-level rows go to segments of 100 rows
			/// each, when segmenting is enabled.
			/// </summary>
			const int DefaultRowsSegmentSize = 100;
			const int DefaultMaxRowsStoredWithHeader = 100;

			/// <summary>
			/// Written in place of the row count to mark the segmented layout; a real row count is
			/// never negative.
			/// </summary>
			private const int RowDirectoryIndicator = -1;
			private bool disposedValue;
			private readonly int _rowsSegmentSize;
			private readonly int _maxRowsStoredWithHeader;

			public AlfaDataSetBufferSerializer()
			{
				_rowsSegmentSize = DefaultRowsSegmentSize;
				_maxRowsStoredWithHeader = DefaultMaxRowsStoredWithHeader;
			}
		
			public AlfaDataSetBufferSerializer(int aRowsSegmentSize, int aMaxRowsStoredWithHeader)
			{
				_rowsSegmentSize = aRowsSegmentSize;
				_maxRowsStoredWithHeader = aMaxRowsStoredWithHeader;
			}

			/// <summary>
			/// Set by SerializeImpl to show whether the rows went into the main buffer.
			/// </summary>
			public bool IsSingleBuffer { get; private set; } = true;

			/// <summary>
			/// Set only when rows are segmented. A serialization that stays in one buffer leaves
			/// any earlier value in place.
			/// </summary>
			public AlfaSerializedDataSet RowsBuffer { get; private set; }

			private static void WriteStreamVersion(AlfaBuffer aBuffer)
			{
				aBuffer.Put(FormatIndicator);
				aBuffer.Put(CurrentFormatVersion);
			}

			/// <summary>
			/// Serializes dataset structure into given buffer
			/// </summary>
			/// <param name="ds">dataset to serialize</param>
			/// <param name="aBuffer">out buffer object</param>
			///	<param name="bEnableRowsSegment">whether to seperate rows in split buffers</param>
			private void SerializeImpl(AlfaDataSet ds, AlfaBuffer aBuffer, bool bEnableRowsSegment)
			{
				// The version header is written even for a null dataset, so readers can always
				// read it first.
				WriteStreamVersion(aBuffer);

				if (ds == null)
				{
					aBuffer.Put(false);
				}
				else
				{
					aBuffer.Put(true);

					//columns
					ds.columns.PutIntoBuffer(aBuffer);
					//sortable columns
					ds.sortCols.PutIntoBuffer(aBuffer);
					//sort ignore rights
					aBuffer.Put(ds.bIgnoreRights);
					//tree
					aBuffer.Put(ds.bTree);
					//sortable
					aBuffer.Put(ds.bSortable);
					//tree type
					aBuffer.Put((Int32)ds.treeInfoType);
					//name of current column
					aBuffer.Put(ds.curSortColumn);
					//sorting order
					aBuffer.Put((Int32)ds.sortOrder);
					//value types
					QuanoLix.AlfaValueType[] values = ds.valueTypes;
					// A null valueTypes array is written as a count of 0. The reader turns a count
					// of 0 back into null, so an empty array also comes back as null.
					if (values != null)
					{
						int count = values.Length;
						aBuffer.Put(count);

						for (int i = 0; i < count; i++)
						{
							aBuffer.Put((byte)(values[i]));
						}
					}
					else
					{
						Int32 n = 0;
						aBuffer.Put(n);
					} 
					//ds info
					if (ds.dsInfo == null)
					{
						aBuffer.Put(false);
					}
					else
					{
						aBuffer.Put(true);
						ds.dsInfo.PutIntoBuffer(aBuffer);
					}
					// faster way
					var rowsCount = ds.bTree ? ds.Rows.Cast<AlfaDataSetRow>().Count((r) => r.Level == 0) : ds.Count;
					// Rows stay in the main buffer when segmenting is off or there are no more
					// than _maxRowsStoredWithHeader top-level rows.
					if (!bEnableRowsSegment || rowsCount <= _maxRowsStoredWithHeader)
					{
						IsSingleBuffer = true;

						// rows
						aBuffer.Put(rowsCount);
						// Only level-0 rows are written here, and the count written above matches
						// that number.
						foreach (var row in ds.Rows.Enumerate().Where((row) => row.Level == 0))
						{
							row.PutIntoBuffer(aBuffer);
						}
					}
					else
					{
						IsSingleBuffer = false;

						// Segmented layout in the main buffer: the indicator, the segment size,
						// the end offset of each segment in the rows buffer, the last offset
						// repeated as a terminator, then the total row count. For example, 250
						// rows in segments of 100 write offsets after rows 100, 200 and 250, then
						// the 250 offset again, then 250.
						aBuffer.Put(RowDirectoryIndicator);
						aBuffer.Put(_rowsSegmentSize);
				
						AlfaSerializedDataSet rowsBuffer = new AlfaSerializedDataSet(ds);
						RowsBuffer = rowsBuffer;
						int aCurCount = 0;
						int aRecordsToWrite = 0;
						long aLastSegmentOffset = 0;
						foreach (var row in ds.Rows.Enumerate().Where((row) => row.Level == 0))
						{
							aRecordsToWrite++;
							aCurCount++;
							row.PutIntoBuffer(rowsBuffer);
							if (aCurCount == _rowsSegmentSize)
							{
								// A full segment ends here, so the rows buffer position is
								// recorded as that segment's end offset.
								aLastSegmentOffset = rowsBuffer.Position;
								aBuffer.Put(aLastSegmentOffset);
								aCurCount = 0;
							}
						}
						// With 200 rows and segments of 100, aCurCount is 0 here and no extra
						// offset is written.
						if (aCurCount > 0) //put offset for uncompleted segment
						{
							aLastSegmentOffset = rowsBuffer.Position;
							aBuffer.Put(aLastSegmentOffset);
						}
						// The repeated offset is the terminator: the reader stops at the first
						// pair of equal consecutive offsets.
						aBuffer.Put(aLastSegmentOffset);
						aBuffer.Put(aRecordsToWrite);
					}
				}
			}

			private int DeserializeImpl(AlfaDataSet ds, AlfaBuffer aBuffer, int? aFirstRecordOffset, int? aRecordsCount, Func<long, int, byte[]> aRowsBufferProvider)
			{
				// The dataset is cleared first, so a stream holding a null dataset leaves it
				// empty.
				ds.Clear();

				// The stream version is passed to the dsInfo and row readers so they can read
				// older layouts.
				var version = ReadSerializedStreamVersion(aBuffer);

				bool isValid = aBuffer.GetBoolean();
				if (isValid)
				{
					//columns
					ds.columns.GetFromBuffer(aBuffer);
					//sortable columns
					ds.sortCols.GetFromBuffer(aBuffer);
					//sorting rights
					ds.bIgnoreRights = aBuffer.GetBoolean();
					//tree
					ds.bTree = aBuffer.GetBoolean();
                    //sortable
                    ds.bSortable = aBuffer.GetBoolean();
					//tree type
					ds.treeInfoType = (DSTreeInfoType)aBuffer.GetInt();
                    //name of current column
                    ds.curSortColumn = aBuffer.GetString();
					//sort order
					ds.sortOrder = (SqlSortOrder)aBuffer.GetInt();
					//value types
					Int32 count = aBuffer.GetInt();
					if (count > 0)
					{
						QuanoLix.AlfaValueType[] values = ds.valueTypes = new QuanoLix.AlfaValueType[count];
						for (int i = 0; i < count; i++)
						{
							values[i] = (QuanoLix.AlfaValueType)aBuffer.GetByte();
						}
					}
					else
					{
						ds.valueTypes = null;
					}

					//ds info
					if (aBuffer.GetBoolean())
					{
						ds.dsInfo = new AlfaDataSetInfo();
						ds.dsInfo.GetFromBuffer(aBuffer, version);
					}
					else
					{
						ds.dsInfo = null;
					}

					// This value is either the number of top-level rows in the main buffer or
					// RowDirectoryIndicator.
					int aRecordsSerialized = aBuffer.GetInt();
					if (aRecordsSerialized != RowDirectoryIndicator) // no rows buffer reference in
					{
						// rows 
						AlfaDataSetRowArray rows = ds.rows;
						rows.Clear();
						rows.Capacity = aRecordsSerialized;

						// Without an offset, reading starts at the first record.
						int startRecord = aFirstRecordOffset.GetValueOrDefault();

						int recordsTotal = aRecordsSerialized - startRecord;
						// An offset past the end loads no rows.
						if (recordsTotal < 0)
						{
							return 0;
						}
						// For example, 80 stored rows with offset 30 and a requested count of 100
						// load min(50, 100) = 50 rows.
						var rowsCountInBlock = Math.Min(recordsTotal, aRecordsCount ?? recordsTotal);
						rows.GetRowsSegmentFromBuffer(rowsCountInBlock, aBuffer, aFirstRecordOffset.GetValueOrDefault(), version);
						// The single-buffer path returns the number of rows loaded, while the
						// segmented path below returns the total stored.
						return rowsCountInBlock;
					}
					else
					{
						int segmentSize = aBuffer.GetInt();

						List<long> positions = new List<long>();
						// Reads end offsets until one value repeats, matching the terminator that
						// SerializeImpl writes.
						long pos = aBuffer.GetLong();
						while (true)
						{
							positions.Add(pos);
							long next = aBuffer.GetLong();
							if (pos == next)
								break;
							pos = next;
						}

						AlfaDataSetRowArray rows = ds.rows;
						rows.Clear();

						int totalRecords = aBuffer.GetInt();

						// segmented buffer read silently skipped
						if (aRowsBufferProvider == null)
						{
							// Without a provider only the structure is loaded; rows stay empty,
							// but the total count is still returned.
							return totalRecords;
						}

						// load rows
						int startRecord = aFirstRecordOffset.GetValueOrDefault();
						int recordsTotal = totalRecords - startRecord;

						// An offset at or past the end loads no rows.
						if (recordsTotal <= 0)
						{
							return totalRecords;
						}

						var rowsCountInBlock = Math.Min(recordsTotal, aRecordsCount ?? recordsTotal);

						// Finds the segment holding the first record and the position within it.
						// For example, record 250 with segments of 100 gives segment 2, position
						// 50.
						int segment = Math.DivRem(startRecord, segmentSize, out var startRecordInSegment);
						if (segment >= positions.Count)
						{
							return totalRecords;
						}
						// Last segment needed, clamped to the directory. For example, start 250
						// and 120 rows give 369 / 100 = 3.
						var lastSegment = Math.Min((startRecord + rowsCountInBlock - 1) / segmentSize, positions.Count - 1);
						

						// Directory entries are end offsets, so a segment starts where the
						// previous one ends, or at 0 for the first.
						long segmentDataStart = segment == 0 ? 0 : positions[segment - 1];
						int segmentSize2 = Convert.ToInt32(positions[lastSegment] - segmentDataStart);
						// The provider gets a start offset and a byte length and returns the bytes
						// of the needed segments. The wrapper is disposed after reading.
						using (AlfaSerializedDataSet buffer = new AlfaSerializedDataSet(aRowsBufferProvider(segmentDataStart, segmentSize2)))
						{
							// The dataset is attached before reading rows, as the row readers work
							// through this buffer.
							buffer.DS = ds;
							rows.Capacity = rowsCountInBlock;
							// The start index is relative to the fetched bytes, which begin at the
							// first needed segment.
							rows.GetRowsSegmentFromBuffer(rowsCountInBlock, buffer, startRecordInSegment, version);
						}
						return totalRecords;
					}
				}
				// Reached when the stream holds a null dataset.
				return 0;
			}
		}
		#endregion
	}
}
