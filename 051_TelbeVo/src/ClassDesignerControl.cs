/*
 * Emits the client script that creates the ClassDesigner object for this control, overriding the
 * base script hook. The culture is switched to invariant while the text is built and restored in
 * finally.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrideRen.Html;
using System.Web.UI;
using System.Threading;
using System.Globalization;

namespace TelbeVo {
    public class ClassDesignerControl: DesignerControlBase {
    public ClassDesignerControl(IContentProvider anOwner, AlfaClassDesigner anObj) : base(anOwner, anObj) {}


    protected override void AddEmbededScripts() {
        curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
        try {
          Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID);
 
          StringBuilder stateScript = new StringBuilder();
          String varScriptMain;

          // The variable name is also passed as the first argument, followed by the control ID and
          // the designer's Id.
          varScriptMain= string.Format("{0} = new ClassDesigner(\"{0}\", \"{1}\", \"{2}\");", varName,
            this.ID, this.designer.Id);

          stateScript.AppendLine(varScriptMain);

          owner.AddContentObject("", null, stateScript.ToString());
        }
        finally {
          Thread.CurrentThread.CurrentCulture = curCulture;
        }
      }



  }
}
