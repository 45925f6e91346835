/*
 * Works out whether the user changed a class's visible query columns. It does this by comparing
 * the originally configured columns against either a per-class list held in the dictionary or the
 * rows marked Selected in a properties data set. Equality for this comparison uses a private
 * comparer over four string fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using AlfaCore;

namespace PrideRen.SubViews.PresObjButtonOpSubviews;

internal class DataSetCustomizeViewResultHelper
{
    /// <summary>
    /// Treats two query properties as equal only when Type, Name, ClassName and ClassAlias all
    /// match ordinally, which is case-sensitive. Two nulls count as equal.
    /// </summary>
    private class QueryPropertyComparerByTypeNameClassNameAndAlias : IEqualityComparer<AlfaQueryProperty>
    {
        public bool Equals(AlfaQueryProperty? x, AlfaQueryProperty? y)
        {
            if (x is null && y is null)
            {
                return true;
            }
            else if (x is null || y is null)
            {
                return false;
            }
            else
            {
                return 
                    x.Type.Equals(y.Type, StringComparison.Ordinal)
                    && x.Name.Equals(y.Name, StringComparison.Ordinal)
                    && x.ClassName.Equals(y.ClassName, StringComparison.Ordinal)
                    && x.ClassAlias.Equals(y.ClassAlias, StringComparison.Ordinal);
            }
        }

        public int GetHashCode([DisallowNull] AlfaQueryProperty obj)
        {
            // Hashes the same four fields that Equals compares, so properties that compare equal
            // also produce equal hashes.
            return HashCode.Combine(obj.Type, obj.Name, obj.ClassName, obj.ClassAlias);
        }
    }


    /// <summary>
    /// Keyed by qualified class name; a list stored here is used in place of the data set
    /// selection.
    /// </summary>
    private readonly Dictionary<string, AlfaQueryProperty[]> customizedVisibleColumnsByClass = new();
    private readonly IEqualityComparer<AlfaQueryProperty> comparer = new QueryPropertyComparerByTypeNameClassNameAndAlias();

    /// <summary>
    /// Returns the new list together with a flag that is true when it differs from the original in
    /// members or in order. For example, original [A, B] against selected [B, A] gives isModified
    /// true.
    /// </summary>
    internal (bool isModified, AlfaQueryProperty[] newVisibleProperties) GetCustomizationResult(string qualifiedClassName, IEnumerable<AlfaQueryProperty> originalConfiguredVisibleColumns, AlfaDataSet propertiesDataSet)
    {
        if (!this.customizedVisibleColumnsByClass.TryGetValue(qualifiedClassName, out var newList))
        {
            // Looks up the "Selected" column index once, then keeps each row whose value there is
            // true and takes the AlfaQueryProperty held in that row's Tag, preserving row order.
            var selectedColIndex = propertiesDataSet.GetColIndex("Selected");
            newList = propertiesDataSet.Rows
                .Where(row => row.GetBool(selectedColIndex))
                .Select(row => (AlfaQueryProperty)row.Tag)
                .ToArray();
        }

        // Uses the four-field comparer, so original and new lists that are equal by those fields
        // in the same order yield false.
        return (
            originalConfiguredVisibleColumns.SequenceEqual(newList, comparer) != true,
            newList);
    }
}
