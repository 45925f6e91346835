namespace QuanoLix
{
	public partial class AlfaDiagram
	{
		/// <summary>
		/// Rescan skips the diagram's own "OnRescan" handler and only recalculates the objects
		/// (set by the reports that generate a diagram).
		/// </summary>
		public bool SuppressRescan { get; set; }
		//--------------------------------------------------------------------
		/// <summary>
		/// A user link for the object aLinkRef of the source aSource from aFrom to aTo (see
		/// CreateUserLink); the link is created the same way whether bQuite is set or not.
		/// </summary>
		public AlfaDiagramUserLink CreateConnection (AlfaDiagramNode aFrom, AlfaDiagramNode aTo, AlfaReference aLinkRef, string aSource = "", bool bQuite = false)
		{
			return (AlfaDiagramUserLink) CreateUserLink (aFrom, aTo, aLinkRef, aSource, -1);
		}
		//--------------------------------------------------------------------
		/// <summary>A user link of the source aSource from aFrom to aTo, for no object.</summary>
		public AlfaDiagramUserLink CreateConnection (AlfaDiagramNode aFrom, AlfaDiagramNode aTo, string aSource, bool bQuite)
		{
			return CreateConnection (aFrom, aTo, AlfaReference.Empty, aSource, bQuite);
		}
		//--------------------------------------------------------------------
		/// <summary>Shows aDecoration on aLink, in the link's text box.</summary>
		public void CreateLinkDecoration (AlfaDiagramLink aLink, LinkDecoration aDecoration)
		{
			SetLinkDecoration (aLink, aDecoration, StandardDiagramObjects.TextBox);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives aLink a port on each of its nodes that has none yet for it, placed on the link's
		/// end points.
		/// </summary>
		public void CreateConnectionPorts (AlfaDiagramLink aLink)
		{
			if (aLink.FromPort == null && aLink.From != null)
				aLink.FromPort = aLink.From.CreatePort ();
			if (aLink.ToPort == null && aLink.To != null)
				aLink.ToPort = aLink.To.CreatePort ();
			aLink.UpdatePortLocations ();
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives the node shapes of the custom-content user items the icons their ImageName names:
		/// the diagram's XML keeps the name and type of such an icon (AlfaDiagramNodeShape writes
		/// them for custom content), not its picture. Called after a saved diagram is read.
		/// </summary>
		public void SetCustomNodeImages ()
		{
			foreach (object item in objects)
			{
				AlfaDiagramUserItem userItem = item as AlfaDiagramUserItem;
				if (userItem != null && userItem.HasCustomContent)
					SetCustomNodeImages ((AlfaDiagramContainerShape) userItem.Shape);
			}
		}
		private void SetCustomNodeImages (AlfaDiagramContainerShape aShape)
		{
			foreach (object inner in aShape.Shapes)
			{
				AlfaDiagramNodeShape nodeShape = inner as AlfaDiagramNodeShape;
				if (nodeShape == null)
					continue;
				if (nodeShape is AlfaDiagramContainerShape container)
					SetCustomNodeImages (container);
				// Icons only: a static picture set from its data (SetIcon with an AlfaImage) is
				// not kept by name and cannot be read back.
				bool bSmall = nodeShape.ImageType == NodeImage.ImageType.SmallIcon;
				bool bLarge = nodeShape.ImageType == NodeImage.ImageType.LargeIcon;
				if (nodeShape.CustomContent && nodeShape.Image == null && !string.IsNullOrEmpty (nodeShape.ImageName) && (bSmall || bLarge))
					nodeShape.Image = GetIconImage (nodeShape.ImageName, bLarge);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>Removes anObjects with their group items, attached boxes and links.</summary>
		public void DeleteItems (AlfaDiagramObjectArray anObjects)
		{
			RemoveItemsCascade (anObjects);
		}
		//--------------------------------------------------------------------
		/// <summary>The object with the unique id anId, or null.</summary>
		public AlfaDiagramObject FindObjectByUniqueId (int anId)
		{
			return idHash [anId.ToString (System.Globalization.CultureInfo.InvariantCulture)] as AlfaDiagramObject;
		}
		//--------------------------------------------------------------------
		/// <summary>The user items that stand for an object of the model.</summary>
		public AlfaDiagramUserItemArray GetSemanticUserItems ()
		{
			AlfaDiagramUserItemArray ret = new AlfaDiagramUserItemArray ();
			foreach (object item in objects)
			{
				AlfaDiagramUserItem userItem = item as AlfaDiagramUserItem;
				if (userItem != null && userItem.IsSemantic)
				{
					ret.Add (userItem);
				}
			}
			return ret;
		}
		//--------------------------------------------------------------------
		/// <summary>A node for aRef drawn with aSource, fitted proportionally into aRect.</summary>
		public AlfaDiagramUserItem CreateNode (AlfaReference aRef, string aSource, AlfaDRect aRect)
		{
			return CreateNode (aRef, aSource, aRect, false);
		}
		//--------------------------------------------------------------------
		/// <summary>Moves the attached text boxes of every object to their tie positions.</summary>
		public void MoveAllTextBoxes ()
		{
			for (int i = 0; i < objects.Count; i++)
			{
				AlfaDiagramObject obj = objects [i];
				foreach (AlfaDiagramTextBox tb in obj.AttachedBoxes)
				{
					obj.MoveAttachedTextBox (tb, -1, false);
				}
			}
		}
	}
}
