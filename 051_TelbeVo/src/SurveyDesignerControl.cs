/*
 * Emits one client-side script statement that assigns a new SurveyDesigner to the control's script
 * variable. It passes that variable's name, the element ID and the designer object's Id, and hands
 * the statement to the owner as a content object.
 */
using ZendeLin;
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace TelbeVo
{
    /// <summary>
    /// Survey desinger, used for creation of the survey object
    /// </summary>
    public class SurveyDesignerControl : DesignerControlBase
    {
        public SurveyDesignerControl(IContentProvider anOwner, AlfaSurveyDesigner anObj)
            : base(anOwner, anObj)
        { }

        protected override void AddEmbededScripts()
        {
            // The current culture is cloned into curCulture and restored in finally, so the thread
            // keeps its culture even if formatting or AddContentObject throws.
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
                StringBuilder objSB = new StringBuilder();
                string strScript = "";
                strScript = String.Format("{0} = new SurveyDesigner(\"{0}\", \"{1}\", \"{2}\");", varName, ID, designer.Id);
                objSB.AppendLine(strScript);
                owner.AddContentObject("", null, objSB.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
    }
}
