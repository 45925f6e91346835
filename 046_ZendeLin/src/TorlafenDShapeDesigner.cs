/*
 * Hosts the designer for one toolbox diagram shape. SetItemShape looks up the shape by its source
 * string and prepares it for editing with a ToolboxItemEngine that points back at this designer.
 * It then saves the string under the settings key, which is where GetLastShapeName reads it from.
 * A property grid created in Init shows a descriptor for the whole diagram or for a single
 * selected object. Edits made in the grid come back through OnNodeChanged, which records each one
 * as an undo group on the shape's diagram. Diagram and ItemShape read and write the same field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using AlfaCore;
using PrideRen;
using QuanoLix;
using PrideRen.Expand;

namespace ZendeLin
{
	public class AlfaDShapeDesigner : WebDesignerBase, IPresentationDiagramDesigner
	{
		private const string ModuleName = "DShapeDesigner";
		
		AlfaDiagram itemShape;
		AlfaDiagramGroup diagramGroup;
		protected object jsConverter;
		protected object evChunk;
		protected string activatorModule = "";
		
		public AlfaDShapeDesigner(AlfaView aView, AlfaControl aCtrl): base(aView, aCtrl)
		{
			this.settingsKey = ModuleName;
		}

		public override string GetExpandModuleName()
		{
			return ModuleName;
		}

		public AlfaDiagram Diagram
		{
			get
			{
				return itemShape;
			}
			set
			{
				itemShape = value;
			}
		}
		
		public object JSConverter
		{
			get
			{
				return jsConverter;
			}
			set
			{
				jsConverter = value;
			}
		}
		
		public object EVChunk
		{
			get
			{
				return evChunk;
			}
			set
			{
				evChunk = value;
			}
		}

		public AlfaDiagram ItemShape
		{
			get
			{
				return itemShape;
			}
			set
			{
				itemShape = value;
			}
		}
		
		public string ActivatorModule
		{
			get
			{
				return activatorModule;
			}
			set
			{
				activatorModule = value;
			}
		}
		
		public void CreatePresentationDef()
		{
			AlfaPresentationDef pd = new AlfaPresentationDef();
			pd.HasToolBar = false;
			ObjectDef = pd;
		}

		
		/// <summary>
		/// aStr is split into a group name and an item name. An unknown item throws before any
		/// field changes, so the previously loaded shape stays in place.
		/// </summary>
		public void SetItemShape(string aStr)
		{
			string diagramGroupName = "";
			string diagramItemName = "";
			AlfaDiagramSource.ParseItemSourceString(aStr, ref diagramGroupName, ref diagramItemName);
			AlfaDiagram shape = ms.DiagramManager.GetToolboxItem(diagramGroupName, diagramItemName);
			if (shape == null)
                throw new AlfaSolutionException(String.Format(Tr.Translate("Diagram Shape not found: {0}."), aStr));
			PrepareDiagram(shape);
			itemShape = shape;
			diagramGroup = ms.DiagramManager.Groups.FindByName(diagramGroupName);
			// Runs after itemShape and diagramGroup are set, because the grid descriptor is built
			// from both.
			SetPropertyGridObject(null);
			ms.ExpandManager.SetSettings(settingsKey, aStr);
		}

		private void PrepareDiagram(AlfaDiagram aDiagram)
		{
			// The shape's undo history is cleared on every load.
			aDiagram.UndoManager.Activate();
			aDiagram.UndoManager.Clear();
			aDiagram.UndoManager.AddEmptyGroup = true;
			// The engine is installed and linked to this designer before its buttons are created
			// and before OnStartDesigner runs on the new draw state.
			aDiagram.Engine = new ToolboxItemEngine(aDiagram);
			aDiagram.Engine.PresentationObject = this;
			aDiagram.Engine.CreateDiagramButtons();
			AlfaDiagramDrawState state = new AlfaDiagramDrawState(null, null, ms.GuiScheme);
			state.DefWinOrigin = new Point(0,0);
			state.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			state.SetInitialState(aDiagram.PixelUnits);
			state.SmoothingLength = aDiagram.Attributes.SmoothingLength;
			aDiagram.State = state;
			aDiagram.Engine.OnStartDesigner();
			aDiagram.RecreateIdHash();
		}
		
		public string GetLastShapeName()
		{
			return ms.ExpandManager.GetSettings(settingsKey) as string;
		}

		public override string GetExpandCaption()
		{
			string caption = Tr.Translate("Diagram Shape Designer");
			if (itemShape != null)
			{
				caption = Tr.Translate("Diagram Shape") + ": " + itemShape.DiagramGroupName + " - " + itemShape.Name;
			}
			return caption;
		}

		/// <summary>
		/// Lists the same objects, in the same order, as TraverseChildObjects: the designer, then
		/// the grid once Init has created it.
		/// </summary>
		public override void GetChildObjects(PresentationObjectArray anArray)
		{
			anArray.Add(this);
			if (grid != null) anArray.Add(grid);
		}

		public override IEnumerable<IPresentationObject> TraverseChildObjects()
		{
			yield return this;
			if (grid != null) yield return grid;
		}

		public override void Init()
		{
			base.Init();
			// Until Init runs, grid is null, so SetPropertyGridObject only sets GridChanged and
			// the child lists hold just the designer.
			grid = new AlfaPresentationPropertyGrid(Application.ModelSource, this);
			grid.Id = id + "_grid";
		}

		public override void PreprocessEvent(PresentationEvent e)
		{
			base.PreprocessEvent(e);
		}

		public override void ExecuteEvent(PresentationEvent ev)
		{
		}
		
		protected AlfaObjDescriptor GetObjectDescriptor(object anObject)
		{
			if (anObject is AlfaDiagramObject)
			{
				AlfaDiagramObject diagramObject = (AlfaDiagramObject)anObject;
				// The descriptor type is named by the object itself, and an unknown name yields
				// null. The constructor is called by reflection with the grid and the object. If
				// it fails, the message is written to the console and null is returned, which
				// leaves the grid empty.
				Type type = Type.GetType(diagramObject.GetDesignObjectDescriptor());
				if (type == null)
                    return null;
				try
				{
					object objDescr = type.InvokeMember("", 
						System.Reflection.BindingFlags.CreateInstance, null, null, 
						new object [] { grid, diagramObject });
					if (objDescr != null)
                        return (AlfaObjDescriptor)objDescr;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
			}
			else if (anObject is AlfaDiagram)
			{
                return new AlfaDesignDiagramInEditorDescriptor(grid, (AlfaDiagram)anObject, diagramGroup);
			}
			return null;
		}

        public override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			// GridChanged is set even when no grid exists yet. aNode is not used.
			state.GridChanged = true;
			if (grid == null)
                return;
			grid.Caption = "";
			grid.SelectedObject = null;
			if (itemShape == null)
                return;
			AlfaDiagramDrawState diagramState = itemShape.State;
			// With no selection the grid shows the diagram itself, with one selected object it
			// shows that object, and with two or more it stays empty.
			if (diagramState.Selected.Count == 0)
			{
				AlfaObjDescriptor newObj = GetObjectDescriptor(itemShape);
				if (newObj != null)
				{
					grid.SelectedObject = newObj;
					newObj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					newObj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
					grid.Caption = itemShape.Name;
				}
			}
			else if (diagramState.Selected.Count == 1)
			{
				AlfaDiagramObject shapeObject = diagramState.Selected[0];
				AlfaObjDescriptor newObj = GetObjectDescriptor(shapeObject);
				if (newObj != null)
				{
					grid.SelectedObject = newObj;
					newObj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
					newObj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
					grid.Caption = shapeObject.DisplayName;
				}
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			if (grid.SelectedObject != null)
			{
				AlfaObjDescriptor objDescr = (AlfaObjDescriptor)grid.SelectedObject;
				if (objDescr.BaseObject is AlfaDiagramObject)
				{
					AlfaDiagramObject diagramObject = (AlfaDiagramObject)objDescr.BaseObject;
					// The old value comes from the event. The change becomes one command in its
					// own undo group, so one undo step reverts one grid edit.
					AlfaDiagramPropertyInfo pInfo = new 
						AlfaDiagramPropertyInfo(e.Field.Owner.BaseObject, e.Field.Getter, e.Field.Setter);
					pInfo.SourceValue = e.OldValue;
					pInfo.FillTargetValue();
					itemShape.UndoManager.StartGroup();
					AlfaDiagramCommandModifyProperty command =
							new AlfaDiagramCommandModifyProperty(itemShape, diagramObject, pInfo);
					itemShape.UndoManager.AddCommand(command);
					itemShape.UndoManager.CloseGroup();
					// Only object edits set Modified; diagram-level edits in the next branch do
					// not.
					diagramObject.Modified = true;
				}
				if (objDescr.BaseObject is AlfaDiagram)
				{
					AlfaDiagramPropertyInfo pInfo = new 
						AlfaDiagramPropertyInfo(e.Field.Owner.BaseObject, e.Field.Getter, e.Field.Setter);
					pInfo.SourceValue = e.OldValue;
					pInfo.FillTargetValue();
					itemShape.UndoManager.StartGroup();
					AlfaDiagramCommandDiagramModifyProperty command =
							new AlfaDiagramCommandDiagramModifyProperty(itemShape, pInfo);
					itemShape.UndoManager.AddCommand(command);
					itemShape.UndoManager.CloseGroup();
				}
				SetChanges(itemShape);
				state.TreeChanged = true;
			}
		}
	}
}
