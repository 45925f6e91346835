/*
 * Three handlers, all bound to the "OnProcess" event of "ADIF_ImportHandler", load the XML
 * configuration from this executable's context and drive CentraSiteManager with the import's
 * context. The asset update builds one manager from the configuration as loaded. The two
 * synchronization handlers loop over the configured connections, sum the SynRes counts and log a
 * translated summary. Each handler catches every exception and logs it as an error instead of
 * rethrowing.
 */
namespace Briritor.Extensions.CentraSiteInterface
{
  using System;
  using System.Collections.Generic;
  using Briritor.Extensions.Helpers;
  using AlfaCore;
  using PrideRen;
  using ITPlanSolution;
  using Briritor.Extensions.CentraSiteInterface.Common;

  [AlfaClass("ADIF_ImportHandler")]
  public class CentraSiteInvoker : AlfaExecutable
  {
    /// <summary>
    /// Builds a single manager with no loop over connections, so it uses whatever connection the
    /// loaded configuration holds.
    /// </summary>
    [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
    public void UpdateCentrasiteAssests(ADIF_Import anImport, ADIF_ImportEntry anEntry)
    {
      try
      {
        var config = Common.Utility.GetXMLConfig(Cntx);
        var srManager = new CentraSiteManager(config);
        srManager.SetContext(anImport.Cntx);
        // The cast gives the null argument a static type, which selects the overload taking
        // AlfaPresentationDataSet if several exist.
        srManager.UpdateAllServiceDetailsFromSR((AlfaPresentationDataSet)null);
      }
      catch (Exception ex)
      {
        FileHelper.WriteLogs(ExtensionsTr.Translate("*** Exception while updating CentraSite assets: ", true) +
          ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR);
      }
    }
    
    [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
    public void UserSynchronization(ADIF_Import anImport, ADIF_ImportEntry anEntry)
    {
      try
      {
        var config = Common.Utility.GetXMLConfig(Cntx);
        var resultCentraSite = new List<SynRes>();
        var resultBriritor = new List<SynRes>();
        
        foreach(var conn in config.Connections)
        {
          // The shared config object is switched to the current connection before the manager is
          // built, because the manager receives the configuration at construction.
          config.aConnection = conn;
          var csManager = new CentraSiteManager(config);
          csManager.SetContext(anImport.Cntx);
          // Both directions run per connection: first CentraSite into Briritor, then Briritor into
          // CentraSite; results go to separate lists.
          resultCentraSite.Add(csManager.SynchronizeUserFromCentraSiteToBriritor());
          resultBriritor.Add(csManager.SynchronizeUserFromBriritorToCentraSite());
        }
        
        // Totals are plain sums over connections; for example, two connections reporting 3 and 2
        // synchronized users give 5. With no connections every total stays 0, and the summary
        // still logs zeros.
        int synUserCount = 0;
        int createdUserInBriritorCount = 0;
        int createdUserInCentraSiteCount = 0;
        
        // Only the CentraSite-to-Briritor results supply the synced and created-in-Briritor counts;
        // the other list supplies only created-in-CentraSite.
        foreach (var synRes in resultCentraSite)
        {
          synUserCount += synRes.SynUserCount;
          createdUserInBriritorCount += synRes.CreatedUserInBriritorCount;
        }

        foreach (var synRes in resultBriritor)
        {
          createdUserInCentraSiteCount += synRes.CreatedUserInCentraSiteCount;
        }

        // Placeholders {0}, {1} and {2} take the three totals in the order they are passed below.
        string resStr = string.Format(ExtensionsTr.Translate("*** Number of synchronized users: {0};\r\nNumber of users created in Briritor: {1};\r\nNumber of users created in CentraSite: {2};", true),
          synUserCount, createdUserInBriritorCount, createdUserInCentraSiteCount);

        FileHelper.WriteLogs(resStr, Cntx.LogWriter, QuanoLix.AlfaLogEntryType.INFO);
      }
      catch (Exception ex)
      {
        // One try block covers the whole loop, so an exception on any connection skips the
        // remaining connections and the summary log.
        FileHelper.WriteLogs(ExtensionsTr.Translate("*** Exception on user synchronization: ", true) +
          ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR);
      }
    }

    [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
    public void OrganizationSynchronization(ADIF_Import anImport, ADIF_ImportEntry anEntry)
    {
      try
      {
        var config = Common.Utility.GetXMLConfig(Cntx);
        var result = new List<SynRes>();
        
        foreach(var conn in config.Connections)
        {
          // Same per-connection pattern as user sync, one direction only: CentraSite into Briritor.
          config.aConnection = conn;
          var csManager = new CentraSiteManager(config);
          csManager.SetContext(anImport.Cntx);
          result.Add(csManager.SynchronizeOrgFromCentraSiteToBriritor());
        }
        
        int synOrgCount = 0;
        int createdOrgInBriritorCount = 0;
        
        // Each SynRes comes from the one direction run here, so both totals sum the same list.
        foreach(var synRes in result)
        {
          synOrgCount += synRes.SynOrgCount;
          createdOrgInBriritorCount += synRes.CreatedOrgInBriritorCount;
        }

        string resStr = string.Format(
            ExtensionsTr.Translate("*** Number of synchronized organizations: {0};\r\nNumber of organizations created in Briritor: {1};", true),
          synOrgCount, createdOrgInBriritorCount);

        FileHelper.WriteLogs(resStr, Cntx.LogWriter, QuanoLix.AlfaLogEntryType.INFO);
      }
      catch (Exception ex)
      {
        // As with user synchronization, a failure here stops the loop and no partial counts are
        // logged.
        FileHelper.WriteLogs(ExtensionsTr.Translate("*** Exception on organization synchronization: ", true) +
          ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR);
      }
    }
  }
}
