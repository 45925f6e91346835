/*
 * Builds the Glossary explorer tree on demand: the root lists all Glossary records, a Glossary
 * node lists its top-level GlossaryFolder records, and a folder node lists its subfolders. Each
 * node created is marked expandable, and any exception goes to the explorer's error state instead
 * of propagating.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ObdaLix;
using System.Net.Http;
using Newtonsoft.Json;

namespace ITPlanSolution
{
	/// <summary>
	/// This class is a handler to expand nodes in the Glossary explorer
	/// </summary>
	[AlfaClass("ExplorerHandler")]
	public class GL_ExplorerHandler : AlfaExecutable
	{

		public GL_ExplorerHandler()
		{

		}

		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				AlfaDataSet ds = null;

				// Level 0 is the root, so no class lookup on its reference is done and every
				// glossary is listed.
				if (aNode.Level == 0)
				{
					AlfaSql sql = new AlfaSql("Glossary", "Name", "Name");
					ds = Cntx.ExecuteQuery(sql);
					for (int i = 0; i < ds.Count; i++)
					{
						AlfaRefImage refImg = ds.GetRefImage(i, " ");
						aNode.CreateNode(refImg, ds[i].Stereotype).CanHaveNodes = true;
					}
					return;
				}

				string className = Cntx.GetClassName(aNode.Reference);

				ds = null;

				switch (className)
				{
					case ("Glossary"):

						AlfaSql querySt = new AlfaSql("GlossaryFolder", "Name");
						querySt.Where = "(AND Glossary Contains '" + aNode.Reference + "' BelongsTo IS NULL)";
						ds = Cntx.GetDataSet(querySt);

						break;

					case ("GlossaryFolder"):
						// Subfolders are filtered by the folder's own Glossary as well as by
						// BelongsTo.
						AlfaReference r1 = Cntx.GetRefValue(aNode.Reference, "Glossary");

						AlfaSql q = new AlfaSql("GlossaryFolder", "Name");
						q.Where = "(AND Glossary Contains '" + r1 + "' BelongsTo Contains '" + aNode.Reference + "')";
						ds = Cntx.GetDataSet(q);

						break;

					default:

						break;
				}

				// Other classes, and nodes with no matches, get no children.
				if (ds == null || ds.Count == 0)
				{
					return;
				}

				for (int i = 0; i < ds.Count; i++)
				{
					AlfaRefImage refImg = ds.GetRefImage(i, " ");
					aNode.CreateNode(refImg, ds[i].Stereotype).CanHaveNodes = true;
				}
			}
			catch (Exception exception)
			{
				anExplorer.ErrorState.Set(exception);
			}
		}
	}
}
