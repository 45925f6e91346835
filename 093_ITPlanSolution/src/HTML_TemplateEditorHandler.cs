using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution {
    //////////////@Handler.Code$1.Begin(cs) - DO NOT EDIT THIS LINE!
    /// <summary>HTML_Template handler</summary>
    //////////////@Handler.Code$1.End(cs) - DO NOT EDIT THIS LINE!
    [AlfaClass("EditorHandler")]
    public class HTML_TemplateEditorHandler : AlfaExecutable
    {
        public HTML_TemplateEditorHandler()
        {
        }

        //////////////@Handler.Code$2.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>OnEnterView</summary>
        //////////////@Handler.Code$2.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        //////////////@Handler.Code$3.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>OnExitView</summary>
        //////////////@Handler.Code$3.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }

        //////////////@Handler.Code$4.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On get style sheets</summary>
        //////////////@Handler.Code$4.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetStyleSheets( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaSql sql = new AlfaSql("HTML_TemplateStyleSheet", "Name");
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                AlfaRefArray selectedStyleSheets = Cntx.GetRefArrayValue(aView.BaseReference, "StyleSheets");
                for (int i = 0; i < selectedStyleSheets.Count; i++)
                {
                    ds.Select(selectedStyleSheets[i], true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

        //////////////@Handler.Code$5.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On class names</summary>
        //////////////@Handler.Code$5.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnClassNames( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaClass artifact = Cntx.ModelSource.FindClassByName("Artifact");

                if (artifact != null)
                {
                    AlfaClassArray children = new AlfaClassArray();
                    artifact.GetAllChildren(children);
                    // remove the root class
                    children.Remove(artifact);

                    AlfaStrArray names = new AlfaStrArray();
                    for (int i = 0; i < children.Count; i++)
                    {
                        names.Add(((AlfaClass)children[i]).Name);
                    }
                    names.Sort();
                    AlfaDataSet ds = Cntx.CreateStringDataSet(names, false, true, false);
                    string className = Cntx.GetStrValue(aView.BaseReference, "ClassName");
                    int idx = names.IndexOf(className);
                    if (idx >= 0)
                    {
                        idx++;
                        ds.Select(idx, true);
                    }
                    aCtrl.DataSet = ds;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

    }
}
