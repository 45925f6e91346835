namespace QuanoLix
{
    /// <summary>
    /// Diagram üzerindeki işlemler için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramOperationEventHandler(object sender, AlfaDiagramOperationEventArgs e);
}
