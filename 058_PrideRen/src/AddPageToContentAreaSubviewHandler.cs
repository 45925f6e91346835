/*
 * View handler for the add-page dialog. On entering the view, it takes the master presentation
 * object from the view globals. On the button click, it appends a user-added custom page to that
 * object's content area definition and saves the definition through CA_CustomizationManager.
 * OnEnterView must run before OnSubmit, because mainPo is only set there.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using PrideRen.Infrastructure;
using PrideRen.SubViews;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PrideRen
{
    [AlfaClass("ViewHandler")]
    public class AddPageToContentAreaSubviewHandler : AlfaExecutable
    {
        /// <summary>
        /// Set by OnEnterView from the view globals and dereferenced by SubmitControls.
        /// </summary>
        private AlfaPresentationObject mainPo;

        /// <summary>
        /// Adds a custom page to the master content area with the entered caption, or with the
        /// translated default name if no caption control exists. Any exception is passed on to the caller.
        /// </summary>
        public void SubmitControls(IAlfaView aView)
        {
            var pageCaption = Tr.Translate(AlfaUIControlTexts.DefaultEmptyPageName);
            if (aView.FindControl(AddPageToContentAreaSubview.PageCaption) is IAlfaControl iCaption)
            {
                pageCaption = iCaption.Data;
            }
            var objView = mainPo.View;
            var objectViewDef = objView.ObjectView.ObjectViewDef;
            CA_CustomizationManager CAChanger = Cntx.ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
            // The page is created under a fresh custom page name; the caption shown to the user is
            // set separately below.
            var ne_page = objectViewDef.Entries.AddPage(CA_CustomizationManagerDef.GetNewCustomPageName());
            ne_page.Caption = pageCaption;
            ne_page.ParentCA = objectViewDef.Name;
            ne_page.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
            // The persistent key is computed from the definition and the new page. Any user-hidden
            // entry with that key is removed, so the new page does not start out hidden.
            var new_page_key = CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(objectViewDef, ne_page, null,"",false,false);
            objectViewDef.UserHiddenEntries.RemoveAll(new_page_key);
            // Saving comes last, after caption, parent and status are set, so the stored
            // definition includes them.
            CAChanger.SaveObjectDefinition(objectViewDef, mainPo.View.ObjectView);                
        }


        [AlfaMethod(IAlfaClassSettings.LN_UI_ViewHandler, AlfaMethod.UiOnGetControlData)]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {

        }

        [AlfaMethod(IAlfaClassSettings.LN_UI_ViewHandler, AlfaMethod.UiOnEnterView)]
        public void OnEnterView(IAlfaView aView)
        {
            // The direct cast throws if the global holds an object of another type.
            mainPo = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
        }
        [AlfaMethod(IAlfaClassSettings.LN_UI_ViewHandler, AlfaMethod.UiOnButtonClick)]
        public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
        {
            SubmitControls(aView);
        }
    }
}
