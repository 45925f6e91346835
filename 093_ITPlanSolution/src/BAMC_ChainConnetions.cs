/*
 * Lists and creates the connections between supports of one chain. OnGetData loads the chain's
 * connections and labels each end with the name of the matching support. It also stores the
 * chain's model in modelRef, which OnCreateInstance later attaches to each new connection, so
 * OnGetData has to run first on the same handler. The CreateFromNet action calls
 * CreateChainConnectionsFromModelNet. That method derives connections from the model's module
 * connections, adding only those not already present in the chain.
 */
using System;
using System.Linq;
using System.Text;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen;
using Lucene.Net;
using ObdaLix;
using System.Data;

namespace ITPlanSolution
{
    /// <summary>
    /// DataSet handler for BAMC_ChainConnections
    /// </summary>
    ///
    [AlfaClass("PresentationObjectHandler")]
    public class BAMC_ChainConnetions : AlfaExecutable
    {
        /// <summary>
        /// Holds AlfaReference.Empty until OnGetData runs.
        /// </summary>
        private AlfaReference modelRef = AlfaReference.Empty;

        public BAMC_ChainConnetions() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");

                var sql = new AlfaSql("BAMChainConnection", "From,To", "");
                sql.Where = "Chain Contains " + anObject.BaseReference.ToSqlString();

                var ds = Cntx.GetDataSet(sql);

                // The name columns are added empty and filled from the support rows below.
                ds.AddColumn("FromName", AlfaValueType.Text, false);
                ds.AddColumn("ToName", AlfaValueType.Text, false);

                var bm = new BusinessModuleManager(Cntx);
                var dsSup = bm.GetChainSupports(anObject.BaseReference);

                // Maps each support reference to its row index in dsSup, so each connection end is
                // found without scanning. Hashtable.Add throws on a repeated support reference,
                // and the catch then reports it through ErrorState.
                var hashServ = new System.Collections.Hashtable();

                for (var i = 0; i < dsSup.Count; i++)
                {
                    var supportRef = dsSup[i].Reference;

                    hashServ.Add(supportRef, i);
                }

                for (var i = 0; i < ds.Count; i++)
                {
                    var fromRef = ds.GetReference(i, "From");
                    var toRef = ds.GetReference(i, "To");

                    // An end that is not among the chain's supports keeps an empty name.
                    if (hashServ[fromRef] != null)
                    {
                        var from = (int)hashServ[fromRef];
                        // The label is the first column of the support row.
                        ds.SetValue(i, "FromName", dsSup[from].GetString(0, true));
                    }

                    if (hashServ[toRef] != null)
                    {
                        var to = (int)hashServ[toRef];
                        ds.SetValue(i, "ToName", dsSup[to].GetString(0, true));
                    }
                }

                ds.Info = new AlfaDataSetInfo();                

                // Only the two name columns get column info, each with width 50.
                ds.Info.CreateColInfo(SolTr.Translate("From Business Service"), ds.GetColIndex("FromName"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("To Business Service"), ds.GetColIndex("ToName"), 50);

                anObject.DataSet = ds;
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
                return;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // modelRef comes from the last OnGetData call, so it is Empty if that has not run.
                Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
                Cntx.AddRelation(anInfo.Reference, "Chain", anObject.BaseReference);
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only CreateFromNet is handled. Other action names do nothing.
                if (anInfo.Name == "CreateFromNet")
                {
                    CreateChainConnectionsFromModelNet(anObject.BaseReference);
                }
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }

        /// <summary>
        /// A connection A to B is created when support A's service has a model link whose To module
        /// is the module offering support B's service. For example, support A offers service S1,
        /// and a BusinessModuleConnection has FromService S1 and To M2. If support B's service is
        /// offered by M2, a connection is created from A to B. Every support is compared with every
        /// other one, so the work grows with the square of the support count.
        /// </summary>
        public void CreateChainConnectionsFromModelNet(AlfaReference aChainRef)
        {
            AlfaReference modelRef = Cntx.GetRefValue(aChainRef, "Model");
            // The chain's model is required, and the method throws when it is empty.
            if (modelRef.IsEmpty)
                throw (new AlfaSolutionException(SolTr.Translate("No model reference in chain object")));

            var sql = new AlfaSql("BusinessModuleConnection", "From,FromService,To", "");
            sql.Where = "Model Contains " + modelRef.ToSqlString();

            var dsModNet = Cntx.GetDataSet(sql);
            // hashModNet maps each FromService to the row indexes in dsModNet of that service's
            // links.
            var hashModNet = dsModNet.CreateHashTableForColumn("FromService");

            // Each support row carries its service and the module offering that service, resolved
            // through two inner joins.
            sql = new AlfaSql("BAMChainSupport", "BusinessModuleService.RefStr,BusinessModule.RefStr", "");
            sql.Join = " InnerJoin BusinessModuleService ON BAMChainSupport.Service = BusinessModuleService.RefStr InnerJoin BusinessModule ON BusinessModuleService.Offeror = BusinessModule.RefStr";
            sql.Where = "BAMChainSupport.Chain Contains " + aChainRef.ToSqlString();

            var dsSup = Cntx.GetDataSet(sql);

            dsSup.CreateHashTableForColumn("BusinessModuleService.RefStr");

            sql = new AlfaSql("BAMChainConnection", "From,To", "");
            sql.Where = "Chain Contains " + aChainRef.ToSqlString();
            var dsCC = Cntx.GetDataSet(sql);

            var hashCC = new System.Collections.Hashtable();

            for (var i = 0; i < dsCC.Count; i++)
            {
                AlfaReference fromRef = dsCC.GetReference(i, "From");
                AlfaReference toRef = dsCC.GetReference(i, "To");

                // Keys take the form "fromRef_toRef". The same form is built for candidates below,
                // so an existing pair is never created twice.
                var key = fromRef.ToRefString() + "_" + toRef.ToRefString();
                hashCC.Add(key, i);
            }

            //Resolve supports
            var hashCheckedRes = new System.Collections.Hashtable();

            for (var i = 0; i < dsSup.Count; i++)
            {
                var supRef = dsSup[i].Reference;

                AlfaReference serviceRef = dsSup.GetReference(i, "BusinessModuleService.RefStr");
                AlfaReference processingOffRef = dsSup.GetReference(i, "BusinessModule.RefStr");

                // A support with no service or no offering module is skipped as a source.
                if (serviceRef.IsEmpty || processingOffRef.IsEmpty || hashCheckedRes[serviceRef] != null) //only unique from "supports" should go trough
                    continue;

                var netList = (AlfaIntArray)hashModNet[serviceRef]; //all the links from the service (from supports)

                if (netList == null) //no net connections from service
                {
                    // A service with no outgoing links is marked done, and later rows with the
                    // same service are skipped.
                    hashCheckedRes.Add(serviceRef, true);
                    continue;
                }

                // Collects every module that receives a link from this source service.
                var hashNetToOffers = new RefHashArray(); //list of all system references receiving services from this "source" service

                for (var j = 0; j < netList.Count; j++)
                {
                    var netRow = netList[j];

                    AlfaReference toOffRef = dsModNet.GetReference(netRow, "To");
                    hashNetToOffers.Adjoin(toOffRef); //add the system reference
                }

                for (var j = 0; j < dsSup.Count; j++) //now, check all the other
                {
                    AlfaReference toSupRef = dsSup[j].Reference;

                    // A support is never connected to itself.
                    if(supRef.Equals(toSupRef))
                        continue;
                    

                    AlfaReference outServiceRef = dsSup.GetReference(j, "BusinessModuleService.RefStr");
                    AlfaReference outProcessingOffRef = dsSup.GetReference(j, "BusinessModule.RefStr");

                    // A target lacking a service or an offering module is skipped.
                    if(outServiceRef.IsEmpty || outProcessingOffRef.IsEmpty)
                        continue;

                    // A target whose service has no outgoing links is marked done, so it is
                    // skipped as a source by its own turn, but it can still be a target.
                    if(hashModNet[outServiceRef] == null && hashCheckedRes[outServiceRef] == null) //no output from this supporting service, conclude checking res
                    {
                        hashCheckedRes.Add(outServiceRef, true);
                    }

                    //if the outServiceRef processsor reference is in the list of processing systems that gets service from the source service
                    if (hashNetToOffers.Contains(outProcessingOffRef))
                    {
                        var key = supRef.ToRefString() + "_" + toSupRef.ToRefString();
                                                
                        if (hashCC.ContainsKey(key) == false) //create this chain connection
                        {
                            // The new connection gets its From, To, Model and Chain relations
                            // right after it is created.
                            var newCCRef = Cntx.CreateInstance("BAMChainConnection").Reference;

                            Cntx.AddRelation(newCCRef, "From", supRef);
                            Cntx.AddRelation(newCCRef, "To", toSupRef);
                            Cntx.AddRelation(newCCRef, "Model", modelRef);
                            Cntx.AddRelation(newCCRef, "Chain", aChainRef);
                        }
                    }
                }
            }
        }
    }
}
