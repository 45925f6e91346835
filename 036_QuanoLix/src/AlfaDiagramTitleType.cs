namespace QuanoLix
{
    /// <summary>
    /// Diagram sayfa yaratırken kullanılan başlık modeli.
    /// </summary>
    public enum AlfaDiagramTitleType
    {
        /// <summary>
        /// There is no 0 member.
        /// </summary>
        Header=1,
        Footer=2,
    }
}
