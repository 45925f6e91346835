/*
 * Design scripts run during a model upgrade. Two of them hand the before-update and after-update
 * migration steps to the migration handler of each extension, logging a failure in one extension
 * and going on with the next. The other two move CentraSite connection settings from the
 * CentraSiteManager XML definition into data. CreateDefaultCentraSiteConnection_1000 creates one
 * CentraSite_DBConnection instance from the first Connection element. UpdateTo10010 creates
 * IntegrationConnectionUsage instances for org units, services and persons that carry a service
 * registry key, using the connection named in the XML or stored data and otherwise the first
 * CentraSite_DBConnection.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ITPlanSolution;

#endregion

namespace ITPlanMigration
{
  [AlfaClass("ScriptHandler")]
  public class ExtensionMigrationManager : AlfaExecutable
  {
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper)
    {
      // The extension list is read through the helper's resource model source, and MS is then set
      // to the context's model source before any handler is created.
      AlfaExtensionManager mgr = new AlfaExtensionManager( aHelper.ResourceMS );
      mgr.ReadXml();
      mgr.MS = Cntx.ModelSource;
      for ( int i = 0; i < mgr.Extensions.Count; i++ )
      {
        AlfaExtension ext = mgr.Extensions[i];
        // Each extension runs in its own try block, so an exception in one handler does not stop
        // the loop. An AlfaSystemException is only written to the debug log; any other exception
        // is also reported to the design tracer.
        try
        {
          AlfaMigrationHandler handler = mgr.CreateCodeHandler<AlfaMigrationHandler>( ext, "ScriptHandler", "Migration" );
          handler.ExecuteMigrationBeforeUpdateMM( aHelper );
        } 
        catch(Exception aException)
        {
          if(!(aException is AlfaSystemException))
            aHelper.DesignManager.Tracer.ReportError(aException);
          LogHelper.WriteDebug( LogSubjects.System, aException.Message, aException );
        }
      }
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper)
    {
      // Unlike the before-update step, the extension list here is read from the context's model
      // source rather than the helper's resource model source.
      AlfaExtensionManager mgr = new AlfaExtensionManager( Cntx.ModelSource );
      mgr.ReadXml();
      mgr.MS = Cntx.ModelSource;
      for ( int i = 0; i < mgr.Extensions.Count; i++ )
      {
        AlfaExtension ext = mgr.Extensions[i];
        try
        {
          AlfaMigrationHandler handler = mgr.CreateCodeHandler<AlfaMigrationHandler>(ext, "ScriptHandler", "Migration");
          handler.ExecuteMigrationAfterUpdateMM(aHelper);
        }
        catch(Exception aException)
        {
          if(!(aException is AlfaSystemException))
            aHelper.DesignManager.Tracer.ReportError(aException);
          LogHelper.WriteDebug(LogSubjects.System, aException.Message, aException);
        }
      }
    }

    /// <summary>
    /// Fills the new IntegrationConnectionUsage class with values based on CentraSiteManager
    /// </summary>
    /// <param name="aHelper">Object containing metamodel and more</param>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void UpdateTo10010(AlfaMMDesignHelper aHelper)
    {
      AlfaModelSource ms = aHelper.MS;
      // legacy scenario - activate module before generating new FKs
      if(Cntx.FindClassByName("IntegrationConnectionUsage") == null)
      {
        // When the IntegrationConnectionUsage class is missing, it is created and the metamodel
        // saved first, so the usage instances created below have a class to go into.
        aHelper.CreateClass("IntegrationConnectionUsage", true);
        aHelper.SaveMetaModel();
      }

      // Maps a value of the organisation-separating OrgaUnit property to a connection name. When
      // two Connection elements give the same value, the first one is kept.
      Dictionary<string, string> organisationsToConnectionNames = new Dictionary<string, string>();
      string instanceSeperatingOrgPropertyXmlDefinition = "";
      var centraSiteClassDef = Cntx.ModelSource.ViewManager.GetXmlObjectDef("CentraSiteManager");

      // old projects might not have a CentraSiteManager, return early
      if(centraSiteClassDef == null || string.IsNullOrWhiteSpace(centraSiteClassDef.XmlDef))
        return;

      using(MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(centraSiteClassDef.XmlDef)))
      {
        using(XmlTextReader reader = new XmlTextReader(stream))
        {
          // A null XmlResolver stops the reader from fetching external resources, such as a DTD
          // referenced by the stored XML.
          reader.XmlResolver = null;
          while(reader.Read())
          {
            if (reader.NodeType != XmlNodeType.Element)
              continue;

            if(reader.Name == "CentraSiteConfig")
            {
              // Names the OrgaUnit property whose value selects the connection. If several
              // CentraSiteConfig elements occur, the last one read wins.
              instanceSeperatingOrgPropertyXmlDefinition = reader.GetAttribute("InstanceSeperatingOrgProperty");
            }
            else if(reader.Name == "Connection")
            {
              var connName = reader.GetAttribute("Name");
              var orgName = reader.GetAttribute("InstanceSeperatingOrgPropertyValue");
              if(!string.IsNullOrWhiteSpace(connName) && !string.IsNullOrWhiteSpace(orgName))
              {
                if(!organisationsToConnectionNames.ContainsKey(orgName))
                  organisationsToConnectionNames.Add(orgName, connName);
              }
            }
          }
        }
      }

      Dictionary<string, AlfaReference> centraSiteConnections = new Dictionary<string, AlfaReference>();
      AlfaSql sql = new AlfaSql("CentraSite_DBConnection", "Name,Connection", "Name");
      AlfaDataSet centraSiteData = Cntx.GetDataSet(sql);
      // Without any CentraSite_DBConnection there is no default to fall back on, so the method
      // ends before opening a transaction.
      if(centraSiteData.Count == 0)
      {
        // No connections, nothing to do
        return;
      }
      // The first row becomes the default connection for every record that names no known
      // connection.
      AlfaReference defaultCentraSiteConnection = centraSiteData[0].Reference;
      for(int i = 0; i < centraSiteData.Count; i++)
      {
        var name = centraSiteData.GetString(i, "Name");
        var conn = centraSiteData.GetString(i, "Connection");
        // Keyed by the Connection field, not Name, so a connection name taken from the XML must
        // equal that field to be found. For duplicate values the first row is kept.
        if(!string.IsNullOrWhiteSpace(conn) && !centraSiteConnections.ContainsKey(conn))
          centraSiteConnections.Add(conn, centraSiteData[i].Reference);
      }


      // Each of the three passes runs in its own transaction and is ended with true only when its
      // loop finishes. An exception leaves endTransSuccess false for that pass, while passes
      // already ended are not affected.
      Cntx.StartTransaction();
      bool endTransSuccess = false;
      try
      {
        // The separating property is used only when the XML names one and OrgaUnit has that
        // property; otherwise every org unit gets the default connection.
        bool instanceSeperatingOrgPropertyExists = !string.IsNullOrWhiteSpace(instanceSeperatingOrgPropertyXmlDefinition) &&
                                                    Cntx.HasProperty("OrgaUnit", instanceSeperatingOrgPropertyXmlDefinition);
        string colsToGet = "ServiceRegistryID";
        if(instanceSeperatingOrgPropertyExists)
          colsToGet += "," + instanceSeperatingOrgPropertyXmlDefinition;

        sql = new AlfaSql("OrgaUnit", colsToGet, "");
        centraSiteData = Cntx.GetDataSet(sql);
        for(int i = 0; i < centraSiteData.Count; i++)
        {

          string serviceRegistryId = centraSiteData.GetString(i, "ServiceRegistryID");
          if(string.IsNullOrWhiteSpace(serviceRegistryId))
            continue;

          // Example: if the XML maps an org unit's separating value to connection name C2, and a
          // CentraSite_DBConnection has Connection C2, the org unit gets that instance. If either
          // lookup fails, it keeps the default.
          var connectionUsed = defaultCentraSiteConnection;
          if(instanceSeperatingOrgPropertyExists)
          {
            var instanceSeperatingOrgPropertyValue = centraSiteData.GetString(i, instanceSeperatingOrgPropertyXmlDefinition);
            if(organisationsToConnectionNames.ContainsKey(instanceSeperatingOrgPropertyValue))
            {
              instanceSeperatingOrgPropertyValue = organisationsToConnectionNames[instanceSeperatingOrgPropertyValue];
              if(centraSiteConnections.ContainsKey(instanceSeperatingOrgPropertyValue))
              {
                connectionUsed = centraSiteConnections[instanceSeperatingOrgPropertyValue];
              }
            }
          }
          // Records whose chosen connection reference is empty get no usage instance.
          if(connectionUsed.IsEmpty)
            continue; // no mainserver defined

          IntegrationConnectionManager.CreateUsageInstance(Cntx, centraSiteData[i].Reference, connectionUsed, serviceRegistryId, false);
        }

        endTransSuccess = true;
      }
      finally
      {
        Cntx.EndTransaction(endTransSuccess);
      }

      Cntx.StartTransaction();
      endTransSuccess = false;
      try
      {
        sql = new AlfaSql("Service", "SR_ServiceKey,CentraSite_DBConnection", "");
        // Only services with both a service key and a connection are fetched. The loop checks both
        // again and uses the service's own connection, never the default.
        sql.Where = "(AND SR_ServiceKey IS NOT NULL CentraSite_DBConnection IS NOT NULL)";
        centraSiteData = Cntx.GetDataSet(sql);
        for(int i = 0; i < centraSiteData.Count; i++)
        {

          var serviceRegistryId = centraSiteData.GetString(i, "SR_ServiceKey");
          var dbconnection = centraSiteData.GetReference(i, "CentraSite_DBConnection");
          if(string.IsNullOrWhiteSpace(serviceRegistryId) || dbconnection.IsEmpty)
            continue;

          IntegrationConnectionManager.CreateUsageInstance(Cntx, centraSiteData[i].Reference, dbconnection, serviceRegistryId, false);
        }

        endTransSuccess = true;
      }
      finally
      {
        Cntx.EndTransaction(endTransSuccess);
      }

      Cntx.StartTransaction();
      endTransSuccess = false;
      try
      {
        sql = new AlfaSql("Person", "ServiceRegistryID", "");
        sql.Where = "ServiceRegistryID IS NOT NULL";
        centraSiteData = Cntx.GetDataSet(sql);
        for(int i = 0; i < centraSiteData.Count; i++)
        {
          var serviceRegistryIds = centraSiteData.GetString(i, "ServiceRegistryID");
          if(string.IsNullOrWhiteSpace(serviceRegistryIds))
            continue;
          // A person's ServiceRegistryID holds comma-separated entries, each either connection|URI
          // or a bare URI. Example: C2|uri-a,uri-b creates a usage for uri-a with the connection
          // whose Connection field is C2, if one exists, and a usage for uri-b with the default
          // connection. An entry with more than one | is skipped.
          AlfaStrArray ids = new AlfaStrArray(serviceRegistryIds, ',');
          for(int ii = 0; ii < ids.Count; ii++)
          {

            AlfaStrArray pair = new AlfaStrArray(ids[ii], "|");
            if(pair.Count == 2)
            {
              var connectionName = pair[0];
              var URI = pair[1];
              if(centraSiteConnections.ContainsKey(connectionName))
              {
                var connection = centraSiteConnections[connectionName];
                if(connection != null && !connection.IsEmpty && !string.IsNullOrWhiteSpace(URI))
                  IntegrationConnectionManager.CreateUsageInstance(Cntx, centraSiteData[i].Reference, connection, URI, false);

              }
            }
            else if(pair.Count == 1)
            {
              // no connection stated, using default
              var URI = pair[0];
              IntegrationConnectionManager.CreateUsageInstance(Cntx, centraSiteData[i].Reference, defaultCentraSiteConnection, URI, false);
            }
          }
        }

        endTransSuccess = true;
      }
      finally
      {
        Cntx.EndTransaction(endTransSuccess);
      }
    }

    /// <summary>
    /// Fills the CentraSite_DBConnection with one instance based on the CentraSiteManager xml def
    /// </summary>
    /// <param name="aHelper">Object containing metamodel and more</param>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CreateDefaultCentraSiteConnection_1000(AlfaMMDesignHelper aHelper)
    {
      AlfaModelSource ms = aHelper.MS;
      var centraSiteClassDef = ms.ViewManager.GetXmlObjectDef("CentraSiteManager");
      if(centraSiteClassDef == null || string.IsNullOrWhiteSpace(centraSiteClassDef.XmlDef))
        return;
      bool res = false;
      // Works in an in-memory transaction on the helper's model source. res becomes true only when
      // reading finishes without an exception, and EndInMemoryTransaction receives it as the
      // outcome.
      ms.StartInMemoryTransaction(true);
      try
      {
        using(MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(centraSiteClassDef.XmlDef)))
        {
          using(XmlTextReader reader = new XmlTextReader(stream))
          {
            reader.XmlResolver = null;
            while(reader.Read())
            {
              if(reader.NodeType != XmlNodeType.Element)
                continue;
              if(reader.Name != "Connection")
                continue;
              var connName = reader.GetAttribute("Name");
              // Only the first Connection element is used: one instance is created with both Name
              // and Connection set to its Name attribute, and then the loop stops. With no
              // Connection element nothing is created, but the transaction still ends with true.
              AlfaInstance inst = ms.Context.CreateInstance("CentraSite_DBConnection");
              inst.PutValue("Name", connName);
              inst.PutValue("Connection", connName);
              break;
            }
          }
        }
        res = true;
      }
      finally
      {
        ms.EndInMemoryTransaction(res, false);
      }
    }
  }
}
