/*
 * Shows one workflow template as an editable diagram inside a web designer. SetTemplate looks up a
 * design-time template by name. It builds a fresh diagram from the template's XML, disposes the
 * previous diagram, and prepares undo, drawing state and the design engine. It then saves the name
 * under settingsKey, which is where GetLastTemplateName reads it back. The designer owns the
 * current diagram and releases it in Dispose. PreprocessEvent takes over the step-template edit
 * action and routes every other action to the base class. The property grid created in Init is
 * reported as a child next to the designer itself.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin
{
	public class AlfaWFDiagramDesigner : WebDesignerBase, IPresentationDiagramDesigner
	{
		/// <summary>
		/// Returned by GetExpandModuleName; it is separate from settingsKey, which the constructor
		/// sets to a different string.
		/// </summary>
		private const string ModuleName = "WFDIagramDesigner";

		protected AlfaWorkflowTemplate wfTemplate;
		private	AlfaDiagram templateDiagram;
		protected string activatorModule = "";

		protected	object	jsConverter;
		protected	object	evChunk;

		public AlfaWFDiagramDesigner(AlfaView aView, AlfaControl aCtrl) : base(aView, aCtrl)
		{
			// SetTemplate stores the last opened template name under this key and
			// GetLastTemplateName reads it back.
			this.settingsKey = "WFDiagramDesigner";
		}

		public override void Dispose()
		{
			if (templateDiagram != null)
			{
				templateDiagram.Dispose();
				templateDiagram = null;
			}
			
			base.Dispose();
		}

		public override string GetExpandModuleName()
		{
			return ModuleName;
		}
		public AlfaDiagram Diagram
		{
			get { return this.templateDiagram; }
			// A diagram assigned here skips SetTemplate's preparation, but Dispose will still
			// dispose it as the owned diagram.
			set{ this.templateDiagram = value; }
		}
		public object JSConverter
		{
			get { return jsConverter; }
			set { jsConverter = value; }
		}

		public object EVChunk
		{
			get { return evChunk; }
			set { evChunk = value; }
		}

		public string ActivatorModule
		{
			get { return activatorModule; }
			set { activatorModule = value; }
		}
		public void CreatePresentationDef()
		{
            AlfaPresentationDef def = new AlfaPresentationDef();
            def.HasToolBar = false;
            		
			this.ObjectDef = def;
		}

        public void SetTemplate(string aStr)
        {
            AlfaWorkflowTemplate template =
                ms.WorkflowManager.DesignTimeTemplates.FindByName(aStr);
            // An unknown name throws before any field changes, so the current template and diagram
            // stay in place.
            if (template == null)
                throw new AlfaSolutionException(String.Format(Tr.Translate("The workflow template {0} cannot be found."), aStr));

			// wfTemplate must be set before CreateTemplateDiagram, which reads its reference, XML
			// and name.
			this.wfTemplate = template;
			// The old diagram stays alive until the new one is built, and only then is it
			// disposed.
			AlfaDiagram oldDiagram = this.templateDiagram;
			this.templateDiagram = this.CreateTemplateDiagram();
			if (oldDiagram != null)
				oldDiagram.Dispose();
			this.PrepareDiagram(templateDiagram);
			this.SetPropertyGridObject(null);
			this.ms.ExpandManager.SetSettings(settingsKey, aStr);
        }

		private AlfaDiagram CreateTemplateDiagram()
		{
			AlfaDiagram diagram = new AlfaDiagram(this.ms.DiagramManager, ms);
			// The loading flag and design flags are set before ReadXml so the XML is read into a
			// diagram already in design mode.
			diagram.SetStateFlags(AlfaDiagramState.DploLoading, true);
			diagram.DesignMode = true;
			diagram.AlwaysNotifyModified = true;
			diagram.BaseReference = this.wfTemplate.Reference;
			// Forces portrait orientation before the template XML is read.
			if (diagram.Landscape)
			{
				diagram.TogglePortraitLandscape();
			}

			diagram.ReadXml(this.wfTemplate.DiagramXml);
			diagram.SystemTag = this.wfTemplate;
			diagram.Name = this.wfTemplate.Name;
			// The design engine points back to this designer through PresentationObject.
			WFDesignDiagramEngine engine = new WFDesignDiagramEngine(diagram);
			engine.PresentationObject = this;
			diagram.Engine = engine;
			diagram.LayoutMode = false;

			return diagram;
		}
        
		private void PrepareDiagram(AlfaDiagram aDiagram)
		{
			// Starts the undo history empty for the newly loaded template.
			aDiagram.UndoManager.Activate();
			aDiagram.UndoManager.Clear();
			aDiagram.UndoManager.AddEmptyGroup = true;
			aDiagram.Engine.CreateDiagramButtons();
			
			AlfaDiagramDrawState state = new AlfaDiagramDrawState(null, null, ms.GuiScheme);
			state.DefWinOrigin = new Point(0,0);
			state.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			state.SetInitialState(aDiagram.PixelUnits);
			state.SmoothingLength = aDiagram.Attributes.SmoothingLength;
			aDiagram.State = state;
			// A failing Rescan is only logged, so the designer still starts and the id hash is
			// still rebuilt.
			try
			{
				aDiagram.Dirty = true;
				aDiagram.Rescan();
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
			}
			aDiagram.Engine.OnStartDesigner();
			aDiagram.RecreateIdHash();
		}


        public string GetLastTemplateName()
        {
            // The as-cast yields null when nothing was saved or the setting is not a string.
            return ms.ExpandManager.GetSettings(settingsKey) as string;
        }


		public override string GetExpandCaption()
		{
			string caption = Tr.Translate("Workflow Diagram Designer");

            // For a template named Approval the caption becomes the translated "Workflow" followed
            // by ": Approval".
            if (this.wfTemplate != null)
                caption = Tr.Translate("Workflow") + ": " + this.wfTemplate.Name;
            return caption;
		}

		public override void GetChildObjects(PresentationObjectArray anArray)
		{
			anArray.Add(this);
			if (this.grid != null)
				anArray.Add(this.grid);
		}
		public override System.Collections.Generic.IEnumerable<IPresentationObject> TraverseChildObjects()
		{
			yield return this;
			if (this.grid != null)
				yield return this.grid;
		}
		public override void Init()
		{
			base.Init();
			this.grid = new AlfaPresentationPropertyGrid(Application.ModelSource, this);
			// Gives the grid an id derived from the designer's own; for example, id "wf1" gives
			// "wf1_grid".
			this.grid.Id = this.id + "_grid";
		}
		public override void PreprocessEvent(PresentationEvent e)
		{
			if(e.ActionInfo == null)
			{
				base.PreprocessEvent(e);
				return;
			}
			
			if(e.ActionInfo.Name == "CmEditStepTemplate")
			{
				// Only the first selected object is checked; with an empty selection the action is
				// neither handled nor passed to the base.
				if (this.templateDiagram.State.Selected.Count > 0)
				{
					AlfaDiagramObject obj = this.templateDiagram.State.Selected[0];
					if (obj.SystemTag != null && obj.SystemTag is AlfaWorkflowStepTemplate)
					{
						e.ActionInfo.View = "WFStepTemplateEditor";
						AlfaViewDef viewDef = this.ModelSource.ViewManager.GetEditViewDef(e.ActionInfo.View);
						if (viewDef == null)
							throw new AlfaSolutionException(String.Format(
                                Tr.Translate("The editor specified for the workflow step {0} has not been found."),
                                e.ActionInfo.View));

						AlfaClass theClass = this.ms.FindClassByName(viewDef.ClassName);
						// If the view's class is not found, no instance or StepObject is set and
						// no error is raised.
						if(theClass != null)
						{
							e.ActionInfo.Instance = this.ms.CreateTmpInstance(theClass);
							// Stores the selected diagram object so the step editor can reach it
							// through globals.
							this.globals["StepObject"] = obj;
						}
					}
				}
			}
			else
			{
				base.PreprocessEvent(e);
			}
		}
                
        public override void ExecuteEvent(PresentationEvent ev)
        {
        }
		
        public override void SetPropertyGridObject(AlfaExplNode aNode)
        {
        }
		
        public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e)
        {
        }
	}
}
