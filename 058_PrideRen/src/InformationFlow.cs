namespace PrideRen;

/// <summary>
/// Names the solution gives to the object selection of the InformationFlow class: the selector
/// view handler (ITPlanSolution.COM_IF_Selector) and its two selector definitions. Inferred from
/// InformationFlowCreateAsCopyCustomizer, which joins them as "handler:definition" with nameof.
/// </summary>
internal static class InformationFlow
{
    public const string COM_IF_Selector = nameof(COM_IF_Selector);
    public const string APP_IF_SelectorDef = nameof(APP_IF_SelectorDef);
    public const string COM_IF_SelectorDef = nameof(COM_IF_SelectorDef);
}
