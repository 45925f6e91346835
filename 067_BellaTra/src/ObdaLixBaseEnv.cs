/*
 * Holds references to the menu toolbar, status bar, toolbox and the three views, so that views
 * given this object can reach the other parts of the layout. The references are set once in the
 * constructor and exposed only through read-only properties.
 */
namespace BellaTra
{
public class ObdaLixBaseEnv
{
	AlfaMenuToolbar		menuToolbar;
	AlfaStatusBar		alfaStatusBar;
	AlfaToolbox			toolBox;
	AlfaToolsView		toolsView;
	AlfaPropertiesView	propertiesView;
	AlfaDocumentsView	docView;

	/// <summary>
	/// Stores each argument as given, with no null checks, so a property returns null if null was
	/// passed.
	/// </summary>
	public ObdaLixBaseEnv(AlfaMenuToolbar aMenuToolbar, AlfaStatusBar aStatusBar, AlfaToolbox aToolBox,
			AlfaToolsView aToolsView, AlfaPropertiesView aPropertiesView, AlfaDocumentsView aDocView)
    {
		this.menuToolbar = aMenuToolbar;
		this.alfaStatusBar = aStatusBar;
		this.toolBox = aToolBox;
		this.toolsView = aToolsView;
		this.propertiesView = aPropertiesView;
		this.docView = aDocView;
    }

    public AlfaMenuToolbar MenuToolbar
    {
		get { return this.menuToolbar; }
    }

    public AlfaStatusBar StatusBar
    {
		get { return this.alfaStatusBar; }
    }

    public AlfaToolbox ToolBox
    {
		get { return this.toolBox; }
    }

    public AlfaToolsView ToolsView
    {
		get { return this.toolsView; }
    }

    public AlfaPropertiesView PropertiesView
    {
		get { return this.propertiesView; }
    }

    public AlfaDocumentsView DocView
    {
		get { return this.docView; }
    }

}
}
