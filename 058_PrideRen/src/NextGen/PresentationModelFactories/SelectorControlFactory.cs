/*
 * Builds the response model for a selector control from its AlfaPresentationSelector. When the
 * selector definition has a class selector, it adds a panel with a class combo box and, under some
 * conditions, an "add missing" button whose caption names the current class or stereotype. It
 * always adds content built from the selector's SearchView by the view model factory, then applies
 * the shared base control properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;

namespace PrideRen.NextGen.PresentationModelFactories;

internal class SelectorControlFactory : AlfaControlModelFactoryBase
{
    private readonly ComboBoxModelFactory _comboBoxModelFactory;
    private readonly IViewModelFactory _viewModelFactory;

    public SelectorControlFactory(IAlfaPresentationManagerAccessor aPmAccessor, ComboBoxModelFactory comboBoxModelFactory, IViewModelFactory viewModelFactory) : base(aPmAccessor)
    {
        _comboBoxModelFactory = comboBoxModelFactory;
        _viewModelFactory = viewModelFactory;
    }

    public override ResponseModelPart Create(AlfaControl aControl)
    {
        // The direct cast throws InvalidCastException if the control's presentation object is of
        // another type.
        var aPresSelector = (AlfaPresentationSelector)aControl.PresentationObject;
        var selectorInfo = aPresSelector.SelectorInfo;

        // Both stay null when the definition has no class selector, so the result's Panel is null
        // in that case.
        SelectorPanelModel selectorPanelModel = null;
        ComboBoxModel selectorsModel = null;

        bool isDisabled = false;
        if (selectorInfo.SelectorDef.HasClassSelector)
        {
            IEnumerable<SelectItemModel> selectItems = null;
            
            if (aPresSelector.SelectorInfo.HasClassSelection)
            {
                var classes = aPresSelector.GetClassesForComboBox();
                // With zero or one class there is nothing to switch to, so the combo box is
                // disabled.
                isDisabled = classes.Count <= 1;
                // The index is copied into a local, so the deferred Select below uses the value
                // read here even if it is enumerated later.
                var selectedIndex = aPresSelector.SelectedIndex;
                // Each item's Value is its zero-based position as an invariant string. For
                // example, three classes with SelectedIndex 1 give values "0", "1" and "2", with
                // the second one selected.
                selectItems = classes.Select((el, index) => new SelectItemModel()
                {
                    Caption = el,
                    Value = index.ToString(CultureInfo.InvariantCulture),
                    Selected = index == selectedIndex
                });
            }
            else
            {
                selectItems = Enumerable.Empty<SelectItemModel>();
                isDisabled = true;
            }
            
            selectorsModel = _comboBoxModelFactory.Create(aPresSelector.Control, selectItems);
            selectorsModel.Disabled = isDisabled;
            selectorsModel.ValueChangedEventName = PresentationEventType.Selector_ChangeClass.ToString();

            // CurrentClass is split as "class:stereotype". "Order:Urgent" gives class "Order" and
            // stereotype "Urgent", while "Order" alone leaves the stereotype null.
            var aClsNm = aPresSelector.CurrentClass.Split(':');
            var aStNm = aClsNm.Length > 1 ? aClsNm[1] : null;
            
            string objNm;
            var className = aClsNm[0];
            
            // The display name falls back in this order: the class caption, the stereotype's
            // caption, the raw stereotype name, and finally the raw class name. Every choice is
            // passed through Tr.TranslateMM.
            var theCl = aPresSelector.ModelSource.FindClassByName(className);
            if(theCl != null)
            {
                if(string.IsNullOrEmpty(aStNm))
                {
                    objNm = Tr.TranslateMM(theCl.Caption);
                }
                else
                {
                    var theStereotype = theCl.Stereotypes.Find(aStNm);
                    if (theStereotype != null)
                    {
                        objNm = Tr.TranslateMM(theStereotype.Caption);
                    }
                    else
                    {
                        objNm = Tr.TranslateMM(aStNm);
                    }
                }
            
            }
            else
            {
                objNm = Tr.TranslateMM(className);
            }
            
            ButtonModel buttonModel = null; 

            // The button needs a non-empty NewObjectButtonView in the class settings, a definition
            // other than "EMPTY_SelectorDef", an AlfaView activator and an active view not named
            // "SRCH_GenericSearchWraper". Otherwise buttonModel stays null.
            var newBtnVw = aPresSelector.ModelSource.Solution.GetClassSettings(aPresSelector.CurrentClass,false)?.NewObjectButtonView;
            if (aPresSelector.SelectorInfo.SelectorDef.Name != "EMPTY_SelectorDef" && !string.IsNullOrEmpty(newBtnVw))
            {
                if (aPresSelector.Activator is AlfaView view)
                {
                    if (view.ActiveView?.Name != "SRCH_GenericSearchWraper")
                    {
                        buttonModel = new ButtonModel
                        {
                            Id = aPresSelector.Id+"_cbtn",
                            Caption = string.Format(Tr.Translate("Add missing {0}"), objNm),
                            CommandServerEventName = PresentationEventType.Selector_AddMissingObject.ToString(),
                            Rectangle = new ControlRectangle
                            {
                                Height = 24
                            }
                        };
                    }
                }
            }
            
            selectorPanelModel = new SelectorPanelModel
            {
                CreateMissingItemButton = buttonModel,
                ItemsSelector = selectorsModel,
                ItemsSelectorLabel = Tr.Translate("Search for:")
            };
        }

        // This clears the caption on the shared SearchView object itself, before its view model is
        // built.
        aPresSelector.SearchView.Caption = string.Empty;
        var contentModel = new SelectorContentModel
        {
            ViewModel = (AlfaViewModel)_viewModelFactory.Create(aPresSelector.SearchView, false),
        };
        
        var resultModel = new SelectorControlModel
        {
            Id = aPresSelector.Id,
            Panel = selectorPanelModel,
            Content = contentModel
        };

        SetBaseControlProps(resultModel, aControl);
        return resultModel;
    }
}
