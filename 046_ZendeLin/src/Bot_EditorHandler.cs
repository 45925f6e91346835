/*
 * Two editor handlers, ChatBotHandler and HelpBotHandler. Both are registered under EditorHandler
 * and bind the same six events: entering the view, control data, presentation data, actions,
 * command prompts and leaving the view. Every method body is empty, so each event returns without
 * touching the view, data set, action or prompt.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// The second argument of each AlfaMethod attribute names the event the method is bound to.
    /// This is why OnGetObjects answers OnGetControlData and OnGetDataSet answers
    /// OnGetPresentationData.
    /// </summary>
    [AlfaClass("EditorHandler")]
    class ChatBotHandler : AlfaExecutable
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }
    }

    /// <summary>
    /// Same shape as ChatBotHandler: identical event bindings and empty bodies.
    /// </summary>
    [AlfaClass("EditorHandler")]
    class HelpBotHandler : AlfaExecutable
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }
    }
}
