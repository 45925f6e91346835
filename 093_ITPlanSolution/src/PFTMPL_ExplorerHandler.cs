/*
 * Builds a platform catalogue in the explorer. The root shows up to three category nodes, for
 * tiers, layers and templates. Expanding a category lists all instances of the matching model
 * class. Each category node holds a reference to an instance of a context class, which Init finds
 * in the model or creates as a temporary instance. The class name of an expanded node's reference
 * therefore tells which list to show. The three instances are cached in fields for the lifetime of
 * the handler object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using Newtonsoft.Json.Linq;

namespace ITPlanSolution
{
	/// <summary>
	/// Представляет узел обозревателя для группы узлов платформы.
	/// </summary>
	[AlfaClassAttribute("ExplorerHandler")]
	public class PFTMPL_ExplorerHandler : AlfaExecutable
	{
		/// <summary>
		/// These instances back the three category nodes. A field stays null when its context class
		/// is missing from the model, and that category is then not shown.
		/// </summary>
		AlfaInstance inst1 = null;
		AlfaInstance inst2 = null;
		AlfaInstance inst3 = null;

		/// <summary>
		/// Общий конструктор.
		/// </summary>
		public PFTMPL_ExplorerHandler() {}

		void Init()
		{
			// inst1 serves as the initialised marker, so the lookups run only while it is null. If
			// CntxPlatformTier is absent, they run again on every root expansion.
			if ( inst1 != null )
				return;

			AlfaClass aclass = Cntx.ModelSource.FindClassByName("CntxPlatformTier");
			if (aclass != null)
			{
				AlfaInstArray aarr = new AlfaInstArray();
				// The first existing instance is reused; a temporary instance is created only when
				// the model has none, so the category node still has a reference to carry.
				Cntx.ModelSource.GetClassInstances( aclass, aarr );
			    if ( aarr.Count == 0 )
				    inst1 = Cntx.ModelSource.CreateTmpInstance( aclass );
				else
					inst1 = aarr[0];
			}


            aclass = Cntx.ModelSource.FindClassByName("CntxPlatformLayer");
			if (aclass != null)
			{
				AlfaInstArray aarr = new AlfaInstArray();
				Cntx.ModelSource.GetClassInstances( aclass, aarr );
			    if ( aarr.Count == 0 )
				    inst2 = Cntx.ModelSource.CreateTmpInstance( aclass );
				else
					inst2 = aarr[0];
			}

            aclass = Cntx.ModelSource.FindClassByName("CntxPlatformTemplate");
			if (aclass != null)
			{
				AlfaInstArray aarr = new AlfaInstArray();
				Cntx.ModelSource.GetClassInstances( aclass, aarr );
			    if ( aarr.Count == 0 )
				    inst3 = Cntx.ModelSource.CreateTmpInstance( aclass );
				else
					inst3 = aarr[0];
			}
		}

		/// <summary>
		/// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла. 
		/// </summary>
		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				if ( aNode.Level == 0 )
				{
					Init();

					if ( inst1 != null )
					{
						// Captions are translated; the reference, not the caption, decides how the
						// node expands.
						AlfaRefImage refImage = new AlfaRefImage( inst1.Reference, SolTr.Translate("Platform Tiers"));
						IAlfaExplNode node = aNode.CreateNode(refImage);
						node.Picture = "Category";
						node.CanHaveNodes = true;
					}

					if ( inst2 != null )
					{
						AlfaRefImage refImage = new AlfaRefImage( inst2.Reference, SolTr.Translate("Platform Layers"));
						IAlfaExplNode node = aNode.CreateNode(refImage);
						node.Picture = "Category";
						node.CanHaveNodes = true;
					}

					if ( inst3 != null )
					{
						AlfaRefImage refImage = new AlfaRefImage( inst3, SolTr.Translate("Platform Templates"));
						IAlfaExplNode node = aNode.CreateNode(refImage);
						node.Picture = "Category";
						node.CanHaveNodes = true;
					}

					return;
				}

				// Category nodes are recognised by the class of their reference. Other classes,
				// including the listed PlatformTier, PlatformLayer and PlatformTemplate rows,
				// match no case and get no children.
				string strClassName = Cntx.GetClassName(aNode.Reference);

				switch ( strClassName )
				{
					case("CntxPlatformTier"):
						string colNames = "Position,Name";
						string propNames = ExplorerManager.AdjoinIconProperty(colNames);

						AlfaSql asql1 = new AlfaSql("PlatformTier", propNames, colNames);
						AlfaDataSet dataSet1 = Cntx.GetDataSet(asql1);
						// Tiers and layers put Position ahead of Name in the caption columns and
						// pass '. ' to CreateNodes. Templates use only Name and the shorter
						// overload.
						ExplorerManager.CreateNodes(aNode, dataSet1, colNames, false, ". ", "");
						break;

					case("CntxPlatformLayer"):
						string colNames2 = "Position,Name";
						string propNames2 = ExplorerManager.AdjoinIconProperty(colNames2);

						AlfaSql asql2 = new AlfaSql("PlatformLayer", propNames2, colNames2);
						AlfaDataSet dataSet2 = Cntx.GetDataSet(asql2) ;
						ExplorerManager.CreateNodes(aNode, dataSet2, colNames2, false, ". ", "");
						break;

					case("CntxPlatformTemplate"):
						string colNames3 = "Name";
						string propNames3 = ExplorerManager.AdjoinIconProperty(colNames3);

						AlfaSql asql3 = new AlfaSql("PlatformTemplate", propNames3, colNames3);
						AlfaDataSet dataSet3 = Cntx.GetDataSet(asql3) ;
						ExplorerManager.CreateNodes(aNode, dataSet3, colNames3);
						break;
                }
			}
			catch(Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
