namespace PrideRen;

/// <summary>
/// Workflow step names of workflow links and the copying of XML attributes between chained
/// events.
/// </summary>
public partial class PresentationEvent
{
    /// <summary>
    /// The step names of a workflow link ("step=reference", see AlfaHtmlOperation.GetWorkflowEvent).
    /// </summary>
    public const string WF_STEP_PERFORM = "Perform";
    public const string WF_STEP_CONFIRM = "Confirm";
    public const string WF_STEP_COMPLETE = "Complete";
    public const string WF_STEP_DELEGATE = "Delegate";
    public const string WF_STEP_REFUSE = "Refuse";

    /// <summary>
    /// Takes over the XML attributes of anEvent (e.g. the values posted with the event a
    /// continue event replaces): each attribute of anEvent is set on this event, replacing an
    /// attribute of the same name; attributes only this event has are kept.
    /// </summary>
    public void CopyXmlAttributesFrom(PresentationEvent anEvent)
    {
        if (anEvent == null || anEvent == this || anEvent.xmlAttributes == null)
            return;
        if (xmlAttributes == null)
            xmlAttributes = new System.Collections.Specialized.NameValueCollection();
        foreach (string key in anEvent.xmlAttributes.AllKeys)
            xmlAttributes[key] = anEvent.xmlAttributes[key];
    }
}
