/*
 * Keeps a data workbench's stored filter in step with the dataset it filters, within the
 * client-side state of the DataSet perspective. UpdateFilterInClientSideState stores a new filter
 * together with the set of row references it matches, and before that it calls
 * CheckAndAdaptFilteredColumns to drop conditions whose column index is past the dataset's last
 * column. Both write the state back through Cnfg and then report it through
 * RuntimeDataWorkbenchManager.UpdateUsage. IsFiltered reads the same stored state, and GetColIndex
 * resolves column names through a caller-owned cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

using Microsoft.Extensions.DependencyInjection;

using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.DataWorkbench;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// Any exception is logged at debug level and swallowed, so a filter of an unexpected shape
        /// leaves the state as it was.
        /// </summary>
        public void CheckAndAdaptFilteredColumns(DatasetClientSideStateInternal clientState, AlfaDataSet ds)
        {
            try
            {
                // Stays false unless a condition was removed, so the state is written back and
                // usage updated only on change.
                bool doReset = false;
                if (clientState?.IsFilterApplied == true)
                {
                    List<Object> filters = clientState.FilterValue as List<Object>;
                    if (filters != null)
                    {
                        // A three-element list whose head is a string is one condition, while any
                        // other shape is read as a list of JArray conditions.
                        if (filters.Count == 3 && filters[0] is string)
                        {
                            string filter = filters[0] as string;
                            if (filter != null)
                            {
                                int index = -1;
                                string tmp = "";
                                // Only the second "_"-separated token is parsed as the column
                                // index, so "x_5" yields 5; with no underscore tmp stays empty,
                                // TryParse fails and the condition is kept.
                                string[] tokens = filter.Split("_");
                                if (tokens.Length > 1)
                                {
                                    tmp = tokens[1];
                                }
                                if (int.TryParse(tmp, out index) == true)
                                {
                                    // With 4 columns the last index is 3, so index 5 counts as out
                                    // of range and the whole single condition is cleared, leaving
                                    // an empty but non-null list.
                                    if (index > ds.Columns.Count - 1)
                                    {
                                        // Remove all
                                        doReset = true;
                                        filters.Clear();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Walking backwards keeps the positions of not-yet-visited elements
                            // valid while elements are removed.
                            for (int i = filters.Count - 1; i >= 0; i--)
                            {
                                JArray subfilter = filters[i] as JArray;
                                if (subfilter is not null && subfilter.Count > 0)
                                {
                                    JValue value = subfilter[0] as JValue;
                                    if (value != null)
                                    {
                                        string filter = value.Value as string;
                                        if (filter != null)
                                        {
                                            int index = -1;
                                            string tmp = "";
                                            string[] tokens = filter.Split("_");
                                            if (tokens.Length > 1)
                                            {
                                                tmp = tokens[1];
                                            }
                                            if (int.TryParse(tmp, out index) == true)
                                            {
                                                if (index > ds.Columns.Count - 1)
                                                {
                                                    // Remove that one
                                                    doReset = true;
                                                    filters.RemoveAt(i);

                                                    // The element before a removed condition goes with
                                                    // it. The extra decrement together with the loop's
                                                    // own skips that element and lands on the next
                                                    // condition. A condition at position 0 takes the
                                                    // element after it instead.
                                                    if (i > 0)
                                                    {
                                                        i--;
                                                        filters.RemoveAt(i);
                                                    }
                                                    else if (filters.Count > 0)
                                                    {
                                                        filters.RemoveAt(0);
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
                // The state is saved against CurrentPerspective, not the DataSet perspective
                // looked up by the other methods.
                if (doReset)
                {
                    Cnfg.SetClientSideStateForPerspective(clientState, CurrentPerspective);
                    this.MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, this.MS.User?.Reference, Cnfg, false, Def.ConfigName, PersistChanges);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
            }
        }

        public void UpdateFilterInClientSideState(IList filter, AlfaPresentationObject po)
        {
            // Without a presentation object nothing is changed, not even a clear request.
            if (po == null)
            {
                return;
            }

            DataWorkbenchPerspectiveDef pd = Cnfg.Perspectives.Find(x => x.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
            DatasetClientSideStateInternal clientState = Cnfg.GetClientSideStateForPerspective(pd, MS!.DataCulture);

            // A null filter clears both the filter and its matching row references.
            if (filter == null)
            {
                clientState.FilterValue = null;
                clientState.FilteredRefs = null;
            }
            else
            {
                // Get normal visual table dataset
                AlfaDataSet ds = GetTableVisualizationDataSet(po, null, true);
                // Runs against the filter still stored in clientState, before it is replaced by
                // the new one below.
                CheckAndAdaptFilteredColumns(clientState, ds);

                DataShapingHelper dataShaping = MS!.ServiceProvider.GetRequiredService<DataShapingHelper>();
                var arr = dataShaping.GetFilteredDataRowReferences(filter, ds, MS);
                // A null result from the filtering helper becomes an empty set, so FilteredRefs is
                // non-null whenever a filter is stored.
                HashSet<AlfaReference> refs = arr?.ToHashSet() ?? new HashSet<AlfaReference>();

                clientState.FilterValue = filter;
                clientState.FilteredRefs = refs;
            }

            // The updated state must be written back through Cnfg before UpdateUsage so the
            // reported configuration carries it.
            Cnfg.SetClientSideStateForPerspective(clientState, pd);

            this.MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, this.MS.User?.Reference, Cnfg, false, Def.ConfigName, PersistChanges);
        }

        public bool IsFiltered()
        {
            DataWorkbenchPerspectiveDef pd = Cnfg.Perspectives.Find(x => x.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
            DatasetClientSideStateInternal clientState = Cnfg.GetClientSideStateForPerspective(pd, MS!.DataCulture);
            // Any stored filter counts, including a list emptied by CheckAndAdaptFilteredColumns.
            return clientState?.FilterValue != null;
        }

        /// <summary>
        /// Null dictionary or dataset, or an empty name, returns -1 without touching the cache.
        /// </summary>
        private int GetColIndex(Dictionary<string, int> colIndexDict, AlfaDataSet ds, string colName)
        {
            if(colIndexDict == null || string.IsNullOrEmpty(colName) || ds == null)
            {
                return -1;
            }
            int idx = -1;
            if(colIndexDict.TryGetValue(colName, out idx))
            {
                return idx;
            }
            // Whatever the dataset returns is cached, so later lookups of the same name skip the
            // dataset even when the name was not found.
            idx = ds.GetColIndex(colName);
            colIndexDict[colName] = idx;
            return idx;
        }
    }
}
