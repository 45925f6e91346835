using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;

namespace PrideRen.DataWorkbench
{
    public partial class DataWorkbenchEditionManager
    {
        public void RefreshCellInfo(AlfaClass selectedClass, string selectedRowFullClassName,
            AlfaDataSet ds, AlfaDataSetRow aRow, int aCol, bool bRescanReadOnly = false)
        {
            _dataWorkbench.GetVisibleColumnsByCurrentPerspective(selectedRowFullClassName);
            if (ds.GetColInfo(ds.Columns[aCol]) != null)
            {
                AlfaDataSetCellInfo cellInfo = aRow.GetCellInfo(aCol);

                // A read-only cell is skipped unless the caller asks to rescan read-only cells; a
                // missing cell info is always skipped.
                if (cellInfo == null || cellInfo.ReadOnly && !bRescanReadOnly)
                    return;

                // get query property for column
                AlfaQueryProperty queryProp = GetQueryProperty(ds, aCol, selectedRowFullClassName);
                // Columns without a query property get no editing setup, and the early return also
                // skips finalizing deferred ranges.
                if (queryProp == null) return;

                switch (queryProp.Type)
                {
                    case "Property":
                        // get torlafen property for query property
                        AlfaProperty alfaProperty = selectedClass.GlobalProperties.Find(queryProp.Name);
                        if (alfaProperty == null)
                        {
                            break;
                        }

                        // Status, ObjectState and Icon always get a choice list by name; other
                        // properties only when they are enum, enumerable or array typed and carry
                        // enum info.
                        if (alfaProperty.Name == "Status" || alfaProperty.Name == "ObjectState" || alfaProperty.Name == "Icon" ||
                            ((alfaProperty.Type == AlfaValueType.Enum || alfaProperty.Type == AlfaValueType.Enum || alfaProperty.Type == AlfaValueType.StringArray)
                            && !string.IsNullOrEmpty(alfaProperty.EnumInfo)))
                        {
                            SetupCellInfoForEnumerablePropType(selectedClass, alfaProperty, aRow, aRow.Values[aCol], aCol);
                        }
                        break;

                    case "GenericAttribute":
                        (GenericAttributeDataWorkbench attribute, List<string> attributeNames) = _dataWorkbench.GetFirstGenericAttributeFromAvailable(((AlfaDataWorkbencConfigProperty)queryProp).GenericAttributeName, null, "");
                        if (attribute == null || attributeNames == null)
                            return;

                        if (attribute.Type == AttributeType.StringEnum)
                        {
                            // iterate through all rows and fillin possible values Cell infos
                            for (int rowIndex = 0; rowIndex < ds.Count; rowIndex++)
                            {
                                CreateCellInfoForEnumGenericAttribute(attribute, ds[rowIndex], aCol);
                            }
                        }
                        break;

                    case "Indicator":
                        var indColInfo = ds.GetColInfo(ds.Columns[aCol]);
                        SetIndicatorCellInfo(indColInfo, queryProp, aRow, aCol);
                        break;

                    case "RoleType":
                        GenerateRoleCellInfo(selectedClass, ds, queryProp, aRow, aCol);
                        break;
                }
            }

            // Runs after every branch that breaks out of the switch, including when the column has
            // no column info, so ranges deferred by the setup above are completed before
            // returning.
            FinalizeDeferredPropertyRangesCreation();
        }

        public static string CanDeleteCategory = "CanDelete";

        /// <summary>
        /// Value types whose cells hold references to other objects.
        /// </summary>
        private static readonly AlfaValueType[] _valueTypesToLoadHash = new[] { AlfaValueType.Reference, AlfaValueType.Reference, AlfaValueType.ReferenceArray, AlfaValueType.Reference };

        private static DeferredRangeHashRecord CreateDeferredRangeHashRecord(string queryText)
        {
            // Starts with an empty concurrent bag so cells can be appended to the record from
            // several threads.
            return new DeferredRangeHashRecord(queryText, 
                new ConcurrentBag<DeferredRangeTargetInfo>());
        }


        #region Internal Types
        
        /// <summary>
        /// Holds the parts of a class name split by stereotype together with the resolved class.
        /// </summary>
        internal class ClassStereotypeParts
        {
            internal string ClassName
            {
                get;
                set;
            }

            internal string StereotypeName
            {
                get;
                set;
            }

            internal string FullClassName
            {
                get;
                set;
            }

            internal AlfaClass Class
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Describes which responsible kinds a role type accepts and how many of each.
        /// </summary>
        internal class RoleTypeInfo
        {
            internal string RoleTypeName { get; set; } = "";

            internal AlfaReference RoleTypeRef { get; set; } = AlfaReference.Empty;

            internal bool IsPerson { get; set; } = true;

            internal RoleTypeInfo(string aRoleTypeName,
                AlfaReference aRoleTypeRef,
                bool bPerson,
                bool bOrgaUnit,
                bool bPersonPlurality,
                bool bOrgaUnitPlurality,
                bool bAllowDuplicatedRoles,
                bool bDisableDeletion)
            {
                RoleTypeName = aRoleTypeName;
                RoleTypeRef = aRoleTypeRef;
                IsPerson = bPerson;
                IsOrgaUnit = bOrgaUnit;
                PersonPlurality = bPersonPlurality;
                OrgaUnitPlurality = bOrgaUnitPlurality;
                AllowDuplicatedRoles = bAllowDuplicatedRoles;
                DisableDeletion = bDisableDeletion;
            }

            internal bool IsOrgaUnit { get; set; }

            internal bool PersonPlurality { get; set; }

            internal bool OrgaUnitPlurality { get; set; }

            internal bool AllowDuplicatedRoles { get; set; }

            internal bool DisableDeletion { get; set; }

            internal static readonly string PersonClassName = "Person";

            internal static readonly string OrgaUnitClassName = "OrgaUnit";

            internal bool MultipleResponsiblesAllowed()
            {
                // True when both persons and organisation units are allowed, when the allowed kind
                // permits plurality, or when duplicated roles are allowed; a role type allowing
                // only one person with no plurality returns false.
                return (IsPerson && IsOrgaUnit) || (IsPerson && PersonPlurality) || (IsOrgaUnit && OrgaUnitPlurality) || AllowDuplicatedRoles;
            }

            /// <summary>
            /// Lists the class names that may hold at most one responsible; empty when every
            /// allowed kind permits plurality or none is allowed.
            /// </summary>
            internal AlfaStrArray SingleSelectionClasses()
            {
                var strings = new AlfaStrArray();
                if (IsPerson && !PersonPlurality)
                {
                    strings.Add(PersonClassName);
                }

                if (IsOrgaUnit && !OrgaUnitPlurality)
                {
                    strings.Add(OrgaUnitClassName);
                }

                return strings;
            }
        }

        /// <summary>
        /// Role type infos of one object, keyed by role type name; the first entry added for a name
        /// wins.
        /// </summary>
        internal class RoleTypeMapObjectEntry
        {
            private readonly Dictionary<string, RoleTypeInfo> _internalHash = new();

            internal bool TryAdd(string key, Func<RoleTypeInfo> factory)
            {
                // The factory is only invoked for a new key, so an existing entry is never rebuilt
                // or replaced.
                if (_internalHash.ContainsKey(key))
                {
                    return false;
                }

                _internalHash.Add(key, factory.Invoke());
                return true;
            }

            internal RoleTypeInfo GetEntry(string aRoleTypeName)
            {
                // Returns null when the role type name is unknown.
                _ = _internalHash.TryGetValue(aRoleTypeName, out RoleTypeInfo result);
                return result;
            }
        }

        /// <summary>
        /// Role type infos per object reference, plus the names of role types seen with more than
        /// one entry.
        /// </summary>
        internal class RoleTypeMap
        {
            private readonly Dictionary<AlfaReference, RoleTypeMapObjectEntry> _internalHash;
            private readonly HashSet<string> _roleTypeNamesWithMultipleEntries;

            internal RoleTypeMap(int aSize)
            {
                _internalHash = new Dictionary<AlfaReference, RoleTypeMapObjectEntry>(aSize);
                // For the first round this will not contain any data as entries have to be written. 
                // As soon as a respective entry would be added the roletype will be marked therefore
                // being aware of its multi entries nature
                // in the second roundf this list will actually contain Information on mult entries being 
                // able to adjust behavior accordingly
                _roleTypeNamesWithMultipleEntries = new HashSet<string>();
            }

            /// <summary>
            ///     Returns the existing roletype map entry for the respective object, or adds one created by the factory.
            /// </summary>
            /// <param name="aRef"></param>
            /// <param name="anObjEntryFactory"></param>
            /// <returns></returns>
            internal RoleTypeMapObjectEntry TryAdd(AlfaReference aRef,
                                         Func<RoleTypeMapObjectEntry> anObjEntryFactory)
            {
                // Returns the existing entry without invoking the factory, so repeated calls for
                // one reference share one entry.
                if (_internalHash.TryGetValue(aRef, out var entry))
                {
                    return entry;
                }

                var newEntry = anObjEntryFactory.Invoke();
                _internalHash.Add(aRef, newEntry);
                return newEntry;
            }

            /// <summary>
            ///     Returns the object entry for the specified reference. Otherwise, will return null.
            /// </summary>
            /// <param name="anObjRef">The Object Ref for which an Object Entry should be returned.</param>
            /// <returns>The Object Entry responsible for the specified object.</returns>
            internal RoleTypeMapObjectEntry GetObjEntry(AlfaReference anObjRef)
            {
                _internalHash.TryGetValue(anObjRef, out var objEntry);

                return objEntry;
            }

            internal RoleTypeInfo GetRoleTypeEntry(AlfaReference anObjRef, string aRoleTypeName)
            {
                // Null when either the object or the role type is not in the map.
                return GetObjEntry(anObjRef)?.GetEntry(aRoleTypeName);
            }

            internal bool IsRoleTypeWithMultipleEntries(string roleTypeName)
            {
                return _roleTypeNamesWithMultipleEntries.Contains(roleTypeName);
            }

            internal void TryAddMultipleEntriesRoleType(string roleTypeName)
            {
                // Adding a name twice is harmless, since the set keeps it only once.
                _roleTypeNamesWithMultipleEntries.Add(roleTypeName);
            }
        }
        /// <summary>
        ///  Groups together all information required to perform a reading of
        ///  cells for a specific Torlafen property.
        /// </summary>
        /// <param name="CellInfo">The cell info for the table cell the value will be read from</param>
        /// <param name="ObjRef">Object Reference to load the property value for</param>
        /// <param name="CellValue">The Cell's Raw Value</param>
        /// <param name="FilterDataSet">The Filter to calculate the Reference Range for</param>
        /// <param name="RangeSetup">The range setup configuration to use (e.g. from the corresponding Property Definition)</param>
        private record DeferredRangeTargetInfo(
            AlfaDataSetCellInfo CellInfo,
            AlfaReference ObjRef,
            AlfaValue CellValue,
            AlfaDataSet FilterDataSet,
            Func<AlfaDataSet, AlfaValue, AlfaDataSet> RangeSetup,
            DataSetSelMode SelectionMode);

        /// <summary>
        /// One query text with all cells waiting for the range that query produces; the bag allows
        /// concurrent additions.
        /// </summary>
        private record DeferredRangeHashRecord(string QueryText, ConcurrentBag<DeferredRangeTargetInfo> Cells);

        /// <summary>
        /// Computed Information about creating a Range Filter for a referenced property.
        /// </summary>
        /// <param name="ReturnType">The outcome of the operation. Determines whether the operation was successful or not.</param>
        /// <param name="HashKey">Calculated hash key for the queried range.</param>
        /// <param name="RangeDs">The Actual Calculated Dataset of the Range that can be selected</param>
        /// <param name="QueryText">
        /// Information about the actual query used for calculating the results. Can be used as an Identifier.
        /// </param>
        private record PropertyRangeCreationResult(PropertyRangeCreationReturnType ReturnType, string HashKey, AlfaDataSet RangeDs, string QueryText);

        private partial class CellInfoForEditingBuilder
        {
            private readonly AlfaDataSetColInfo[] colInfos;
            private readonly AlfaQueryProperty[] queryPropertiesForColumns;
            private readonly AlfaProperty[] alfaPropertiesForColumns;
            private readonly HashSet<int> colIndicesForRefArrayProps;
            private readonly AlfaStrArray dsColumns;
            private readonly DataWorkbenchEditionManager editionManager;
            private readonly EvaluationManager evaluationManager;
            private readonly AlfaSolution solution;
            private readonly AlfaDataSet dataSet;
            /// <summary>
            /// Used as a concurrent set of references; the byte value carries no meaning.
            /// </summary>
            private readonly ConcurrentDictionary<AlfaReference, byte> refsForRefImagesAccumulator;

            internal CellInfoForEditingBuilder(AlfaDataSet ds, DataWorkbenchEditionManager parent, string fullClassName)
            {
                {
                    // Starts from the manager's class; it is replaced below only when a class name
                    // is given and the dataset carries a model source.
                    AlfaClass cls = parent.aClass;
                    // Sad, but comparator class sometimes has fully qualified class name e.g. TorlafenDms:EDocument
                    if (!string.IsNullOrEmpty(fullClassName) && ds.ModelSource != null)
                    {
                        // Only the part before the first colon is used as the class name, so
                        // "TorlafenDms:EDocument" is looked up as "TorlafenDms"; a name without a
                        // colon is used whole.
                        string clsName = fullClassName.Split(':')[0];
                        // The lookup result replaces the default even when it is null, in which
                        // case the property lookup below would throw for any "Property" column.
                        cls = ds.ModelSource.FindClassByName(clsName);
                    }

                    refsForRefImagesAccumulator = new ConcurrentDictionary<AlfaReference, byte>();
                    editionManager = parent;
                    dataSet = ds;
                    dsColumns = ds.Columns;
                    evaluationManager = parent.EvManager;
                    solution = parent.Cntx.ModelSource.Solution;
                    // Column infos, query properties and Torlafen properties are all built per
                    // column index, so element i of each array describes dataset column i.
                    colInfos = dsColumns.Select((col) => ds.GetColInfo(col)).ToArray();
                    queryPropertiesForColumns =
                        Enumerable.Range(0, dsColumns.Count)
                            .Select((colIndex) => parent.GetQueryProperty(ds, colIndex, fullClassName))
                            .ToArray();

                    alfaPropertiesForColumns =
                        queryPropertiesForColumns.Select((qp) => qp?.Type == "Property"
                                ? cls.GetProperty(qp.Name)
                                : null).ToArray();
                }

                // collecting all array props' column indices. will be useful later.
                // when Dependent Property is not accessible, we must suppress check on each row of the dataset, by this  range collection will be empty.
                // and later on, sending data to frontend, all items in this collection must be removed to be able to refresh panels.
                colIndicesForRefArrayProps = new HashSet<int>();
                // Columns whose property is null, or is not a reference array, are never added to
                // this set.
                for (int colIndex = 0; colIndex < dsColumns.Count; colIndex++)
                {
                    AlfaProperty prop = alfaPropertiesForColumns[colIndex];
                    if (prop?.Type == AlfaValueType.ReferenceArray)
                    {
                        colIndicesForRefArrayProps.Add(colIndex);
                    }
                }
            }
        }
        #endregion
    }
}
