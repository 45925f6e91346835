namespace QuanoLix.Widgets
{
    /// <summary>
    /// IconURL is pinned to 4, so FontWeight becomes 5 and value 3 is unused; inserting a member
    /// before IconURL shifts only the values ahead of it.
    /// </summary>
    public enum AlfaWidgetItemMappingType
    {
        TextOrValue,
        Color,
        FontSize,
        IconURL = 4,
        FontWeight,
        Class_Based = 6,
        /// New members: kinds of their own that the callers name and no existing member holds.
        Method = 7, Runtime = 8, UIItem = 9, Diagram = 10, Attribute = 11,
    }

    /// <summary>
    /// Implicit values from zero; keep the order when values are stored.
    /// </summary>
    public enum AlfaWidgetItemType
    {
        Common,
        ClassProperty,
        AQL,
        SQL,
        MultiValueItem = 4,
        /// New members: kinds of their own that the callers name and no existing member holds.
        StandardObjectChild = 5, UserQuery = 6,
    }
}
