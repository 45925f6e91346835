/*
 * Holds the shared widths and colours used to size and paint the toolbox strip and its topic
 * panels.
 */
using System.Drawing;

namespace BellaTra;
public class ToolboxConstants {
	public ToolboxConstants() {
	}

	public static readonly int ToolboxWidth = 26;
	public static readonly int ToolboxTopic = 24;
	public static readonly int ToolboxTopicImage = 20;

	public static readonly Color OutlineColor = SystemColors.ControlDark;
	public static readonly Color BlackColor = Color.Black;
	public static readonly Color WorkspaceColor = SystemColors.Control;
}
