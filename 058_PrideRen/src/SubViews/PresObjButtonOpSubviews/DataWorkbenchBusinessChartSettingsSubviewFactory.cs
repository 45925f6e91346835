/*
 * Builds the settings popup for a data workbench business chart from a stored edit view def. The
 * def is chosen and adjusted from the workbench's current perspective. It reads the workbench from
 * the presentation object's view def and picks the "NewDef" view for chart types listed in
 * _dataworkbench_adapted_chart_type_names. It shows or removes the series column list, creates a
 * customize base instance, and hands the view to SubviewFactoryHelper to make a
 * DataWorkbenchBusinessChartSettingsSubView.
 */
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.DataWorkbench;
using AlfaCore.DataWorkbench;
using PrideRen.Infrastructure;

namespace PrideRen.SubViews.PresObjButtonOpSubviews;

internal class DataWorkbenchBusinessChartSettingsSubviewFactory : IPresentationObjectButtonOperationSubviewFactory
{
    private readonly IUserSessionModelSourceAccessor _msAccessor;
    private readonly SubviewFactoryHelper _svHelper;
    private readonly IViewModelFactory _viewModelFactory;

    /// <summary>
    /// Chart types matched here by exact, case-sensitive string comparison get the NewDef view.
    /// </summary>
    private readonly string[] _dataworkbench_adapted_chart_type_names =
        new string[] { "BarChart", "DoughnutChart", "PieChart", "RadarChart", "LineChart", "AreaChart" };

    public DataWorkbenchBusinessChartSettingsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, SubviewFactoryHelper svHelper, IViewModelFactory viewModelFactory)
    {
        _msAccessor = msAccessor;
        _svHelper = svHelper;
        _viewModelFactory = viewModelFactory;
    }

    public SubView Create(AlfaPresentationObject presentationObject)
    {
        // The casts throw if the view def is not an AlfaPresentationDef or its OwnerTag is not an
        // AlfaDataWorkbench.
        AlfaDataWorkbench dw = (AlfaDataWorkbench)((AlfaPresentationDef)presentationObject.View.ViewDef).OwnerTag;

        AlfaViewDef viewDef = _msAccessor.UserModelSource.ViewManager.GetEditViewDef("BusinessChartDataWorkbench_ReportDesignerWeb_SubView");
        // When the current perspective is not a business chart def, the default view def is used
        // unchanged. For example, "PieChart" is in the list and gets the NewDef view, while a type
        // outside the list keeps this default.
        if (dw.CurrentPerspective is DataWorkbenchBusinessChartDef chartDef)
        {
            if (_dataworkbench_adapted_chart_type_names.Contains(chartDef.ChartType))
            {
                viewDef = _msAccessor.UserModelSource.ViewManager.GetEditViewDef("BusinessChartDataWorkbench_ReportDesignerWeb_NewDef_SubView");
            }
            AlfaControlDef? xListControlDef = viewDef.GetAllControls().FindByName("lbxSeriesColumns");
            if (xListControlDef is not null)
            {
                // The series column list is removed only for "RadarChart" and made visible for
                // every other chart type. It is adjusted only if a control with that name exists
                // in the chosen def.
                if (chartDef.ChartType == "RadarChart")
                {
                    xListControlDef.Presence = PropPresence.NotPresent;
                }
                else
                {
                    xListControlDef.Presence = PropPresence.Visible;
                }
            }
        }

        AlfaView view = new AlfaView(_msAccessor.UserModelSource, viewDef, _svHelper.CreateSubviewID(presentationObject.Id, "bcs"));

        view.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] = presentationObject;

        // The base instance must be created first, because the next line reads its Reference to
        // set the view's base reference.
        view.CreateBaseInstanceForCustomize("CntxBusinessChartAssistance");
        view.SetBaseReference(view.BaseInstance!.Reference);

        // The translated caption is passed to the subview helper, and the view's own caption is
        // emptied.
        var caption = Tr.TranslateMM(view.Caption);
        view.Caption = string.Empty;

        
        var subview = _svHelper.InitializeViewAndCreateSubview(
            view,
            vw => new DataWorkbenchBusinessChartSettingsSubView(vw, presentationObject, _viewModelFactory),
            caption);

        return subview;
    }
}
