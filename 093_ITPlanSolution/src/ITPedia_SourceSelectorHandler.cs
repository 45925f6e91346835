/*
 * Turns the radio-button choice on a source-selection view into a catalog name. It stores that
 * name in the parent view's globals under CurSrcSel, where other views can read it. Entering the
 * view resets the value to empty.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ITPedia_SourceSelectorHandler : AlfaExecutable
    {
        private const string _sRadioButtonGrp = "rbgSelectSource";
        private const string _sCurSrcSel = "CurSrcSel";
        /// <summary>
        /// Order matters: the nth entry here pairs with the nth option in the radio group's Range.
        /// </summary>
        private List<string> _sSrcCatalog = new List<string>() { "MyProductCatalog", "ModelCatalog", "ProcurementCatalog" };
        public ITPedia_SourceSelectorHandler()
        {

        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            aView.Parent.Globals[_sCurSrcSel] = string.Empty;
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public virtual void OnSelectSource(IAlfaView aView, IAlfaControl aCtrl)
        {
            //Identify Range Conversion
            var lst = aCtrl.ControlDef.Range.Trim().Split(",").ToList();
            foreach (var item in lst)
            {
                //Identify Current Selection
                if (string.Equals(item.Trim(), aCtrl.Data.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    int iIndxSrcCatalog = lst.IndexOf(item);
                    aView.Parent.Globals[_sCurSrcSel] = _sSrcCatalog[iIndxSrcCatalog];
                    break;
                }
            }
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }
    }
}
