/*
 * Shows the services of the base business module as a tree with a Requested category and an
 * Offered category, each holding the services that BusinessModuleManager returns for that side.
 * Picking a business function creates a new service from it. OnGetData caches the module's model
 * in modelRef. CreateServiceFromFunction, reached through OnDuplicateInstance, links the new
 * service to that model.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BMOD_ServicesDataSet : AlfaExecutable
    {
        AlfaReference modelRef = AlfaReference.Empty;
        public BMOD_ServicesDataSet()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
                BusinessModuleManager bmm = new BusinessModuleManager(Cntx);
                AlfaDataSet req = bmm.GetRequestedServices(anObject.BaseReference, false);
                req.RemoveColumn("Function");

                AlfaDataSet off = bmm.GetOfferedServices(anObject.BaseReference, false);
                off.RemoveColumn("Function");

                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Name", AlfaValueType.String);
                ds.AddColumn("Caption", AlfaValueType.String);
                // Both category rows share this row info, so they get the same category styling.
                AlfaDataSetRowInfo catRow = DSStyle.GetCategoryInfo(ds);

                // A category row is added only when its side has services; a module with no
                // requested services shows only the Offered group, and one with neither shows an
                // empty tree.
                if (req.Count > 0)
                {
                    AlfaDataSetRow newRow = ds.AddEmptyRow();
                    newRow.RowInfo = catRow;
                    ds.SetValue(newRow, "Name", SolTr.Translate("Requested Business Module Services"));
                    AddServiceRows(ds, newRow, req);
                }

                if (off.Count > 0)
                {
                    AlfaDataSetRow newRow = ds.AddEmptyRow();
                    newRow.RowInfo = catRow;
                    ds.SetValue(newRow, "Name", SolTr.Translate("Offered Business Module Services"));
                    AddServiceRows(ds, newRow, off);
                }

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Function Name"), ds.Columns.IndexOf("Name"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("Caption"), ds.Columns.IndexOf("Caption"), 50);

                ds.IsTree = true;

                ds.Info.TreeLevel = 2;

                // All rows are expanded so every service shows without the user opening each
                // category, and the first column, Name, carries the tree.
                ds.ExpandAllRows();

                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.SetTreeColumns(ds.Columns[0]);

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The action name is passed on as the relation that links the new service to the
                // module, so each action must be named after a relation of the service class.
                CreateServiceFromFunction(anInfo.Name, anObject.BaseReference, aSrcRef, anInfo.Reference);
                // Reset on success so an error state set by an earlier call does not remain.
                anObject.ErrorState.Error = AppError.None;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Each service row is attached as a child of the given category row, keeping the query's
        /// order.
        /// </summary>
        void AddServiceRows(AlfaDataSet ds, AlfaDataSetRow aCatRow, AlfaDataSet dsServices)
        {
            for (int i = 0; i < dsServices.Count; i++)
                aCatRow.AddRow(dsServices[i]);
        }

        /// <summary>
        /// Copies the function's name and description into the new service and links it to the
        /// function, to the function's category, to the owning module through the relation named by
        /// anOwnerType, and to the model cached by OnGetData.
        /// </summary>
        public void CreateServiceFromFunction(string anOwnerType, AlfaReference aModuleRef,
            AlfaReference aFunRef, AlfaReference aServRef)
        {
            AlfaReference catRef = Cntx.GetRefValue(aFunRef, "Category");
            AlfaReference modRef = modelRef;
            Cntx.PutValue(aServRef, "Name", Cntx.GetStrValue(aFunRef, "Name"));
            Cntx.PutValue(aServRef, "Description", Cntx.GetStrValue(aFunRef, "Description"));
            Cntx.AddRelation(aServRef, "Function", aFunRef);
            Cntx.AddRelation(aServRef, "Category", catRef);
            Cntx.AddRelation(aServRef, anOwnerType, aModuleRef);
            Cntx.AddRelation(aServRef, "Model", modRef);
        }
    }
}
