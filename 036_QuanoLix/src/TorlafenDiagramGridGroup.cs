using QuanoLix.Utilities;

namespace QuanoLix
{
	/// <summary>
	/// Grid group item; it is built as non-semantic and exposes ItemSource explicitly through
	/// ITorlafenDiagramObject.
	/// </summary>
	public class TorlafenDiagramGridGroup : TorlafenDiagramUserItem, ITorlafenDiagramGridGroup, ITorlafenDiagramObject
	{
		public static TorlafenDiagramObjectCreateAction CreateAction
		{
			get { return new TorlafenDiagramObjectCreateAction("Resources.GridGroup.bmp", "Resources.GridGroup.cur", "Grid Group"); }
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

		public TorlafenDiagramGridGroup() : base()
		{
			// Clears the Semantic state flag so the group is created as a non-semantic item.
			SetStateFlags(TorlafenDiagramObjectState.Semantic, false);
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
			return "OnRescanGridGroup";
		}

		string ITorlafenDiagramObject.ItemSource
		{
			get { return ItemSource; }
			set { ItemSource = value; }
		}
	}
}
