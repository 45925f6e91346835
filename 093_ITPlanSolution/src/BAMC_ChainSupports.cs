/*
 * Lists the supports of one chain, each with its business process, service and offering module,
 * and fills in relations for supports added through duplication. OnGetData stores the chain's
 * model in modelRef. OnDuplicateInstance and OnGetSelector both read that value, so OnGetData has
 * to run first on the same handler; otherwise they use AlfaReference.Empty.
 */
using System;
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
    /// DataSet handler for BAMC_ChainSupports
    /// </summary>
    ///

    [AlfaClass("PresentationObjectHandler")]
    public class BAMC_ChainSupports : AlfaExecutable
    {
        private AlfaReference modelRef = AlfaReference.Empty;

        public BAMC_ChainSupports() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
                
                // The same five columns are selected and sorted on, so rows come ordered by
                // process level and name, then service, then module.
                AlfaSql sql = new AlfaSql("BAMChainSupport", "BusinessProcess.LevelID,BusinessProcess.Name,BusinessModuleService.Name,BusinessModule.LevelID,BusinessModule.Name", "BusinessProcess.LevelID,BusinessProcess.Name,BusinessModuleService.Name,BusinessModule.LevelID,BusinessModule.Name");

                // Inner joins drop any support that lacks a service, an offering module or a
                // process.
                sql.Join = " InnerJoin BusinessModuleService ON BAMChainSupport.Service = BusinessModuleService.RefStr InnerJoin BusinessModule ON BusinessModuleService.Offeror = BusinessModule.RefStr InnerJoin BusinessProcess ON BAMChainSupport.Process = BusinessProcess.RefStr";
                sql.Where = "BAMChainSupport.Chain Contains " + anObject.BaseReference.ToSqlString();

                AlfaDataSet dsAttr = Cntx.GetDataSet(sql);
                // LevelID and Name are combined into the Name column with a space separator, for
                // process and for module alike.
                dsAttr.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name", " ");
                dsAttr.JoinColumns("BusinessModule.LevelID,BusinessModule.Name", "BusinessModule.Name", " ");

                dsAttr.Info = new AlfaDataSetInfo();
                // Only the three name columns get column info, each with width 30.
                dsAttr.Info.CreateColInfo(SolTr.Translate("Business Process"), dsAttr.GetColIndex("BusinessProcess.Name"), 30);
                dsAttr.Info.CreateColInfo(SolTr.Translate("Business Service"), dsAttr.GetColIndex("BusinessModuleService.Name"), 30);
                dsAttr.Info.CreateColInfo(SolTr.Translate("Business Module"), dsAttr.GetColIndex("BusinessModule.Name"), 30);

                anObject.DataSet = dsAttr;
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
                return;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The duplicated source reference becomes the new support's Service.
                Cntx.AddRelation(anInfo.Reference, "Service", aSrcRef);
                Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
                Cntx.AddRelation(anInfo.Reference, "Chain", anObject.BaseReference);
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                anInfo.SelectorInfo.Caption = "Select " + anInfo.Button.ClassName;
                // The :Model parameter limits the selector query to the chain's model.
                anInfo.SelectorInfo.SqlParams.Add(":Model", this.modelRef.ToSqlString());
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }
    }
}
