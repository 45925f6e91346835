/*
 * Drives a group editor of component tests for the edited object. GetDataSet sets the Create and
 * Delete permissions from the view's Parameters. It then loads the "ComponentTest" rows whose
 * "Object" contains the base object, with their name, date, type and result. OnCreateInstance
 * makes a new "ComponentTest" already linked to that object, so the new row belongs to the same
 * list.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class COMTST_EditorHandler : ArtifactEditorHandler
    {
        [AlfaMethod("EditorHandler", "GE_OnGetDataSet")]
        public virtual void GetDataSet(AlfaPresentationGroupEditor anObject)
        {
            try
            {
                AlfaStrArray props = new AlfaStrArray(anObject.View.Parameters.Trim(), ',');

                // No parameters grant both Create and Delete. Otherwise only the listed words turn
                // a flag on; this method never turns a flag off.
                if (props.Count == 0)
                {
                    anObject.AllowCreate = true;
                    anObject.AllowDelete = true;
                }
                else
                {
                    if (props.Contains("Create"))
                        anObject.AllowCreate = true;

                    if (props.Contains("Delete"))
                        anObject.AllowDelete = true;
                }

                // Cleared first, so a failing query leaves the editor with no rows rather than old
                // data.
                anObject.DataSet = null;

                AlfaStrArray fields = new AlfaStrArray("Name,TestDate,TestType,TestResult", ',');

                AlfaSql sql = new AlfaSql("ComponentTest", fields.ToCommaString(), fields.ToCommaString());
                // Single quotes in the reference text are doubled so the text stays one literal
                // inside the condition.
                sql.Where = "Object CONTAINS '" + Convert.ToString(anObject.BaseReference).Replace("'", "''") + "'";
                sql.AutoDSInfo = true;
                AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// A failed creation is raised as a translated error and ends in the group editor's error
        /// state. Otherwise the new instance is linked to the edited object before it is handed
        /// back through anInfo.
        /// </summary>
        [AlfaMethod("EditorHandler", "GE_OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationGroupEditor anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaInstance inst = Cntx.CreateInstance("ComponentTest");
                if (inst == null)
					throw new AlfaSolutionException(SolTr.Translate("Cannot create the new component test."));

                inst.PutValue("Object", anObject.BaseReference);
                anInfo.Instance = inst;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
