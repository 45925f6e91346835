namespace QuanoLix
{
  /// <summary>
  /// Types of navigator operation
  /// </summary>
  public class AlfaDiagramNavigatorOperation
  {
    // Create new diagram under selected node (directory or package)
    public const string Create = "Create";

    // Add existing diagram to selected node (package)
    public const string Add = "Add";

    // Open diagram
    public const string Open = "Open";

    // Detach diagram from node (package)
    public const string Detach = "Detach";

    // Delete diagram (and detach it from package)
    public const string Delete = "Delete";

  } // class TorlafenDiagramNavigatorOperation

} // namespace QuanoLix
