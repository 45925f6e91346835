using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   ///<summary> The Service Registry manager
   ///</summary>
   public abstract class ServiceRegistryManager:SolutionManager
   {
      ///<summary> Service rowcategory indicating that services are ready to import or to synchronize</summary>
      public const string ROWCAT_READYTOSYNC   = "ReadyToSync";
      #region abstract methods

      ///<summary> 
      /// Return true, if the manager is available for synchronization with an online service registry.
      ///</summary>
	   public abstract bool IsActive{get;}

      ///<summary> 
      /// Collects all the endpoints available for synchronization with the online service registry.
      ///</summary>
      /// <param name="refs">Reference array receiving the endpoints.</param>
      public abstract void GetAvailableConnections(AlfaRefArray refs);
      #endregion
      #region General methods
      /// <summary>
      /// Returns the Service Registry Manager of the view and creates it on first use.
      /// </summary>
      public static ServiceRegistryManager GetManager(IAlfaContext aCntx, IAlfaView aView)
      {
         // The manager is cached per view under the key "SRManager", so every call for the same
         // view reuses one instance.
         ServiceRegistryManager manager = aView.Globals["SRManager"] as ServiceRegistryManager;
         if(manager==null)
         {
            manager = SolutionFactory.CreateServiceRegistryManager(aCntx);
            aView.Globals["SRManager"]=manager;
         }
         // The active check runs on every call, also for a cached manager, so a manager that has
         // become inactive is still rejected.
         if(!manager.IsActive)
         {
            throw new AlfaSolutionException(SolTr.Translate("The Service Registry Manager is not active."));
         }
         return manager;
      }

      /// <summary>
      /// Make a copy of the synch button for each available connection and set its parameters. The original button is hidden, when at least one connection is available.
      /// </summary>
      public void InitSynchButton(AlfaButton synchButton)
      {
         List<AlfaExtensionConnection> conns = new List<AlfaExtensionConnection>();
         GetSynchConnections(conns);
         for(int i = 0; i < conns.Count; i++)
         {
            CreateSynchButton(synchButton, conns[i]);
         }
         // Setting the parent's id to its own value appears to be needed so the parent picks up
         // the newly created child buttons.
         synchButton.Parent.SetId(synchButton.Parent.Id);
         // The original button stays visible only when there is no connection; otherwise the
         // per-connection copies replace it.
         synchButton.Visible = conns.Count ==0;
      }

      /// <summary>
      /// Creates a copy of the synch button and sets its parameters according to the endpoint.
      /// </summary>
      public virtual void CreateSynchButton(AlfaButton synchButton, AlfaExtensionConnection conn)
      {
         AlfaButton button          = new AlfaButton(synchButton);
         // The name combines extension and reference so each connection gets a distinct button
         // name, e.g. extension "SR" and reference "12" give "SR_12".
         button.Name                  = conn.Extension.ToString() + "_" + conn.Reference.ToString();
         // The connection is kept in the tag so the click handler can tell which endpoint to
         // synchronize.
         button.Tag                   = conn;
         if(!string.IsNullOrWhiteSpace(conn.Caption))
         {
            button.Caption             = conn.Caption;
         }else
         {
            button.Caption             = string.Format(SolTr.Translate("Synchronize with {0}"), conn.Name);
         }
         synchButton.Parent.CreateChildButton(button);
      }

      /// <summary>
      /// Generates a WSDL-File for each Service that is given in <c>refs</c>. Returns the directory containing all the WSDL-Files
      /// </summary>
      /// <param name="refs">The References of all Services that are to be exported, if nothing is selected, all services are exported</param>
      /// <param name="Cntx">The Context that the services are to be exported from</param>
      public static string GenerateWSDL(IAlfaContext Cntx, AlfaRefArray refs)
      {
         string xml              = "";
         AlfaObjectDef objDef    = (AlfaObjectDef)Cntx.ModelSource.ViewManager.GetXmlObjectDef("WSDL_Template");
         if(objDef==null)
         {
            throw new AlfaSolutionException(SolTr.Translate("The XML object WSDL_Template cannot be found."));
         }
         // Every service is produced from this one template; only the name and namespace
         // placeholders differ.
         xml                     = objDef.XmlDef;

         // All files go into the shared temporary directory, so a file from an earlier export with
         // the same service name is written over.
         string wsdlDirName      = AlfaRunTimeEnv.TmpPhysicalPath;

         AlfaSelectSql sql       = new AlfaSelectSql("Service", refs, "Name,TargetNamespace", "Name");
         AlfaDataSet serviceDS   = Cntx.GetDataSet(sql);

         for(int i=0; i<serviceDS.Count; i++)
         {
            FileStream fs  = null;
            try {
               string sName   = serviceDS.GetString(i, "Name");
               string sTaNa   = serviceDS.GetString(i, "TargetNamespace");
               // A service without a target namespace gets a fixed default so the generated WSDL
               // still has a namespace.
               if(sTaNa == "")
               {
                  sTaNa = "http://registry.example/";
               }

               //Replace the Name and the Targetnamespace with the values of the current Service
               string wsdl     = xml.Replace(":ALFANAME", sName);
               wsdl            = wsdl.Replace(":ALFANS", sTaNa);

               // The service name becomes the file name, so two services with the same name write
               // to the same file and the later one wins.
               FileInfo file  = new FileInfo(Path.Combine(wsdlDirName, sName + ".wsdl"));
               // FileMode.Create truncates an existing file, so if the new content is shorter
               // than the old, no old tail bytes remain.
               fs             = file.Open(FileMode.Create, FileAccess.Write);

               byte[] bytes   = Encoding.UTF8.GetBytes(wsdl);

               fs.Write(bytes, 0, bytes.Length);
               fs.Close();
            }
            finally {
               // Closes the stream when writing throws; closing a stream a second time after a
               // normal close is harmless.
               if(fs != null) {
                  fs.Close();
               }
            }
         }
         return wsdlDirName;
      }
      #endregion

      ///<summary> Updates all detail fields in Hub to the newest version of their respective service in the Service Registry</summary>
      public abstract QuanoLix.ErrorState UpdateAllServiceDetailsFromSR(PrideRen.AlfaPresentationDataSet anObject);

      ///<summary> Gets Services and all related tables from Service Registry</summary>
      public abstract QuanoLix.ErrorState GetServicesFromSR(PrideRen.AlfaPresentationDataSet anObject, AlfaCore.AlfaRefArray conns, System.Collections.Generic.List<string> orgaIDs, System.Collections.Generic.List<string> userIDs);

      /// <summary>
      /// Synchronize the services from the given reference array with the online Service Registry.
      /// </summary>
      /// <param name="refs">Services to synchronize.</param>
      public abstract AlfaCore.AlfaRefArray SynchronizeServices(AlfaCore.AlfaRefArray refs, PrideRen.AlfaActionInfo anInfo);

      /// <summary>
      /// Collects the services of all registered organizations from the Service Registry and composes the synchronized list.
      /// </summary>
      public abstract QuanoLix.ErrorState RescanServices(AlfaCore.AlfaDataSet alfaDS);

      public abstract int UpdateServicesInSR(AlfaCore.AlfaRefArray refs);

      /// <summary>
      /// Create a completely new service or update an existing in Briritor with a service from the Service Registry.
      /// </summary>
      /// <param name="compRef">Reference of the parent component of the service (attribute Components in the service or the parent component of the servicegroup).</param>
      /// <param name="ds">Data returned from a query to the Service Registry for a service.</param>
      /// <param name="iRow">Row containing the data of the service.</param>
      /// <returns>Returns the reference of the service, that has been created or updated.</returns>
      public abstract AlfaReference CreateServiceInBriritor(AlfaReference compRef, AlfaDataSet ds, int iRow);


      /// <summary>
      /// Returns the external URL of the service in the given row of the dataset.
      /// </summary>
      public abstract string GetExternalUrlFromSR(AlfaDataSet aDS, int index);

      /// <summary>
      /// Queries the Service Registry for Service Overview to shrink Service Details.
      /// </summary>
      /// <param name="index">Index of the service in the dataset <c>aDS</c></param>
      public abstract AlfaDataSet GetServicePreview(AlfaDataSet aDS, int index);

      public abstract void GetSynchConnections(List<AlfaExtensionConnection> conns);
      public abstract ErrorState GetMasterDeviationDetails(AlfaPresentationDataSet anObject, AlfaReference serRef);
   }
}
