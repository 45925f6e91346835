/*
 * Repairs the data source names in every stored DevExpressDashboard definition so that they hold
 * report names instead of report captions. For each dashboard it parses the Definition XML and
 * reads its Connection reference. Once per connection it builds a list of (report name, caption)
 * pairs from that connection's Connection string values. Each data source value that equals a
 * caption is then replaced with the matching report name. All instances are updated inside one
 * context transaction, which receives success only if the whole loop finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using System.Xml.Linq;
using ITPlanSolution;
using ZendeLin;
using QuanoLix.Utilities;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class DevExpDashboards_Migration : AlfaExecutable
    {
        /// <summary>
        /// Checks the Dashboard Viewer definition. If the connection is not referenced, the script checks for the first available connecion and update the definitions accordingly.
        /// </summary>
        /// <param name="aHelper"></param>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateDevExpDashboards(AlfaMMDesignHelper aHelper)
        {
            // Get the model source
            AlfaModelSource ms = aHelper.MS;
            //Get the report manager
            AlfaReportManager rm = ms.ReportManager;

            //Ensure reports are loaded
            if (rm.Reports.Count == 0)
            {
                rm.ReadFromDatabase();
            }

            //connection -> (reportName, caption)[]
            IDictionary<AlfaReference, ICollection<Tuple<string, string>>> availableReportsByConnection = new Dictionary<AlfaReference, ICollection<Tuple<string, string>>>();
            //connection references that shouldn't be fixed (e.g. DatabaseViewsDatasetProvider)
            ISet<AlfaReference> connectionsWithoutReferences = new HashSet<AlfaReference>();

            bool bOk = false;
            ms.Context.StartTransaction();
            try
            {
                AlfaSql orcSql = new AlfaSql("DevExpressDashboard", String.Empty);

                var orcRefs = new AlfaInstRefArray(ms.GetDataSet(orcSql).GetRowsReferences());
                // Instances are fetched for update, and only those whose flag is Success are
                // processed below.
                ms.GetInstancesForUpdate(orcRefs);

                foreach (var instance in orcRefs.Cast<AlfaInstRef>().Where(irf => irf.Flag == IRFlag.Success).Select(irf => irf.Instance))
                {
                    string definition = ms.Context.GetStrValue(instance, "Definition");
                    if (definition.IsEmptyOrNull())
                        continue;

                    XDocument? definitionDocument = null;
                    try
                    {
                        definitionDocument = DVEXPD_PresentationObjectHandler.XDocFromString(definition);
                    }
                    catch
                    {
                        //just continue
                        continue;
                    }

                    AlfaReference connection = ms.Context.GetRefValue(instance, "Connection");
                    // Dashboards with no connection are skipped, as are those whose connection was
                    // already found to be a DatabaseViewsDatasetProvider.
                    if (connection.IsEmpty || connectionsWithoutReferences.Contains(connection))
                        continue;

                    ICollection<Tuple<string, string>> connectionRefs;

                    // The pair list is built the first time a connection is met and then cached,
                    // so later dashboards that share the connection reuse the same lookup.
                    if (!availableReportsByConnection.TryGetValue(connection, out connectionRefs))
                    {
                        var connectionInstance = ms.Context.GetInstance(connection);
                        if (null == connectionInstance)
                            continue;
                        string strStereotype = ms.Context.GetStrValue(connectionInstance, "Stereotype");

                        if ("DatabaseViewsDatasetProvider".Equals(strStereotype))
                        {
                            connectionsWithoutReferences.Add(connection);
                            continue;
                        }

                        AlfaStrCValue confLstCntr = connectionInstance.GetStrCValue("Connection");
                        // Each Connection string value is looked up as a report name and unknown
                        // names are dropped. A report with no caption uses its name as caption, so
                        // report R1 with no caption yields (R1, R1).
                        connectionRefs = confLstCntr != null && confLstCntr.Defined()
                            ? confLstCntr.Datum.Select(s => rm.GetReport(s))
                                .Where(rep => null != rep)
                                .Select(rep => Tuple.Create(rep.Name,
                                    rep.Caption.HasContent() ? rep.Caption : rep.Name)).ToArray()
                            : new Tuple<string, string>[] { };

                        availableReportsByConnection.Add(connection, connectionRefs);
                    }

                    foreach (var dataSource in DVEXPD_PresentationObjectHandler.GetDataSourceNameAttrs(definitionDocument))
                    {
                        string caption = dataSource.Value;
                        // When captions repeat, Take(1) makes the first matching report win; a
                        // value that matches no caption is left unchanged.
                        foreach (var nameForCaption in connectionRefs.Where(pair => pair.Item2 == caption).Select(pair => pair.Item1).Take(1))
                        {
                            dataSource.Value = nameForCaption;
                        }
                    }

                    definition = DVEXPD_PresentationObjectHandler.XDocToString(definitionDocument);
                    // The definition is written back even when no value changed.
                    instance.PutValue("Definition", definition);

                }


                bOk = true;
            }
            finally
            {
                // EndTransaction gets false if an exception escaped the loop, and true only after
                // every dashboard has been processed.
                ms.Context.EndTransaction(bOk);
            }
        }

    }
}
