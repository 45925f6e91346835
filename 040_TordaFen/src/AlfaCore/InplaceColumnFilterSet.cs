/*
 * Holds the in-place filters of a grid, one per filterable column and found by column index.
 * CreateFilters builds a fresh filter for each visible end column that can be filtered.
 * MergeInplaceFilters keeps an existing set only if it covers exactly the same columns, and
 * otherwise replaces it with that fresh set. ApplyInplaceFilters passes a row only if every
 * non-empty filter on a visible column accepts the row's translated cell text.
 */
using QuanoLix;
using FlexCel.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AlfaCore
{
    [XmlRoot(ElementName = "InplaceColumnFilterSet")]
    public class InplaceColumnFilterSet : List<InplaceColumnFilter>
    {
        /// <summary>
        /// Stored for callers. MergeInplaceFilters sets it to null whenever no filter in the set is
        /// non-empty.
        /// </summary>
        private Tuple<List<int>, List<int>> filteredColWidths;

        public InplaceColumnFilterSet()
            : base()
        {

        }

        public InplaceColumnFilterSet(int capacity)
            : base(capacity)
        {

        }

        public Tuple<List<int>, List<int>> FilteredColWidths
        {
            get { return this.filteredColWidths; }
            set { filteredColWidths = value; }
        }

        /// <summary>
        /// Returns the first filter with the given column index, or null when there is none.
        /// </summary>
        public InplaceColumnFilter GetByColIndex(int aColINdex)
        {
            InplaceColumnFilter res = null;

            for (int i = 0; i < this.Count; i++)
            {
                InplaceColumnFilter filter = this[i];
                if (filter.ColIndex == aColINdex)
                {
                    res = filter;
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Prvo se uzme referentni set InplaceColumnFilter-a na osnovu grida, a onda se uporede jedan sa drugim. U slucaju razlike prepisuje se filter iz data setove strukture, jer je interno
        /// moglo doci do promjene u matrici (npr promjena pivot tabele).
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="inplFilters"></param>
        public static void MergeInplaceFilters(AlfaDataSet ds, InplaceColumnFilterSet inplFilters)
        {
            // Only column indices are compared, not filter settings. For example, filters on
            // columns 1 and 3 against filterable columns 1, 3 and 4 count as a change, so the
            // whole set becomes three new filters, and any pattern set before is lost.
            InplaceColumnFilterSet referentSet = InplaceColumnFilterSet.CreateFilters(ds.Info);
            bool bChanged = false;

            for (int i = inplFilters.Count - 1; i >= 0; i--)
            {
                InplaceColumnFilter f = inplFilters[i];
                if (referentSet.GetByColIndex(f.ColIndex) == null)
                {
                    bChanged = true;
                    break;
                }
            }

            for (int i = 0; i < referentSet.Count; i++)
            {
                InplaceColumnFilter f = referentSet[i];
                if (inplFilters.GetByColIndex(f.ColIndex) == null)
                {
                    bChanged = true;
                    break;
                }
            }

            if (bChanged)
            {
                inplFilters.Clear();
                for (int i = 0; i < referentSet.Count; i++)
                {
                    InplaceColumnFilter f = referentSet[i];
                    inplFilters.Add(f);
                }
            }

            if (!inplFilters.HasApplicableFilters())
                inplFilters.FilteredColWidths = null;

        }

        public void ClearAllFilters()
        {
            for (int i = 0; i < this.Count; i++)
                this[i].Clear();
        }

        /// <summary>
        /// The filters are combined with AND: the first non-empty filter on a visible column that
        /// rejects the value ends the check. A row with no such filters always passes.
        /// </summary>
        public static bool ApplyInplaceFilters(AlfaDataSet ds, InplaceColumnFilterSet inplFilters, AlfaDataSetRow aRow)
        {
            bool bFitsFilter = true;

            for (int i = 0; i < inplFilters.Count; i++)
            {
                InplaceColumnFilter filter = inplFilters[i];

                if (!filter.IsEmpty)
                {
                    AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(filter.ColIndex);
                    if (colInfo.IsVisible)
                    {
                        string str = aRow.Values[colInfo.ColIndex].ToTranslatedString();
                        if (!filter.Apply(str))
                        {
                            bFitsFilter = false;
                            break;
                        }
                    }
                }
            }

            return bFitsFilter;
        }

        /// <summary>
        /// The result shares the filter objects with this set instead of copying them.
        /// </summary>
        public InplaceColumnFilterSet GetApplicableFilters()
        {
            InplaceColumnFilterSet res = new InplaceColumnFilterSet(this.Count);

            for (int i = 0; i < this.Count; i++)
            {
                InplaceColumnFilter filter = this[i];

                if (!filter.IsEmpty)
                    res.Add(filter);
            }

            return res;
        }

        public bool HasApplicableFilters()
        {
            bool bRes = false;

            for (int i = 0; i < this.Count; i++)
            {
                InplaceColumnFilter filter = this[i];

                if (!filter.IsEmpty)
                {
                    bRes = true;
                    break;
                }
            }

            return bRes;
        }

        /// <summary>
        /// True as soon as one visible end column passes CanHaveFilter, and false for a null data
        /// set or a data set with no info.
        /// </summary>
        public static bool CanHaveInplaceFilters(AlfaDataSet ds)
        {
            bool bHasInplaceFilters = false;

            if (ds != null && ds.Info != null)
            {
                AlfaDataSetColInfoArray visEndColInfos = ds.Info.GetVisibleEndColumns();
                InplaceColumnFilterSet inplaceFilters = new InplaceColumnFilterSet(visEndColInfos.Count);

                for (int i = 0; i < visEndColInfos.Count; i++)
                {
                    if (InplaceColumnFilterSet.CanHaveFilter(visEndColInfos[i]))
                    {
                        bHasInplaceFilters = true;
                        break;
                    }
                }
            }

            return bHasInplaceFilters;
        }

        /// <summary>
        /// Columns that cannot have a filter get none, so the set may hold fewer filters than there
        /// are visible end columns.
        /// </summary>
        public static InplaceColumnFilterSet CreateFilters(AlfaDataSetInfo anInfo)
        {
            AlfaDataSetColInfoArray visEndColInfos = anInfo.GetVisibleEndColumns();
            InplaceColumnFilterSet inplaceFilters = new InplaceColumnFilterSet(visEndColInfos.Count);

            for (int i = 0; i < visEndColInfos.Count; i++)
            {
                InplaceColumnFilter colFilter = CreateInplaceFilter(visEndColInfos[i]);

                if (colFilter != null)
                    inplaceFilters.Add(colFilter);
            }

            return inplaceFilters;
        }

        public static InplaceColumnFilter CreateInplaceFilter(AlfaDataSetColInfo aColInfo)
        {
            InplaceColumnFilter colFilter = null;

            if (CanHaveFilter(aColInfo))
                colFilter = new InplaceColumnFilter(aColInfo.ColIndex);

            return colFilter;
        }

        /// <summary>
        /// A column with visible sub-columns cannot be filtered, and neither can any of the five
        /// listed sub-types. Every other sub-type can.
        /// </summary>
        public static bool CanHaveFilter(AlfaDataSetColInfo aColInfo)
        {
            bool bCanHaveFilter = true;

            if (aColInfo.HasVisibleSubColumns())
                bCanHaveFilter = false;
            else
            {
                switch (aColInfo.SubType)
                {
                    case AlfaDataSetColSubType.Icon:
                    case AlfaDataSetColSubType.SysIcon:
                    case AlfaDataSetColSubType.Action:
                    case AlfaDataSetColSubType.WriteOnlySmall:
                    case AlfaDataSetColSubType.WriteOnlyBig:
                        bCanHaveFilter = false;
                        break;
                }
            }

            return bCanHaveFilter;
        }
    }
}
