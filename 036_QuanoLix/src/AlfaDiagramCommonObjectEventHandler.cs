namespace QuanoLix
{
    /// <summary>
    /// Diagram nesnelerinin genel olayları için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramCommonObjectEventHandler(object sender, AlfaDiagramCommonObjectEventArgs e);
}
