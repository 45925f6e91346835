/*
 * Minimal editor handler: entering reads the result files of the activating presentation object's
 * current action, and exiting does nothing.
 */
using System;
using PrideRen;
using Attribute = AlfaCore.AlfaMethodAttribute;
using Class = AlfaCore.AlfaClassAttribute;

namespace ITPlanSolution
{
    [Class("EditorHandler")]
    public class Empty_EditorHandler : AlfaCore.AlfaExecutable
    {
        [Attribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            var files = ((AlfaPresentationObject)aView.Activator).CurrentActionInfo.ResultFiles;
            
        }
        
        [Attribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }

    }

}
