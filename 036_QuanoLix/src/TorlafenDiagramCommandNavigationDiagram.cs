/*
 * Undoable edit of the navigation-diagram reference that a diagram keeps for one object, keyed by
 * the object's unique id. The constructor captures the old reference from the diagram's map and a
 * copy of the new one. Redo and Undo each install their own value, and an empty reference means
 * the entry is removed. The object's HasNavigationElement flag is kept in step with the presence
 * of the map entry.
 */
using System.Xml;
using System.Xml.Serialization;

namespace QuanoLix
{
	public class AlfaDiagramCommandNavigationDiagram : AlfaDiagramCommandObjectModify
	{
        /// <summary>
        /// Both start as Empty, so an object with no entry at construction time has an empty old
        /// value.
        /// </summary>
        private AlfaReference ov = AlfaReference.Empty;
        private AlfaReference nv = AlfaReference.Empty;
		//--------------------------------------------------------------------
		public AlfaDiagramCommandNavigationDiagram (AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaReference aNewVal) : base (aDiagram, anObject, AlfaDiagramCommandType.Edit)
		{
            nv = new AlfaReference(aNewVal);
            // The old value is read when the command is built, so the command must be created
            // before the map is changed.
            if (aDiagram.NavigationDiagrams.ContainsKey(anObject.UniqueId))
            {
                ov = aDiagram.NavigationDiagrams[anObject.UniqueId];
            }
        }
        //--------------------------------------------------------------------
        public override bool Undo ()
		{
			// If there was no entry before, Undo deletes the entry instead of storing an empty
			// reference.
			if (ov.IsEmpty)
			{
				RemoveNavigationDiagram ();
			}
			else
			{
				SetNavigationDiagram (ov);
			}
			
			return FinishUndo ();
		}
		//--------------------------------------------------------------------		
		public override bool Redo ()
		{
			if (nv.IsEmpty)
			{
				RemoveNavigationDiagram ();
			}
			else
			{
				SetNavigationDiagram (nv);
			}
			
			return FinishRedo ();
		}
		//------------------------------------------------------------------------
		private void RemoveNavigationDiagram ()
		{
			// Removing the entry and clearing the flag together keep the flag equal to whether an
			// entry exists.
			diagram.NavigationDiagrams.Remove (commandObject.UniqueId);
			commandObject.SetStateFlags (AlfaDiagramObjectState.HasNavigationElement, false);
		}
		//--------------------------------------------------------------------
		private void SetNavigationDiagram (AlfaReference aRef)
		{
			// The indexer adds a new entry or replaces an existing one, so Redo works whether or
			// not an entry is present.
			diagram.NavigationDiagrams [commandObject.UniqueId] = aRef;
			commandObject.SetStateFlags (AlfaDiagramObjectState.HasNavigationElement, true);
		}
	}
}
