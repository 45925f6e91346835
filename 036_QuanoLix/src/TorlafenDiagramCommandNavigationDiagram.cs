using System.Xml;
using System.Xml.Serialization;

namespace QuanoLix
{
	/// <summary>
	/// Sets or clears an object's navigation target in the diagram's NavigationDiagrams map.
	/// </summary>
	public class TorlafenDiagramCommandNavigationDiagram : TorlafenDiagramCommandObjectModify
	{
        private TorlafenReference ov = TorlafenReference.Empty;
        private TorlafenReference nv = TorlafenReference.Empty;
		//--------------------------------------------------------------------
		public TorlafenDiagramCommandNavigationDiagram (TorlafenDiagram aDiagram, TorlafenDiagramObject anObject, TorlafenReference aNewVal) : base (aDiagram, anObject, TorlafenDiagramCommandType.Edit)
		{
            // Stores a copy of the new reference.
            nv = new TorlafenReference(aNewVal);
            // The old target is captured at construction. With no entry, ov stays Empty, so undo
            // removes the entry instead of restoring one.
            if (aDiagram.NavigationDiagrams.ContainsKey(anObject.UniqueId))
            {
                ov = aDiagram.NavigationDiagrams[anObject.UniqueId];
            }
        }
        //--------------------------------------------------------------------
        public override bool Undo ()
		{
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
			// An empty new value means the edit cleared the target.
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
			diagram.NavigationDiagrams.Remove (commandObject.UniqueId);
			// The map entry and the HasNavigationElement flag change together so they stay in
			// step.
			commandObject.SetStateFlags (TorlafenDiagramObjectState.HasNavigationElement, false);
		}
		//--------------------------------------------------------------------
		private void SetNavigationDiagram (TorlafenReference aRef)
		{
			// The indexer adds the key or replaces an existing one.
			diagram.NavigationDiagrams [commandObject.UniqueId] = aRef;
			commandObject.SetStateFlags (TorlafenDiagramObjectState.HasNavigationElement, true);
		}
	}
}
