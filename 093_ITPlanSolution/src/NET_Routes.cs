/*
 * Lists the network routes whose Source contains the current object, showing each route's
 * destination network and router. OnCreateInstance gives new routes that object as Source so they
 * meet the same filter. OnBeforeNavigate sends row navigation on to a route's destination or
 * router. Each handler records failures in the presentation object's error state.
 */
using System.Security.Cryptography;

using System;
using System.Collections.Concurrent;

using PrideRen;
using MibeNor;

using AlfaCore;
using QuanoLix.Cryptography;
using QuanoLix;

using System.Data;
using System.Data.Common;


using System.Web;
using System.Net.Mail;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.Logging;
using Syncfusion.XlsIO;



namespace ITPlanSolution
{
    /// <summary>
    /// PresentationObjectHandler - NET_Routes
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class NET_Routes : AlfaExecutable
    {

        public NET_Routes()
        {
        }
        /// <summary>
        ///  GetData Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // The DataSet was cleared just above and is assigned only at the end, so if a step
                // throws, no data from an earlier call stays shown.
                AlfaSql alfaSql = new AlfaSql("NetworkRoute", "NetworkRoute.Destination,DN.Name,RD.Name,", "");

                // The inner join drops routes whose Router matches no Device; the left join keeps
                // routes whose Destination matches no Network.
                alfaSql.Join = @"INNERJOIN Device AS RD ON NetworkRoute.Router = RD.REFSTR
 LEFTJOIN Network AS DN ON NetworkRoute.Destination = DN.REFSTR";

                alfaSql.Where = "NetworkRoute.Source Contains " + anObject.BaseReference.ToSqlString();

                AlfaDataSet dataSet = Cntx.GetDataSet(alfaSql);
                AlfaStrValue val = new AlfaStrValue(SolTr.Translate("Default"));

                // A route with an empty Destination shows the translated word "Default" as its
                // destination name; every other row gets category DN.
                for (int i = 0; i < dataSet.Count; i++)
                {
                    if (dataSet.GetReference(i, "NetworkRoute.Destination").IsEmpty) { dataSet.SetValue(i, "DN.Name", val); }
                else { dataSet[i].Category = "DN";}
                }

                dataSet.Info = new AlfaDataSetInfo();
                // Only the two name columns get headers; the Destination reference column has
                // none.
                dataSet.Info.CreateColInfo(SolTr.Translate("Destination"), dataSet.GetColIndex("DN.Name"));
                dataSet.Info.CreateColInfo(SolTr.Translate("Router"), dataSet.GetColIndex("RD.Name"));

                ((PageableDataSetBasedPO)anObject).DataSet = dataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        ///  OnCreateInstance Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            
            try
            {
                // Setting Source to the current object makes the new route pass the Contains
                // filter in OnGetData.
                anInfo.Instance.PutValue("Source",anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        ///  OnBeforeNavigate Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Replaces the route's reference with the Destination or Router it holds, so
                // details open that object. Any other action name leaves the reference unchanged.
                switch (anInfo.Name)
                {
                    case "DestinationDetails":
                        AlfaReference destRef = Cntx.GetRefValue(anInfo.Reference, "Destination");
                        anInfo.Reference = destRef;
                        break;

                    case "RouterDetails":
                        AlfaReference routerRef = Cntx.GetRefValue(anInfo.Reference, "Router");
                        anInfo.Reference = routerRef;
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
