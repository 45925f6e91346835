namespace QuanoLix
{
    /// <summary>
    /// Diagram nesnesi olayları için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramObjectEventHandler(object sender, AlfaDiagramObjectEventArgs e);
}
