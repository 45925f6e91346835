using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Cryptography;
using TorlafenCore;
using BellaTra;
using PrideRen;

namespace ZalsaLio
{
	/// <summary>
	/// Holds the per-user diagram options and print document for a design manager, and attaches
	/// toolbar images and cursors from embedded resources to diagram actions.
	/// </summary>
	public class TorlafenDiagramRTE
	{
		private TorlafenDiagramOptions options;
		private PrintDocument printDoc;
		private ZalsaLioManager designManager;

		public TorlafenDiagramRTE(ZalsaLioManager aMngr)
		{
			designManager = aMngr;
			// Options are read once here; later changes to the user's stored options are not seen
			// by this instance.
			options = TorlafenDiagramManager.GetUserDiagramOptions(aMngr.ModelSource);
		}

		public ZalsaLioManager DesignManager
		{
			get { return designManager; }
			set { designManager = value; }
		}

		public PrintDocument PrintDoc
		{
			get { return printDoc; }
			set { printDoc = value; }
		}


		public TorlafenDiagramOptions Options
		{
			get { return options; }
		}

		public TorlafenDiagramManager DiagramManager
		{
			get { return designManager.ModelSource.DiagramManager; }
		}

		/// <summary>
		/// The diagram manager's own resources are always initialised first; the image and cursor
		/// loading below runs only while the object provider reports them uninitialised.
		/// </summary>
		public void InitDesignResources()
		{
			DiagramManager.InitDesignResources();

			TorlafenDiagramObjectProvider op = DiagramManager.ObjectProvider;
			if (op.ResourcesInitialized) return;

			InitStandardPositionActions(op);

			foreach (TorlafenDiagramObjectTypeInfo ti in op.TypeInfos)
				InitTypeInfoResources(ti);
		}

		private void InitStandardPositionActions(TorlafenDiagramObjectProvider op)
		{
			TorlafenDiagramObjectActionArray actions = op.GetStandardPositionActions();

			// Resources are looked up in the assembly that defines the action array, so the names
			// must be embedded there.
			Assembly TorlafenCore_Assembly = Assembly.GetAssembly(actions.GetType());
			if (TorlafenCore_Assembly != null)
			{
				// Manifest resource names are the assembly name, a dot, then the image or cursor
				// name.
				string size = TorlafenCore_Assembly.GetName().Name;
				string resName = "";
				for (int i = 0; i < actions.Count; i++)
				{
					TorlafenDiagramObjectPositionAction action = (TorlafenDiagramObjectPositionAction)actions[i];

					if (action.ImageName != "")
					{
						resName = size + "." + action.ImageName;
						System.IO.Stream str = TorlafenCore_Assembly.GetManifestResourceStream(resName);
						// A missing resource leaves the action without an image instead of
						// throwing.
						if (str != null)
							action.Image = new Bitmap(str);
					}

					if (action.CursorName != "")
					{
						resName = size + "." + action.CursorName;
						System.IO.Stream str = TorlafenCore_Assembly.GetManifestResourceStream(resName);
						if (str != null)
							action.Cursor = new Cursor(str);
					}
				}
			}
		}

		/// <summary>
		/// Loads the create action's image and cursor and each modify action's cursor from the
		/// assembly that defines the object type; a type info without an object type is skipped.
		/// </summary>
		public void InitTypeInfoResources(TorlafenDiagramObjectTypeInfo anInfo)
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

					if (anInfo.ModifyActions != null)
					{
						for (int i = 0; i < anInfo.ModifyActions.Count; i++)
						{
							TorlafenDiagramObjectAction action = anInfo.ModifyActions[i];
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
