/*
 * Builds a two-level explorer tree of an "Integrations" root folder and one IT-Pedia folder, whose
 * Tag is the single shared config object. The context menu checks a node's Tag against that same
 * object to offer an IT-Pedia configuration command. The other designer hooks return empty values,
 * defer to the base class or do nothing.
 */
using QuanoLix;
using AlfaCore;
using static AlfaCore.Design.ExpandModule;
using PrideRen;
using PrideRen.Expand;
using MibeNor;

namespace ZendeLin.Expand
{
	public class IntegrationDesigner : ExpandDesigner
	{
		#region Integrationok integrációs típusok és a hozzájuk rendelt DEF osztályok

		/// <summary>
		/// IT-Pedia
		/// </summary>
		private class ITPediaConfig : IAssistantOwner
		{
			public string Name => Tr.Translate("IT-Pedia");

			public string Assistant => "ITPEDIA_Config_Wizard";

			public DefaultEditorType AssistantEditorType => DefaultEditorType.Wizard;

			public bool AssistantTransactionRequired => false;
		}

		#endregion Integrationok integrációs típusok és a hozzájuk rendelt DEF osztályok

		/// <summary>
		/// One shared instance: RescanTree stores it as a node Tag, and FillContextMenu compares
		/// Tags against it by reference, so a separate instance would never match.
		/// </summary>
		private readonly ITPediaConfig _itpediaCnfg = new();

		public IntegrationDesigner(AlfaModelSource ms, Designers aDesignerType) : base(ms, aDesignerType)
		{
		}

		public override void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
		{
			if (aNode == null)
			{
				return;
			}

			// Only the folder tagged in RescanTree matches, so the root node gets no menu item
			// here.
			if (aNode.Tag == _itpediaCnfg)
			{
				aMenu.AddItem(Tr.Translate("Configure IT-Pedia"), "CmStartAssistant");
			}
		}

		public override string GetCommandPrompt(string aCmd)
		{
			return "";
		}

		public override object GetEmbeddedObjectOwner(IDefAttributes aDef)
		{
			return base.GetEmbeddedObjectOwner(aDef);
		}

		public override AlfaObjDescriptor GetPropertyGridDescriptor(AlfaExplNode aNode)
		{
			return null;
		}

		public override void OnNodeChanged(AlfaExplNode aNode, AlfaObjPropDescriptor pd)
		{
		}

		public override void RescanTree(object aSelObj)
		{
			// Each rescan replaces the whole tree, and aSelObj is not used.
			Explorer.rootNode = new AlfaExplNode(Tr.Translate("Integrations"));
			Explorer.rootNode.Picture = "Folder";
			Explorer.rootNode.Icon = "dlt dlt-icon-folder";
			Explorer.rootNode.HasMenu = true;

			AlfaExplNode itpediaFolder = Explorer.rootNode.CreateNode(_itpediaCnfg.Name) as AlfaExplNode;
			// This Tag is what lets FillContextMenu recognize the folder.
			itpediaFolder.Tag = _itpediaCnfg;
			itpediaFolder.Picture = "Folder";
			itpediaFolder.Icon = "dlt dlt-icon-folder";
			itpediaFolder.HasMenu = true;
		}

		protected override void StartAssistant_Complete(PresentationEvent e)
		{
		}

		protected override void MergeFromFile(AlfaStrArray files, bool bReplace)
		{
		}
	}
}
