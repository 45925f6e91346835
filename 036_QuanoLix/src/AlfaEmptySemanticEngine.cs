using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace QuanoLix
{
	/// <summary>
	/// The engine of a diagram that has no semantics of its own: it holds the diagram, its definition
	/// and the code executor of the definition's methods, builds the toolbox buttons, and answers
	/// every semantic question (images, descriptions, rescans) with "nothing". Semantic engines
	/// (DiagramBaseEngine, ToolboxItemEngine) derive from it and override what they know.
	/// </summary>
	public class AlfaEmptySemanticEngine : IDisposable
	{
		protected AlfaDiagram diagram;
		protected AlfaDiagramDescription diagramDef;
		protected AlfaCodeExecutor codeExecutor;
		protected string assemblyClass = "";
		protected string assemblyName = "";
		protected AlfaButton rootButton;
		protected AlfaButtonArray actionButtons = new AlfaButtonArray();
		private object presentationObject;
		private bool disposed;

		public AlfaEmptySemanticEngine(AlfaDiagram aDiagram)
		{
			diagram = aDiagram;
			if (aDiagram != null)
				diagramDef = aDiagram.DiagramDef;
		}

		public AlfaDiagram Diagram { get { return diagram; } }
		public AlfaDiagramDescription DiagramDef { get { return diagramDef; } }
		public AlfaCodeExecutor CodeExecutor { get { return codeExecutor; } set { codeExecutor = value; } }
		public string AssemblyClass { get { return assemblyClass; } set { assemblyClass = value; } }
		public string AssemblyName { get { return assemblyName; } set { assemblyName = value; } }
		/// <summary>The context the solution's diagram handlers build for the diagram and share through the engine.</summary>
		public object SemanticContext { get; set; }
		/// <summary>The designer offers to generate the diagram's default objects (set by the solution's diagram handlers).</summary>
		public bool GenerateDefObjectsEnabled { get; set; }

		/// <summary>The object (editor, designer) that shows the diagram.</summary>
		public virtual object PresentationObject
		{
			get { return presentationObject; }
			set { presentationObject = value; }
		}

		/// <summary>Buttons of the custom actions of the diagram definition.</summary>
		public AlfaButtonArray ActionButtons { get { return actionButtons; } }

		/// <summary>The methods of the diagram definition that the code executor may run.</summary>
		public virtual AlfaMethodArray GetExecutableMethods()
		{
			return diagramDef != null ? diagramDef.Methods : new AlfaMethodArray();
		}

		#region Buttons

		public virtual AlfaButton GetRootButton()
		{
			if (rootButton == null)
				rootButton = new AlfaButton();
			return rootButton;
		}

		public virtual AlfaButton RecreateRootButton()
		{
			rootButton = new AlfaButton();
			return rootButton;
		}

		/// <summary>The top-level toolbox buttons (their MenuItems are the tools).</summary>
		public virtual AlfaButtonArray GetAvailableButtons()
		{
			return GetRootButton().MenuItems;
		}

		/// <summary>The buttons of the standard shapes, i.e. the items of the "__std__" group.</summary>
		public virtual AlfaButtonArray GetAvailableStandardButtons()
		{
			AlfaButtonArray buttons = GetAvailableButtons();
			if (buttons != null)
			{
				for (int i = 0; i < buttons.Count; i++)
				{
					if (buttons[i].Name == "__std__")
						return buttons[i].MenuItems;
				}
			}
			return new AlfaButtonArray();
		}

		public virtual void CreateDiagramButtons()
		{
			RecreateRootButton();
		}

		public virtual void CreateDiagramStandardButtons()
		{
		}

		public virtual void CreateCustomActionButtons()
		{
		}

		public virtual AlfaStrArray GetAvailableStandardItems()
		{
			return new AlfaStrArray();
		}

		public virtual AlfaButtonDescriptionArray GetAvailableStandardToolboxItems()
		{
			return diagramDef != null ? diagramDef.Buttons : new AlfaButtonDescriptionArray();
		}

		public virtual AlfaToolboxItemDescriptionArray GetAvailableToolboxItems()
		{
			return new AlfaToolboxItemDescriptionArray();
		}

		/// <summary>aImage with the overlay of anOperation in its lower right quarter; here the image as a bitmap, without overlay.</summary>
		protected virtual Bitmap CreateActionCompositeImage(Image aImage, InstOperations anOperation)
		{
			return aImage as Bitmap ?? (aImage != null ? new Bitmap(aImage) : null);
		}

		/// <summary>
		/// The property-grid descriptor of an object of the diagram; null lets the diagram control
		/// build the one the object names.
		/// </summary>
		public virtual object GetObjectDescriptor(object anObject)
		{
			return null;
		}

		/// <summary>A create action for a toolbox item: the user-link template for links, else the user-item one.</summary>
		protected virtual AlfaDiagramObjectImageAction CreateToolboxItemAction(AlfaDiagram anItem, Image anImage,
			AlfaDiagramObjectImageAction anItemAction, AlfaDiagramObjectImageAction aLinkAction)
		{
			return anItem != null && anItem.UserNode ? anItemAction : aLinkAction;
		}

		/// <summary>
		/// The node and connection definitions switched off for this diagram (a diagram handler
		/// adds them, e.g. on rescan): no object of them is created or drawn.
		/// </summary>
		public List<IAlfaDiagramObjectDescription> DisabledDefs { get; } = new List<IAlfaDiagramObjectDescription>();

		/// <summary>True when the definition of a node or connection is switched off for this diagram.</summary>
		protected internal virtual bool IsDisabledDef(IAlfaDiagramObjectDescription aDef)
		{
			return aDef == null || DisabledDefs.Contains(aDef);
		}

		#endregion

		#region Semantics (none here)

		public virtual void OnStartDesigner()
		{
		}

		public virtual void Rescan()
		{
		}

		public virtual void UpdateConnectionDecorations(AlfaConnectionDescription con, AlfaDiagramLink link)
		{
		}

		/// <summary>Applies the decorations of every link of the diagram (none here).</summary>
		public virtual void UpdateConnectionDecorations()
		{
		}

		/// <summary>Sets the decorations that the node definitions declare on the nodes (none here).</summary>
		public virtual void UpdateNodeDecorations()
		{
		}

		/// <summary>Checks the user items of a loaded diagram against their node definitions (none here).</summary>
		public virtual void CheckDiagramUserItems()
		{
		}

		public virtual AlfaDiagramObjectImage GetNodeImage(AlfaReference aRef)
		{
			return null;
		}

		public virtual AlfaNodeDescription GetNodeDescription(AlfaButton aBtn)
		{
			return null;
		}

		public virtual AlfaNodeDescription GetNodeDescription(string aClassName)
		{
			return null;
		}

		public virtual string GetReferenceImage(AlfaReference aRef)
		{
			return "";
		}

		public virtual void GetReferenceImages(Hashtable refHash)
		{
		}

		public virtual void GetNavigationElementHints(Hashtable refHash)
		{
		}

		public virtual List<AlfaDiagramObjectImage> GetClassImages(int classId, bool bNode)
		{
			return new List<AlfaDiagramObjectImage>();
		}

		public virtual List<AlfaDiagramObjectImage> GetClassImages(string className, bool bNode)
		{
			return new List<AlfaDiagramObjectImage>();
		}

		public virtual void AddNodes(ArrayList aRefs, AlfaDPoint startPoint, bool bSkipDuplicated)
		{
		}

		public virtual AlfaDiagramObjectArray GenerateDefaultObjects()
		{
			return new AlfaDiagramObjectArray();
		}

		#endregion

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;
			disposed = true;
			if (disposing && codeExecutor != null)
			{
				codeExecutor.Dispose();
				codeExecutor = null;
			}
		}
	}
}
