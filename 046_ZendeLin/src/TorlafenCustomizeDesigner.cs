/*
 * Builds a live preview for a stored view link: SetDesignView parses the link and, for an object
 * view, fetches one record of the view's class to bind a test-mode AlfaView, which DesignView then
 * exposes. The raw link is saved as settings under the key set in the constructor, whatever the
 * view type.
 */
#nullable enable
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin.ExpandWeb_Old;
using System.IO.Compression;


namespace ZendeLin
{
    public class AlfaCustomizeDesigner : ExpandDesignerBase_OLD
    {
        private object designObject;

        public AlfaCustomizeDesigner(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            this.settingsKey = "CustomizeDesigner";
        }
        public object DesignView { get { return this.designObject; } }

        public override void Init()
        {
            base.Init();
        }
        public void SetDesignView(string aStr)
        {
            string objViewLink = aStr;
            // ParseViewLink gets the link by ref, so objViewLink may be rewritten here; the
            // trimmed result is what GetObjectViewDef receives.
            AlfaViewType viewType = AlfaObjectDef.ParseViewLink(ref objViewLink);
            objViewLink = objViewLink.Trim();
            if (viewType == AlfaViewType.ObjectView)
            {
                AlfaStrArray objViewNameList = new AlfaStrArray(objViewLink, ':');
                string objViewName = objViewNameList[0];
                AlfaReference exampleReference = AlfaReference.Empty;
                AlfaObjectViewDef viewDef = ms.ViewManager.GetObjectViewDef(objViewLink);
                // If no class matches the definition's class name, no record is fetched and the
                // preview keeps an empty reference.
                AlfaClass comp = ms.FindClassByName(viewDef.ClassName);
                if (comp != null)
                {
                    AlfaSql sql = new AlfaSql(comp.Name, "REFSTR");
                    // One record is enough as a sample to fill the preview.
                    sql.MaxRecCount = 1;
                    AlfaDataSet res = ms.GetDataSet(sql);
                    // With no records found, the preview is still built, bound to
                    // TorlafenReference.Empty.
                    if (!AlfaDataSet.IsNullOrEmpty(res))
                    {
                        exampleReference = res[0].Reference;
                    }
                }
                AlfaViewTestMode mode = AlfaViewTestMode.CustomizeObjectView;
                AlfaView objView = new AlfaView(ms, "objView");
                objView.TestMode = mode;
                objView.Parent = this;
                objView.Activator = this;
                objView.SetBaseReference(exampleReference);
                // The preview is built from the definition's Name with an "ObjectView:" prefix,
                // not from the raw link.
                objView.CreateFromString("ObjectView:" + viewDef.Name);
                this.designObject = objView;
            }
            // Runs for every view type, so a non-object link is still saved while designObject
            // stays unchanged.
            ms.ExpandManager.SetSettings(settingsKey, aStr);
        }
        public override string GetExpandCaption()
        {
            return Tr.Translate("Configuration");
        }
    }

}
