namespace BellaTra;

/// <summary>
/// Carries the toolbar button that was clicked or pressed.
/// </summary>
public class TorlafenToolBarButtonEventArgs(TorlafenToolBarButton aButton) : System.EventArgs
{
    private TorlafenToolBarButton button = aButton;
    public TorlafenToolBarButton Button => button;
}
