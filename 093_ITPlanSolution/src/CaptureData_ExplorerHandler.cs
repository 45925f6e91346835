/*
 * Lists, as leaf nodes sorted after creation, the export schemes of category CaptureData whose
 * watermark names a class that exists in the model. Each scheme row is read as an ADIF export
 * scheme. It is skipped when it is not one, has no entries, has no ClassName attribute, or names
 * an unknown class. The caption is translated, and the raw class name is kept in the node's Tag.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class CaptureData_ExplorerHandler : AlfaExecutable
    {
        public CaptureData_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)  
        {
            try 
            {
            	AlfaSql qry = new AlfaSql("ALFA_ADIF_SCHEME", "CAPTION", "CAPTION");
				qry.Where = "(AND TYPE = 'EXPORT' CATEGORY = 'CaptureData')";
				AlfaDataSet ds = Cntx.GetDataSet(qry);
				for (int i = 0; i < ds.Count; i++) {
					// The 'as' cast yields null for schemes of another type, which the next check
					// skips.
					ADIF_ExportScheme sch = ADIF_SchemeManager.ReadScheme(Cntx, ds[i].Reference) as ADIF_ExportScheme;
					if (sch == null)
						continue;
					
					ArrayList confs = sch.GetAllEntries();
					if (confs.Count == 0)
						continue;
					
					ADIF_WaterSign sign = new ADIF_WaterSign(sch.WaterSign);
					string classNameRaw = sign.GetAttribute("ClassName");
					if (string.IsNullOrEmpty(classNameRaw))
						continue;
					
					string tmp = "";
					// Only the parsed class name is checked against the model.
					string className = AlfaClass.ParseClassName(classNameRaw, ref tmp);
					if (Cntx.FindClassByName(className) == null )
						continue;
					
					string caption = Tr.TranslateMM(sch.Caption);
					AlfaRefImage img = new AlfaRefImage(ds[i].Reference, caption);
					IAlfaExplNode node = aNode.CreateNode(img);
					node.CanHaveNodes = false;
					// The raw attribute, not the parsed name, is stored in Tag.
					node.Tag = classNameRaw;
				}
				
				((AlfaExplNode) aNode).Nodes.Sort();
				return;
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
