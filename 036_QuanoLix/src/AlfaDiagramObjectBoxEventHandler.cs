namespace QuanoLix
{
    /// <summary>
    /// Diagram kutusu olayları için kullanılan event.
    /// </summary>
    public delegate void AlfaDiagramObjectBoxEventHandler(object sender, AlfaDiagramObjectBoxEventArgs e);
}
