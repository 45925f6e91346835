/*
 * Composite command that runs its child commands as one undo step. Undo walks the children from
 * last to first, so each change is reversed after every change made later, and Redo replays them
 * in the order they were added. Modification tracking passes a single running flag through the
 * children in the same two orders. The parent link lets groups nest.
 */
namespace QuanoLix
{
	public class AlfaDiagramCommandGroup : AlfaDiagramCommand
	{
		#region Data members
		/// <summary>
		/// Enclosing group, or null for a group at the top.
		/// </summary>
		private AlfaDiagramCommandGroup parent;
		/// <summary>
		/// Child commands in execution order; they are disposed together with the group.
		/// </summary>
		private AlfaDiagramCommandArray commands = new AlfaDiagramCommandArray ();
		#endregion

		//--------------------------------------------------------------------
		public AlfaDiagramCommandGroup (AlfaDiagram aDiagram, AlfaDiagramCommandGroup aParent) : base (aDiagram)
		{
			parent = aParent;
		}
		//--------------------------------------------------------------------
		public AlfaDiagramCommandGroup Parent
		{
			set
			{
				parent = value;
			}
			get
			{
				return parent;
			}
		}
		//--------------------------------------------------------------------
		public AlfaDiagramCommandArray Commands
		{
			get
			{
				return commands;
			}
		}
		//--------------------------------------------------------------------
		public override bool Undo ()
		{
			// The returned value is that of the last child undone, which is commands[0]. An empty
			// group returns false.
			bool result = false;
			for (int i = commands.Count - 1; i >= 0; i--)
			{
				result = commands [i].Undo ();
			}

			return result;
		}
		//--------------------------------------------------------------------
		public override bool Redo ()
		{
			bool result = false;
			// Runs in insertion order; the return value is that of the final child, or false for
			// an empty group.
			for (int i = 0; i < commands.Count; i++)
			{
				result = commands [i].Redo ();
			}

			return result;
		}
		//--------------------------------------------------------------------
		public override void Dispose ()
		{
			// Runs the base disposal first, then disposes every child and clears the list.
			base.Dispose ();
			commands.Dispose ();
		}
		//--------------------------------------------------------------------
		public override bool ReverseModification (bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
		{
			// Each child gets the flag produced by the child after it. With three children,
			// commands[2] receives aDiagramModified and commands[0] produces the result.
			bool modified = aDiagramModified;
			for (int i = commands.Count - 1; i >= 0; i--)
			{
				modified = commands [i].ReverseModification (modified, aModifiedObjects);
			}

			return modified;
		}
		//--------------------------------------------------------------------
		public override bool RecalculateModification (bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
		{
			// Same threading as ReverseModification, in forward order, so commands[0] sees the
			// caller's flag first.
			bool modified = aDiagramModified;
			for (int i = 0; i < commands.Count; i++)
			{
				modified = commands [i].RecalculateModification (modified, aModifiedObjects);
			}

			return modified;
		}
		//--------------------------------------------------------------------
		public override bool IsSelectCommand ()
		{
			// A group counts as a selection command only if every child is one. An empty group
			// returns true.
			for (int i = 0; i < commands.Count; i++)
			{
				if (!commands [i].IsSelectCommand ())
				{
					return false;
				}
			}

			return true;
		}
		//--------------------------------------------------------------------
	}
}
