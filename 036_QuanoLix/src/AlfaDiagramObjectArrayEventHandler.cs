namespace QuanoLix
{
    /// <summary>
    /// Diagram nesne dizisi olayları için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramObjectArrayEventHandler(object sender, AlfaDiagramObjectArrayEventArgs e);
}
