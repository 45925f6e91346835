/*
 * Lets the user add or rename a page of a content area. The handler reads the caption, rejects
 * empty captions and duplicates, then either appends a new user-added page or renames the selected
 * one and saves the definition. After the submit, the subview rebuilds the master content area
 * view and opens a page: the last one for a new page, or the first one if none is selected. It
 * then sends back a refreshed content area, toolbar and breadcrumbs. Both classes read the
 * IsPageNew global on the master view, and the subview clears it.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen;

/// <summary>
/// Without a master presentation object, OnAfterSubmitView adds no response parts.
/// </summary>
internal class EditPageOfContentAreaSubview(
    AlfaView aView,
    ContentAreaPresentationHelper presentationHelper,
    AlfaPresentationObject? masterPresentationObject)
    : SubView(aView)
{
    public static bool ShowStructureButton = true;

    public static string POObjectDef = "POObjectDef";

    public static string PageCaption = "PageCaption";

    public const string IsPageNew = "is_page_new";

    public const string EditPage = "EditPage";

    private readonly ContentAreaPresentationHelper _presentationHelper = presentationHelper;
    private readonly AlfaPresentationObject? _masterPresentationObject = masterPresentationObject;

    public override bool SplitOffViewFilters
    {
        get;
        protected set;
    }

    public override bool StackedViewLayout
    {
        get;
        protected set;
    }

    [SuppressMessage("Major Bug", "S1066:Collapsible \"if\" statements should be merged",
        Justification = "<Pending>")]
    public override void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm)
    {
        try
        {
            if (_masterPresentationObject != null)
            {
                var si = _masterPresentationObject.View;
                var coo = si.ObjectViewForContenArea;
                // The flag is read and then cleared, so a later submit isn't treated as a new page
                // unless the flag is set again.
                var isNew = si.Globals[IsPageNew] != null;
                si.Globals[IsPageNew] = null;
                // Rebuilding the object view means the view is read again afterwards, so the menu
                // items reflect the saved pages.
                coo.View.RecreateObjectView();
                coo = si.ObjectViewForContenArea;
                if (isNew)
                {
                    // A new page is expected to be the last tab, so the last menu item is opened.
                    coo.OpenItem(coo.TabRoot.MenuItems[^1].Id);
                }
                else
                {
                    var buttonList = coo.TabRoot.MenuItems;
                    // An existing selection is kept. Only when nothing is selected and at least
                    // one tab exists is the first tab opened.
                    if (!buttonList.Where(b => b.Selected).Any() &&
                        buttonList.Count > 0)
                    {
                        coo.OpenItem(buttonList[0].Id);
                    }
                }

                // The refreshed content goes to the explorer's right part when an explorer is
                // present, and to the content area otherwise.
                var vhl = si.Explorer != null
                    ? MibeNor.Model.Response.ViewHostingLocation.ExplorerRightPart
                    : MibeNor.Model.Response.ViewHostingLocation.ContentArea;
                var rm = _presentationHelper.RefreshContentArea(si, vhl);
                e.ResponseParts.Add(rm);
                var tb = _presentationHelper.UpdateContentAreaToolbar(si);
                e.ResponseParts.Add(tb);
                pm.UpdateBreadcrumbs(e);
            }
        }
        catch (Exception exception)
        {
            // Failures are logged and passed on to the caller, so the submit reports the error.
            LogHelper.WriteDebug(LogSubjects.Diagram, exception.Message, exception);
            throw;
        }
    }
}

[AlfaClass("ViewHandler")]
public class EditPageOfContentAreaSubviewHandler : AlfaExecutable
{
    private AlfaPresentationObject mainPo;
    /// <summary>
    /// Requires OnEnterView to have set mainPo. The caption is checked before any page is created
    /// or changed.
    /// </summary>
    public void SubmitControls(IAlfaView aView)
    {
        var oView = mainPo.View.ObjectView;
        var objectViewDef = oView.ObjectViewDef;
        var isNew = mainPo.View.Globals[EditPageOfContentAreaSubview.IsPageNew] != null;
        CA_CustomizationManager cAcm =
            base.Cntx.ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();

        AlfaViewEntryArray ents = objectViewDef.Entries;

        string caption = null;

        var ctrlCaption = aView.FindControl(EditPageOfContentAreaSubview.PageCaption);

        if (ctrlCaption != null)
        {
            caption = ctrlCaption.Data;
        }

        // Null, empty and whitespace-only captions are all rejected.
        if (string.IsNullOrWhiteSpace(caption))
        {
            throw new AlfaSolutionException(Tr.Translate("You have to enter a caption."));
        }
        var selName = oView.TabRoot.GetSelectedButton().Name;
        // A new page clashes with any entry that has the same caption. An edit ignores the
        // selected page itself. For example, with content area CA1 and selected button CA1_PageA,
        // entry PageA is skipped, but PageB with the same caption counts as a duplicate.
        var page = isNew
            ? ents.Find((e) =>
                e.Caption == caption)
            : ents.Find((e) =>
                (!selName.EndsWith(e.Name) ||
                selName != objectViewDef.Name + "_" + e.Name) &&
                e.Caption == caption);

        if (page != null)
        {
            throw new AlfaSolutionException(Tr.Translate("A page with this caption already exists in this content area."));
        }
        if (isNew)
        {
            // The new page gets a generated name, is tied to this content area and is marked as
            // user-added.
            page = objectViewDef.Entries.AddPage(CA_CustomizationManagerDef.GetNewCustomPageName());
            page.ParentCA = objectViewDef.Name;
            page.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;

            if (string.IsNullOrEmpty(caption))
            {
                caption = page.Name;
            }
        }
        else
        {
            // The selected page is the one whose name, prefixed with the content area name and an
            // underscore, equals the button name.
            page = ents.Find((p) => selName.EndsWith(p.Name) && selName == objectViewDef.Name + "_" + p.Name);
        }
        if (page != null)
        {
            page.Caption = caption;

            // The definition is saved only when a page was found or created.
            cAcm.SaveObjectDefinition(objectViewDef, oView);
        }
    }
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
    {
    }

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
        // The presentation object is taken from the view globals and is needed later by
        // SubmitControls.
        mainPo = (AlfaPresentationObject)aView.Globals[
            SubViews.PresObjButtonOpSubviews.PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
    }

    [AlfaMethod("ViewHandler", "OnButtonClick")]
    public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
    {
        SubmitControls(aView);
    }
}
