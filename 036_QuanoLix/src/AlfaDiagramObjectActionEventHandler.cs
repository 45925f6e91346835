namespace QuanoLix
{
    /// <summary>
    /// Diagram nesnesi üzerindeki işlemler için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramObjectActionEventHandler(object sender, AlfaDiagramObjectActionEventArgs e);
}
