/*
 * Defines a grid-group diagram item that is created with its Semantic state flag cleared. It
 * supplies its own names and the rescan handler name, and maps the interface's ItemSource onto the
 * inherited ItemSource property.
 */
using QuanoLix.Utilities;

namespace QuanoLix
{
	/// <summary>
	/// Grid group item; it is built as non-semantic and exposes ItemSource explicitly through
	/// ITorlafenDiagramObject.
	/// </summary>
	public class AlfaDiagramGridGroup : AlfaDiagramUserItem, IAlfaDiagramGridGroup, IAlfaDiagramObject
	{
		public static AlfaDiagramObjectCreateAction CreateAction
		{
			get { return new AlfaDiagramObjectCreateAction("Resources.GridGroup.bmp", "Resources.GridGroup.cur", "Grid Group"); }
		}

		public static string Name
		{
			get { return "Grid Group"; }
		}

		public override string ObjectNameShort
		{
			get
			{
				return "GG";
			}
		}

		public AlfaDiagramGridGroup() : base()
		{
			// Clearing Semantic right after the base constructor gives every new grid group that
			// state from the start.
			SetStateFlags(AlfaDiagramObjectState.Semantic, false);
		}

		public override string ObjectName
		{
			get { return Name; }
		}

		public override string GetDesignNamePrefix()
		{
			return "GridGroup";
		}

		public override string GetRescanMethodType()
		{
			// Returns the name of the rescan handler used for grid groups.
			return "OnRescanGridGroup";
		}

		string IAlfaDiagramObject.ItemSource
		{
			get { return ItemSource; }
			set { ItemSource = value; }
		}
	}
}
