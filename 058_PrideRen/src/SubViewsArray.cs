/*
 * Keeps the open subviews of a presentation manager and routes presentation events to them by
 * sender view ID. A submit goes to the subview's OnAfterSubmitView. A close removes the subview
 * and hides it. Every handled event ends with at least one response part.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace PrideRen;

internal class SubViewsArray
{
    internal void RegisterSubView(SubView aSubView)
    {
        _subViews.Add(aSubView);
    }

    internal AlfaView GetSenderView(string aSenderId)
    {
        AlfaView r = null;
        SubView sv = GetSubView(aSenderId);
        if (sv != null)
        {
            r = sv.View;
        }
        return r;
    }

    internal SubView GetSubView(string aSenderId)
    {
        // Filter view IDs are mapped to their view ID, so events from a view's filter reach the
        // subview hosting that view.
        if (ViewFilterHelper.IsFilterViewId(aSenderId))
        {
            aSenderId = ViewFilterHelper.GetViewId(aSenderId);
        }
        return _subViews.Where((s) => s.View?.Id == aSenderId).FirstOrDefault();
    }

    /// <summary>
    /// Retrieves an existing SubView of the passed type - if existing
    /// </summary>
    /// <typeparam name="T"/>
    /// <returns>The first instance of the SubView with the passed type</returns>
    internal T FindExistingSubView<T>() where T : SubView
    {
        return _subViews.OfType<T>().FirstOrDefault();
    }

    public void HandleEvent(PresentationEvent ev, AlfaPresentationManager pm)
    {
        // Counting the response parts first lets the method add an empty response when no handler
        // added anything, including unknown senders and other event types.
        var cp = ev.ResponseParts.Count;
        var sv = ev.Sender != null ? GetSubView(ev.Sender.Id) : null;
        if (sv != null)
        {
            switch (ev.Type)
            {
                case PresentationEventType.Control_Submit:
                    HandleControlSubmitEvent(ev, pm, sv);
                    break;
                case PresentationEventType.SystemAction_SubView_Close:
                    HandleCloseSubviewEvent(ev, sv);
                    break;
            }
        }
        if (ev.ResponseParts.Count == cp)
        {
            ev.ResponseParts.Add(MibeNor.Model.Response.EmptyResponseModel.Default);
        }
    }

    private void HandleCloseSubviewEvent(PresentationEvent ev, SubView sv)
    {
        // The subview is removed before OnHide, so it is no longer registered while it hides.
        // Rescan is turned off for the close.
        _subViews.Remove(sv);
        ev.NeedRescan = false;
        sv.OnHide(ev);
    }

    private void HandleControlSubmitEvent(PresentationEvent ev, AlfaPresentationManager pm, SubView sv)
    {
        sv.OnAfterSubmitView(ev, pm);
    }

    public List<AlfaView> GetAllViews(bool bExcludeViewFilters)
    {
        return
            _subViews.Where((s) => !bExcludeViewFilters || s is not ViewFilterSubView).Select((sv) => sv.View).Where((v) => v != null).Select((v) => v).ToList();
    }

    /// <summary>
    /// Every subview is hidden. A failing OnHide is swallowed so the rest still run. Afterwards
    /// only subviews with ClickAway set are removed, and the others stay registered.
    /// </summary>
    public void Reset()
    {
        foreach (var sv in _subViews)
        {
            try
            {
                sv.OnHide(new PresentationEvent());
            }
            catch (Exception)
            {
            }
        }
        _subViews.RemoveAll((sv) => sv.ClickAway);
    }
    private List<SubView> _subViews = [];

}
