/*
 * Turns an accordion control into an AccordionControlModel in one of two shapes, chosen by its
 * SubType. With no SubType it builds a filter accordion: its children are split into a
 * global-filter item and a report-filter item, and a column-filter item is added when the view's
 * first data-set presentation object supplies column info. With any other SubType it builds a help
 * accordion with one item per child. In both shapes the injected ChildControlsFactory fills each
 * item's Controls list, and the base class supplies the common control properties.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.Model
{
    internal class AccordionControlModelFactory : AlfaControlModelFactoryBase
    {
        private ChildControlsFactory _childControlsFactory;

        public AccordionControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, ChildControlsFactory childControlsFactory)
            : base(aPmAccessor)
        {
            _childControlsFactory = childControlsFactory;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            // A null, empty or whitespace SubType, such as " ", selects the filter layout; any
            // other text, whatever its value, selects the help layout.
            if (string.IsNullOrWhiteSpace(aControl.SubType))
            {
                return CreateFilterAccordion(aControl);
            }
            else
            {
                return CreateHelpAccordion(aControl);
            }
        }

        private AccordionControlModel CreateFilterAccordion(AlfaControl aControl)
        {
            var ctrl = new AccordionControlModel()
            {
                Id = aControl.Id,
                Items = new List<AccordionItemModel>()
            };
            // SetBaseControlProps replaces the Id set in the initializer above with GetModelId(),
            // so the initializer value does not survive.
            SetBaseControlProps(ctrl, aControl);
            ctrl.StackLayout = ContainerControlModelFactory.IsStackLayout(aControl);

            // Must run before the column-filter check below, because this call is what fills
            // userFiltersDSInfo.
            UpdateUserFilterDetails(aControl, ctrl);

            var accordionItemModel = new AccordionItemModel
            {
                Caption = Tr.Translate("Global Filters"),
                bStackLayout = ctrl.StackLayout,
                Hint = Tr.Translate(@"Global filters save the filter settings that you specify in this report and reuse the setting in other reports where the filter is available.")
            };

            var globalFilters = aControl.Controls.Where(i => pm.ModelSource.GlobalFilterManager.IsGlobalFilter(i.PropertyName));

            if (globalFilters.Any())
            {
                // The item is added only if at least one global filter is visible, but then every
                // global filter, visible or not, is passed on. Example: two global filters with
                // one visible give an item built from both; two hidden ones give no item.
                if (globalFilters.Any(c => c.Visible))
                {
                    var controlsArray = new AlfaControlArray();
                    controlsArray.AddRange(globalFilters.ToList());
                    _childControlsFactory.CreateControls(aControl.View, aControl, controlsArray, accordionItemModel.Controls);
                    ctrl.Items.Add(accordionItemModel);
                }
            }

            var accordionItemModelReport = new AccordionItemModel
            {
                Caption = Tr.Translate("Report Filters"),
                bStackLayout = ctrl.StackLayout,
                Hint = Tr.Translate(@"Report filters are relevant only for the scope of this report.")
            };

            // This is the complement of the global selection, so each child lands in exactly one
            // of the two groups, and the same visibility rule decides whether the report item is
            // added.
            var nonGlobalFilters = aControl.Controls.Where(i => !pm.ModelSource.GlobalFilterManager.IsGlobalFilter(i.PropertyName));

            if (nonGlobalFilters.Any())
            {
                if (nonGlobalFilters.Any(c => c.Visible))
                {
                    var controlsArray = new AlfaControlArray();
                    controlsArray.AddRange(nonGlobalFilters.ToList());
                    _childControlsFactory.CreateControls(aControl.View, aControl, controlsArray, accordionItemModelReport.Controls);
                    ctrl.Items.Add(accordionItemModelReport);
                }

            }

            // The column-filter item carries no child controls, only the bUserFilter flag. It
            // comes after the global and report items whenever at least one column was recorded.
            if (ctrl.userFiltersDSInfo != null && ctrl.userFiltersDSInfo.Any())
            {
                var accordionItemModelUser = new AccordionItemModel
                {
                    Caption = Tr.Translate("Column Filters"),
                    bStackLayout = ctrl.StackLayout,
                    Hint = @"Column filters enable you to create conditions or condition groups on the go to filter the data table.  Column filters are applied only to this data table."
                };
                accordionItemModelUser.bUserFilter = true;
                ctrl.Items.Add(accordionItemModelUser);
            }
            return ctrl;
        }

        private void UpdateUserFilterDetails(AlfaControl aControl, AccordionControlModel ctrl)
        {
            var presObject = aControl.View.GetFirstDataSetPresentationObject();
            // With no presentation object nothing is set and userFiltersDSInfo is left as it was,
            // so no column-filter item follows.
            if (presObject == null)
            {
                return;
            }
            ctrl.POControlId = presObject.GetPresentationObjectContainerId();
            ctrl.POSaveFilterId = (!string.IsNullOrWhiteSpace(presObject.Id)) ? presObject.Id : string.Empty;
            ctrl.CreateFilterButtonCaption = Tr.Translate("Filter");
            ctrl.GetClientSideServerEventName = PresentationEventType.DS_GetClientState.ToString();
            // Without a data set or its Info, the ids, button caption and event name stay set, but
            // no column list is created, which also suppresses the column-filter item.
            if (presObject.DataSet == null || presObject.DataSet.Info == null)
            {
                return;
            }

            ctrl.userFiltersDSInfo = new List<UserFilterDataSetInfo>();
            // Adds one entry per column, in column order, pairing the shown name with the run-time
            // id that serves as the data field.
            foreach (AlfaDataSetColInfo col in presObject.DataSet.Info.Columns)
            {
                var dsInfo = new UserFilterDataSetInfo
                {
                    caption = col.ShowName,
                    dataField = col.RunTimeId
                };
                ctrl.userFiltersDSInfo.Add(dsInfo);
            }
        }

        private AccordionControlModel CreateHelpAccordion(AlfaControl aControl)
        {
            var ctrl = new AccordionControlModel()
            {
                Id = aControl.Id,
                Items = new List<AccordionItemModel>(),
                StackLayout = true
            };
            SetBaseControlProps(ctrl, aControl);
            // Each child gets its own item holding just that child, so three children give three
            // items. Hidden children still get an item whose Visible flag is false, and bExpand
            // follows the child's IsExpanded.
            aControl.Controls.DoForEach(a =>
            {
                var item = new AccordionItemModel
                {
                    Caption = a.Caption,
                    bStackLayout = true,
                    bExpand = a.IsExpanded,
                    Visible = a.Visible,
                };

                var controlsArray = new AlfaControlArray();
                controlsArray.Add(a);
                _childControlsFactory.CreateControls(aControl.View, aControl, controlsArray, item.Controls);
                ctrl.Items.Add(item);
            });

            return ctrl;
        }
    }
}
