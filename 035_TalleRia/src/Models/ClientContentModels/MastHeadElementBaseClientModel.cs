namespace TalleRia.Models.ClientContentModels
{
    // Basis für die Elemente der Masthead (Bsp: Menu, Image)
    public class MastheadElementBaseClientModel
    {
        // Name des Widgets
        public string? widget { get; set; }
    }
}
