/*
 * Builds the explorer tree of standard platform categories. The root shows categories with no
 * parent. A category shows the objects in its ConsistsOf array followed by the platforms in its
 * Platforms array, and a platform shows the objects in its own ConsistsOf array. ExplorerManager
 * fetches the data sets with icon information and creates the nodes, and errors go to the
 * explorer's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class SPLC_ExplorerHandler : AlfaExecutable
    {
        #region Public Methods

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                string platformCategoryClass = "StandardPlatformCategory";

                // Root level: only categories with an empty BelongsTo, limited by the user's
                // mandate mask. AdjoinIconProperty extends the selected properties, while
                // CreateNodes gets the plain list.
                if (aNode.Level == 0)
                {
                    string propList = "Name";
                    string actProp = ExplorerManager.AdjoinIconProperty(propList);

                    AlfaSql sql = new AlfaSql(platformCategoryClass, actProp, propList);
                    sql.Where = "BelongsTo IS NULL";
                    sql.Mandates = Cntx.UserMandateMask;

                    AlfaDataSet dSet = Cntx.ExecuteQuery(sql);

                    ExplorerManager.CreateNodes(aNode, dSet, propList);
                    return;
                }

                // The class is resolved from the reference's ClassId; classes other than the two
                // handled below get no children.
                string className = Cntx.GetClassName(aNode.Reference.ClassId);

                if (className == platformCategoryClass)
                {
                    AlfaRefArray refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
                    if (refs.Count > 0)
                    {
                        string objsProp = "Name";
                        AlfaDataSet objsSet = ExplorerManager.GetDataSetWithIcon(Cntx, refs, objsProp, objsProp);
                        ExplorerManager.CreateNodes(aNode, objsSet, objsProp);
                    }

                    // refs is reused for the second array, so a category lists its contained
                    // objects before its platforms.
                    refs = Cntx.GetRefArrayValue(aNode.Reference, "Platforms");
                    if (refs.Count > 0)
                    {
                        // Platforms are captioned with both Name and Version.
                        string platformProp = "Name,Version";
                        AlfaDataSet platformsSet =
                            ExplorerManager.GetDataSetWithIcon(Cntx, refs, platformProp, platformProp);
                        ExplorerManager.CreateNodes(aNode, platformsSet, platformProp);
                    }

                    return;
                }

                if (className == "StandardPlatform")
                {
                    AlfaRefArray refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
                    if (refs.Count > 0)
                    {
                        // Parts of a platform are also shown with Name and Version.
                        string objsProp = "Name,Version";
                        AlfaDataSet objsSet = ExplorerManager.GetDataSetWithIcon(Cntx, refs, objsProp, objsProp);
                        ExplorerManager.CreateNodes(aNode, objsSet, objsProp);
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion //Public Methods
    }
}
