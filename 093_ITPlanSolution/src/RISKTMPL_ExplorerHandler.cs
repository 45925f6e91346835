/*
 * Builds the risk management template tree. The root lists every template. A template expands into
 * its risk class settings, each captioned with the class caption from RiskManager. When a setting
 * has an indicator lookup table assigned, that table is added beneath it as its only child, a
 * leaf. The setting nodes receive this child in the same pass and are flagged with IsBuild.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя для шаблона управления рисками
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class RISKTMPL_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RISKTMPL_ExplorerHandler()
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
                // The manager is created on every call but used only for class captions in the
                // non-root branch.
                RiskManager manager = new RiskManager(Cntx);

                if(aNode.Level == 0)
                {
                    // The template list has no mandate filter.
                    AlfaSql asql1 = new AlfaSql("RiskManagementTemplate", "Name", "Name");

                    AlfaDataSet dataset1 = Cntx.GetDataSet(asql1);

                    for (int i = 0; i < dataset1.Count; i++)
                    {
                        string strPropName = dataset1.GetString(i, "Name");
                        AlfaRefImage refImage = new AlfaRefImage(dataset1[i].Reference, strPropName);
                        IAlfaExplNode nodeModel = aNode.CreateNode(refImage, dataset1[i].Stereotype);
                        nodeModel.CanHaveNodes = true;
                    }
                }
                else
                {
                    // The left join keeps settings without an indicator table; for those the
                    // joined REFSTR comes back empty.
                    AlfaSql asql1 = new AlfaSql("RiskClassSetting", "RiskClassSetting.ClassName,IndicatorLookupTable.REFSTR,IndicatorLookupTable.Name", "RiskClassSetting.ClassName");
                    asql1.Join = "LEFTJOIN IndicatorLookupTable ON RiskClassSetting.IndicatorTable = IndicatorLookupTable.REFSTR";
                    // ToSqlString formats the template reference for the query text instead of
                    // quoting it by hand.
                    asql1.Where = "RiskClassSetting.Template Contains "+ aNode.Reference.ToSqlString() +"";
                    AlfaDataSet ds1 = Cntx.GetDataSet(asql1);
                    for(int i=0; i<ds1.Count; i++)
                    {
                        string strClassName = ds1.GetString(i, "RiskClassSetting.ClassName");

                        // The node shows the caption resolved from the stored class name rather
                        // than the raw name.
                        string classCaption = manager.GetClassCaption(strClassName);

                        AlfaRefImage refImage = new AlfaRefImage(ds1[i].Reference, classCaption);

                        AlfaExplNode childNode = (AlfaExplNode)aNode.CreateNode(refImage, ds1[i].Stereotype);
                        childNode.IsBuild = true;

                        AlfaReference tableRef = ds1.GetReference(i, "IndicatorLookupTable.REFSTR");
                        // An empty table reference makes the setting a leaf. Otherwise the table
                        // becomes its child, with the setting row's stereotype and the icon of the
                        // table's class.
                        if(tableRef.IsEmpty)
                        {
                            childNode.CanHaveNodes = false;
                        }
                        else
                        {
                            childNode.CanHaveNodes = true;
                            refImage = new AlfaRefImage(tableRef, ds1.GetString(i, "IndicatorLookupTable.Name"));
                            AlfaExplNode tableNode = (AlfaExplNode)childNode.CreateNode(refImage, ds1[i].Stereotype);
                            // The cast turns the ref image back into the table reference to look
                            // up its class icon.
                            tableNode.Picture = Cntx.GetClassIcon((AlfaReference)refImage);
                            tableNode.CanHaveNodes = false;
                        }

                        childNode.IsBuild = true;
                    }
                }
            }
            catch(Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
