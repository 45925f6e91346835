/*
 * Builds per-cell editing information for one property-table row, then loads image data for
 * references gathered along the way. BuildCellInfoForEditing reads the row's access rights and
 * marks the row editable or read-only. It then walks the columns that have both a query property
 * and column info, and dispatches on the property type to the edition manager's cell generators.
 * On read-only rows, only role and property cells are generated, and then they are locked.
 * References from RefImage property cells go into a shared accumulator, which LoadImagesHash later
 * turns into class-name and image-property hashes.
 */
#nullable enable
using AlfaCore;
using QuanoLix;
using PrideRen.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using DevExpress.Data;

namespace PrideRen.DataWorkbench;


public partial class DataWorkbenchEditionManager
{
    #region private classes
    /// <summary>
    /// This class contains all the logic to create CellInfo for Property Table rows.
    /// </summary>
    private partial class CellInfoForEditingBuilder
    {
        internal void BuildCellInfoForEditing(AlfaDataSetRow aRow)
        {
            // The cast throws if the tag holds a non-string object, so such rows fail before the
            // row is touched.
            _ = (string)aRow.Tag!;
            // A row with no rights entry falls back to Read, so it ends up read-only.
            AccessRights currentRights = editionManager.GetInstanceRightsFromHash(aRow.Reference) ?? AccessRights.Read;
            bool canEditInstance = currentRights.HasFlag(AccessRights.Edit);
            aRow.CanEditInstance = canEditInstance;
            aRow.IsReadOnly = !canEditInstance;
            // The Delete right is checked separately from Edit, so a read-only row can still be
            // deletable.
            if (currentRights.HasFlag(AccessRights.Delete))
            {
                aRow.AddCategory(CanDeleteCategory);
            }             
            var (currentClass, fullClassName, _, _) = editionManager.GetCurrentClassFromRowTag(aRow);
            for (int colIndex = 0; colIndex < dsColumns.Count; colIndex++)
            {
                var queryProperty = queryPropertiesForColumns[colIndex];
                if (queryProperty is null)
                    continue;
                var colInfo = colInfos[colIndex];
                var alfaProp = alfaPropertiesForColumns[colIndex];
                if(colInfo is null)
                    continue;
                // Property columns whose property is unknown or not editable get no generated cell
                // on either path.
                if (queryProperty.Type == "Property" && (alfaProp is null || !ValueFieldFactoryHelper.IsPropEditable(alfaProp)))
                    continue;
                var reference = aRow.Reference;
                var cellInfo = aRow.GetCellInfo(colIndex);
                // Role and property cells are still generated here so they can show their values.
                // The cell info is then fetched again because the generator writes into the row.
                // GenericAttribute and indicator cells keep whatever cell info they already had.
                if(!canEditInstance)
                {
                    if (queryProperty is not null)
                    {
                        if (queryProperty.Type == "RoleType")
                        {
                            editionManager.GenerateRoleCellInfo(currentClass, dataSet, queryProperty, aRow, colIndex);
                            cellInfo = aRow.GetCellInfo(colIndex);
                        }
                        else if (queryProperty.Type == "Property")
                        {
                            editionManager.GenerateClassPropertyCellForEditing(currentClass, alfaProp!, reference, aRow, colIndex);
                            cellInfo = aRow.GetCellInfo(colIndex);
                        }
                    }
                    // make the cell read-only.
                    if(cellInfo is not null)
                        cellInfo.ReadOnly = true;
                    continue;
                }
                // Process Cell based on the actual query property type.

                switch (queryProperty.Type)
                {
                    case "GenericAttribute":
                        editionManager.GenerateGenericAttributeEditableCellInfo(currentClass, fullClassName, dataSet, queryProperty, aRow, colIndex);
                        break;
                    case "Property":
                        {
                            editionManager.GenerateClassPropertyCellForEditing(currentClass, alfaProp!, reference, aRow, colIndex);
                            if (alfaProp!.Type == AlfaValueType.RefImage)
                            {
                                foreach (AlfaReference refImgRef in aRow.GetCellReferences(colIndex))
                                {
                                    // Only the keys are used, so the accumulator acts as a set: a
                                    // reference seen in many rows is loaded once.
                                    refsForRefImagesAccumulator.TryAdd(refImgRef, default);
                                }
                            }
                            break;
                        }
                    case IndicatorClassName:
                        var indViz = solution.GetIndicatorVisualization(queryProperty.Name);
                        // Inside the switch, continue moves to the next column, so this column
                        // gets no indicator cell.
                        if (indViz is null)
                            continue;
                        var indType = evaluationManager.GetIndicatorType(indViz.IndTypeRef);
                        if (indType is null)
                            continue;
                        editionManager.GenerateIndicatorCellInfo(queryProperty, indType, aRow, colIndex, () => colInfo, false);
                        break;
                    case "RoleType":
                        {
                            editionManager.GenerateRoleCellInfo(currentClass, dataSet, queryProperty, aRow, colIndex);
                            break;
                        }
                }
            }
        }

        internal void LoadImagesHash()
        {
            // The keys are copied into an array so both loads work on the same set of references.
            IEnumerable<AlfaReference> refsForImagesHash = refsForRefImagesAccumulator.Keys.ToArray();
            editionManager.LoadClassFullnameHash(refsForImagesHash);
            editionManager.LoadImagePropertiesHash(refsForImagesHash, dataSet);
        }
    }

    #endregion

    private enum PropertyRangeCreationReturnType
    {
        NoRange = 0,
        DeferredRange = 1,
        RangeCreated = 2,
    }
}
