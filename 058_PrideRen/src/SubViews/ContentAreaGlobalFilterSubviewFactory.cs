/*
 * Builds the Global Filter subview for a content area view. It walks the content area's created
 * views whose base reference is user global, splits off their filter controls, and keeps those
 * bound to a global-filter property, one per property name. A stacked panel then gets a clear-all
 * button, copies of those filter definitions and an Update submit button. The new view is bound to
 * the current user's single UserGlobalData instance and takes the current values of the matched
 * controls. It is then wrapped in a ContentAreaGlobalFilterSubview, which is registered and
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;

namespace PrideRen.SubViews;

/// <summary>
/// SubView creator for Create Content Area's Global Filter dialog.
/// </summary>
internal class ContentAreaGlobalFilterSubviewFactory : SubViewFactoryBase<AlfaView>
{
    private readonly ContentAreaPresentationHelper _presHelper;

    /// <summary>
    /// Constructor of the subview factory.
    /// </summary>
    /// <param name="aPmAccessor">AlfaPresentationManager accessor</param>
    /// <param name="presHelper">Reference of ContentAreaPresentationHelper factory</param>
    public ContentAreaGlobalFilterSubviewFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presHelper) 
        : base(aPmAccessor)
    {
        _presHelper = presHelper;
    }

    public override SubView Create(AlfaView contentAreaView)
    {
        AlfaObjectView? rootView = contentAreaView.ObjectView;
        // Only a view that has an object view can be scanned; any other view is rejected.
        if (rootView == null)
        {
            throw new AlfaSolutionException("Incorrect view passed to ContentAreaGlobalFilterSubviewFactory");
        }

        // Maps each property name to the first matching content-area control, which is used both
        // to build the panel and to copy values. The list keeps every match, duplicates included,
        // and is read only by the AllowClearValue check.
        var tmpPropertyToCtrl = new Dictionary<string, AlfaControl>();
        var tmpAllControls = new List<AlfaControlDef>();
        foreach (AlfaView vw in rootView.GetCreatedViews().Where((AlfaView vw) => vw.IsBaseReferenceUserGlobal()))
        {
            var viewFilterHelper = new ViewFilterHelper(vw);
            (ViewFilterHelper.ViewSplitResult splitResult, AlfaControlArray controlArray, AlfaControlArray filters) = viewFilterHelper.TrySplitOffFilter();
            if (splitResult == ViewFilterHelper.ViewSplitResult.HasFilter)
            {
                foreach (AlfaControl ctrl in filters.Where(ctrl => !string.IsNullOrEmpty(ctrl.ControlDef?.PropertyName)))
                {
                    // Control data is loaded for every named filter control before the
                    // global-filter check. The values copied into the subview at the end are read
                    // from these same controls.
                    ctrl.View.GetControlData(ctrl);
                    if (pm.ModelSource.GlobalFilterManager.IsGlobalFilter(ctrl.ControlDef.PropertyName))
                    {
                        tmpAllControls.Add(ctrl.ControlDef);
                        tmpPropertyToCtrl.TryAdd(ctrl.ControlDef.PropertyName, ctrl);
                    }
                }
            }
        }

        var viewDef = new AlfaViewDef
        {
            Name = contentAreaView.Name + "_globalFilterSubview",
            Type = AlfaViewDef.Types.None,
            Caption = Tr.Translate("Global Filter")
        };

        var panelDef = new PanelDef
        {
            StackedLayout = true,
        };

        viewDef.Controls.Add(panelDef);

        // Add filters to view from existing found filters in the view.
        int tabIndex = 1;
        // The buttons are placed around the filter rows. With filter tops 20 and 50, clear-all
        // gets Top 9 (-11 + 20) and Update gets Top 61 (11 + 50); with no filters they get -11 and
        // 11.
        int tabButtonsTop = 11;
        int buttonsStartTop = -11;
        if (tmpPropertyToCtrl.Values != null && tmpPropertyToCtrl.Values.Count > 0)
        {
            tabButtonsTop += tmpPropertyToCtrl.Values.Max(ctrl => ctrl.Top);
            buttonsStartTop += tmpPropertyToCtrl.Values.Min(ctrl => ctrl.Top);
        }

        // Add clear all button first.
        var clearAllButton = AlfaView.CreateClearAllButton();
        // Clear-all takes tab index 1, so with three filters the copies get 2 to 4 and Update gets
        // 5; removing clear-all later does not renumber them.
        clearAllButton.TabIndex = tabIndex++;
        clearAllButton.Top = buttonsStartTop;
        panelDef.Controls.Add(clearAllButton);

        // Add controls
        foreach (AlfaControlDef ctrlDef in tmpPropertyToCtrl.Values.Select(ctrl => ctrl.ControlDef))
        {
            var newCtrl = new AlfaControlDef();
            newCtrl.Set(ctrlDef);
            newCtrl.TabIndex = tabIndex++;
            panelDef.Controls.Add(newCtrl);
        }

        // Add Submit button at bottom
        var submitButton = new AlfaControlDef
        {
            Type = AlfaUiTokens.I_BUTTON,
            Submit = true,
            Caption = Tr.Translate("Update"),
            TabIndex = tabIndex++,
            AutoSize = true,
            Name = "update_button",
            Top = tabButtonsTop
        };
        panelDef.Controls.Add(submitButton);

        // Get rid of clear all as none of the controls allow clearvalue.
        if (!tmpAllControls.Any(c => c.AllowClearValue))
        {
            panelDef.RemoveControl(clearAllButton);
        }

        // Create the view
        var view = new AlfaView(pm.ModelSource, viewDef, contentAreaView.Id + "_globalFilterSubview");
        // Binds the view to the user's UserGlobalData row; that lookup throws when the user has no
        // such row or more than one.
        view.SetBaseReference(GetUserGlobalDataReference());

        // Initialize the view and assign controls with the existing values.
        view.InitWithoutGetData();
        // The view is initialised without fetching data, and the copy below supplies the current
        // values, matching controls by property name.
        view.CompleteInit();
        foreach (AlfaControl subViewCtrl in view.TraverseControls().Where(ctrl => !string.IsNullOrEmpty(ctrl.ControlDef?.PropertyName)))
        {
            if (tmpPropertyToCtrl.TryGetValue(subViewCtrl.ControlDef.PropertyName, out var contentAreaViewCtrl))
            {
                subViewCtrl.Data = contentAreaViewCtrl.Data;
                if (contentAreaViewCtrl.DataSet != null)
                {
                    subViewCtrl.DataSet = new AlfaDataSet();
                    subViewCtrl.DataSet.CopyFrom(contentAreaViewCtrl.DataSet);
                    PresentationSlider? slider = subViewCtrl.PresentationObject as PresentationSlider;
                    // When the control is a slider, its presentation object is told to take the
                    // copied dataset from the control.
                    slider?.AssignDsFromControl();
                }

                subViewCtrl.Tag = contentAreaViewCtrl.Tag;
                subViewCtrl.UserData = contentAreaViewCtrl.UserData;
                subViewCtrl.RichTextData = contentAreaViewCtrl.RichTextData;
            }
        }

        // Create the subview and register it.
        PositionType pos = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.RightTop : PositionType.RightBottom;
        // Right-to-left cultures place the dialog at the right top, others at the right bottom.
        var subView = new ContentAreaGlobalFilterSubview(view, _presHelper, contentAreaView)
        {
            Caption = Tr.Translate("Global Filter"),
            Position = pos,
            Boundary = Boundaries.MainContent
        };
        RegisterSubView(subView);
        return subView;
    }

    private AlfaReference GetUserGlobalDataReference()
    {
        AlfaModelSource aMs = pm.ModelSource;
        var globalSettingsSql = new AlfaSql("UserGlobalData", string.Empty);
        // Filters UserGlobalData on the USERREF column equalling the current user's reference in
        // SQL form.
        globalSettingsSql.Where = $"{"USERREF"} = {aMs.User.Reference.ToSqlString()}";

        AlfaDataSet aUserGlobalDs = aMs.GetDataSet(globalSettingsSql);
        if (!AlfaDataSet.IsNullOrEmpty(aUserGlobalDs))
        {
            // Exactly one row is accepted: several rows throw here, and a null or empty result
            // throws after the branch.
            if (aUserGlobalDs.Count > 1)
            {
                throw new AlfaSolutionException(
                    Tr.Translate("More than one Global Settings instnces found for a user."));
            }

            return aUserGlobalDs[0].Reference;
        }

        throw new AlfaSolutionException(Tr.Translate("Global Settings instnce for a user has not been found."));
    }
}
