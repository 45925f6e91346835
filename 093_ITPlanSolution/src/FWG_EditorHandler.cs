/*
 * Fills the business-function list of an artifact editor from the ALFA_GUIDEF rows of type
 * BusinessFunction. Each entry is shown as its name and caption, the list gets an empty first
 * choice, and the stored BusinessFunction is selected.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
namespace ITPlanSolution
{
    /// <summary>
    /// Clase auxiliar para los controladores de los diferentes editores
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class FWG_EditorHandler : ArtifactEditorHandler
    {
        //<summary>FWG_EditorHandler constructor</summary>
        public FWG_EditorHandler() : base()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetBusinessFunctions(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference bfRef = Cntx.GetRefValue(aView.BaseReference, "BusinessFunction");

                AlfaModelSource mdlSrc = Cntx.ModelSource;
                AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME");
                sql.Where = "TYPE = 'BusinessFunction'"; 
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                
                // The loop runs backwards so that RemoveAt does not skip rows. Names without a
                // business function definition in the model are dropped. Example: a function named
                // X with caption Y is shown as "X - Y".
                for(int i = ds.Count - 1; i >= 0; i--)
                {
                    AlfaBFunction bFun = mdlSrc.ViewManager.GetBusinessFunctionDef(ds.GetString(i, "NAME"));
                    if(bFun == null)
                    {
                        ds.Rows.RemoveAt(i);
                        continue;
                    }
                    ds.SetValue(i, "NAME", bFun.Name + " - " + bFun.Caption);
                }
                ds.InsertRow(0);
                ds.SortByColumn("NAME", false);
                // Selection is by reference, so replacing the NAME text does not affect it. An
                // empty stored reference selects nothing.
                if(!bfRef.IsEmpty)
                    ds.Select(bfRef, true);

                aCtrl.DataSet = ds;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
