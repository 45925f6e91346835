/*
 * Lists risk objects for the current person. The root shows the risk objects that person is
 * responsible for, or all risk objects under the mandates when no person is known. These are
 * followed by the user groups the person belongs to. Expanding a user group node lists the risk
 * objects for which that group is responsible; other node classes get no children.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
	[AlfaClassAttribute("ExplorerHandler")]
	public class RISK_Documentation_ExplorerHandler : AlfaExecutable
	{
		/// <summary>
		/// Конструктор
		/// </summary>
        public RISK_Documentation_ExplorerHandler()
		{
		}

		/// <summary>
        /// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла.
		/// </summary>
		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
					// Without a rights manager personRef stays empty, and the ResponsibleUser
					// filter is then left off.
					AlfaReference personRef = AlfaReference.Empty;
					if ( Cntx.RightsManager != null )
					{
						personRef = Cntx.RightsManager.PersonRef;
					}

					AlfaSql asql = null;

					string name = "Name";
					string propName = ExplorerManager.AdjoinIconProperty(name);

					if ( personRef.IsEmpty )
						asql = new AlfaSql("RiskObject", propName, name );
					else
					{
						asql = new AlfaSql("RiskObject", propName, name );
						asql.Where = "ResponsibleUser Contains '" + personRef + "'";
					}
					
					asql.Mandates = Cntx.UserMandateMask;
					AlfaDataSet dataSet = Cntx.GetDataSet(asql);
					ExplorerManager.CreateNodes(aNode, dataSet, name);

					// Groups are matched on Persons containing the same personRef. Each is
					// captioned with a translated prefix, for example 'User Group: Finance', and
					// marked expandable.
					asql = new AlfaSql("UserGroup", "Name", "Name");
					asql.Where = "Persons Contains '" + personRef + "'";
					dataSet = Cntx.GetDataSet(asql);
					for ( int i=0; i<dataSet.Count; ++i )
					{
						AlfaRefImage refImage = dataSet.GetRefImage(i, " ");
						refImage.Image = SolTr.Translate("User Group") + ": " + refImage.Image;
						IAlfaExplNode groupNode = aNode.CreateNode(refImage);
						groupNode.CanHaveNodes = true;
					}
                }
                else
                {
					// Only user group nodes expand; risk object nodes get no children here.
					if ( Cntx.GetClassName(aNode.Reference) == "UserGroup" )
					{
						string name = "Name";
						string propName = ExplorerManager.AdjoinIconProperty(name);
						AlfaSql asql = new AlfaSql("RiskObject", propName, name );
						asql.Where = "ResponsibleUserGroups Contains '" + aNode.Reference + "'";
						asql.Mandates = Cntx.UserMandateMask;
						AlfaDataSet dataSet = Cntx.GetDataSet(asql);
						ExplorerManager.CreateNodes(aNode, dataSet, name);
					}
				}
            }
            catch (Exception ex)
            {
				anExplorer.ErrorState.Set(ex, AppError.Error);
				return;
            }
        }
    }
}
