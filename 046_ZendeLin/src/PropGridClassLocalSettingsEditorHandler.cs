using QuanoLix;
using TorlafenCore;
using PrideRen;
using System;

namespace ZendeLin
{
    [TorlafenClass("EditorHandler")]
    public class PropGridClassLocalSettingsEditorHandler : TorlafenExecutable
    {
        /// <summary>
        /// These fields are set in OnEnterView and read in OnExitView, so one instance must serve
        /// both calls of the same view.
        /// </summary>
        protected TorlafenModelSource ms;
        protected TorlafenPresentationPropertyGrid grid;
        protected TorlafenObjDescriptor descriptor;
        protected TorlafenClassLocalSettingsArray settings = new TorlafenClassLocalSettingsArray();

        public PropGridClassLocalSettingsEditorHandler()
        {
        }


        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
            try
            {
                ms = Cntx.ModelSource;

                grid = aView.Activator as TorlafenPresentationPropertyGrid;
                TorlafenObjPropDescriptor propDesc = (TorlafenObjPropDescriptor)grid.CurrentMember;
                descriptor = (TorlafenObjDescriptor)propDesc.Owner;
                settings = grid.CurrentEditedValue as TorlafenClassLocalSettingsArray;
                TorlafenClassLocalSettingsArray newSettings = new TorlafenClassLocalSettingsArray();
                // Each setting is copied so edits in the view change only the copies; cancelling
                // leaves the original array untouched.
                foreach (TorlafenClassLocalSettings setting in settings)
                {
                    TorlafenClassLocalSettings newSetting = new TorlafenClassLocalSettings(setting);
                    newSettings.Add(newSetting);
                }
                // The view edits the copies through this global key; OnExitView reads them back
                // under the same key.
                aView.Globals["TorlafenClassLocalSettingsArray"] = newSettings;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Worst);
            }
        }

        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    TorlafenClassLocalSettingsArray newSettings = aView.Globals["TorlafenClassLocalSettingsArray"] as TorlafenClassLocalSettingsArray;
                    // The original array instance is refilled in place, so anyone holding a
                    // reference to it sees the new settings.
                    settings.Clear();
                    settings.AddRange(newSettings);
                    // Skipping the equality check matters because the same array instance is
                    // passed back and would otherwise compare as unchanged.
                    grid.CurrentMember.SetValue_WithoutEqualCheck(descriptor, settings);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Worst);
                }
            }
        }

    }
}
