namespace BellaTra
{
/// <summary>
/// Bundles the shared workbench parts so each view can reach the others through one object. The
/// references are fixed at construction and only exposed read-only.
/// </summary>
public class ObdaLixBaseEnv
{
	TorlafenMenuToolbar		menuToolbar;
	TorlafenStatusBar		torlafenStatusBar;
	TorlafenToolbox			toolBox;
	TorlafenToolsView		toolsView;
	TorlafenPropertiesView	propertiesView;
	TorlafenDocumentsView	docView;

	public ObdaLixBaseEnv(TorlafenMenuToolbar aMenuToolbar, TorlafenStatusBar aStatusBar, TorlafenToolbox aToolBox,
			TorlafenToolsView aToolsView, TorlafenPropertiesView aPropertiesView, TorlafenDocumentsView aDocView)
    {
		this.menuToolbar = aMenuToolbar;
		this.torlafenStatusBar = aStatusBar;
		this.toolBox = aToolBox;
		this.toolsView = aToolsView;
		this.propertiesView = aPropertiesView;
		this.docView = aDocView;
    }

    public TorlafenMenuToolbar MenuToolbar
    {
		get { return this.menuToolbar; }
    }

    public TorlafenStatusBar StatusBar
    {
		get { return this.torlafenStatusBar; }
    }

    public TorlafenToolbox ToolBox
    {
		get { return this.toolBox; }
    }

    public TorlafenToolsView ToolsView
    {
		get { return this.toolsView; }
    }

    public TorlafenPropertiesView PropertiesView
    {
		get { return this.propertiesView; }
    }

    public TorlafenDocumentsView DocView
    {
		get { return this.docView; }
    }

}
}
