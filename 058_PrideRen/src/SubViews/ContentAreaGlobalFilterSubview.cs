using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataActionRules;
using PrideRen.ContentArea;
using MibeNor.Model.Response;

namespace PrideRen.SubViews;

/// <summary>
/// Subview that shows the global filters of a Content Area.
/// </summary>
internal class ContentAreaGlobalFilterSubview : SubView
{
    private readonly ContentAreaPresentationHelper _presentationHelper;

    // This view is the parent view of this subview. Needed to rescan content area view if the subview submit is clicked.  
    private readonly AlfaView _contentAreaView;

    /// <summary>
    /// Creates an instance of ContentAreaGlobalFilterSubview.
    /// </summary>
    /// <param name="aView">The view in this subview.</param>
    /// <param name="presentationHelper">The ContentAreaPresentationHelper</param>
    /// <param name="contentAreaView">The parent view</param>
    public ContentAreaGlobalFilterSubview(AlfaView aView, ContentAreaPresentationHelper presentationHelper, AlfaView contentAreaView) : base(aView)
    {
        _presentationHelper = presentationHelper;
        _contentAreaView = contentAreaView;
    }

    public override bool SplitOffViewFilters { get; protected set; }

    // Always return true to indicate that this view has stacked viewlayout
    public override bool StackedViewLayout { get; protected set; } = true;

    public static readonly string ClearFilterButtonName = "_clearfilter_sys_button_";

    /// <summary>
    /// The global filter is saved before the content area is rescanned, so the rescan reads the new
    /// values.
    /// </summary>
    public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
    {
        UpdateGlobalFilter();
        RefreshContentArea(e);
    }

    private void UpdateGlobalFilter()
    {
        AlfaInstance instance = View.BaseInstance;
        AlfaInstArray instanceSet = new() { instance };
        // Writes only the base instance, which is the user's global data record.
        View.ModelSource.UpdateInstancesDirect(instanceSet, true, true);
    }

    private void RefreshContentArea(PresentationEvent e)
    {
        // Adds the rescanned parts of the parent content area to this response, so the page
        // updates together with the subview.
        e.ResponseParts.AddRange(_presentationHelper.RescanContentAreaVieOnGlobalFilterChanged(_contentAreaView));
    }
}
