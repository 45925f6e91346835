namespace QuanoLix
{
    /// <summary>
    /// Diagram nesne dizisi üzerindeki işlemler için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramObjectArrayActionEventHandler(object sender, AlfaDiagramObjectArrayActionEventArgs e);
}
