namespace QuanoLix
{
	/// <summary>
	/// One undoable step of a diagram edit. Redo does the step, Undo takes it back, and both end
	/// in FinishRedo/FinishUndo, which give the diagram back the modified flag it had after or
	/// before the step. Commands that change no diagram-level data carry the diagram's flag through
	/// unchanged; AlfaDiagramCommandDiagram overrides that.
	/// </summary>
	public abstract class AlfaDiagramCommand
	{
		#region Data members
		protected AlfaDiagram diagram;
		protected AlfaDiagramCommandType commandType = AlfaDiagramCommandType.None;
		protected bool bSourceDiagramModified;
		protected bool bTargetDiagramModified;
		#endregion

		//--------------------------------------------------------------------
		protected AlfaDiagramCommand (AlfaDiagram aDiagram) : this (aDiagram, AlfaDiagramCommandType.None)
		{
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The diagram's modified flag is read when the command is made, so the command has to be
		/// created before it is executed.
		/// </summary>
		protected AlfaDiagramCommand (AlfaDiagram aDiagram, AlfaDiagramCommandType aCommandType)
		{
			diagram = aDiagram;
			commandType = aCommandType;
			bSourceDiagramModified = diagram != null && diagram.Modified;
			bTargetDiagramModified = bSourceDiagramModified;
		}
		//--------------------------------------------------------------------
		public AlfaDiagram Diagram
		{
			get
			{
				return diagram;
			}
		}
		//--------------------------------------------------------------------
		public AlfaDiagramCommandType CommandType
		{
			get
			{
				return commandType;
			}
		}
		//--------------------------------------------------------------------
		public abstract bool Undo ();
		//--------------------------------------------------------------------
		public abstract bool Redo ();
		//--------------------------------------------------------------------
		/// <summary>
		/// Doing a command the first time is the same as redoing it.
		/// </summary>
		public virtual bool Execute ()
		{
			return Redo ();
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Puts back the diagram's modified flag from before the command and returns it.
		/// </summary>
		protected virtual bool FinishUndo ()
		{
			if (diagram != null)
			{
				diagram.Modified = bSourceDiagramModified;
			}

			return bSourceDiagramModified;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Sets the diagram's modified flag from after the command and returns it.
		/// </summary>
		protected virtual bool FinishRedo ()
		{
			if (diagram != null)
			{
				diagram.Modified = bTargetDiagramModified;
			}

			return bTargetDiagramModified;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Walking the undo list backwards: aDiagramModified is the diagram's flag after this
		/// command, the result is the flag before it. A plain command leaves it unchanged.
		/// </summary>
		public virtual bool ReverseModification (bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
		{
			bTargetDiagramModified = aDiagramModified;
			bSourceDiagramModified = aDiagramModified;
			return bSourceDiagramModified;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Walking the undo list forwards: aDiagramModified is the diagram's flag before this
		/// command, the result is the flag after it.
		/// </summary>
		public virtual bool RecalculateModification (bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
		{
			bSourceDiagramModified = aDiagramModified;
			bTargetDiagramModified = aDiagramModified;
			return bTargetDiagramModified;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Merges aCommand into this command so that both are undone as one step. A plain command
		/// merges nothing; the caller then keeps aCommand as its own step.
		/// </summary>
		public virtual bool Append (AlfaDiagramCommand aCommand)
		{
			return false;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A selection changes nothing that has to be saved.
		/// </summary>
		public virtual bool IsSelectCommand ()
		{
			return commandType == AlfaDiagramCommandType.Select;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The record of this command sent to a web client; null when the command has none.
		/// </summary>
		public virtual DCommand CreateDCommand ()
		{
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A plain command holds nothing of its own to free; commands that own a removed object
		/// override this.
		/// </summary>
		public virtual void Dispose ()
		{
		}
		//--------------------------------------------------------------------
	}
}
