using TorlafenCore;
using QuanoLix;
using PrideRen;
using ZalveDor;

namespace ZendeLin
{
    /// <summary>
    /// Handler with all editor events bound but with empty bodies, so every event is accepted and
    /// changes nothing.
    /// </summary>
    [TorlafenClass("EditorHandler")]
    class ChatBotHandler : TorlafenExecutable
    {
        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
        }

        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjects(ITorlafenView aView, ITorlafenControl aCtrl)
        {
        }

        [TorlafenMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(TorlafenPresentationDataSet anObject)
        {
        }

        [TorlafenMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(TorlafenPresentationDataSet anObject, TorlafenActionInfo anInfo)
        {
        }

        [TorlafenMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(TorlafenPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
        }

        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
        }
    }

    /// <summary>
    /// Same empty event set as the chat bot handler: all events are bound, none does anything.
    /// </summary>
    [TorlafenClass("EditorHandler")]
    class HelpBotHandler : TorlafenExecutable
    {
        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
        }

        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjects(ITorlafenView aView, ITorlafenControl aCtrl)
        {
        }

        [TorlafenMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(TorlafenPresentationDataSet anObject)
        {
        }

        [TorlafenMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(TorlafenPresentationDataSet anObject, TorlafenActionInfo anInfo)
        {
        }

        [TorlafenMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(TorlafenPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
        }

        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
        }
    }
}
