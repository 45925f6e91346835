namespace QuanoLix
{
    /// <summary>
    /// Diagram içeriğini oluşturan öğelerin tipini belirtir.
    /// </summary>
    public enum AlfaDiagramObjectContentType
    {
        /// <summary>
        /// Normal dalgaçizgi, ALFA'ya tekabül eder.
        /// </summary>
        PlainText = 1,
        /// <summary>
        /// Conditional Text
        /// </summary>
        ConditionalText,
        /// <summary>
        /// Property value
        /// </summary>
        PropertyValue,
        /// <summary>
        /// Programatik dalgaçizgi.
        /// </summary>
        HandlerValue,
        /// <summary>
        /// Comes after HandlerValue, so it is 5.
        /// </summary>
        QueryValue,
    }
}
