/*
 * Builds per-cell editing and display metadata for rows of a data workbench grid: value ranges for
 * enumerable properties, status colours, indicator choice lists, role selectors, and picture cells
 * with navigation links for referenced objects. Range queries held in deferredRangesHash are
 * resolved in one batch, grouped by query text so each distinct query runs once for all its target
 * objects. Release status definitions are cached per class name in statusDefHash, which both
 * status methods read and fill. Reference cells pass from GenerateRoleCellInfo into the
 * CreateRefImageCellInfo overloads, which hand over to CreateRefImageArrayCellInfo once a cell's
 * tag already holds several selections.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using System.Linq;
using System.ComponentModel;
using AlfaCore;
using System.Drawing;
using System.Collections.Concurrent;
using PrideRen.Model;
using PrideRen.InplaceEditing;

namespace PrideRen.DataWorkbench
{
    public partial class DataWorkbenchEditionManager
    {
        /// <summary>
        /// Each target cell ends up with its Range set to a filtered, set-up dataset, and that
        /// dataset is registered for the cell's column.
        /// </summary>
        private void FinalizeDeferredPropertyRangesCreation()
        {
            // Entries with equal QueryText are merged, and their cells are de-duplicated by ObjRef
            // so ToDictionary cannot throw on a repeated key. DistinctBy keeps the first cell
            // seen. Example: one entry for query Q covers objects A and B and another covers B and
            // C; the result is one group Q keyed {A, B, C}, where B keeps the cell from the first
            // entry.
            var rangeEvals = deferredRangesHash.Values
                .GroupBy(val => val.Value.QueryText)
                .Select(grp => (
               Query: grp.Key,
                targets: grp.SelectMany(val => val.Value.Cells)
                            .DistinctBy(val => val.ObjRef)
                            .ToDictionary(el => el.ObjRef)
                )
                );
            foreach (var entry in rangeEvals)
            {
                var query = entry.Query;
                var cellInfoDict = entry.targets;
                // A group whose entries carried no cells is skipped, so no query runs without
                // targets.
                if (cellInfoDict.Count == 0)
                    continue;
                // One call per distinct query returns a result slice per object reference. The
                // references passed in are the dictionary keys, so each slice can be matched back
                // to its cell below.
                var slices = _valueFieldHelper.CreateRangeDataSetFromInstanceDependentSql(query, cellInfoDict.Values.Select(el => el.ObjRef));
                foreach(var (aRef, fetchDataSetResult) in slices)
                {
                    // The indexer requires every returned reference to be one of the keys passed
                    // in; any other key throws KeyNotFoundException.
                    var cellInfoItem = cellInfoDict[aRef];

                    // Each cell applies its own filter to the shared query result. When filtering
                    // yields null, a one-column fallback dataset is used so the cell still
                    // receives a Range.
                    var filteredDataSetResult = _valueFieldHelper.FilterRangeDataSet(fetchDataSetResult, cellInfoItem.FilterDataSet)
                        ?? createDummyDs();

                    // The cell's RangeSetup delegate gets both the filtered data and the cell's
                    // current value. Its result, not the filtered set, becomes the range.
                    var finalDataSet = cellInfoItem.RangeSetup(filteredDataSetResult, cellInfoItem.CellValue);
                    finalDataSet.SelectionMode = cellInfoItem.SelectionMode;
                    cellInfoItem.CellInfo.Range = finalDataSet;
                    RegisterColumnHeadersRange(finalDataSet,cellInfoItem.CellInfo.Col);
                }
            }

            // The fallback holds a single string column named "Name" and no rows.
            AlfaDataSet createDummyDs()
            {
                var ds = Cntx.CreateDataSet();
                ds.AddColumn("Name",AlfaValueType.String, false);
                return ds;
            }
        }

        /// <summary>
        /// A property counts as enumerable if it carries enum info or a native range query.
        /// Otherwise the range helper is asked for a range definition from the class settings,
        /// keyed by class name plus stereotype.
        /// </summary>
        private AlfaDataSetCellInfo SetupCellInfoForEnumerablePropType(AlfaClass selectedRowClass, AlfaProperty prop,  AlfaDataSetRow row, AlfaValue currentValue, int colIndex)
        {
            var cellInfo = row.GetOrCreateCellInfo(colIndex);
            var isEnumerable = !string.IsNullOrEmpty(prop.EnumInfo) || !string.IsNullOrEmpty(prop.RangeAsNativeQuery);
            if (!isEnumerable)
            {
                // The stereotype comes from the row, so rows of one class with different
                // stereotypes can resolve different class settings.
                var classStereotype = AlfaClass.ToFullClassName(selectedRowClass.Name, GetClassStereotypeFromHash(row.Stereotype, selectedRowClass.Name));
                isEnumerable = null != _propertyRangeHelper.TryGetRangeQueryDefinitionForClassProperty(prop.Name, () => prop, GetClassSettingsFromHash(classStereotype));
            }   

            // Reference properties never take the enum path, even when a range exists. They fall
            // through to the name switch, like all non-enumerable properties.
            if (isEnumerable && !prop.IsReference())
            {
                SetupCellInfoForEnumProperty(cellInfo, currentValue, prop, row.Stereotype, selectedRowClass, row.Reference);
            }
            else
            {
                // Only three property names get extra setup here; any other property returns the
                // cell info as fetched or created, unchanged.
                switch (prop.Name)
                {
                    case "ObjectState":
                    {
                        SetupCellInfoForObjectStateProperty(cellInfo, currentValue, prop, row.Stereotype, selectedRowClass, row.Reference);
                        break;
                    }

                    case "Icon":
                    {
                        SetupCellInfoForIconProperty(cellInfo, currentValue);
                        break;
                    }
                    case "Status":
                    {
                        SetupCellInfoForStatusProperty(selectedRowClass, cellInfo, currentValue, prop, row.Stereotype,row.Reference);

                        break;
                    }
                }

            }
            return cellInfo;
        }

        // Method to check if all colors are default
        private bool OnlyDefaultStatusColors(string className)
        {
            // Returns true when the class has no status definition, when no non-default colour is
            // found, or when any exception occurs; the exception is only logged at debug level.
            try
            {
                AlfaReleaseStatusDef? statusDef = null;

                // A null entry means the class has not been looked up yet. A class without a
                // definition gets an empty AlfaReleaseStatusDef cached, so later calls skip the
                // lookup through mngr.
                if (statusDefHash[className] == null)
                {
                    statusDef = this.mngr.GetReleaseStatusDef(className);
                    if (statusDef == null)
                    {
                        statusDefHash[className] = new AlfaReleaseStatusDef();
                        return true;
                    }
                    else
                        statusDefHash[className] = statusDef;
                }
                else
                {
                    statusDef = statusDefHash[className];
                }

                // False is returned only when a status set exists and its statuses define at least
                // one non-default colour.
                if (statusDef != null && statusDef.StatusSet != null && !statusDef.Statuses.OnlyDefaultColorsDefined())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
            }

            return true;
        }

        /// <summary>
        /// Returns the background and foreground colours of the status whose name matches, using
        /// the same per-class cache as OnlyDefaultStatusColors. A pair of Color.Empty is returned
        /// when no definition exists, no name matches, or an exception is logged.
        /// </summary>
        private Tuple<Color, Color> GetStatusColor(string status, string className)
        {
            try
            {
                AlfaReleaseStatusDef? statusDef = null;

                if (statusDefHash[className] == null)
                {
                    statusDef = this.mngr.GetReleaseStatusDef(className);
                    if (statusDef == null)
                    {
                        statusDefHash[className] = new AlfaReleaseStatusDef();
                        return new Tuple<Color, Color>(Color.Empty, Color.Empty);
                    }
                    else
                        statusDefHash[className] = statusDef;
                }
                else
                {
                    statusDef = statusDefHash[className];
                }

                if (statusDef != null)
                {
                    // If Statuses is null, the lifted comparison i < null is false, so the loop
                    // does not run and the empty pair is returned.
                    for (int i = 0; i < statusDef.Statuses?.Count; i++)
                    {
                        AlfaReleaseStatus? statusInfo = statusDef.Statuses[i];
                        // Names are compared with ordinal, case-sensitive equality, and the first
                        // matching status wins.
                        if (statusInfo != null && statusInfo.Name == status)
                            return new Tuple<Color, Color>(statusInfo.BgColor, statusInfo.FgColor);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
            }

            return new Tuple<Color, Color>(Color.Empty, Color.Empty);
        }

        /// <summary>
        /// RawType must split on ":" into exactly two parts, the second naming the enum. For
        /// example, "Enum:Priority" looks up enum "Priority". Each failed step returns null and
        /// leaves the row untouched: wrong part count, unknown or empty enum, undefined or empty
        /// value, or no item matching the value.
        /// </summary>
        private AlfaDataSetCellInfo CreateCellInfoForEnumGenericAttribute(GenericAttribute anAttr, AlfaDataSetRow aRow, int iCol)
        {
            AlfaDataSetCellInfo? cellInfo = null;
            AlfaStrArray sArray = new AlfaStrArray(anAttr.RawType, ":");
            if (sArray.Count != 2)
                return null;

            AlfaEnum? anEnum = Cntx.ModelSource.EnumManager.FindEnum(sArray[1]);

            if ((object)anEnum == null || anEnum.Items == null || anEnum.Items.Count == 0)
                return null;

            AlfaReference objRef = aRow.Reference;
            AlfaValue? currentVal = aRow.Values[iCol];
            if (currentVal == null || !currentVal.Defined())
                return null;

            // The cast requires the cell value to be an AlfaStrValue; any other defined value type
            // throws InvalidCastException here.
            string nativeValue = ((AlfaStrValue)currentVal).Datum;
            if (string.IsNullOrEmpty(nativeValue))
                return null;

            // The item is matched on its native value, which is the stored form, not the display
            // text.
            AlfaEnumItem? enumItem = anEnum.Items.FindByNative(nativeValue);
            if (enumItem == null)
                return null;

            // A cell info is created only after all checks pass, so a rejected attribute never
            // adds one to the row.
            cellInfo = aRow.GetCellInfo(iCol);
            if (cellInfo == null)
                cellInfo = aRow.CreateCellInfo(iCol);
            cellInfo.BgColor = _dataWorkbench.MS.EnumManager.GetBackgroundColor(enumItem);
            if (cellInfo.BgColor != Color.Empty)
                cellInfo.BgColor = _dataWorkbench.MS.EnumManager.GetBackgroundColor(enumItem);

            // Both branches set the Picture subtype; only an item with an icon also gets an
            // additional picture.
            if (!string.IsNullOrEmpty(enumItem.Icon))
            {
                var qualifiedIconName = enumItem.Icon;
                cellInfo.SubType = AlfaDataSetColSubType.Picture;
                cellInfo.AdditionalPicture = qualifiedIconName;
                // The value stored is the type-qualified icon name produced by the helper.
                cellInfo.AdditionalPicture = _valueFieldHelper.GetTypeQualifiedIconName(qualifiedIconName);
            }
            else
            {
                cellInfo.SubType = AlfaDataSetColSubType.Picture;
            }



            return cellInfo;
        }
        /// <summary>
        /// getColInfo is only invoked when the row has no cell for the column yet. The new cell is
        /// then appended to aRow.Cells.
        /// </summary>
        public AlfaDataSetCellInfo GenerateIndicatorCellInfo(AlfaQueryProperty colDef, IndicatorType indType, AlfaDataSetRow aRow, int iCol, Func<AlfaDataSetColInfo> getColInfo, bool bReadOnly = false)
        {

            AlfaDataSetCellInfo cellInfo = aRow.GetCellInfo(iCol);
            if (cellInfo == null)
            {
                cellInfo = AlfaDataSet.GetOrCreateCellInfo(aRow, getColInfo());
                aRow.Cells.Add(cellInfo);
            }

            cellInfo.ReadOnly = !indType.IsEditable;
            if (indType.IsEditable)
            {
                cellInfo.ReadOnly = false;
                // The indicator's range is copied rather than shared, and all selection is
                // cleared, so selecting this row's value does not change indType.RangeDataSet or
                // other rows.
                if (indType?.RangeDataSet != null)
                {
                    AlfaDataSet rangeDataSet = new AlfaDataSet();
                    rangeDataSet.CopyFrom(indType.RangeDataSet);
                    rangeDataSet.SelectAll(false);

                    cellInfo.Range = rangeDataSet;
                }

                AlfaValue? currentValue = aRow.Values[iCol];
                // Only a defined string value is selected in the range; other value types leave
                // the range with nothing selected.
                if (currentValue != null && currentValue.Defined())
                {
                    AlfaStrValue? currentStrValue = currentValue as AlfaStrValue;
                    if (currentStrValue != null)
                    {
                        if (cellInfo.Range != null)
                            cellInfo.Range.Select(currentStrValue.Datum, true);
                    }
                   
                }

                // The range is registered for the column even when the indicator has no range
                // dataset and cellInfo.Range was never set here.
                RegisterColumnHeadersRange(cellInfo.Range,iCol);
                cellInfo.SubType = AlfaDataSetColSubType.Text;
                // PostEdit is the value-change action for editable indicator cells. The indicator
                // type is kept in Tag for use after editing.
                cellInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.PostEdit;
                cellInfo.Tag = indType;

            }
            else if (bReadOnly)
            {
                // A non-editable indicator gets a display range with its current value selected
                // only when the caller passes bReadOnly and the indicator has a range dataset.
                if (indType?.RangeDataSet != null)
                {
                    AlfaDataSet rangeDataSet = new AlfaDataSet();
                    rangeDataSet.CopyFrom(indType.RangeDataSet);
                    rangeDataSet.SelectAll(false);
                    cellInfo.Range = rangeDataSet;
                    AlfaValue? currentValue = aRow.Values[iCol];
                    if (currentValue != null && currentValue.Defined())
                    {
                        AlfaStrValue? currentStrValue = currentValue as AlfaStrValue;
                        if (currentStrValue != null)
                        {
                            cellInfo.Range.Select(currentStrValue.Datum, true);
                        }

                    }
                    RegisterColumnHeadersRange(cellInfo.Range,iCol);
                }

            }

            return cellInfo;
        }

        /// <summary>
        /// In bulk-editor mode, a missing or read-only cell returns null before anything is
        /// created. Otherwise the cell is created if absent, image-array columns are normalised,
        /// and a role selector is attached when the role map has an entry.
        /// </summary>
        public AlfaDataSetCellInfo? GenerateRoleCellInfo(AlfaClass selectedRowClass , AlfaDataSet ds, AlfaQueryProperty colDef, AlfaDataSetRow aRow, int iCol)
        {
            AlfaDataSetCellInfo? cellInfo = aRow.GetCellInfo(iCol);

            if (cellInfo == null || cellInfo.ReadOnly)
            {
                if (bIsBulkEditor)
                    return null;
            }

            if (cellInfo == null)
            {
                cellInfo = AlfaDataSet.GetOrCreateCellInfo(aRow, ds.Info.GetColInfo(iCol));
                aRow.Cells.Add(cellInfo);
            }

            // Check if it is an image column and in edit mode
            if (ds.ValueTypes[iCol] == AlfaValueType.RefImageArray)
            {
                // The column is typed as an image array but the row still holds a single
                // reference. The value is rebuilt as an image array from whatever the cell's Tag
                // holds.
                var valType = aRow.Values[iCol].Type;
                if(valType == AlfaValueType.Reference)
                {
                    var refImageArrayValue = new AlfaRefImageArrayValue();
                    // The Tag may hold a single image, an image array, a list of images, or a
                    // ready array value; each form is converted into refImageArrayValue.
                    var tag = aRow.GetCellInfo(iCol)?.Tag;
                    var listOfRefs = new AlfaRefArray();
                    if (tag != null)
                    {
                        if (tag is AlfaRefImage singleRef)
                        {
                            refImageArrayValue.Add(singleRef);
                        }
                        else if (tag is AlfaRefImageArray dsRefs)
                        {
                            refImageArrayValue.Set(dsRefs);
                        }
                        else if (tag is List<AlfaRefImage> listOfOld)
                        {
                            for (int i = 0; i < listOfOld?.Count; i++)
                            {
                                refImageArrayValue.Add(listOfOld[i]);
                                // Only the list form fills listOfRefs. For the other forms the
                                // call below gets an empty array, and that overload returns null
                                // without touching the cell.
                                listOfRefs.Add(listOfOld[i]);
                            }
                        }
                        else if (tag is AlfaRefImageArrayValue old)
                        {
                            // The existing array value is kept and written back to the row below.
                            refImageArrayValue = old;
                        }

                        // The Tag is replaced with the plain image array, so a later pass sees it
                        // in that form.
                        cellInfo.Tag = refImageArrayValue.Datum;
                    }
                    // The row value becomes an image array even when the Tag was null; in that
                    // case the array is empty.
                    aRow.Values[iCol] = refImageArrayValue;
                    
                    CreateRefImageCellInfo(selectedRowClass ,aRow, listOfRefs, iCol);
                }
                else if (valType == AlfaValueType.RefImageArray && bIsBulkEditor)
                {
                    // Bulk-editor path for rows already holding an image array. A null Tag or a
                    // read-only cell returns the cell as is, skipping the role setup below.
                    object tag2 = cellInfo?.Tag;

                    if (tag2 != null && !cellInfo.ReadOnly)
                    {
                        // Only an AlfaRefImageArrayValue tag is processed. Other tag forms fall
                        // through to the role setup with the row value unchanged.
                        var currentVal = tag2 as AlfaRefImageArrayValue;
                        if (currentVal != null)
                        {
                            // Now, if the column cell has been changed (as I can detect that the old value and the new value are not the same, but I do not have the IDs, only the image)
                            var refImageArrayVal = aRow.Values[iCol] as AlfaRefImageArrayValue;
                            // A different instance in the row than in the Tag means the row value
                            // was replaced after the Tag was set. The row's images are then
                            // deep-copied, so Tag and row do not share AlfaRefImage objects.
                            if (!ReferenceEquals(refImageArrayVal, currentVal))
                            {
                                if (refImageArrayVal != null && refImageArrayVal.Defined())
                                {
                                    currentVal = new AlfaRefImageArrayValue();

                                    AlfaRefImageArray someCopiedList = new AlfaRefImageArray();

                                    for (int i = 0; i < refImageArrayVal.Datum.Count; i++)
                                    {
                                        AlfaRefImage origImg = refImageArrayVal.Datum[i];
                                        AlfaRefImage newRefImage = new AlfaRefImage();
                                        // The image is assigned after Set, so the copy carries
                                        // both the reference data and the picture.
                                        newRefImage.Set(origImg);
                                        newRefImage.Image = origImg.Image;
                                        someCopiedList.Add(newRefImage);
                                    }

                                    currentVal.Set(someCopiedList);
                                }
                                else
                                    currentVal = new AlfaRefImageArrayValue();
                            }

                            //... continue normal processing for creating the table
                            if (currentVal != null)
                            {
                                // Tag, row value and cell contents are all rebuilt from the same
                                // array value. Passing ds lets the reference overload resolve the
                                // query property and generate an object selector.
                                cellInfo.Tag = currentVal.Datum;
                                aRow.Values[iCol] = currentVal;
                                AlfaRefArray nextRefsCollection = currentVal.GetReferences();
                                CreateRefImageCellInfo(selectedRowClass, aRow, nextRefsCollection, iCol,"","",true,true,ds);
                            }
                            else
                            {
                                cellInfo.Tag = null;
                            }
                        }
                    }
                    else
                    {
                        return cellInfo;
                    }
                }
            }

            // Roles are looked up by the row's object and the column name. The object-selector
            // search query is used only when the role accepts both persons and organisation units;
            // otherwise the query text stays empty.
            var queryText = "";
            var roleTypeEntry =
                    _roleTypeMap.GetRoleTypeEntry(aRow.Reference, colDef.Name);

            if (roleTypeEntry != null)
            {
                if (roleTypeEntry.IsPerson && roleTypeEntry.IsOrgaUnit)
                {
                    queryText = AlfaControlDef.default_RoleEditorSearch_ObjectSelector;
                }

                // A role that accepts persons, including one that also accepts units, uses the
                // "Person" selector; all others use "OrgaUnit".
                SetEditSearchCellInfo(aRow, cellInfo, roleTypeEntry.IsPerson ? "Person" : "OrgaUnit", null, queryText);
                cellInfo.SelectorSingleSelectionClassNames = roleTypeEntry.SingleSelectionClasses(); 
                cellInfo.SelectorDisableDeletion = roleTypeEntry.DisableDeletion;
            }
            return cellInfo;
        }

        

        /// <summary>
        /// Only the first reference is used. A null or empty array returns null and leaves the row
        /// unchanged.
        /// </summary>
        public AlfaDataSetCellInfo CreateRefImageCellInfo(AlfaClass selectedRowClass,AlfaDataSetRow aRow, AlfaRefArray aRefs,
            int iCol, string aPicture = "", string aPictureAltText = "", bool bAddStereotypePicure = true, bool bCreateLink = true, AlfaDataSet dataSet = null, AlfaDataSet mainDwbDs= null)
        {
            AlfaDataSetCellInfo? cellInfo = null;
            if (aRefs == null || aRefs.Count == 0)
                return cellInfo;
            return CreateRefImageCellInfo(selectedRowClass, aRow, aRefs[0], iCol, aPicture, aPictureAltText, bAddStereotypePicure, bCreateLink, dataSet, mainDwbDs);
        }


        /// <summary>
        /// Works in two passes. The first looks up class settings for every reference into
        /// index-aligned lists and sets up the cell from the first reference that has settings. The
        /// second builds a navigation-link list from the same lists. If no reference has settings,
        /// the result is null and no cell is created.
        /// </summary>
        public AlfaDataSetCellInfo? CreateRefImageArrayCellInfo(AlfaClass? aSelectedRowClass, AlfaDataSetRow aRow, AlfaRefArray aRefs, int iCol, string aPicture = "",
            string aPictureAltText = "", bool bAddStereotypePicure = true)
        {
            AlfaDataSetCellInfo? cellInfo = null;
            List<AlfaClassSettings?> classSettings = new List<AlfaClassSettings?>(); 
            List<string?> classNames = new List<string?>();
            List<string?> classNavigationLinks = new List<string?>();

            bool bFirstFound = false;
            for (int i = 0; i < aRefs.Count; i++)
            {
                AlfaReference aRef = aRefs[i];
                GetClassSettingsFromHash(aRow, aRef, aSelectedRowClass, out AlfaClassSettings? aClassSettings, out string? aClassName, out string? aClassNavigationLink);

                classSettings.Add(aClassSettings);
                classNames.Add(aClassName);
                classNavigationLinks.Add(aClassNavigationLink);
                    
                // Later references with settings contribute only to the link list, not to the
                // cell's picture or Reference.
                if(aClassSettings != null)
                {
                    if(!bFirstFound)
                    {
                        bFirstFound = true;

                        cellInfo = aRow.GetCellInfo(iCol);
                        if (cellInfo == null)
                            cellInfo = aRow.CreateCellInfo(iCol, true);
                           

                        cellInfo.SubType = AlfaDataSetColSubType.Picture;
                        if (bAddStereotypePicure)
                        {
                            if (!string.IsNullOrEmpty(aClassSettings.Picture))
                            {
                                cellInfo.SubType = AlfaDataSetColSubType.Picture;
                                cellInfo.Data = aClassSettings.Picture;
                            }
                            CreateCellInfoIconNamesForMultiSelection(cellInfo, aRow, aSelectedRowClass);
                        }
                        if (!string.IsNullOrEmpty(aPicture))
                        {
                            cellInfo.AdditionalPicture = aPicture;
                            cellInfo.AdditionalPictureAltText = aPictureAltText;
                        }
                        // The legend and link set here describe the first reference only; the
                        // second pass may overwrite them.
                        cellInfo.LinkFilter = new AlfaDsFilter("link");
                        cellInfo.LinkFilter.LinkType = AlfaViewType.ContentArea;
                        cellInfo.Reference = aRef;
                        AlfaClass? objClass = Cntx.ModelSource.FindClassById(aRef.ClassId);
                        if (objClass != null)
                        {
                            var relClassCaption = GetClassCaption(objClass, aClassName);
                            cellInfo.LinkFilter.LegendText = string.Format(Tr.Translate(AlfaUIControlTexts.ClickToNavigateTo), relClassCaption);
                            cellInfo.LinkFilter.Arg = Cntx.ModelSource.Solution.GetClassNavigationViewLink(aClassNavigationLink);
                        }
                    }
                }

            }

            if (cellInfo != null)
            {
                AlfaStrArray arr = new AlfaStrArray();
                List<int> addedClassIds = new List<int>();
                for (int i = 0; i < aRefs.Count; i++)
                {
                    AlfaReference aRef = aRefs[i];

                    AlfaClassSettings? aClassSettings = classSettings[i];
                    string? aClassName = classNames[i];
                    string? aClassNavigationLink = classNavigationLinks[i];

                    // A reference without class settings adds an empty entry, so positions in the
                    // link list follow positions in aRefs.
                    if (aClassSettings == null)
                    {
                        arr.Add("");
                    }
                    else
                    {
                        // A reference whose class is not found in the model adds no entry.
                        AlfaClass? objClass = Cntx.ModelSource.FindClassById(aRef.ClassId);
                        if (objClass != null)
                        {
                            if(!addedClassIds.Contains(aRef.ClassId))
                            {
                                addedClassIds.Add(aRef.ClassId);
                            }

                            var relClassCaption = GetClassCaption(objClass, aClassName);

                            string clsNavigationLink = Cntx.ModelSource.Solution.GetClassNavigationViewLink(aClassNavigationLink);
                            arr.Add(clsNavigationLink);
                        }
                    }
                }
              
                if (arr.Count > 0 && cellInfo.LinkFilter != null)
                {
                    // When the links span more than one distinct class, the single-class legend is
                    // replaced with the generic mixed-classes text.
                    if (addedClassIds.Count > 1)
                        cellInfo.LinkFilter.LegendText = Tr.Translate(AlfaUIControlTexts.InvolvedObjectsFromDifferentClasses);
                    // The link argument becomes one string built from all collected links with
                    // "___" as the separator.
                    cellInfo.LinkFilter.Arg = arr.ToString("___");
                }
            }

            return cellInfo;
        }

        /// <summary>
        /// Create the cell info for a reference item
        /// </summary>
        /// <param name="aRow"></param>
        /// <param name="aRef"></param>
        /// <param name="iCol"></param>
        /// <param name="aPicture"></param>
        /// <param name="aPictureAltText"></param>
        /// <param name="bAddStereotypePicure"></param>
        /// <returns></returns>
        public AlfaDataSetCellInfo? CreateRefImageCellInfo(AlfaClass selectedRowClass, AlfaDataSetRow aRow, AlfaReference aRef,
            int iCol, string aPicture = "", string aPictureAltText = "", bool bAddStereotypePicure = true, bool bCreateLink = true, AlfaDataSet dataSet = null, AlfaDataSet mainDwbDs = null)
        {
            AlfaDataSetCellInfo? cellInfo = null;
            // The second item of the row tag's current-class tuple is used to resolve the query
            // property for this column in the given dataset.
            string queueName = GetCurrentClassFromRowTag(aRow).Item2;
            AlfaQueryProperty? queryProperty = null;
            if (dataSet != null)
            {
                queryProperty = GetQueryProperty(dataSet, iCol, queueName);
            }

            if (bCreateLink)
            {
                // If not the first item is being edited
                var existingMultiSelections = (aRow.GetCellInfo(iCol) == null ? null : aRow.GetCellInfo(iCol).Tag as AlfaRefImageArray);
                // A cell whose Tag already holds more than one image is treated as a
                // multi-selection. After an optional object selector, all of its references are
                // passed to the array version and aRef is ignored.
                if (existingMultiSelections != null && existingMultiSelections.Count > 1)
                {
                    if (queryProperty != null)
                    {
                        AlfaProperty? prop = selectedRowClass.GlobalProperties.Find(queryProperty.Name);
                        if (queryProperty.Type == "Property")
                        {
                            if (prop?.IsReference() == true)
                                GenerateObjectSelectorCellInfo(selectedRowClass, prop!, aRef, aRow, iCol);
                        }
                    }
                    return CreateRefImageArrayCellInfo(selectedRowClass, aRow, existingMultiSelections.GetReferences(), iCol, aPicture, aPictureAltText, bAddStereotypePicure);
                }
            }
            // mainDwbDs is forwarded so the class-settings lookup can use the main workbench
            // dataset. Without class settings no cell is created and null is returned.
            GetClassSettingsFromHash(aRow, aRef, selectedRowClass, out AlfaClassSettings? aClassSettings, out string aClassName, out string aClassNavigationLink,mainDwbDs);
            if (aClassSettings != null)
            {
                cellInfo = aRow.GetCellInfo(iCol);
                if (cellInfo == null)
                    cellInfo = aRow.CreateCellInfo(iCol, true);

                // The object selector is generated only while the cell has none, so repeated calls
                // do not rebuild it.
                if (queryProperty != null && string.IsNullOrEmpty(cellInfo.ObjectSelector))
                {
                    AlfaProperty? prop = selectedRowClass.GlobalProperties.Find(queryProperty.Name);
                    if (queryProperty.Type == "Property")
                    {
                        if (prop?.IsReference() == true)
                            GenerateObjectSelectorCellInfo(selectedRowClass, prop!, aRef, aRow, iCol);
                    }
                }

                cellInfo.SubType = AlfaDataSetColSubType.Picture;
                if (bAddStereotypePicure)
                {
                    if (!string.IsNullOrEmpty(aClassSettings.Picture))
                    {
                        cellInfo.SubType = AlfaDataSetColSubType.Picture;
                        cellInfo.Data = aClassSettings.Picture;
                    }
                    CreateCellInfoIconNamesForMultiSelection(cellInfo, aRow, selectedRowClass);
                }
                if (!string.IsNullOrEmpty(aPicture))
                {
                    cellInfo.AdditionalPicture = aPicture;
                    cellInfo.AdditionalPictureAltText = aPictureAltText;
                }
                // The link filter is always replaced. Its legend and target are filled only when
                // bCreateLink is set and the referenced class exists.
                cellInfo.LinkFilter = new AlfaDsFilter("link");
                cellInfo.LinkFilter.LinkType = AlfaViewType.ContentArea;
                cellInfo.Reference = aRef;

                if (bCreateLink)
                {
                    AlfaClass? objClass = Cntx.ModelSource.FindClassById(aRef.ClassId);
                    if (objClass != null)
                    {
                        var relClassCaption = GetClassCaption(objClass, aClassName);

                        cellInfo.LinkFilter.LegendText = string.Format(Tr.Translate("Click to navigate to {0}"), relClassCaption);
                        // This single-reference link is a content-area view link for the class,
                        // built differently from the navigation-view links used by
                        // CreateRefImageArrayCellInfo.
                        cellInfo.LinkFilter.Arg = AlfaObjectDef.CreateViewLink(AlfaViewType.ContentArea, Cntx.ModelSource.Solution.GetClassContentArea(aClassNavigationLink));
                    }
                }
            }

            return cellInfo;
        }

        /// <summary>
        /// Reads the selected images from the cell's Tag, accepting a defined array value or a list
        /// of images; any other Tag leaves IconNames unchanged. One icon name is added per image,
        /// empty when the class has no settings or picture, so IconNames lines up with the images
        /// by position.
        /// </summary>
        private void CreateCellInfoIconNamesForMultiSelection(AlfaDataSetCellInfo aCellInfo,AlfaDataSetRow aRow, AlfaClass dwClass)
        {
            var aRefArray = aCellInfo.Tag as AlfaRefImageArrayValue;
            List<AlfaRefImage>? cellRefArray = null;
            if (aRefArray != null)
            {
                if (aRefArray.Defined())
                    cellRefArray = aRefArray.Datum.ToList();
            }
            else
            {
                if (aCellInfo.Tag is List<AlfaRefImage> old)
                    cellRefArray = old;
            }

            if (cellRefArray == null)
                return;

            var icons = new AlfaStrArray();
            for (int i = 0; i < cellRefArray.Count; i++)
            {
                var refElem = cellRefArray[i].Reference;
                GetClassSettingsFromHash(aRow, refElem, dwClass, out AlfaClassSettings? aClassSettings, out string? aClassName, out string? aClassNavigationLink);
                icons.Add(aClassSettings?.Picture ?? string.Empty);
            }

            aCellInfo.IconNames = icons;
        }
       
    }
}
