namespace QuanoLix
{
    /// <summary>
    /// Diagram üzerindeki nokta olayları için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramPointEventHandler(object sender, AlfaDiagramPointEventArgs e);
}
