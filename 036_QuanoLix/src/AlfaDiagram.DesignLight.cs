namespace QuanoLix
{
	public partial class AlfaDiagram : IAlfaDesignLightInfo, IIxviDexInfo
	{
		/// <summary>
		/// The diagram's accessibility for the meta-model merges (tag removal, workspaces): a
		/// diagram users draw is public unless set otherwise.
		/// </summary>
		public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Public;

		public Visibility Visibility { get; set; } = Visibility.Visible;

		private AlfaReference treeNodeReference = AlfaReference.Empty;
		private AlfaDiagramObjectArray deletedObjects = new AlfaDiagramObjectArray ();

		/// <summary>
		/// The tree node under which the diagram is stored; an empty reference makes the next
		/// save store the diagram under a new node (a copy).
		/// </summary>
		public AlfaReference TreeNodeReference
		{
			get { return treeNodeReference; }
			set { treeNodeReference = value ?? AlfaReference.Empty; }
		}
		/// <summary>
		/// The stored objects taken out of the diagram since it was loaded, whose rows the next
		/// save deletes; a copy clears it so that the source's rows stay.
		/// </summary>
		public AlfaDiagramObjectArray DeletedObjects
		{
			get { return deletedObjects; }
		}

		/// <summary>
		/// The page formats of Formats without the custom format.
		/// </summary>
		public static AlfaDiagramFormatArray StandardFormats
		{
			get { return Formats.StandardFormats; }
		}
	}
}
