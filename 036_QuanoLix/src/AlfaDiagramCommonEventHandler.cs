namespace QuanoLix
{
    /// <summary>
    /// Diagram genel olayları için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramCommonEventHandler(object sender, AlfaDiagramCommonEventArgs e);
}
