using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.DataWorkbench
{
    public partial class DataWorkbenchEditionManager
    {
        /// <summary>
        /// The class settings of a full class name ("Class" or "Class:Stereotype") in the current
        /// view scheme, cached per name. A class without settings gives null.
        /// </summary>
        public AlfaClassSettings GetClassSettingsFromHash(string aFullClassName)
        {
            if (string.IsNullOrEmpty(aFullClassName))
            {
                return null;
            }
            if (csHash.TryGetValue(aFullClassName, out AlfaClassSettings cs))
            {
                return cs;
            }
            cs = Cntx.ModelSource.Solution.GetClassSettings(aFullClassName);
            csHash[aFullClassName] = cs;
            return cs;
        }

        /// <summary>
        /// Finds the full class name of aRef (with its stereotype), its class settings and the
        /// class name its navigation link is built from. The class name is taken, in this order,
        /// from the hash filled by LoadClassFullnameHash, from the row when aRef is the row's own
        /// object of the selected class, from the row of aRef in mainDwbDs, and else from the
        /// model.
        /// </summary>
        public void GetClassSettingsFromHash(AlfaDataSetRow aRow, AlfaReference aRef, AlfaClass aSelectedRowClass,
            out AlfaClassSettings aClassSettings, out string aClassName, out string aClassNavigationLink, AlfaDataSet mainDwbDs = null)
        {
            aClassSettings = null;
            aClassName = null;
            aClassNavigationLink = null;

            if (AlfaReference.IsNullOrEmpty(aRef))
            {
                return;
            }

            if (!_classStereoTypeHash.TryGetValue(aRef, out string fullClassName) || string.IsNullOrEmpty(fullClassName))
            {
                fullClassName = null;
                if (aRow != null && aSelectedRowClass != null && aSelectedRowClass.Id == aRef.ClassId && aRef.Equals(aRow.Reference))
                {
                    fullClassName = AlfaClass.ToFullClassName(aSelectedRowClass.Name, GetClassStereotypeFromHash(aRow.Stereotype, aSelectedRowClass.Name));
                }
                else if (mainDwbDs != null)
                {
                    AlfaDataSetRow refRow = FindRowByReference(mainDwbDs, aRef);
                    AlfaClass refClass = Cntx.ModelSource.FindClassById(aRef.ClassId);
                    if (refRow != null && refClass != null)
                    {
                        fullClassName = AlfaClass.ToFullClassName(refClass.Name, GetClassStereotypeFromHash(refRow.Stereotype, refClass.Name));
                    }
                }

                if (string.IsNullOrEmpty(fullClassName))
                {
                    fullClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
                }
                if (!string.IsNullOrEmpty(fullClassName))
                {
                    _classStereoTypeHash[aRef] = fullClassName;
                }
            }

            if (string.IsNullOrEmpty(fullClassName))
            {
                return;
            }

            aClassName = fullClassName;
            aClassNavigationLink = fullClassName;
            aClassSettings = GetClassSettingsFromHash(fullClassName);
        }

        private static AlfaDataSetRow FindRowByReference(AlfaDataSet ds, AlfaReference aRef)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (aRef.Equals(row.Reference))
                {
                    return row;
                }
                AlfaDataSetRow child = row.GetRowByRef(aRef);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// The name of the stereotype with index iStereotype of the class aClassName; "" when the
        /// class has no stereotype at that index. The stereotype names are cached per class.
        /// </summary>
        public string GetClassStereotypeFromHash(int iStereotype, string aClassName)
        {
            if (iStereotype < 0 || string.IsNullOrEmpty(aClassName))
            {
                return "";
            }

            string[] names = stereotypesHash.GetOrAdd(aClassName, name =>
            {
                AlfaClass cls = Cntx.ModelSource.FindClassByName(name);
                return cls != null && cls.HasStereotypes
                    ? cls.Stereotypes.Cast<AlfaStereotype>().Select(st => st.Name).ToArray()
                    : Array.Empty<string>();
            });

            return iStereotype < names.Length ? names[iStereotype] : "";
        }

        /// <summary>
        /// The translated caption of an object's class: the caption of its stereotype when the
        /// full class name names one that has a caption, else the class caption.
        /// </summary>
        public string GetClassCaption(AlfaClass objClass, string aFullClassName)
        {
            if (objClass == null)
            {
                return aFullClassName ?? "";
            }

            var (_, stereotypeName) = AlfaClass.ParseClassName(aFullClassName ?? "");
            if (!string.IsNullOrEmpty(stereotypeName) && objClass.HasStereotypes)
            {
                AlfaStereotype st = objClass.Stereotypes.Find(stereotypeName);
                if (st != null && !string.IsNullOrEmpty(st.Caption))
                {
                    return Tr.TranslateMM(st.Caption);
                }
            }
            return Tr.TranslateMM(objClass.Caption);
        }

        /// <summary>
        /// Fills the hash of full class names ("Class:Stereotype") of the given objects, so that
        /// building their cells does not look each one up again.
        /// </summary>
        public void LoadClassFullnameHash(IEnumerable<AlfaReference> aRefs)
        {
            if (aRefs == null)
            {
                return;
            }
            foreach (AlfaReference aRef in aRefs)
            {
                if (AlfaReference.IsNullOrEmpty(aRef) || _classStereoTypeHash.ContainsKey(aRef))
                {
                    continue;
                }
                string fullClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
                if (!string.IsNullOrEmpty(fullClassName))
                {
                    _classStereoTypeHash[aRef] = fullClassName;
                }
            }
        }

        #region Column header ranges

        /// <summary>
        /// Forgets the range values registered for the column headers, and the values saved into
        /// the columns of ds, so values of a previous load do not remain.
        /// </summary>
        public void ClearRegisteredColumnValues(AlfaDataSet ds)
        {
            _columnHeadersRanges.Clear();
            if (ds?.Info == null)
            {
                return;
            }
            for (int iCol = 0; iCol < ds.Columns.Count; iCol++)
            {
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(iCol);
                if (colInfo != null)
                {
                    colInfo.AvailableRangeValues = null;
                }
            }
        }

        /// <summary>
        /// Registers the values of a cell's range (its "Name" column, else its first column) as
        /// values of the header of column iCol, for filtering; each value once. Safe to call from
        /// parallel cell builders.
        /// </summary>
        public void RegisterColumnHeadersRange(AlfaDataSet aRange, int iCol)
        {
            if (aRange == null || iCol < 0 || aRange.Columns.Count == 0)
            {
                return;
            }
            int nameCol = aRange.GetColIndex("Name");
            if (nameCol == -1)
            {
                nameCol = 0;
            }
            List<string> list = _columnHeadersRanges.GetOrAdd(iCol, _ => new Lazy<List<string>>(() => new List<string>())).Value;
            lock (list)
            {
                for (int i = 0; i < aRange.Count; i++)
                {
                    string text = aRange[i].GetString(nameCol);
                    if (!string.IsNullOrEmpty(text) && !list.Contains(text))
                    {
                        list.Add(text);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the registered header values into the column infos of ds (AvailableRangeValues),
        /// where the presentation offers them as the column's range.
        /// </summary>
        public void SaveDataSetRegisteredColumnValues(AlfaDataSet ds)
        {
            if (ds?.Info == null)
            {
                return;
            }
            foreach (KeyValuePair<int, Lazy<List<string>>> entry in _columnHeadersRanges)
            {
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(entry.Key);
                if (colInfo == null)
                {
                    continue;
                }
                List<string> list = entry.Value.Value;
                lock (list)
                {
                    colInfo.AvailableRangeValues = list.ToArray();
                }
            }
        }

        #endregion

        #region Cells for editing

        /// <summary>
        /// Builds the cell info of the indicator column iCol of aRow (its indicator visualization
        /// and type are looked up by the query property's name); null when the solution has no such
        /// indicator or type.
        /// </summary>
        public AlfaDataSetCellInfo SetIndicatorCellInfo(AlfaDataSetColInfo aColInfo, AlfaQueryProperty aQueryProperty, AlfaDataSetRow aRow, int iCol)
        {
            if (aQueryProperty == null || aRow == null)
            {
                return null;
            }
            var indViz = Cntx.ModelSource.Solution.GetIndicatorVisualization(aQueryProperty.Name);
            if (indViz == null)
            {
                return null;
            }
            var indType = EvManager.GetIndicatorType(indViz.IndTypeRef);
            if (indType == null)
            {
                return null;
            }
            return GenerateIndicatorCellInfo(aQueryProperty, indType, aRow, iCol, () => aColInfo, aRow.IsReadOnly);
        }

        /// <summary>
        /// Builds again the cell info of an edited cell (its range, colours and icons follow the
        /// new value), with the class of the row.
        /// </summary>
        public void RescanUpdatedCell(AlfaDataSet ds, CellUpdateInfo aCellUpdateInfo)
        {
            if (aCellUpdateInfo?.Row == null || aCellUpdateInfo.CellInfo == null)
            {
                return;
            }
            RescanUpdatedCell(ds, aCellUpdateInfo.NewValue, aCellUpdateInfo.Row, aCellUpdateInfo.CellInfo.Col);
        }

        /// <summary>
        /// Builds again the cell info of cell iCol of aRow, which now holds aNewValue, with the class
        /// of the row; read-only cells are rescanned too.
        /// </summary>
        public void RescanUpdatedCell(AlfaDataSet ds, AlfaValue aNewValue, AlfaDataSetRow aRow, int iCol)
        {
            if (ds == null || aRow == null || iCol < 0 || iCol >= ds.Columns.Count)
            {
                return;
            }
            var (rowClass, fullClassName, _, _) = GetCurrentClassFromRowTag(aRow);
            if (rowClass == null)
            {
                return;
            }
            RefreshCellInfo(rowClass, fullClassName, ds, aRow, iCol, true);
        }

        /// <summary>Makes every row of ds editable where the rights allow it (see PrepareRowsChunkForEditing).</summary>
        public void CreateCellInfoForEditing(AlfaDataSet ds, string fullClassName, AlfaClass alfaClass)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }
            PrepareRowsChunkForEditing(ds, ds.Rows, fullClassName, alfaClass);
        }

        /// <summary>
        /// Prepares a chunk of rows of ds for editing: loads the rights of their objects that are
        /// not known yet and their role types, builds the editing cell infos of each row (in
        /// parallel unless DisableParallel), loads the images the cells refer to, and completes the
        /// value ranges deferred while building.
        /// </summary>
        public void PrepareRowsChunkForEditing(AlfaDataSet ds, IEnumerable<AlfaDataSetRow> rows, string fullClassName, AlfaClass alfaClass = null)
        {
            List<AlfaDataSetRow> rowList = rows?.Where(r => r != null).ToList();
            if (ds == null || rowList == null || rowList.Count == 0)
            {
                return;
            }

            LoadDeltaInstanceRights(rowList.Select(r => r.Reference));
            CreateRolesTypeMap(ds, rowList.Select(r => r.Reference), fullClassName, alfaClass);

            var builder = new CellInfoForEditingBuilder(ds, this, fullClassName);
            if (_disableParallel)
            {
                foreach (AlfaDataSetRow row in rowList)
                {
                    builder.BuildCellInfoForEditing(row);
                }
            }
            else
            {
                System.Threading.Tasks.Parallel.ForEach(rowList, row => builder.BuildCellInfoForEditing(row));
            }
            builder.LoadImagesHash();
            FinalizeDeferredPropertyRangesCreation();
        }

        /// <summary>
        /// Makes a cell an object selector (edit search): the objects are chosen among the class
        /// aClassName, through the object selector query anObjectSelector where one is given, or
        /// through the dynamic selector definition aDynamicSelectorDef.
        /// </summary>
        private void SetEditSearchCellInfo(AlfaDataSetRow aRow, AlfaDataSetCellInfo aCellInfo, string aClassName, string aDynamicSelectorDef, string anObjectSelector)
        {
            if (aCellInfo == null)
            {
                return;
            }
            aCellInfo.SelectableClassNames = string.IsNullOrEmpty(aClassName) ? Array.Empty<string>() : new[] { aClassName };
            aCellInfo.ObjectSelector = anObjectSelector ?? "";
            aCellInfo.DynamicSelectorDef = aDynamicSelectorDef ?? "";
            if (aRow != null && !aRow.CanEditInstance)
            {
                aCellInfo.ReadOnly = true;
            }
        }

        /// <summary>
        /// A new range of the icons of type anIconType (one row per icon name), which the caller
        /// may select on; the icon list is read once per type and kept in iconsHash. Null when the
        /// model has no icon list for the type.
        /// </summary>
        private AlfaDataSet MakeIconsDataSet(AlfaIconType anIconType)
        {
            AlfaDataSet source = iconsHash.GetOrAdd(anIconType, t => _valueFieldHelper.GetIconsDataset(t));
            if (source == null)
            {
                return null;
            }
            AlfaDataSet ds = new AlfaDataSet();
            ds.CopyFrom(source);
            return ds;
        }

        #endregion

        #region Instance rights

        /// <summary>Reads the rights of aRefs from the rights manager into the rights table.</summary>
        private void StoreInstanceRights(IEnumerable<AlfaReference> aRefs, bool bOnlyMissing)
        {
            if (aRefs == null)
            {
                return;
            }
            if (dtInstanceRightsValue == null)
            {
                dtInstanceRightsValue = new Dictionary<AlfaReference, AccessRights>();
            }
            AlfaRefArray refs = new AlfaRefArray();
            foreach (AlfaReference aRef in aRefs)
            {
                if (!AlfaReference.IsNullOrEmpty(aRef) && (!bOnlyMissing || !dtInstanceRightsValue.ContainsKey(aRef)))
                {
                    refs.Add(aRef);
                }
            }
            if (refs.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<AlfaReference, AccessRights> entry in Cntx.ModelSource.RightsManager.GetInstanceRights(refs))
            {
                dtInstanceRightsValue[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Loads the rights of objects added to the view since the rights were loaded; objects
        /// whose rights are known already are not read again.
        /// </summary>
        public void LoadDeltaInstanceRights(IEnumerable<AlfaReference> aNewRefs)
        {
            StoreInstanceRights(aNewRefs, true);
        }

        /// <summary>
        /// Reads the rights of aRefs again, after a change was saved that can change what the
        /// objects allow (the rights manager's short-term cache is dropped first).
        /// </summary>
        public void ReloadInstanceRights(IEnumerable<AlfaReference> aRefs)
        {
            Cntx.ModelSource.RightsManager.ClearShortTermHash();
            StoreInstanceRights(aRefs, false);
        }

        /// <summary>
        /// Applies the (reloaded) rights of the object of the edited row to the row: whether it
        /// can be edited, whether it can be deleted, and read-only cells when it cannot be edited.
        /// </summary>
        public void RefreshRowAccessRighs(AlfaDataSet ds, CellUpdateInfo aCellUpdateInfo)
        {
            AlfaDataSetRow row = aCellUpdateInfo?.Row;
            if (row == null)
            {
                return;
            }
            AccessRights currentRights = GetInstanceRightsFromHash(row.Reference) ?? AccessRights.Read;
            bool canEditInstance = currentRights.HasFlag(AccessRights.Edit);
            row.CanEditInstance = canEditInstance;
            row.IsReadOnly = !canEditInstance;
            if (currentRights.HasFlag(AccessRights.Delete))
            {
                row.AddCategory(CanDeleteCategory);
            }
            else
            {
                row._categories?.Remove(CanDeleteCategory);
            }
            if (!canEditInstance && ds != null)
            {
                for (int iCol = 0; iCol < ds.Columns.Count; iCol++)
                {
                    AlfaDataSetCellInfo cellInfo = row.GetCellInfo(iCol);
                    if (cellInfo != null)
                    {
                        cellInfo.ReadOnly = true;
                    }
                }
            }
        }

        #endregion
        #region Cell infos of the view

        /// <summary>
        /// Builds the cell infos of every row of ds for the class fullClassName ("Class" or
        /// "Class:Stereotype"): the editing cells (ranges, object selectors, images) where the
        /// rights allow editing, and the values registered for the column headers. With bReadOnly
        /// the cells are built the same way, so their values display, and are then all read-only.
        /// </summary>
        public void CreateCellInfo(AlfaDataSet ds, bool bReadOnly, string fullClassName)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }
            AlfaClass cls = GetClassFromFullClassName(fullClassName).Item1 ?? aClass;

            ClearRegisteredColumnValues(ds);
            CreateCellInfoForEditing(ds, fullClassName, cls);
            if (bReadOnly)
            {
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    row.IsReadOnly = true;
                    for (int iCol = 0; iCol < ds.Columns.Count; iCol++)
                    {
                        AlfaDataSetCellInfo cellInfo = row.GetCellInfo(iCol);
                        if (cellInfo != null)
                        {
                            cellInfo.ReadOnly = true;
                        }
                    }
                }
            }
            SaveDataSetRegisteredColumnValues(ds);
        }

        /// <summary>
        /// Builds the editing cell of column iCol of aRow for the class property aProp of the row's
        /// object aRef: references get image cells with an object selector, enumerated
        /// properties (enum, range query, ObjectState, Icon, Status) get their range. A property
        /// the row's class does not allow to write gives a read-only cell.
        /// </summary>
        public AlfaDataSetCellInfo GenerateClassPropertyCellForEditing(AlfaClass aSelectedRowClass, AlfaProperty aProp, AlfaReference aRef, AlfaDataSetRow aRow, int iCol)
        {
            if (aSelectedRowClass == null || aProp == null || aRow == null)
            {
                return null;
            }

            AlfaDataSetCellInfo cellInfo;
            if (aProp.IsReference())
            {
                AlfaRefArray refs = aRow.Values[iCol]?.GetReferences() ?? new AlfaRefArray();
                if (aProp.Type == AlfaValueType.ReferenceArray || aProp.Type == AlfaValueType.RefImageArray)
                {
                    cellInfo = CreateRefImageArrayCellInfo(aSelectedRowClass, aRow, refs, iCol);
                }
                else if (refs.Count > 0)
                {
                    cellInfo = CreateRefImageCellInfo(aSelectedRowClass, aRow, refs[0], iCol);
                }
                else
                {
                    cellInfo = null;
                }
                // An empty reference cell still gets its selector, so an object can be chosen.
                if (cellInfo == null || string.IsNullOrEmpty(cellInfo.ObjectSelector))
                {
                    cellInfo = GenerateObjectSelectorCellInfo(aSelectedRowClass, aProp, refs.Count > 0 ? refs[0] : AlfaReference.Empty, aRow, iCol);
                }
            }
            else
            {
                cellInfo = SetupCellInfoForEnumerablePropType(aSelectedRowClass, aProp, aRow, aRow.Values[iCol], iCol);
            }

            if (cellInfo != null)
            {
                string fullClassName = AlfaClass.ToFullClassName(aSelectedRowClass.Name, GetClassStereotypeFromHash(aRow.Stereotype, aSelectedRowClass.Name));
                if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(fullClassName, aProp.Name, aRef) != PropAccessRight.WriteAccess)
                {
                    cellInfo.ReadOnly = true;
                }
            }
            return cellInfo;
        }

        /// <summary>
        /// Makes cell iCol of aRow the object selector of the reference property aProp: the
        /// selector named in the class settings, and the classes the objects may be chosen
        /// among (class settings, property, else the property's type classes). The class of the
        /// current object aRef is offered first when the settings name no class. A selector the
        /// settings hide leaves the cell without one.
        /// </summary>
        public AlfaDataSetCellInfo GenerateObjectSelectorCellInfo(AlfaClass aSelectedRowClass, AlfaProperty aProp, AlfaReference aRef, AlfaDataSetRow aRow, int iCol)
        {
            if (aSelectedRowClass == null || aProp == null || aRow == null)
            {
                return null;
            }
            AlfaDataSetCellInfo cellInfo = aRow.GetOrCreateCellInfo(iCol);
            string fullClassName = AlfaClass.ToFullClassName(aSelectedRowClass.Name, GetClassStereotypeFromHash(aRow.Stereotype, aSelectedRowClass.Name));
            if (_propertyRangeHelper.ShouldHideClassPropertySelector(aProp.Name, fullClassName, () => aProp))
            {
                return cellInfo;
            }

            string[] selectableClassNames = selectableClassNamesHash.GetOrAdd(fullClassName + "." + aProp.Name,
                _ => new Lazy<string[]>(() => _propertyRangeHelper.TryGetSelectableClassNamesForClassProperty(aProp.Name, () => aProp, GetClassSettingsFromHash(fullClassName), true)
                    ?? Array.Empty<string>())).Value;

            string className = selectableClassNames.FirstOrDefault();
            if (string.IsNullOrEmpty(className) && !AlfaReference.IsNullOrEmpty(aRef))
            {
                className = _classStereoTypeHash.TryGetValue(aRef, out string refClassName) ? refClassName : Cntx.ModelSource.GetClassAndStereotypeName(aRef);
            }
            string selector = _propertyRangeHelper.TryGetSelectorNameForClassProperty(aProp.Name, fullClassName, () => aProp);

            SetEditSearchCellInfo(aRow, cellInfo, className, null, selector);
            if (selectableClassNames.Length > 1)
            {
                cellInfo.SelectableClassNames = selectableClassNames;
            }
            return cellInfo;
        }

        /// <summary>
        /// Builds the editing cell of the generic attribute column iCol of aRow: an attribute of
        /// enum type gets its values as range, other attributes a plain editable cell.
        /// </summary>
        public AlfaDataSetCellInfo GenerateGenericAttributeEditableCellInfo(AlfaClass aSelectedRowClass, string aFullClassName, AlfaDataSet ds, AlfaQueryProperty aQueryProperty, AlfaDataSetRow aRow, int iCol)
        {
            if (aRow == null || !(aQueryProperty is AlfaDataWorkbencConfigProperty gaProperty))
            {
                return null;
            }
            (GenericAttributeDataWorkbench attribute, List<string> attributeNames) = _dataWorkbench.GetFirstGenericAttributeFromAvailable(gaProperty.GenericAttributeName, null, aFullClassName ?? "");
            if (attribute == null || attributeNames == null)
            {
                return null;
            }
            if (attribute.Type == AttributeType.StringEnum)
            {
                return CreateCellInfoForEnumGenericAttribute(attribute, aRow, iCol);
            }
            return aRow.GetOrCreateCellInfo(iCol);
        }

        /// <summary>
        /// The range of the property aProp of class aClass (with the stereotype of index
        /// iStereotype): from the range query of the class settings or the property, filtered by
        /// anAlternativeSource, else anAlternativeSource itself. An instance-dependent query is
        /// deferred (run once for all cells, see FinalizeDeferredPropertyRangesCreation); other
        /// ranges are kept per class and property unless bRefresh. A created range is registered
        /// for the header of column iCol.
        /// </summary>
        private PropertyRangeCreationResult GetOrCreatePropertyRangeDs(AlfaClass aClass, AlfaProperty aProp, int iStereotype, bool bRefresh,
            AlfaDataSet anAlternativeSource, int iCol, AlfaReference aBaseRef)
        {
            string fullClassName = AlfaClass.ToFullClassName(aClass.Name, GetClassStereotypeFromHash(iStereotype, aClass.Name));
            string hashKey = fullClassName + "." + aProp.Name;

            var rqDef = rangeQueryDefinitionsHash.GetOrAdd(hashKey,
                _ => new Lazy<AlfaCore.ClassModel.RangeQueryDefinitionForClassProperty>(() =>
                    _propertyRangeHelper.TryGetRangeQueryDefinitionForClassProperty(aProp.Name, () => aProp, GetClassSettingsFromHash(fullClassName)))).Value;

            if (rqDef != null && rqDef.IsInstanceDepentent)
            {
                return new PropertyRangeCreationResult(PropertyRangeCreationReturnType.DeferredRange, hashKey, null, rqDef.QueryDefinition);
            }

            AlfaDataSet rangeDs;
            lock (_rangeQueriesByProperty)
            {
                if (bRefresh || !_rangeQueriesByProperty.TryGetValue(hashKey, out rangeDs))
                {
                    rangeDs = _valueFieldHelper.CreateRangeDataSetFromSqlAndSource(rqDef, anAlternativeSource, aBaseRef);
                    _rangeQueriesByProperty[hashKey] = rangeDs;
                }
            }

            if (rangeDs == null)
            {
                return new PropertyRangeCreationResult(PropertyRangeCreationReturnType.NoRange, hashKey, null, rqDef?.QueryDefinition);
            }
            RegisterColumnHeadersRange(rangeDs, iCol);
            return new PropertyRangeCreationResult(PropertyRangeCreationReturnType.RangeCreated, hashKey, rangeDs, rqDef?.QueryDefinition);
        }

        /// <summary>
        /// The object with its image text from the hash filled by LoadImagePropertiesHash; null
        /// when the hash holds no text for it.
        /// </summary>
        public AlfaRefImage GetRefImageValueFromHash(AlfaReference aRef)
        {
            if (AlfaReference.IsNullOrEmpty(aRef) || !_imagePropertiesHash.TryGetValue(aRef, out string image))
            {
                return null;
            }
            return new AlfaRefImage(aRef, image);
        }

        /// <summary>
        /// Fills the hash of the image texts of the given objects: the values of the image
        /// properties of their class settings, joined with single spaces (as the view's tooltip
        /// column). The values are read from the object's row in ds where ds has a column of the
        /// property, else from the object. The full class names must be loaded first
        /// (LoadClassFullnameHash); objects already in the hash are not read again.
        /// </summary>
        public void LoadImagePropertiesHash(IEnumerable<AlfaReference> aRefs, AlfaDataSet ds)
        {
            if (aRefs == null)
            {
                return;
            }
            List<AlfaReference> refs = aRefs.Where(r => !AlfaReference.IsNullOrEmpty(r) && !_imagePropertiesHash.ContainsKey(r)).Distinct().ToList();
            if (refs.Count == 0)
            {
                return;
            }

            foreach (AlfaReference aRef in refs)
            {
                if (!_classStereoTypeHash.TryGetValue(aRef, out string fullClassName))
                {
                    fullClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
                }
                AlfaClassSettings cs = GetClassSettingsFromHash(fullClassName);
                if (cs == null || string.IsNullOrEmpty(cs.ImageProperties))
                {
                    continue;
                }

                AlfaDataSetRow row = ds != null ? FindRowByReference(ds, aRef) : null;
                AlfaInstance inst = null;
                List<string> texts = new List<string>();
                foreach (string propName in new AlfaStrArray(cs.ImageProperties))
                {
                    AlfaValue val;
                    int iCol = row != null ? ds.GetColIndex(propName) : -1;
                    if (iCol != -1)
                    {
                        val = row.Values[iCol];
                    }
                    else
                    {
                        inst = inst ?? Cntx.ModelSource.GetInstance(aRef);
                        val = inst?.GetValue(propName);
                    }
                    string text = val?.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        texts.Add(text);
                    }
                }
                _imagePropertiesHash[aRef] = string.Join(" ", texts);
            }
        }

        #endregion
    }
}
