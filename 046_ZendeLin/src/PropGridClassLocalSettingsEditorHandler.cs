/*
 * Lets the user edit a class-local settings array from the property grid on copies, and commits
 * only when the view ends with a positive result. OnEnterView stores the grid, the owning
 * descriptor and the original array in fields, and puts newly built copies of each entry into the
 * view's Globals under "AlfaClassLocalSettingsArray". OnExitView relies on those fields, so it
 * must run after OnEnterView on the same instance. It replaces the original array's contents with
 * the Globals list and writes that array back.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridClassLocalSettingsEditorHandler : AlfaExecutable
    {
        protected AlfaModelSource ms;
        protected AlfaPresentationPropertyGrid grid;
        protected AlfaObjDescriptor descriptor;
        /// <summary>
        /// Starts as an empty array and is replaced in OnEnterView by the grid's edited value.
        /// </summary>
        protected AlfaClassLocalSettingsArray settings = new AlfaClassLocalSettingsArray();

        public PropGridClassLocalSettingsEditorHandler()
        {
        }


        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = Cntx.ModelSource;

                grid = aView.Activator as AlfaPresentationPropertyGrid;
                AlfaObjPropDescriptor propDesc = (AlfaObjPropDescriptor)grid.CurrentMember;
                descriptor = (AlfaObjDescriptor)propDesc.Owner;
                // The as-cast yields null for any other value type, and the foreach below then
                // throws, which is recorded on ErrorState.
                settings = grid.CurrentEditedValue as AlfaClassLocalSettingsArray;
                AlfaClassLocalSettingsArray newSettings = new AlfaClassLocalSettingsArray();
                foreach (AlfaClassLocalSettings setting in settings)
                {
                    // A new entry is built from each original, so the view edits separate objects
                    // and the original array stays untouched until commit.
                    AlfaClassLocalSettings newSetting = new AlfaClassLocalSettings(setting);
                    newSettings.Add(newSetting);
                }
                aView.Globals["AlfaClassLocalSettingsArray"] = newSettings;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    AlfaClassLocalSettingsArray newSettings = aView.Globals["AlfaClassLocalSettingsArray"] as AlfaClassLocalSettingsArray;
                    // The array is cleared and refilled in place, so the instance the grid handed
                    // out is the one written back.
                    settings.Clear();
                    settings.AddRange(newSettings);
                    grid.CurrentMember.SetValue_WithoutEqualCheck(descriptor, settings);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }

    }
}
