using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The undo history of one diagram. Commands are recorded (not executed) by AddCommand while the
	/// manager is active; StartGroup/CloseGroup bracket commands that are undone as one step (groups
	/// nest; only closing the outermost one makes a step). A step that is undone moves to the redo
	/// list; recording a new step clears the redo list.
	/// </summary>
	public class AlfaDiagramUndoManager
	{
		#region Data members
		private AlfaDiagram diagram;
		private bool bActive;
		private bool bAddEmptyGroup;
		private AlfaDiagramCommandGroup openGroup;
		private List<AlfaDiagramCommand> undoList = new List<AlfaDiagramCommand> ();
		private List<AlfaDiagramCommand> redoList = new List<AlfaDiagramCommand> ();
		#endregion

		//--------------------------------------------------------------------
		public AlfaDiagramUndoManager (AlfaDiagram aDiagram)
		{
			diagram = aDiagram;
		}
		//--------------------------------------------------------------------
		public bool IsActive
		{
			get { return bActive; }
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Whether a group closed with no commands in it is still kept as a step.
		/// </summary>
		public bool AddEmptyGroup
		{
			get { return bAddEmptyGroup; }
			set { bAddEmptyGroup = value; }
		}
		//--------------------------------------------------------------------
		public bool CanUndo
		{
			get { return undoList.Count > 0; }
		}
		//--------------------------------------------------------------------
		public bool CanRedo
		{
			get { return redoList.Count > 0; }
		}
		//--------------------------------------------------------------------
		public void Activate ()
		{
			bActive = true;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Drops the whole history, including a group still open.
		/// </summary>
		public void Clear ()
		{
			DisposeAll (undoList);
			DisposeAll (redoList);
			openGroup = null;
		}
		//--------------------------------------------------------------------
		public void StartGroup ()
		{
			openGroup = new AlfaDiagramCommandGroup (diagram, openGroup);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Closes the innermost open group: a nested group goes into its parent, the outermost one
		/// becomes a step (unless it is empty and AddEmptyGroup is off).
		/// </summary>
		public void CloseGroup ()
		{
			if (openGroup == null)
			{
				return;
			}
			AlfaDiagramCommandGroup group = openGroup;
			openGroup = group.Parent;
			group.Parent = null;
			if (group.Commands.Count == 0 && !bAddEmptyGroup)
			{
				group.Dispose ();
				return;
			}
			AddCommand (group);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Closes the innermost open group, keeping it when aKeep is true; when false (the bracketed
		/// action failed, as at the callers in AlfaDiagramControl.Events) its commands are dropped.
		/// </summary>
		public void CloseGroup (bool aKeep)
		{
			if (aKeep || openGroup == null)
			{
				CloseGroup ();
				return;
			}
			AlfaDiagramCommandGroup group = openGroup;
			openGroup = group.Parent;
			group.Parent = null;
			group.Dispose ();
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Records an executed (or about to be executed) command. An inactive manager records
		/// nothing.
		/// </summary>
		public void AddCommand (AlfaDiagramCommand aCommand)
		{
			if (aCommand == null || !bActive)
			{
				return;
			}
			if (openGroup != null)
			{
				openGroup.Commands.Add (aCommand);
				return;
			}
			DisposeAll (redoList);
			if (undoList.Count > 0 && undoList [undoList.Count - 1].Append (aCommand))
			{
				return;
			}
			undoList.Add (aCommand);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The last recorded step, or null.
		/// </summary>
		public AlfaDiagramCommand GetLastCommand ()
		{
			return undoList.Count > 0 ? undoList [undoList.Count - 1] : null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// After the diagram is saved, the current point of the history is the unmodified state:
		/// the undo steps are walked backwards and the redo steps forwards from it, so that undoing
		/// or redoing from here sets the diagram's Modified flag again.
		/// </summary>
		public void RecalculateModification ()
		{
			AlfaDiagramObjectArray modifiedObjects = new AlfaDiagramObjectArray ();
			bool modified = false;
			for (int i = undoList.Count - 1; i >= 0; i--)
			{
				modified = undoList [i].ReverseModification (modified, modifiedObjects);
			}
			modified = false;
			for (int i = redoList.Count - 1; i >= 0; i--)
			{
				modified = redoList [i].RecalculateModification (modified, modifiedObjects);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Undoes the last step and moves it to the redo list.
		/// </summary>
		public bool Undo ()
		{
			if (undoList.Count == 0)
			{
				return false;
			}
			AlfaDiagramCommand cmd = undoList [undoList.Count - 1];
			undoList.RemoveAt (undoList.Count - 1);
			bool result = cmd.Undo ();
			redoList.Add (cmd);
			return result;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Redoes the last undone step and moves it back to the undo list.
		/// </summary>
		public bool Redo ()
		{
			if (redoList.Count == 0)
			{
				return false;
			}
			AlfaDiagramCommand cmd = redoList [redoList.Count - 1];
			redoList.RemoveAt (redoList.Count - 1);
			bool result = cmd.Redo ();
			undoList.Add (cmd);
			return result;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Appends to aList the client records of aCommand and, for a group, of its commands in
		/// the order they were done.
		/// </summary>
		public void CreateCommands (List<DCommand> aList, AlfaDiagramCommand aCommand)
		{
			if (aList == null || aCommand == null)
			{
				return;
			}
			AlfaDiagramCommandGroup group = aCommand as AlfaDiagramCommandGroup;
			if (group != null)
			{
				for (int i = 0; i < group.Commands.Count; i++)
				{
					CreateCommands (aList, group.Commands [i]);
				}
				return;
			}
			DCommand dcmd = aCommand.CreateDCommand ();
			if (dcmd != null)
			{
				aList.Add (dcmd);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Joins records that change the same thing of the same object: the first one keeps its
		/// old value and takes the new value of the last one; the later ones go.
		/// </summary>
		public void ShrinkResultCommandList (List<DCommand> aList)
		{
			if (aList == null)
			{
				return;
			}
			Dictionary<string, DCommand> first = new Dictionary<string, DCommand> ();
			for (int i = 0; i < aList.Count; i++)
			{
				DCommand cmd = aList [i];
				if (cmd == null)
				{
					aList.RemoveAt (i--);
					continue;
				}
				string key = cmd.type + "\n" + cmd.obj;
				DCommand earlier;
				if (first.TryGetValue (key, out earlier))
				{
					earlier.nv = cmd.nv;
					aList.RemoveAt (i--);
				}
				else
				{
					first.Add (key, cmd);
				}
			}
		}
		//--------------------------------------------------------------------
		private static void DisposeAll (List<AlfaDiagramCommand> aList)
		{
			for (int i = 0; i < aList.Count; i++)
			{
				aList [i].Dispose ();
			}
			aList.Clear ();
		}
		//--------------------------------------------------------------------
	}
}
