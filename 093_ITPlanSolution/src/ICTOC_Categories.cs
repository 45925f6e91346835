/*
 * Lists categories one level at a time. When the base reference is an ICTObjectCategory, its
 * ConsistsOf subcategories are shown; otherwise the top-level categories without BelongsTo are
 * shown. On the first data load of each handler instance, the Technopedia import button is shown
 * or hidden. The import action reads categories through TechnopediaManager and creates them as
 * ICTObjectCategory objects, and every handler stores errors in ErrorState.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTOC_Categories : ObjectRelationDataSet
    {
        /// <summary>
        /// Makes EnableButtons run only on the first OnGetData call of this instance; the flag is
        /// set before the call, so a failure inside it is not retried.
        /// </summary>
        private bool bInitialized = false;

        public ICTOC_Categories()
        {

        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                if (!bInitialized)
                {
                    bInitialized = true;
                    EnableButtons(anObject);
                }

                // ReadDefinition runs on every load, before the column and sort settings used
                // below are read.
                ReadDefinition(anObject);
                AlfaSql dssql;
                AlfaDataSet ds = null;
                if (Cntx.GetClassName(anObject.BaseReference.ClassId) == "ICTObjectCategory")
                {
                    //When category has subcategories we get them instead of root objects
                    AlfaRefArray lowerCat = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
                    // With no ConsistsOf entries nothing is assigned, and DataSet stays null from
                    // the reset above, so the list is empty.
                    if (lowerCat.Count > 0)
                    {
                        string columns = vx.GetDataSetColumns();
                        ds = Cntx.GetDataSet(lowerCat, columns, vx.SortProps);
                        vx.CreateDataSetInfo(ds, null);
                        anObject.DataSet = ds;
                    }
                }
                else
                {
                    string strColumns = vx.GetDataSetColumns();
                    dssql = new AlfaSql("ICTObjectCategory", strColumns, vx.SortProps);
                    // Top-level categories are those with no BelongsTo value.
                    dssql.Where = "BelongsTo IS NULL";
                    ds = Cntx.GetDataSet(dssql);
                    vx.CreateDataSetInfo(ds, null);
                    anObject.DataSet = ds;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the exception handling is added to the base behaviour.
                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // ReadCategories is called with null, and its result is created as
                // ICTObjectCategory objects; NextOperation is not set here.
                if (anInfo.Name == "ImportFromTechnopedia")
                {
                    TechnopediaManager techMgr = new TechnopediaManager(Cntx);
                    List<TechnopediaCategory> categories = techMgr.ReadCategories(null);
                    techMgr.CreateCategories(categories, "ICTObjectCategory");
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// A missing button is ignored. When Technopedia is inactive the button is hidden;
        /// otherwise its visibility follows whether category import is enabled for
        /// VendorProductCategory.
        /// </summary>
        private void EnableButtons(AlfaPresentationObject anObj)
        {
            AlfaButton btn = anObj.FindButtonByName("ImportFromTechnopedia");
            if (btn != null)
            {
                TechnopediaManager techMgr = new TechnopediaManager(Cntx);
                if (!techMgr.IsActive)
                {
                    btn.Visible = false;
                    return;
                }
                btn.Visible = techMgr.IsImportCategoriesEnabled("VendorProductCategory");
            }
        }

    }
}
