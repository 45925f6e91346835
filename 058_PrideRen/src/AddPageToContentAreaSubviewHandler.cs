using QuanoLix;
using TorlafenCore;
using TorlafenCore.ContentAreaRepository;
using TorlafenCore.ModelSource.ModelSourceServices;
using PrideRen;
using PrideRen.Infrastructure;
using PrideRen.SubViews;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PrideRen
{
    [TorlafenClass("ViewHandler")]
    public class AddPageToContentAreaSubviewHandler : TorlafenExecutable
    {
        private TorlafenPresentationObject mainPo;

        /// <summary>
        /// Adds a custom page to the master content area with the entered caption, or with the
        /// translated default name if no caption control exists. Any exception is discarded.
        /// </summary>
        public void SubmitControls(ITorlafenView aView)
        {
            try
            {
                var pageCaption = Tr.Translate(TorlafenUIControlTexts.DefaultEmptyPageName);
                if (aView.FindControl(AddPageToContentAreaSubview.PageCaption) is ITorlafenControl iCaption)
                {
                    pageCaption = iCaption.Data;
                }
                var objView = mainPo.View;
                var objectViewDef = objView.ObjectView.ObjectViewDef;
                CA_CustomizationManager CAChanger = Cntx.ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
                var ne_page = objectViewDef.Entries.AddPage(CA_CustomizationManagerDef.GetNewCustomPageName());
                ne_page.Caption = pageCaption;
                ne_page.ParentCA = objectViewDef.Name;
                ne_page.ContentAreaItemWebStatus = TorlafenViewEntry.ContentAreaItemWebStatusTypes.MiddleArea;
                // The key of the new page is removed from the user-hidden entries so the page is
                // not hidden when it appears.
                var new_page_key = CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(objectViewDef, ne_page, null,"",false,false);
                objectViewDef.UserHiddenEntries.RemoveAll(new_page_key);
                CAChanger.SaveObjectDefinition(objectViewDef, mainPo.View.ObjectView);                
            }
            catch (Exception) { }
        }


        [TorlafenMethod(ITorlafenClassSettings.LN_UI_ViewHandler, TorlafenMethod.UiOnGetControlData)]
        public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
        {

        }

        [TorlafenMethod(ITorlafenClassSettings.LN_UI_ViewHandler, TorlafenMethod.UiOnEnterView)]
        public void OnEnterView(ITorlafenView aView)
        {
            // Set here from the view globals. SubmitControls reads it, so OnEnterView must run
            // before OnSubmit.
            mainPo = (TorlafenPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
        }
        [TorlafenMethod(ITorlafenClassSettings.LN_UI_ViewHandler, TorlafenMethod.UiOnButtonClick)]
        public void OnSubmit(ITorlafenView aView, ITorlafenControl aControl)
        {
            SubmitControls(aView);
        }
    }
}
