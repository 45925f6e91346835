/*
 * Provides a designer base whose commands act on the node selected in the tree. It can show text
 * in an editor dialog and report where a selected definition is used. It can also rename or delete
 * a definition through the design manager. Rename and delete both ask GetEmbeddedObjectOwner for
 * an owner, which is null here unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Expand;
using QuanoLix;


namespace ZendeLin.ExpandWeb_Old
{
	public abstract class ExpandDesignerBase_OLD : WebDesignerBase
	{
		private const string ModuleName = @"Expand";

		#region constants
		public const string GROUP = "Group";
		#endregion

		#region constructors

		public ExpandDesignerBase_OLD(AlfaView aView, AlfaControl aControl)
			: base(aView, aControl)
		{ }

		#endregion

		#region implementation

		protected void ShowText(PresentationEvent ev, string dlgCaption, string aText)
		{
			// The edit event and the globals entry use the same key, _showText, so the two calls
			// must stay paired.
			CreateEditEvent(ev, "_showText", "PropGridTextEditor");
			globals["_showText"] = new PropGridTextEditorHandler.DlgData(dlgCaption, aText);
		}

		protected virtual void CmShowObjectUsage(PrideRen.PresentationEvent ev)
		{
			// State is cleared first so that a missing selection, or a tag that is not a
			// definition, leaves no old report or message behind.
			state.Clear();
			if (SelectedNode == null)
				return;

			try
			{
				if (SelectedNode.Tag is IDefAttributes aDefAttributes)
				{
					var defs = new List<IDefAttributes>();
					defs.Add(aDefAttributes);

					AlfaMMAnalyzer analyzer = new AlfaMMAnalyzer(ms);
					analyzer.GetObjectsUsage("", defs);

					// An empty usage result becomes an info message instead of an empty report.
					if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(analyzer.UsageDataSet))
						state.ReportDataSet = analyzer.UsageDataSet;
					else
						state.InfoMessage = AlfaCore.Tr.Translate(@"No usage has been found");
				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}

		}


		public virtual void RenameObject(IDefAttributes aDef, string oldName)
		{
			object owner = GetEmbeddedObjectOwner(aDef);
			AlfaMMDesignManager.RenameObject(ms, aDef, oldName, owner);

		}

		public virtual void DeleteObject(IDefAttributes aDef)
		{
			object owner = GetEmbeddedObjectOwner(aDef);
			AlfaMMDesignManager.DeleteObject(ms, aDef, owner);

		}

		/// <summary>
		/// Returning null means rename and delete run without an owner; subclasses override this to
		/// supply the embedding object.
		/// </summary>
		public virtual object GetEmbeddedObjectOwner(IDefAttributes aDef)
		{
			return null;
		}

		#endregion

	}

}
