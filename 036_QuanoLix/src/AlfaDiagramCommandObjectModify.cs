namespace QuanoLix
{
	/// <summary>
	/// A command that changes one diagram object. Besides the diagram's flag it keeps the object's
	/// own modified flag from before (bSourceModified) and after (bTargetModified) the change, and
	/// Undo/Redo put that flag back on the object.
	/// </summary>
	public abstract class AlfaDiagramCommandObjectModify : AlfaDiagramCommand
	{
		#region Data members
		protected AlfaDiagramObject commandObject;
		protected bool bSourceModified;
		protected bool bTargetModified = true;
		#endregion

		//--------------------------------------------------------------------
		protected AlfaDiagramCommandObjectModify (AlfaDiagram aDiagram, AlfaDiagramObject anObject) : this (aDiagram, anObject, AlfaDiagramCommandType.Modify)
		{
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The object's modified flag is read here, before the change; after it the object always
		/// counts as modified.
		/// </summary>
		protected AlfaDiagramCommandObjectModify (AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramCommandType aCommandType) : base (aDiagram, aCommandType)
		{
			commandObject = anObject;
			bSourceModified = anObject != null && anObject.Modified;
			bTargetModified = true;
		}
		//--------------------------------------------------------------------
		public AlfaDiagramObject CommandObject
		{
			get
			{
				return commandObject;
			}
		}
		//--------------------------------------------------------------------
		protected override bool FinishUndo ()
		{
			if (commandObject != null)
			{
				commandObject.Modified = bSourceModified;
			}

			return base.FinishUndo ();
		}
		//--------------------------------------------------------------------
		protected override bool FinishRedo ()
		{
			if (commandObject != null)
			{
				commandObject.Modified = bTargetModified;
			}

			return base.FinishRedo ();
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Backwards: the object's flag after the command is whether it is already in
		/// aModifiedObjects (objects changed by later commands); before the command it differs
		/// from the saved state, so it counts as modified and is added to the list.
		/// </summary>
		public override bool ReverseModification (bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
		{
			if (commandObject != null && aModifiedObjects != null)
			{
				bTargetModified = aModifiedObjects.IndexOf (commandObject) >= 0;
				bSourceModified = true;
				if (!bTargetModified)
				{
					aModifiedObjects.Add (commandObject);
				}
			}

			return base.ReverseModification (aDiagramModified, aModifiedObjects);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Forwards: the object's flag before the command is whether an earlier command already
		/// changed it; after the command it is modified and joins aModifiedObjects.
		/// </summary>
		public override bool RecalculateModification (bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects)
		{
			if (commandObject != null && aModifiedObjects != null)
			{
				bSourceModified = aModifiedObjects.IndexOf (commandObject) >= 0;
				bTargetModified = true;
				if (!bSourceModified)
				{
					aModifiedObjects.Add (commandObject);
				}
			}

			return base.RecalculateModification (aDiagramModified, aModifiedObjects);
		}
		//--------------------------------------------------------------------
	}
}
