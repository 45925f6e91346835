/*
 * Implements undoable diagram edits as command classes: moving and resizing nodes, moving or
 * adding or removing line points, changing properties and view settings, reordering objects,
 * creating and removing objects, linking relations and toggling visibility. Each command captures
 * its before and after state when constructed; Undo writes the before state back and Redo writes
 * the after state, then each hands off to the base FinishUndo or FinishRedo. Several commands read
 * the current diagram state in their constructor, so they must be built before the change they
 * record is applied. Most commands also produce a DCommand that describes the change as an object
 * id, old value, new value and a short type code.
 */
using System.Drawing;
using System.Globalization;

namespace QuanoLix {
	/// <summary>
	/// Restores a whole line's point list in one step, replacing every point rather than editing
	/// single points.
	/// </summary>
	public class AlfaDiagramCommandLinePosition : AlfaDiagramCommandObjectModify {
		protected AlfaDPointArray sourcePoints;
		protected AlfaDPointArray targetPoints;

		/// <summary>
		/// Stores the results of Clone rather than the passed arrays, so the command does not hold
		/// the caller's array instances.
		/// </summary>
		public AlfaDiagramCommandLinePosition(AlfaDiagram aDiagram, AlfaDiagramLine anObject, AlfaDPointArray aSourcePoints, AlfaDPointArray aTargetPoints) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Edit) {
			sourcePoints = (AlfaDPointArray)aSourcePoints.Clone();
			targetPoints = (AlfaDPointArray)aTargetPoints.Clone();
		}

		public override bool Undo() {
			((AlfaDiagramLine)commandObject).Points.Set(sourcePoints);
			return FinishUndo();
		}

		public override bool Redo() {
			((AlfaDiagramLine)commandObject).Points.Set(targetPoints);
			return FinishRedo();
		}
	}

	/// <summary>
	/// Records a node's box before and after a move.
	/// </summary>
	public class AlfaDiagramCommandNodePosition : AlfaDiagramCommandObjectModify {
		protected AlfaDRect sourceBox = AlfaDRect.Empty;
		protected AlfaDRect targetBox = AlfaDRect.Empty;

		public AlfaDiagramCommandNodePosition(AlfaDiagram aDiagram, AlfaDiagramNodeBase anObject, AlfaDRect aTargetBox) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Edit) {
			// The source box is read from the node now, so this command must be constructed before
			// the node's Box is changed; built afterwards, undo would restore the new position.
			sourceBox = anObject.Box;
			targetBox = aTargetBox;
		}

		public override bool Undo() {
			((AlfaDiagramNodeBase)commandObject).Box = sourceBox;
			return FinishUndo();
		}

		public override bool Redo() {
			((AlfaDiagramNodeBase)commandObject).Box = targetBox;
			return FinishRedo();
		}
	}

	/// <summary>
	/// Unlike the position command, both states come from the caller, and undo and redo also
	/// restore RoundSize and DoubleBorderSize together with the box.
	/// </summary>
	public class AlfaDiagramCommandNodeResize : AlfaDiagramCommandObjectModify {
		protected AlfaDiagramNodeResizeInfo sourceInfo;
		protected AlfaDiagramNodeResizeInfo targetInfo;

		public AlfaDiagramCommandNodeResize(AlfaDiagram aDiagram, AlfaDiagramNodeBase anObject, AlfaDiagramNodeResizeInfo aSourceInfo, AlfaDiagramNodeResizeInfo aTargetInfo) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Edit) {
			sourceInfo = aSourceInfo;
			targetInfo = aTargetInfo;
		}

		public override bool Undo() {
			var nodeObject = (AlfaDiagramNodeBase)commandObject;
			nodeObject.Box = sourceInfo.Box;
			nodeObject.RoundSize = sourceInfo.RoundSize;
			nodeObject.DoubleBorderSize = sourceInfo.DoubleBorderSize;
			return FinishUndo();
		}

		public override bool Redo() {
			var nodeObject = (AlfaDiagramNodeBase)commandObject;
			nodeObject.Box = targetInfo.Box;
			nodeObject.RoundSize = targetInfo.RoundSize;
			nodeObject.DoubleBorderSize = targetInfo.DoubleBorderSize;
			return FinishRedo();
		}
	}

	/// <summary>
	/// One command class covers three point edits, chosen by action: moving a point (the default),
	/// inserting a break point, or deleting one.
	/// </summary>
	public class AlfaDiagramCommandModifyLinePoint : AlfaDiagramCommandObjectModify {
		protected AlfaDPoint sourcePoint;
		protected AlfaDPoint targetPoint;
		/// <summary>
		/// Index of the affected point in the line's Points list; -1 until a constructor sets it.
		/// </summary>
		protected int pointPosition = -1;
		protected AlfaDiagramObjectAction action = StandardDiagramObjectActions.MoveItemPoint;

		/// <summary>
		/// Always records a move, so the position must name an existing point: for a line with 3
		/// points, 0 to 2 are accepted and 3 throws.
		/// </summary>
		public AlfaDiagramCommandModifyLinePoint(AlfaDiagram aDiagram, AlfaDiagramLine anObject, ref AlfaDPoint aTargetPoint, int aPointPosition) :
			base(aDiagram, anObject) {
			pointPosition = aPointPosition;
			if (pointPosition < 0 || pointPosition >= anObject.Points.Count) {
				throw (new System.Exception("Invalid point position for Line object"));
			}
			// The current point is kept so Undo can put it back.
			sourcePoint = anObject.Points[pointPosition];
			targetPoint = aTargetPoint;
		}

		public AlfaDiagramCommandModifyLinePoint(AlfaDiagram aDiagram, AlfaDiagramLine anObject, AlfaDiagramObjectAction anAction, ref AlfaDPoint aTargetPoint, int aPointPosition) :
			base(aDiagram, anObject) {
			pointPosition = aPointPosition;
			// An insert may target Count itself, which appends: for 3 points, position 3 is
			// accepted. No source point exists yet, so none is read.
			if (anAction == StandardDiagramObjectActions.InsertBreakPoint) {
				if (pointPosition < 0 || pointPosition > anObject.Points.Count) {
					throw (new System.Exception("Invalid point position for Line object - Insert Point"));
				}
			} else {
				// Moves and deletes need an existing point, which is stored as the source so Undo
				// can restore or re-insert it.
				if (pointPosition < 0 || pointPosition >= anObject.Points.Count) {
					throw (new System.Exception("Invalid point position for Line object"));
				}
				sourcePoint = anObject.Points[pointPosition];
			}
			targetPoint = aTargetPoint;
			action = anAction;
		}

		public override bool Undo() {
			var lineObject = (AlfaDiagramLine)commandObject;
			// Undoing a delete re-inserts the saved point, so the position may equal Count when
			// the deleted point had been the last one.
			if (action == StandardDiagramObjectActions.DeleteBreakPoint) {
				if (pointPosition < 0 || pointPosition > lineObject.Points.Count) {
					throw (new System.Exception("Invalid point position for Line object - Delete Point"));
				}
				lineObject.Points.Insert(pointPosition, sourcePoint);
			} else {
				if (pointPosition < 0 || pointPosition >= lineObject.Points.Count) {
					throw (new System.Exception("Invalid point position for Line object"));
				}
				// Undoing an insert removes the point added at the same index; undoing a move
				// writes the old point back in place.
				if (action == StandardDiagramObjectActions.InsertBreakPoint) {
					lineObject.Points.RemoveAt(pointPosition);
				} else {
					lineObject.Points[pointPosition] = sourcePoint;
				}
			}
			return FinishUndo();
		}

		public override bool Redo() {
			var lineObject = (AlfaDiagramLine)commandObject;
			// Redo mirrors Undo: an insert adds targetPoint (possibly at Count), a delete removes
			// the point at the index, and a move overwrites it.
			if (action == StandardDiagramObjectActions.InsertBreakPoint) {
				if (pointPosition < 0 || pointPosition > lineObject.Points.Count) {
					throw (new System.Exception("Invalid point position for Line object - Insert Point"));
				}
				lineObject.Points.Insert(pointPosition, targetPoint);
			} else {
				if (pointPosition < 0 || pointPosition >= lineObject.Points.Count) {
					throw (new System.Exception("Invalid point position for Line object"));
				}
				if (action == StandardDiagramObjectActions.DeleteBreakPoint) {
					lineObject.Points.RemoveAt(pointPosition);
				} else {
					lineObject.Points[pointPosition] = targetPoint;
				}
			}
			return FinishRedo();
		}
	}

	/// <summary>
	/// Base for commands that change the diagram as a whole rather than one object; the diagram is
	/// marked modified in the target state from construction onward.
	/// </summary>
	public class AlfaDiagramCommandDiagram : AlfaDiagramCommand {
		public AlfaDiagramCommandDiagram(AlfaDiagram aDiagram) :
			base(aDiagram, AlfaDiagramCommandType.Diagram) {
			bTargetDiagramModified = true;
		}

		public AlfaDiagramCommandDiagram(AlfaDiagram aDiagram, AlfaDiagramCommandType aCommandType) :
			base(aDiagram, aCommandType) {
			bTargetDiagramModified = true;
		}

		/// <summary>
		/// Applies no change of its own; subclasses that override Undo and Redo do the work.
		/// </summary>
		public override bool Undo() {
			return FinishUndo();
		}

		public override bool Redo() {
			return FinishRedo();
		}

		/// <summary>
		/// Reverses the flags: the source state is always treated as modified and the target takes
		/// the caller's flag. The return value is always true because it returns the flag just set.
		/// </summary>
		public override bool ReverseModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			bSourceDiagramModified = true;
			bTargetDiagramModified = aDiagramModified;
			return bSourceDiagramModified;
		}

		/// <summary>
		/// Mirror of ReverseModification: the source takes the caller's flag, the target is forced
		/// to modified, and the result is always true.
		/// </summary>
		public override bool RecalculateModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			bSourceDiagramModified = aDiagramModified;
			bTargetDiagramModified = true;
			return bTargetDiagramModified;
		}
	}

	/// <summary>
	/// Changes one or more properties of a single object through a list of property infos that each
	/// know their own source and target value.
	/// </summary>
	public class AlfaDiagramCommandModifyProperty : AlfaDiagramCommandObjectModify {
		/// <summary>
		/// Starts with capacity 2; Append can grow it when later edits are merged in.
		/// </summary>
		protected AlfaDiagramPropertyInfoArray infoArray = new AlfaDiagramPropertyInfoArray(2);

		public AlfaDiagramCommandModifyProperty(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPropertyInfo anInfo) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Property) {
			infoArray.Add(anInfo);
		}

		public AlfaDiagramCommandModifyProperty(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPropertyInfoArray anInfoArray) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Property) {
			infoArray.Set(anInfoArray);
		}

		public override bool Undo() {
			// Each info in the list writes back its source value, so merged edits are undone
			// together.
			infoArray.SetFromSourceValue();
			return FinishUndo();
		}

		public override bool Redo() {
			infoArray.SetFromTargetValue();
			return FinishRedo();
		}

		/// <summary>
		/// Merges a later property edit of the same object into this one, so one undo reverts both.
		/// A false result tells the caller to keep the commands apart; a different command type or
		/// a different object refuses the merge. A SetSource command also passes the type check
		/// here.
		/// </summary>
		public override bool Append(AlfaDiagramCommand aCommand) {
			if (!(aCommand is AlfaDiagramCommandModifyProperty)) {
				return false;
			}
			AlfaDiagramCommandModifyProperty aCmd = (AlfaDiagramCommandModifyProperty)aCommand;
			if (aCmd.commandObject != commandObject) {
				return false;
			}
			infoArray.Add(aCmd.infoArray);
			return true;
		}
	}

	/// <summary>
	/// A property edit that, after writing the values, has the object rescan itself.
	/// </summary>
	public class AlfaDiagramCommandSetSource : AlfaDiagramCommandModifyProperty {
		public AlfaDiagramCommandSetSource(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPropertyInfo anInfo) :
			base(aDiagram, anObject, anInfo) {
		}

		public AlfaDiagramCommandSetSource(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramPropertyInfoArray anInfoArray) :
			base(aDiagram, anObject, anInfoArray) {
		}

		public override bool Undo() {
			infoArray.SetFromSourceValue();
			// Both diagram flags are saved so they can be restored once the rescan is done.
			bool bTUP = diagram.TrackUserItemProperties, bORP = diagram.ObjectRescanProperties;
			try {
				// During the rescan, user item property tracking is off and property rescanning is
				// on. The finally block restores both flags even when Rescan throws.
				diagram.TrackUserItemProperties = false;
				diagram.ObjectRescanProperties = true;
				commandObject.Rescan();
			} finally {
				diagram.TrackUserItemProperties = bTUP;
				diagram.ObjectRescanProperties = bORP;
			}
			return FinishUndo();
		}

		/// <summary>
		/// Same sequence as Undo, but it applies the target values before the rescan.
		/// </summary>
		public override bool Redo() {
			infoArray.SetFromTargetValue();
			bool bTUP = diagram.TrackUserItemProperties, bORP = diagram.ObjectRescanProperties;
			try {
				diagram.TrackUserItemProperties = false;
				diagram.ObjectRescanProperties = true;
				commandObject.Rescan();
			} finally {
				diagram.TrackUserItemProperties = bTUP;
				diagram.ObjectRescanProperties = bORP;
			}
			return FinishRedo();
		}

		/// <summary>
		/// Never merges, so each change of this kind stays its own undo step.
		/// </summary>
		public override bool Append(AlfaDiagramCommand aCommand) {
			return false;
		}
	}

	/// <summary>
	/// Property edits on the diagram itself, merged when they target the same diagram.
	/// </summary>
	public class AlfaDiagramCommandDiagramModifyProperty : AlfaDiagramCommandDiagram {
		protected AlfaDiagramPropertyInfoArray infoArray = new AlfaDiagramPropertyInfoArray(2);

		public AlfaDiagramCommandDiagramModifyProperty(AlfaDiagram aDiagram, AlfaDiagramPropertyInfo anInfo) :
			base(aDiagram, AlfaDiagramCommandType.Property) {
			infoArray.Add(anInfo);
			bTargetDiagramModified = true;
		}

		public override bool Undo() {
			infoArray.SetFromSourceValue();
			return FinishUndo();
		}

		public override bool Redo() {
			infoArray.SetFromTargetValue();
			return FinishRedo();
		}

		public override bool Append(AlfaDiagramCommand aCommand) {
			if (!(aCommand is AlfaDiagramCommandDiagramModifyProperty)) {
				return false;
			}
			AlfaDiagramCommandDiagramModifyProperty aCmd = (AlfaDiagramCommandDiagramModifyProperty)aCommand;
			// Compares diagram references, so only edits on the same diagram instance are merged.
			if (aCmd.diagram != diagram) {
				return false;
			}
			infoArray.Add(aCmd.infoArray);
			return true;
		}

		/// <summary>
		/// Reports only the type code "attr_prop"; object, old value and new value are empty
		/// strings.
		/// </summary>
		public override DCommand CreateDCommand() {
			return (new DCommand {
				obj = "",
				ov = "",
				nv = "",
				type = "attr_prop"
			});
		}
	}

	/// <summary>
	/// Switches the diagram's view settings between two string arrays as a whole.
	/// </summary>
	public class AlfaDiagramCommandDiagramViewSettings : AlfaDiagramCommandDiagram {
		protected AlfaStrArray sourceArray;
		protected AlfaStrArray targetArray;

		public AlfaDiagramCommandDiagramViewSettings(AlfaDiagram aDiagram, AlfaStrArray aSource, AlfaStrArray aTarget) :
			base(aDiagram, AlfaDiagramCommandType.ViewSettings) {
			// Keeps the given arrays without copying them.
			sourceArray = aSource;
			targetArray = aTarget;
		}

		public override bool Undo() {
			diagram.ViewSettings.Set(sourceArray);
			return FinishUndo();
		}

		public override bool Redo() {
			diagram.ViewSettings.Set(targetArray);
			return FinishRedo();
		}
	}

	/// <summary>
	/// Records a full reordering of the diagram's object list.
	/// </summary>
	public class AlfaDiagramCommandDiagramOrder : AlfaDiagramCommandDiagram {
		protected AlfaDiagramObjectArray sourceArray;
		protected AlfaDiagramObjectArray targetArray;

		public AlfaDiagramCommandDiagramOrder(AlfaDiagram aDiagram, AlfaDiagramObjectArray aTarget) :
			base(aDiagram, AlfaDiagramCommandType.Order) {
			// The source order is a new array built from the current object list at construction,
			// so the command must be made before the reorder is applied.
			sourceArray = new AlfaDiagramObjectArray(aDiagram.Objects);
			targetArray = aTarget;
		}

		public override bool Undo() {
			// Undo and Redo replace the whole object list, so any object added or removed since
			// then is overwritten by the stored array.
			diagram.Objects.Set(sourceArray);
			return FinishUndo();
		}

		public override bool Redo() {
			diagram.Objects.Set(targetArray);
			return FinishRedo();
		}

		/// <summary>
		/// The old and new values are the two orders given as unique-id sequences by
		/// GetUniqueIdOrder.
		/// </summary>
		public override DCommand CreateDCommand() {
			return (new DCommand {
				obj = "",
				ov = sourceArray.GetUniqueIdOrder(),
				nv = targetArray.GetUniqueIdOrder(),
				type = "order"
			});
		}
	}

	/// <summary>
	/// Records that an object was created. Undo takes it out of the diagram and Redo puts it back
	/// at the stored index.
	/// </summary>
	public class AlfaDiagramCommandCreate : AlfaDiagramCommandObjectModify {
		private int objectIndex = -1;

		public AlfaDiagramCommandCreate(AlfaDiagram aDiagram, AlfaDiagramObject anObject) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Create) {
			// Expects the object to be in the diagram already; otherwise IndexOf gives -1.
			objectIndex = aDiagram.Objects.IndexOf(anObject);
		}

		/// <summary>
		/// Lets the caller correct the index that Redo inserts at, for example when the object's
		/// position changes after this command is made.
		/// </summary>
		public int ObjectIndex {
			get { return (objectIndex); }
			set { objectIndex = value; }
		}

		public override bool Undo() {
			diagram.RemoveObject(commandObject);
			return FinishUndo();
		}

		public override bool Redo() {
			diagram.InsertObject(commandObject, objectIndex);
			return FinishRedo();
		}

		/// <summary>
		/// Disposes the object only when it is not in the diagram's list, as after an undone
		/// creation, because no other part of the diagram then refers to it. An object still
		/// present is left alone.
		/// </summary>
		public override void Dispose() {
			if (diagram.Objects.IndexOf(commandObject) == -1) {
				commandObject.Dispose();
			}
		}

		public override bool ReverseModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			return (base.ReverseModification(aDiagramModified, aModifiedObjects));
		}

		public override bool RecalculateModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			return (base.RecalculateModification(aDiagramModified, aModifiedObjects));
		}

		/// <summary>
		/// The new value is the index as an invariant-culture string, so -1 is written as "-1"
		/// whatever the locale.
		/// </summary>
		public override DCommand CreateDCommand() {
			return (new DCommand {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				ov = "",
				nv = objectIndex.ToString(CultureInfo.InvariantCulture),
				type = "create"
			});
		}
	}

	/// <summary>
	/// Records that an object was removed; it mirrors the create command.
	/// </summary>
	public class AlfaDiagramCommandRemove : AlfaDiagramCommandObjectModify {
		private int objectPosition = -1;

		public AlfaDiagramCommandRemove(AlfaDiagram aDiagram, AlfaDiagramObject anObject) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Delete) {
			// Must be built while the object is still in the list; the index found here is where
			// Undo reinserts it.
			objectPosition = aDiagram.Objects.IndexOf(anObject);
		}

		public override bool Undo() {
			diagram.InsertObject(commandObject, objectPosition);
			return FinishUndo();
		}

		public override bool Redo() {
			diagram.RemoveObject(commandObject);
			return FinishRedo();
		}

		/// <summary>
		/// After a redone removal the object is out of the list, so the command disposes it. After
		/// an undo it is back in the diagram and is not disposed.
		/// </summary>
		public override void Dispose() {
			if (diagram.Objects.IndexOf(commandObject) == -1) {
				commandObject.Dispose();
			}
		}

		public override bool ReverseModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			return (base.ReverseModification(aDiagramModified, aModifiedObjects));
		}

		public override bool RecalculateModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			return (base.RecalculateModification(aDiagramModified, aModifiedObjects));
		}

		/// <summary>
		/// The old value is the former position and the new value is empty, the reverse of the
		/// create command.
		/// </summary>
		public override DCommand CreateDCommand() {
			return (new DCommand {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				ov = objectPosition.ToString(CultureInfo.InvariantCulture),
				nv = "",
				type = "remove"
			});
		}
	}

	/// <summary>
	/// Attaches a link to a node or detaches it, on either end. bOutput chooses the node's Outputs
	/// list and the link's From end, or its Inputs list and To end. bAddRelation says whether Redo
	/// adds the relation or removes it.
	/// </summary>
	public class AlfaDiagramCommandLinkRelation : AlfaDiagramCommandObjectModify {
		private AlfaDiagramLink link;
		private bool bOutput;
		private bool bAddRelation = true;

		public AlfaDiagramCommandLinkRelation(AlfaDiagram aDiagram, AlfaDiagramNode anObject, AlfaDiagramLink aLink, bool anOutput, bool anAddRelation) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Relation) {
			link = aLink;
			bOutput = anOutput;
			bAddRelation = anAddRelation;
		}

		public override bool Undo() {
			// The constructor accepts only AlfaDiagramNode, but commandObject is checked again
			// here before the cast.
			if (!(commandObject is AlfaDiagramNode)) {
				throw (new System.Exception("Invalid command object for link relation"));
			}
			AlfaDiagramNode nodeObject = (AlfaDiagramNode)commandObject;
			// Undo does the opposite of Redo: for an added relation it removes the link from the
			// list and clears the link's end, otherwise it restores both. The list and the link
			// end are always changed together.
			if (bOutput) {
				if (bAddRelation) {
					nodeObject.Outputs.Remove(link);
					link.From = null;
				} else {
					nodeObject.Outputs.Add(link);
					link.From = nodeObject;
				}
			} else {
				if (bAddRelation) {
					nodeObject.Inputs.Remove(link);
					link.To = null;
				} else {
					nodeObject.Inputs.Add(link);
					link.To = nodeObject;
				}
			}
			// Runs after every change so the link's kind and shape connections follow its new
			// ends.
			link.UpdateLinkKindAndShapeConnections();
			return FinishUndo();
		}

		public override bool Redo() {
			if (!(commandObject is AlfaDiagramNode)) {
				throw (new System.Exception("Invalid command object for link relation"));
			}
			AlfaDiagramNode nodeObject = (AlfaDiagramNode)commandObject;
			if (bOutput) {
				if (bAddRelation) {
					nodeObject.Outputs.Add(link);
					link.From = nodeObject;
				} else {
					nodeObject.Outputs.Remove(link);
					link.From = null;
				}
			} else {
				if (bAddRelation) {
					nodeObject.Inputs.Add(link);
					link.To = nodeObject;
				} else {
					nodeObject.Inputs.Remove(link);
					link.To = null;
				}
			}
			link.UpdateLinkKindAndShapeConnections();
			return FinishRedo();
		}

		/// <summary>
		/// The type code combines the end and the direction: "outadd", "outrem", "inadd" or
		/// "inrem". The new value is the link's id; the old value is not set.
		/// </summary>
		public override DCommand CreateDCommand() {
			DCommand ret = new() {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				nv = link.UniqueIdStr
			};
			string opAdd = "outadd";
			if (bOutput) {
				if (bAddRelation) {
					opAdd = "outadd";
				} else {
					opAdd = "outrem";
				}
			} else {
				if (bAddRelation) {
					opAdd = "inadd";
				} else {
					opAdd = "inrem";
				}
			}
			ret.type = opAdd;
			return (ret);
		}
	}

	/// <summary>
	/// Puts an object into a group owner's Group list or takes it out, keeping the object's
	/// GroupOwner back-reference in step with the list.
	/// </summary>
	public class AlfaDiagramCommandGroupRelation : AlfaDiagramCommandObjectModify {
		private AlfaDiagramObject groupOwner;
		private bool bAddRelation = true;

		public AlfaDiagramCommandGroupRelation(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramObject aGroupOwner, bool anAddRelation) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Relation) {
			groupOwner = aGroupOwner;
			bAddRelation = anAddRelation;
		}

		/// <summary>
		/// For an added relation, Undo removes the object from the group and clears its owner; for
		/// a removed relation it restores both.
		/// </summary>
		public override bool Undo() {
			if (bAddRelation) {
				groupOwner.Group.Remove(commandObject);
				commandObject.GroupOwner = null;
			} else {
				groupOwner.Group.Add(commandObject);
				commandObject.GroupOwner = groupOwner;
			}
			return FinishUndo();
		}

		public override bool Redo() {
			if (bAddRelation) {
				groupOwner.Group.Add(commandObject);
				commandObject.GroupOwner = groupOwner;
			} else {
				groupOwner.Group.Remove(commandObject);
				commandObject.GroupOwner = null;
			}
			return FinishRedo();
		}

		/// <summary>
		/// Type "gradd" or "grrem", with the group owner's id as the new value.
		/// </summary>
		public override DCommand CreateDCommand() {
			DCommand ret = new() {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				nv = groupOwner.UniqueIdStr
			};
			string opAdd = "gradd";
			if (bAddRelation) {
				opAdd = "gradd";
			} else {
				opAdd = "grrem";
			}
			ret.type = opAdd;
			return (ret);
		}
	}

	/// <summary>
	/// Attaches a text box to an owner or detaches it, keeping the owner's AttachedBoxes list and
	/// the box's AttachedTo reference in step.
	/// </summary>
	public class AlfaDiagramCommandTextBoxRelation : AlfaDiagramCommandObjectModify {
		private AlfaDiagramObject tbOwner;
		private bool bAddRelation = true;

		public AlfaDiagramCommandTextBoxRelation(AlfaDiagram aDiagram, AlfaDiagramObject anObject, AlfaDiagramObject aTBOwner, bool anAddRelation) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Relation) {
			tbOwner = aTBOwner;
			bAddRelation = anAddRelation;
		}

		public override bool Undo() {
			// commandObject is typed only as a diagram object, so it is checked to be a text box
			// before the cast.
			if (!(commandObject is AlfaDiagramTextBox)) {
				throw (new System.Exception("Invalid command object for text box relation"));
			}
			AlfaDiagramTextBox tbObject = (AlfaDiagramTextBox)commandObject;
			if (bAddRelation) {
				tbOwner.AttachedBoxes.Remove(tbObject);
				tbObject.AttachedTo = null;
			} else {
				tbOwner.AttachedBoxes.Add(tbObject);
				tbObject.AttachedTo = tbOwner;
			}
			return FinishUndo();
		}

		public override bool Redo() {
			if (!(commandObject is AlfaDiagramTextBox)) {
				throw (new System.Exception("Invalid command object for text box relation"));
			}
			AlfaDiagramTextBox tbObject = (AlfaDiagramTextBox)commandObject;
			if (bAddRelation) {
				tbOwner.AttachedBoxes.Add(tbObject);
				tbObject.AttachedTo = tbOwner;
			} else {
				tbOwner.AttachedBoxes.Remove(tbObject);
				tbObject.AttachedTo = null;
			}
			return FinishRedo();
		}

		/// <summary>
		/// Type "tbadd" or "tbrem", with the owner's id as the new value.
		/// </summary>
		public override DCommand CreateDCommand() {
			DCommand ret = new() {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				nv = tbOwner.UniqueIdStr
			};
			string opAdd = "tbadd";
			if (bAddRelation) {
				opAdd = "tbadd";
			} else {
				opAdd = "tbrem";
			}
			ret.type = opAdd;
			return (ret);
		}
	}

	/// <summary>
	/// Moves one object to another index in the diagram's object list.
	/// </summary>
	public class AlfaDiagramCommandObjectIndex : AlfaDiagramCommandObjectModify {
		private int sourceIndex;
		private int targetIndex;

		public AlfaDiagramCommandObjectIndex(AlfaDiagram aDiagram, AlfaDiagramObject anObject, int aTargetIndex) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Index) {
			// The source index is the object's current ObjectIndex, so this overload must be used
			// before the move.
			sourceIndex = anObject.ObjectIndex;
			targetIndex = aTargetIndex;
			// Source and target modification flags start equal, because a reorder leaves the
			// object's own state the same in both.
			bTargetModified = bSourceModified;
		}

		/// <summary>
		/// For callers that already know the original index, such as when the object has already
		/// been moved.
		/// </summary>
		public AlfaDiagramCommandObjectIndex(AlfaDiagram aDiagram, AlfaDiagramObject anObject, int aTargetIndex, int aSourceIndex) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Index) {
			sourceIndex = aSourceIndex;
			targetIndex = aTargetIndex;
			bTargetModified = bSourceModified;
		}

		/// <summary>
		/// The object is removed before it is inserted, so the index counts positions in the
		/// shortened list. With [A,B,C] and A going to 2, removing gives [B,C] and inserting at 2
		/// gives [B,C,A]; Undo with source 0 gives [A,B,C] again.
		/// </summary>
		public override bool Undo() {
			diagram.Objects.Remove(commandObject);
			diagram.Objects.Insert(sourceIndex, commandObject);
			return FinishUndo();
		}

		public override bool Redo() {
			diagram.Objects.Remove(commandObject);
			diagram.Objects.Insert(targetIndex, commandObject);
			return FinishRedo();
		}

		/// <summary>
		/// After the base recalculation, the two flags are made equal again, as in the constructor.
		/// </summary>
		public override bool ReverseModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			bool ret = base.ReverseModification(aDiagramModified, aModifiedObjects);
			bSourceModified = bTargetModified;
			return (ret);
		}

		public override bool RecalculateModification(bool aDiagramModified, AlfaDiagramObjectArray aModifiedObjects) {
			bool ret = base.RecalculateModification(aDiagramModified, aModifiedObjects);
			bTargetModified = bSourceModified;
			return (ret);
		}

		/// <summary>
		/// Old and new values are the two indices as invariant-culture strings.
		/// </summary>
		public override DCommand CreateDCommand() {
			return (new DCommand {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				ov = sourceIndex.ToString(CultureInfo.InvariantCulture),
				nv = targetIndex.ToString(CultureInfo.InvariantCulture),
				type = "index"
			});
		}
	}

	/// <summary>
	/// Sets or clears the object's internal hidden flag. bVisible is the value passed in: with
	/// true, Redo clears HiddenInternal and Undo sets it.
	/// </summary>
	public class AlfaDiagramCommandVisibility : AlfaDiagramCommandObjectModify {
		private bool bVisible = true;

		public AlfaDiagramCommandVisibility(AlfaDiagram aDiagram, AlfaDiagramObject anObject, bool aVisible) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Visibility) {
			bVisible = aVisible;
		}

		public override bool Undo() {
			commandObject.HiddenInternal = bVisible;
			return FinishUndo();
		}

		public override bool Redo() {
			commandObject.HiddenInternal = !bVisible;
			return FinishRedo();
		}

		/// <summary>
		/// ov is "1" when bVisible is true and nv is its opposite, so the two values always differ;
		/// type code "hi".
		/// </summary>
		public override DCommand CreateDCommand() {
			return (new DCommand {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				ov = bVisible ? "1" : "0",
				nv = !bVisible ? "1" : "0",
				type = "hi"
			});
		}
	}

	/// <summary>
	/// Same scheme as the visibility command above, but for the user-set hidden flag, HiddenByUser,
	/// with type code "hu".
	/// </summary>
	public class AlfaDiagramCommandVisibilityByUser : AlfaDiagramCommandObjectModify {
		private bool bVisible = true;

		public AlfaDiagramCommandVisibilityByUser(AlfaDiagram aDiagram, AlfaDiagramObject anObject, bool aVisible) :
			base(aDiagram, anObject, AlfaDiagramCommandType.Visibility) {
			bVisible = aVisible;
		}

		/// <summary>
		/// With bVisible true, Undo hides the object by user and Redo shows it again.
		/// </summary>
		public override bool Undo() {
			commandObject.HiddenByUser = bVisible;
			return FinishUndo();
		}

		public override bool Redo() {
			commandObject.HiddenByUser = !bVisible;
			return FinishRedo();
		}

		/// <summary>
		/// ov is "1" when bVisible is true and nv is the opposite value.
		/// </summary>
		public override DCommand CreateDCommand() {
			return (new DCommand {
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				ov = bVisible ? "1" : "0",
				nv = !bVisible ? "1" : "0",
				type = "hu"
			});
		}
	}
}
