using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Collections.Generic;
using System;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Provides a service registry manager that integrates multiple extension-based registry managers into a single unified interface.
    /// </summary>
    /// <remarks>This class is an extension of <see cref="ServiceRegistryManager"/> and designed to manage
    /// service registration and synchronization across various extensions, such as Briritor, NLobito, LDE, and MioPro. It
    /// dynamically initializes and manages extension-specific managers, handles synchronization of services, and
    /// provides methods to retrieve and update service details from registry databases.  Key features include: <list
    /// type="bullet"> <item>Dynamic initialization of extension-specific registry managers.</item> <item>Support for
    /// bulk operations like synchronization and updates across multiple registry sources.</item> <item>Integration with
    /// external systems via service previews, URLs, and detailed service metadata.</item> </list></remarks>
    [AlfaClass("SolutionManagerHandler")]
    public class GenericServiceRegistryManager : ServiceRegistryManager
    {
        /// <summary>
        /// The extension manager.
        /// </summary>
        protected AlfaExtensionManager extMan;
        /// <summary>
        /// List of supported extensions.
        /// </summary>
        protected List<AlfaExtension> SupportedExtensions = new List<AlfaExtension>();
        /// <summary>
        /// Directory of the executables.
        /// </summary>
        protected Dictionary<AlfaExtensions, AlfaExecutable> Executables = new Dictionary<AlfaExtensions, AlfaExecutable>();

        /// <summary>
        /// Gets a value indicating whether the solution manager is active.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                // The extension managers are built lazily on the first read of IsActive, so
                // nothing is loaded until a caller asks whether the manager is active. Once extMan
                // is set the block is skipped, so a failed extension is not retried later and
                // stays absent from SupportedExtensions.
                if (extMan == null)
                {
                    extMan = new AlfaExtensionManager(Cntx.ModelSource);
                    extMan.ReadXml();

                    // Registration order here sets the iteration order of SupportedExtensions.
                    // That order decides which extension wins in the first-non-empty fallbacks of
                    // CreateServiceInBriritor and GetExternalUrlFromSR.
                    InitSRManager(AlfaExtensions.CORE);
                    InitSRManager(AlfaExtensions.NLobito);
                    InitSRManager(AlfaExtensions.LDE);
                    InitSRManager(AlfaExtensions.MioPro);
                }
                // This always returns true, even when none of the four extensions could be
                // initialised. In that case every aggregate method simply loops over an empty
                // list.
                return true;
            }
        }

        /// <summary>
        /// Each check below logs the problem and returns without registering, so one misconfigured
        /// extension never blocks the others. An extension is added to SupportedExtensions and
        /// Executables only when every check passes.
        /// </summary>
        void InitSRManager(AlfaExtensions extType)
        {
            AlfaExtension reportExt = extMan.Extensions.FindByName(extType);

            //check if we have extension
            if (reportExt == null)
            {
                LogHelper.WriteError(
                    QuanoLix.LogSubjects.Settings,
                    String.Format(SolTr.Translate("The extension {0} has not been found."), extType));

                return;
            }
            //Check id extension class is defined
            if (string.IsNullOrWhiteSpace(reportExt.ConnectionClass))
            {
                LogHelper.WriteError(
                    QuanoLix.LogSubjects.Settings,
                    String.Format(SolTr.Translate("Extension {0} class not found"), reportExt.Name)
                    );

                return;
            }
            //Check of the extension connection class could be found in the database

            int cId = Cntx.GetClassId(reportExt.ConnectionClass);
            if (cId == -1)
            {
                LogHelper.WriteError(
                    QuanoLix.LogSubjects.Settings,
                    String.Format(SolTr.Translate("Extension {0} class {1} not found"), reportExt.Name, reportExt.ConnectionClass)
                    );

                return;
            }

            // An extension whose connection class exists but has no records is skipped with a
            // warning rather than an error. It therefore never takes part in synchronisation.
            if (Cntx.ModelSource.GetRecordsCount(cId) == 0)
            {
                //Solve the problem for empty connectors until all customers are updated
                LogHelper.WriteWarning(QuanoLix.LogSubjects.Settings,
                    String.Format(SolTr.Translate("Extension {0} connections not found"), reportExt.Name)
                    );
                return;
            }
            //Create a service registry manager for it
            AlfaExecutable pe = extMan.CreateSolutionManager<ServiceRegistryManager>(reportExt, "ServiceRegistryManager");

            if (pe == null)
            {
                LogHelper.WriteError(QuanoLix.LogSubjects.Settings, String.Format(SolTr.Translate("Extension {0} handler could not be created"), reportExt.Name)
                    );
                return;
            }
            // SupportedExtensions and Executables are filled together, so every listed extension
            // has a key in Executables. The indexer lookups elsewhere rely on that. Calling this
            // twice for the same extension name would throw from Dictionary.Add.
            SupportedExtensions.Add(reportExt);
            Executables.Add(reportExt.Name, pe);
        }
        /// <summary>
        /// Retrieves the list of extension connections used for synchronizing registry data from all supported extensions.
        /// </summary>
        /// <param name="conns">The list to populate with extension connections used for registry synchronization.</param>
        public override void GetSynchConnections(List<AlfaExtensionConnection> conns)
        {
            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;

                if(sm != null)
                    sm.GetSynchConnections(conns);
            }
        }

        /// <summary>
        /// This tags every row with its owning extension. The dispatch methods below match
        /// ds[iRow].Tag against an extension Name to route a row back to the registry it came from.
        /// </summary>
        new void SetExtensionInfo(AlfaExtension ext, AlfaDataSet ds)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                ds[i].Tag = ext;
            }
        }

        /// <summary>
        /// Creates a service in the Briritor environment based on the specified component reference and dataset row.
        /// </summary>
        /// <param name="compRef">A reference to the component from which the service will be created. Cannot be null or invalid.</param>
        /// <param name="ds">The dataset containing the service details. Each row defines attributes for the service to be created.</param>
        /// <param name="iRow">The row index in the dataset corresponding to the service being created.</param>
        /// <returns>An <see cref="AlfaReference"/> object representing the created service, or <see cref="AlfaReference.Empty"/> if the service could not be created.</returns>
        public override AlfaReference CreateServiceInBriritor(AlfaReference compRef, AlfaDataSet ds, int iRow)
        {
            AlfaReference retRef = AlfaReference.Empty;

            // Rows whose Tag matches a supported extension's Name go straight to that extension.
            // Untagged rows fall through to the loop below.
            AlfaExtension ext = SupportedExtensions.Where(s => s.Name.Equals(ds[iRow].Tag)).FirstOrDefault();

            if (ext != null)
            {
                retRef = (Executables[ext.Name] as ServiceRegistryManager).CreateServiceInBriritor(compRef, ds, iRow);
            }
            else
            {
                // When no owner is known, each extension is tried in registration order and the
                // first non-empty reference is returned. If all extensions fail, the result is
                // AlfaReference.Empty.
                for (int i = 0; i < SupportedExtensions.Count; i++)
                {
                    ext = SupportedExtensions[i];

                    ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;
                    if (sm != null)
                    {
                        retRef = sm.CreateServiceInBriritor(compRef, ds, iRow);
                        // Only this fallback path checks for empty. On the direct path the owner's
                        // result is returned as is, even when it is empty.
                        if (retRef.IsEmpty == false)
                        {
                            return retRef;
                        }
                    }
                }
            }

            return retRef;
        }
        /// <summary>
        /// Retrieves the external URL associated with a specific row in the provided dataset.
        /// </summary>
        /// <param name="ds">The dataset containing the data to evaluate.</param>
        /// <param name="iRow">The zero-based index of the row in the dataset to process.</param>
        /// <returns>The external URL associated with the specified row, or an empty string if no URL is found.</returns>
        public override String GetExternalUrlFromSR(AlfaDataSet ds, int iRow)
        {
            String retVal = "";

            // IsTree is set on the caller's dataset before the lookup. This side effect remains on
            // ds whatever the outcome.
            ds.IsTree = true;

            AlfaExtension ext = SupportedExtensions.Where(s => s.Name.Equals(ds[iRow].Tag)).FirstOrDefault();

            if (ext != null)
            {
                retVal = (Executables[ext.Name] as ServiceRegistryManager).GetExternalUrlFromSR(ds, iRow);
            }
            else
            {
                for (int i = 0; i < SupportedExtensions.Count; i++)
                {
                    ext = SupportedExtensions[i];

                    ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;
                    if (sm != null)
                    {
                        retVal = sm.GetExternalUrlFromSR(ds, iRow);
                        // A whitespace-only URL counts as not found, so the next extension is
                        // tried. If none succeed, the last extension's value is returned, which
                        // may be empty or whitespace.
                        if (String.IsNullOrWhiteSpace(retVal) == false)
                        {
                            return retVal;
                        }
                    }
                }
            }


            return retVal;
        }
        /// <summary>
        /// Retrieves a preview of the service associated with a specific row in the provided dataset.
        /// </summary>
        /// <param name="ds">The dataset containing the service or data to be previewed.</param>
        /// <param name="iRow">The zero-based index of the row in the dataset to preview.</param>
        /// <returns>An <see cref="AlfaDataSet"/> object containing the preview of the specified service or data, or <see
        /// langword="null"/> if no preview is available.</returns>
        public override AlfaDataSet GetServicePreview(AlfaDataSet ds, int iRow)
        {
            // Previews have no fallback. A row whose Tag matches no supported extension yields
            // null.
            AlfaExtension ext = SupportedExtensions.Where(s => s.Name.Equals(ds[iRow].Tag)).FirstOrDefault();

            if (ext != null)
            {
                return (Executables[ext.Name] as ServiceRegistryManager).GetServicePreview(ds, iRow);
            }

            return null;
        }
        /// <summary>
        /// Retrieves service details from a service registry and populates the provided dataset.
        /// </summary>
        /// <param name="anObject">The presentation dataset to populate with service details. Must not be null.</param>
        /// <param name="conns">The references to service registry connectors used to fetch the services. Must not be null.</param>
        /// <param name="orgaIDs">A list of organization IDs to filter the services. Must not be null, but can be empty.</param>
        /// <param name="userIDs">A list of user IDs to filter the services. Must not be null, but can be empty.</param>
        /// <returns>An <see cref="ErrorState"/> object containing the result of the operation, including any errors that
        /// occurred during the retrieval process.</returns>
        public override ErrorState GetServicesFromSR(AlfaPresentationDataSet anObject, AlfaRefArray conns, List<string> orgaIDs, List<string> userIDs)
        {
            ErrorState retVal = new ErrorState();
            // A fresh tree dataset replaces whatever anObject held before. Every extension then
            // adds its services into this same shared dataset in turn, so its rows can come from
            // several registries.
            anObject.DataSet = Cntx.CreateDataSet("", "");

            anObject.DataSet.IsTree = true;

            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;

                if (sm != null)
                {
                    ErrorState regres = sm.GetServicesFromSR(anObject, conns, orgaIDs, userIDs);

                    // A null result from an extension is dropped, so retVal.Details holds one
                    // entry per extension that reported a state, not one per extension.
                    if (regres != null)
                    {
                        retVal.Details.Add(regres);
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Retrieves the deviation details from a specified master and populates the provided presentation dataset.
        /// </summary>
        /// <remarks>This method delegates the retrieval of deviation details to the service registry
        /// manager of each supported extension and collects their error states.</remarks>
        /// <param name="anObject">The presentation dataset to populate with the deviation details. Cannot be <see langword="null"/>.</param>
        /// <param name="serRef">The reference to the service registry object used to identify the master. Must be a valid reference.</param>
        /// <returns>An <see cref="ErrorState"/> object whose details hold the error states returned by the extensions.</returns>
        public override ErrorState GetMasterDeviationDetails(AlfaPresentationDataSet anObject, AlfaReference serRef)
        {
            ErrorState retVal = new ErrorState();
            // As in GetServicesFromSR, any previous dataset is replaced and all extensions write
            // into the single new tree dataset.
            anObject.DataSet = Cntx.CreateDataSet("", "");

            anObject.DataSet.IsTree = true;

            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;

                if (sm != null)
                {
                    ErrorState regres = sm.GetMasterDeviationDetails(anObject, serRef);

                    if (regres != null)
                    {
                        retVal.Details.Add(regres);
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Rescans the registry and updates the data set with the latest service information.
        /// </summary>
        /// <param name="alfaDS">An <see cref="AlfaDataSet"/> containing the data set to be updated with rescanned services.</param>
        /// <returns>An <see cref="ErrorState"/> object containing the result of the rescan operation.</returns>
        public override ErrorState RescanServices(AlfaDataSet alfaDS)
        {
            ErrorState retVal = new ErrorState();

            alfaDS.IsTree = true;

            // The SR_ServiceKey column is removed before any extension rescans. Each extension
            // then works on the dataset without that column, whatever the caller passed in.
            if (alfaDS.Columns.Contains("SR_ServiceKey"))
                alfaDS.RemoveColumn("SR_ServiceKey");

            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;

                if (sm != null)
                {
                    ErrorState regres = sm.RescanServices(alfaDS);

                    if (regres != null)
                    {
                        retVal.Details.Add(regres);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Synchronizes services based on the specified references and action information.
        /// </summary>
        /// <remarks>This method processes synchronization requests by iterating through supported
        /// extensions  and delegating the synchronization logic to the appropriate service registry manager. If the 
        /// <paramref name="anInfo"/> parameter contains a <see cref="AlfaExtensionConnection"/>,  only the
        /// corresponding extension will be synchronized.  The method aggregates results from all applicable extensions
        /// and returns a combined  list of references.</remarks>
        /// <param name="refs">The references of the Briritor services to be synchronized.</param>
        /// <param name="anInfo">Information about the action to be performed, including optional extension-specific details.</param>
        /// <returns>An <see cref="AlfaRefArray"/> containing the references of the synchronized services.</returns>
        public override AlfaRefArray SynchronizeServices(AlfaRefArray refs, AlfaActionInfo anInfo)
        {
            AlfaRefArray retVal = new AlfaRefArray();
            // A connection in anInfo.Tag limits synchronisation to the extension whose Name equals
            // conn.Extension. Without one, every supported extension synchronises the same refs.
            var conn = anInfo.Tag as AlfaExtensionConnection;

            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                if (conn == null || ext.Name == conn.Extension)
                {
                    ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;

                    if (sm != null)
                    {

                        AlfaRefArray res = sm.SynchronizeServices(refs, anInfo);
                        // Results from all matching extensions are merged into a single array.
                        retVal.Adjoin(res);
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Retrieves the available connections associated with the provided references.
        /// </summary>
        /// <remarks>This method iterates through all supported extensions and invokes their
        /// corresponding  <see cref="ServiceRegistryManager"/> implementation to retrieve connection details. The
        /// provided  <paramref name="refs"/> parameter is updated in place with the discovered connections.</remarks>
        /// <param name="refs">A reference collection used to store the available connections.  This parameter is populated with the
        /// connections retrieved by the service registry managers.</param>
        public override void GetAvailableConnections(AlfaRefArray refs)
        {
            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                (Executables[ext.Name] as ServiceRegistryManager).GetAvailableConnections(refs);
            }
        }
        /// <summary>
        /// Updates all service details from the service registry and applies the changes to the specified dataset.
        /// </summary>
        /// <remarks>This method iterates through all supported extensions and invokes their respective
        /// service registry managers to update service details. The error state returned by each extension is
        /// added to the returned <see cref="ErrorState"/> object.</remarks>
        /// <param name="anObject">The presentation dataset to be updated with the latest service details.</param>
        /// <returns>An <see cref="ErrorState"/> object containing the result of the update operation,  including any errors
        /// encountered during the process.</returns>
        public override ErrorState UpdateAllServiceDetailsFromSR(AlfaPresentationDataSet anObject)
        {
            ErrorState retVal = new ErrorState();

            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;

                if (sm != null)
                {
                    ErrorState regres = sm.UpdateAllServiceDetailsFromSR(anObject);

                    if (regres != null)
                    {
                        retVal.Details.Add(regres);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Updates the registry services based on the provided references.
        /// </summary>
        /// <remarks>This method iterates through registered extensions and invokes their respective
        /// service registry managers to update the registry services.</remarks>
        /// <param name="refs">An array of references that specify the services to be updated. Cannot be null.</param>
        /// <returns>The total number of services updated across all registered extensions.</returns>
        public override int UpdateServicesInSR(AlfaRefArray refs)
        {
            int retVal = 0;
            for (int i = 0; i < SupportedExtensions.Count; i++)
            {
                AlfaExtension ext = SupportedExtensions[i];

                ServiceRegistryManager sm = Executables[ext.Name] as ServiceRegistryManager;

                if (sm != null)
                {
                    // The result is the sum of the per-extension counts, for example 3 from one
                    // registry and 2 from another gives 5. Every extension receives the full refs
                    // array.
                    retVal += sm.UpdateServicesInSR(refs);
                }
            }
            return retVal;
        }
    }

}
