namespace QuanoLix
{
    /// <summary>
    /// Diagram nesnelerini karşılaştırma metotları
    /// </summary>
    public enum AlfaDiagramObjectCompareType : byte
    {
        /// <summary>
        /// Diagram nesnessinin indexine göre gruplama işlemi yapılır
        /// </summary>
        Index = 1,
        /// <summary>
        /// Diagram nesnesinin ToolboxtTtem Classına göre gruplama işlemi yapılır.
        /// </summary>
        ObjectType
    }
}
