/*
 * Manages the state transformations of an object map, matched by the map's ObjectType text rather
 * than by a relation. OnGetData lists the transformations whose ObjectType matches the map's.
 * OnCreateInstance copies the map's ObjectType into a new transformation so it joins that list.
 * OnDetachInstance removes a ConsistsOf relation only when the base object is a ComponentCategory.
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
    /// PresentationObjectHandler - ObjectMapStateTransformationsDataSet
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectMapStateTransformationsDataSet : AlfaExecutable
    {

        public ObjectMapStateTransformationsDataSet()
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
                // One Name column, also used as the sort order.
                AlfaSql sql = new AlfaSql("ObjectMapStateTransformation", "Name", "Name");
                string obmapObjectType = Cntx.GetStrValue(anObject.BaseReference, "ObjectType");
                // A null ObjectType becomes an empty string, and each apostrophe is doubled so the
                // value stays a single quoted literal. For example, Plan'A gives ObjectType like
                // 'Plan''A'.
                sql.Where = " ObjectType like '" + (obmapObjectType ?? string.Empty).Replace("'", "''") + "'";
                AlfaDataSet result = Cntx.ExecuteQuery(sql);
                result.Info = new AlfaDataSetInfo();
                result.Info.CreateColInfo(SolTr.Translate("Name"), 0, 50);
                ((PageableDataSetBasedPO)anObject).DataSet = result;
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
                string obmapObjectType = Cntx.GetStrValue(anObject.BaseReference, "ObjectType");
                // Copying ObjectType is what lets the new transformation pass the like filter in
                // OnGetData.
                Cntx.PutValue(anInfo.Reference, "ObjectType", obmapObjectType);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        ///  OnDetachInstance Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For any other base class nothing is removed and no error is set.
                string className = Cntx.GetClassName(anObject.BaseReference.ClassId);
                if (className == "ComponentCategory")
                {
                    AlfaReference refe = anInfo.Reference;
                    Cntx.RemoveRelation(anObject.BaseReference, "ConsistsOf", refe);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

}
