/*
 * Carries the toolbar button that a click or press refers to.
 */
namespace BellaTra;

public class AlfaToolBarButtonEventArgs(AlfaToolBarButton aButton) : System.EventArgs
{
    private AlfaToolBarButton button = aButton;
    public AlfaToolBarButton Button => button;
}
