/*
 * Wraps content in a popup layer div and adds it to the owner's main body. It then queues script
 * calls to the client-side _popupStack object: first the call that registers the layer, then the
 * one that initialises layer content. RemoveLayer queues the removal call, keyed by the content
 * variable name.
 */
using PrideRen.Html;

namespace TelbeVo
{
    public class PopupContent
    {
        public static GenericControl AddLayer(IContentProvider anOwner, GenericControl aContent, string aContVarName)
        {
            GenericControl contdiv = new GenericControl(anOwner, "div");
            contdiv.Controls.Add(aContent);
            contdiv.AddClass("_popup_cont_frame");
            // The runtime counter supplies the suffix that tells this layer's element ID apart
            // from earlier layers. The bare counter value is also passed to the script.
            string contID = AlfaCore.AlfaRunTimeEnv.GetCounterAsString();
            contdiv.ID = "_popup_cont_frame_" + contID;
            ContentObject cobj = anOwner.AddContentObject("mainbody", contdiv, "");
            // The frame is added as a new item rather than replacing main body content, so several
            // popup layers can be present together.
            cobj.HtmlInsertType = HtmlInsertType.AddItem;
            // The layer is registered before InitLayerCont is queued, so initialisation runs after
            // registration.
            anOwner.AddContentObject("", null, _popupStack_addin(contdiv.ID, contID, aContVarName));
            anOwner.AddContentObject("", null, _popupStack_initin());
            return contdiv;
        }

        private static string _popupStack_addin(string aContID, string contID, string aContVarName)
        {
            // Each argument is placed between double quotes, so it reaches the script as a string
            // literal.
            return VarName + ".AddLayer(\"" + aContID + "\", \"" + contID + "\", \"" + aContVarName + "\");";
        }

        private static string _popupStack_initin()
        {
            return VarName + ".InitLayerCont();";
        }

        public static void RemoveLayer(IContentProvider anOwner, string aContVarName)
        {
            anOwner.AddContentObject("", null, VarName + ".RemoveLayer(\"" + aContVarName + "\");");
        }

        public const string VarName = "_popupStack";
    }
}
