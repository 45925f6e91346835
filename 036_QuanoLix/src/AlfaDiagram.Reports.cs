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
