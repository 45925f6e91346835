/*
 * Loads the images and cursors that diagram actions display, reading them as manifest resources
 * from the assembly that defines each action set or object type, and keeps the user's diagram
 * options and an optional print document. InitDesignResources is the entry point: it lets the
 * diagram manager prepare its own resources, then fills the standard position actions and, for
 * each registered type info, the create and modify actions. Each resource name is the assembly's
 * simple name, a dot, then the action's ImageName or CursorName; a resource that is not found
 * leaves that image or cursor as it was.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using BellaTra;
using PrideRen;

namespace AlfaDesign
{
	public class AlfaDiagramRTE
	{
		private AlfaDiagramOptions options;
		private PrintDocument printDoc;
		private AlfaDesignManager designManager;

		public AlfaDiagramRTE(AlfaDesignManager aMngr)
		{
			designManager = aMngr;
			// Options are fetched once, from the manager's model source; assigning a new
			// DesignManager later does not reload them.
			options = AlfaDiagramManager.GetUserDiagramOptions(aMngr.ModelSource);
		}

		public AlfaDesignManager DesignManager
		{
			get { return designManager; }
			set { designManager = value; }
		}

		public PrintDocument PrintDoc
		{
			get { return printDoc; }
			set { printDoc = value; }
		}


		public AlfaDiagramOptions Options
		{
			get { return options; }
		}

		public AlfaDiagramManager DiagramManager
		{
			// Resolved on every access through the current design manager, so it follows a
			// replaced DesignManager.
			get { return designManager.ModelSource.DiagramManager; }
		}

		public void InitDesignResources()
		{
			DiagramManager.InitDesignResources();

			AlfaDiagramObjectProvider op = DiagramManager.ObjectProvider as AlfaDiagramObjectProvider;
			// Returns early when the provider is not an AlfaDiagramObjectProvider or already
			// reports its resources as initialized; the manager's own initialization above has run
			// in either case.
			if (op == null || op.ResourcesInitialized) return;

			InitStandardPositionActions(op);

			foreach (AlfaDiagramObjectTypeInfo ti in op.TypeInfos)
				InitTypeInfoResources(ti);
		}

		private void InitStandardPositionActions(AlfaDiagramObjectProvider op)
		{
			AlfaDiagramObjectActionArray actions = op.GetStandardPositionActions();

			// Resources come from the assembly that defines the action array type, not from this
			// assembly.
			Assembly AlfaCore_Assembly = Assembly.GetAssembly(actions.GetType());
			if (AlfaCore_Assembly != null)
			{
				string size = AlfaCore_Assembly.GetName().Name;
				string resName = "";
				for (int i = 0; i < actions.Count; i++)
				{
					AlfaDiagramObjectPositionAction action = (AlfaDiagramObjectPositionAction)actions[i];

					if (action.ImageName != "")
					{
						// For example, an assembly named Lib and an ImageName of move.bmp give the
						// resource name Lib.move.bmp.
						resName = size + "." + action.ImageName;
						System.IO.Stream str = AlfaCore_Assembly.GetManifestResourceStream(resName);
						if (str != null)
							action.Image = new Bitmap(str);
					}

					if (action.CursorName != "")
					{
						resName = size + "." + action.CursorName;
						System.IO.Stream str = AlfaCore_Assembly.GetManifestResourceStream(resName);
						if (str != null)
							action.Cursor = new Cursor(str);
					}
				}
			}
		}

		public void InitTypeInfoResources(AlfaDiagramObjectTypeInfo anInfo)
		{
			if (anInfo.ObjectType != null)
			{
				Assembly Diagram_Assembly = Assembly.GetAssembly(anInfo.ObjectType);
				if (Diagram_Assembly != null)
				{
					string sizeDiag = Diagram_Assembly.GetName().Name;
					string resName = "";
					if (anInfo.CreateAction != null)
					{
						if (anInfo.CreateAction.ImageName != "")
						{
							resName = sizeDiag + "." + anInfo.CreateAction.ImageName;
							System.IO.Stream str = Diagram_Assembly.GetManifestResourceStream(resName);
							if (str != null)
								anInfo.CreateAction.Image = new Bitmap(str);
						}

						if (anInfo.CreateAction.CursorName != "")
						{
							resName = sizeDiag + "." + anInfo.CreateAction.CursorName;
							System.IO.Stream str = Diagram_Assembly.GetManifestResourceStream(resName);
							if (str != null)
								anInfo.CreateAction.Cursor = new Cursor(str);
						}
					}

					// Modify actions get only a cursor; their ImageName is not read here.
					if (anInfo.ModifyActions != null)
					{
						for (int i = 0; i < anInfo.ModifyActions.Count; i++)
						{
							AlfaDiagramObjectAction action = anInfo.ModifyActions[i];
							if (action.CursorName != "")
							{
								resName = sizeDiag + "." + action.CursorName;
								System.IO.Stream str = Diagram_Assembly.GetManifestResourceStream(resName);
								if (str != null)
									action.Cursor = new Cursor(str);
							}
						}
					}
				}
			}
		}
	}
}
