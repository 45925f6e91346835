/*
 * Supplies the icon picker for a milestone editor view. When the control asks for data, it builds
 * a string data set from the names of every icon in the ENT_Milestones icon group. It preselects
 * the icon stored in the viewed object's Icon value and binds the set to the control. Entering the
 * view only passes through to the base handler.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Linq;
using ITPlanSolution;
using MibeNor;
using Attribute = AlfaCore.AlfaMethodAttribute;
using Class = AlfaCore.AlfaClassAttribute;
using QuanoLix;


namespace ITPlanSolution
{
    [Class("EditorHandler")]
    public class ENT_Milestone_EditorHandler : ArtifactEditorHandler
    {
        [Attribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }
        
        [Attribute("EditorHandler", "OnGetControlData")]
        public void OnGetIcons(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet iconDS = null;

                var iconGroupDefName = "ENT_Milestones";
                AlfaIconGroupDef iconGroupDef = Cntx.ModelSource.ViewManager.GetIconGroupDef(iconGroupDefName);
                // If the icon group is not defined, iconDS stays null and the control is given a
                // null data set rather than an empty list.
                if (iconGroupDef != null)
                {

                    AlfaStrArray iconArray = new AlfaStrArray();

                    for (int i = 0; i < iconGroupDef.Icons.Count; i++)
                    {
                        var iconDef = iconGroupDef.Icons[i];

                        iconArray.Add(iconDef.Name);
                    }
                    iconDS = Cntx.CreateStringDataSet(iconArray, true, true);
                    
                    var iconName = Cntx.GetStrValue(aView.BaseReference, "Icon");
                    // Marks the entry equal to the object's current Icon value, so the picker
                    // opens on the icon already chosen.
                    iconDS.Select(iconName, true);
                    
                }

                aCtrl.DataSet = iconDS;
            }
            catch (Exception ex)
            {
                // Errors are reported on the view instead of being thrown; if one occurs before
                // the assignment above, the control keeps whatever data set it had.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

    }
}
