namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// The events a data-workbench presentation object raises to its view handler. The name of a
    /// member (ToString) is the method type an AlfaMethod is bound to.
    /// </summary>
    public enum DataWorkbenchEvent
    {
        OnGetPresentationData,
        OnBeforeNavigate,
        OnExecuteAction,
        OnGetConformationMessage,
        OnCreateInstance,
        OnAddInstance,
        OnDetachInstance,
        OnCanDropItem,
        OnMoveItem,
        OnAfterEdit
    }
}
