/*
 * Feeds list controls for a component selector. The months and years controls are only cleared of
 * data. The categories control gets ComponentCategory entries sorted by LevelIDNum and Name, with
 * each LevelID indented by its depth and one extra row inserted at the top.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ComponentSelectorHandler : AlfaExecutable
    {
        public ComponentSelectorHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetMonths(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ((AlfaControl)aCtrl).ClearData();
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ((AlfaControl)aCtrl).ClearData();
             }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetCategories(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ((AlfaControl)aCtrl).ClearData();

                AlfaSql sql = new AlfaSql("ComponentCategory", "LevelIDNum,LevelID,Name", "LevelIDNum,Name");
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // LevelIDNum is removed after it has been used for sorting, so LevelID becomes
                // column 0 and Name column 1.
                ds.RemoveColumn(0);
                
                for (int i = 0; i < ds.Count; i++)
                {
                    string levelID = ds[i].GetString(0, true);
                    AlfaStrArray levels = new AlfaStrArray(levelID, '.');
                    // A LevelID that splits into no parts is left as it is.
                    if (levels.Count == 0)
                        continue;

                    // Three spaces per level below the top; for example, "1.2.3" has three parts
                    // and gets six leading spaces.
                    ds[i].Values[0].Set(new string(' ', (levels.Count-1)*3) + levelID);
                }

                // Inserts an extra row at position 0, ahead of all categories.
                ds.InsertRow(0);
                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
