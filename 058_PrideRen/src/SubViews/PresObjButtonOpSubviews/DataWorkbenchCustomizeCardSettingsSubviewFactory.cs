/*
 * Builds the card settings popup from a stored edit view def and tailors its controls to the card
 * being edited. When the object def's OwnerTag is a card instance key, the key's Template string
 * decides which controls appear. "INFORMATION" cards also get a reworked layout and unit panel,
 * while other templates only gain the title. The view then receives globals, a customize base
 * instance and a caption. SubviewFactoryHelper then wraps it in a
 * DataWorkbenchCustomizeCardSettingsSubView.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.SerializableServices;
using MibeNor.Model.PresentationEvent;
using ObdaLix;
using PrideRen.Infrastructure;
using AlfaCore.DataWorkbench.Extensions;
using AlfaCore.ReportClasses;
using AlfaCore.AlfaReportEngine;
using PrideRen.DataWorkbench;
using AlfaCore.AlfaBaseInstance;
using static PrideRen.Infrastructure.ClassStructure.CustomizeWidgetStructure;
using Newtonsoft.Json;
using PrideRen.Infrastructure.ClassStructure;
using PrideRen.DataWorkbench.Cards;
using PrideRen.Subviews.Synchronizations;
using PrideRen.Subviews;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    internal class DataWorkbenchCustomizeCardSettingsSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        private readonly IViewModelFactory _viewModelFactory;

        public DataWorkbenchCustomizeCardSettingsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, IViewModelFactory viewModelFactory)
        {
            _msAccessor = msAccessor;
            _svHelper = svHelper;
            _viewModelFactory = viewModelFactory;
        }

        public SubView Create(AlfaPresentationObject presentationObject)
        {
            // The cast throws if the presentation object's view def is not an AlfaPresentationDef
            // or its OwnerTag is not an AlfaDataWorkbench.
            AlfaDataWorkbench dw = (AlfaDataWorkbench)((AlfaPresentationDef)presentationObject.View.ViewDef).OwnerTag;

            AlfaViewDef viewDef = _msAccessor.UserModelSource.ViewManager.GetEditViewDef("DataWorkbenchCustomizeCardSettings_ReportDesignerWeb_SubView");

            // Most card controls are looked up under this split container; if it is missing, the
            // ?. lookups yield null and those controls are left as defined.
            AlfaControlDef? splitContainerLayoutMainControlDef = viewDef.FindControl("SplitContainerLayoutMain");

            // The cast throws if ObjectDef is not an AlfaObjectDef. If its OwnerTag is not a card
            // instance key, no control is changed.
            if (((AlfaObjectDef)presentationObject.ObjectDef).OwnerTag is DataWorkbenchCardInstanceDef.Key cardInstanceKey)
            {
                // The template control is made visible for every card instance, whatever its
                // template.
                AlfaControlDef? cardTemplateConrolDef = splitContainerLayoutMainControlDef?.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardTemplateControlName);
                if (cardTemplateConrolDef is not null)
                {
                    cardTemplateConrolDef.Presence = PropPresence.Visible;
                }

                // Any template other than "INFORMATION" only gains a visible title. The layout and
                // unit-panel changes below happen only for "INFORMATION".
                if (cardInstanceKey.Template != "INFORMATION")
                {
                    AlfaControlDef? titleControlDef = splitContainerLayoutMainControlDef?.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardTitleControlName);
                    if (titleControlDef is not null)
                    {
                        titleControlDef.Presence = PropPresence.Visible;
                    }
                }
                else
                {
                    AlfaControlDef? tableLayoutPanelMainControlDef = viewDef.FindControl("TableLayoutPanelMain");
                    if (tableLayoutPanelMainControlDef is not null)
                    {
                        // Sets row 2 to auto height and row 3 to take the remaining space as a
                        // fraction of 100, which assumes the layout has at least four rows.
                        tableLayoutPanelMainControlDef.Layout!.Rows[2] = new LayoutRow
                        {
                            Height = new LayoutLength(0, LayoutUnitType.Auto)
                        };
                        tableLayoutPanelMainControlDef.Layout!.Rows[3] = new LayoutRow
                        {
                            Height = new LayoutLength(100, LayoutUnitType.Fraction)
                        };
                    }

                    AlfaControlDef? unitTableLayoutPanelControlDef = splitContainerLayoutMainControlDef?.FindControl("UnitTableLayoutPanel");
                    if (unitTableLayoutPanelControlDef is not null)
                    {
                        // The unit panel takes the width stored on the card key.
                        unitTableLayoutPanelControlDef.Width = cardInstanceKey.Width;

                        AlfaControlDef? descriptionControlDef = unitTableLayoutPanelControlDef?.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardDescriptionControlName);
                        if (descriptionControlDef is not null)
                        {
                            descriptionControlDef.Presence = PropPresence.Visible;
                        }

                        AlfaControlDef? unitControlDef = unitTableLayoutPanelControlDef?.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUnitControlName);
                        if (unitControlDef is not null)
                        {
                            unitControlDef.Presence = PropPresence.Visible;
                        }
                        // Searched inside the unit control, so when the unit control is not found,
                        // this stays null and is left unchanged.
                        AlfaControlDef? useDefaultCurrencyAsUnitControlDef = unitControlDef?.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUseDefaultCurrencyAsUnitControlName);
                        if (useDefaultCurrencyAsUnitControlDef is not null)
                        {
                            // Shown only when the template is exactly "CARD_TEXT_AND_NUM_C";
                            // otherwise it is removed.
                            useDefaultCurrencyAsUnitControlDef.Presence = cardInstanceKey.Template == "CARD_TEXT_AND_NUM_C" ? PropPresence.Visible : PropPresence.NotPresent;
                        }

                        // Searched from the split container rather than the unit panel, but only
                        // reached when the unit panel exists. It is shown for "CARD_PERCENT" or
                        // "CARD_PERCENT_UI_COLOR_CHG" and removed otherwise.
                        AlfaControlDef? findCardUIItemControlDef = splitContainerLayoutMainControlDef?.FindControl(DataWorkbenchCustomizeCardSettingsSubView.CardUIItem);
                        if (findCardUIItemControlDef is not null)
                        {
                            findCardUIItemControlDef.Presence = (cardInstanceKey.Template == "CARD_PERCENT" || cardInstanceKey.Template == "CARD_PERCENT_UI_COLOR_CHG") ? PropPresence.Visible : PropPresence.NotPresent;
                        }
                    }
                }
            }

            // The subview ID is the presentation object's Id with the "ccs" suffix.
            AlfaView view = new AlfaView(_msAccessor.UserModelSource, viewDef, _svHelper.CreateSubviewID(presentationObject.Id, "ccs"));

            view.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;
            view.Globals[DataWorkbenchCustomizeCardSettingsSubView.POObjectDef] = presentationObject.ObjectDef;

            // The base instance must exist before its Reference is read on the next line.
            view.CreateBaseInstanceForCustomize("CntxCardInstance");
            view.SetBaseReference(view.BaseInstance!.Reference);

            // The view's caption is translated and handed to the subview helper, and the view's
            // own caption is cleared.
            string caption = Tr.TranslateMM(view.Caption);
            view.Caption = string.Empty;

            var subview = _svHelper.InitializeViewAndCreateSubview(
                view,
                vw => new DataWorkbenchCustomizeCardSettingsSubView(vw, presentationObject, _viewModelFactory),
                caption);
            return subview;
        }
    }
}
