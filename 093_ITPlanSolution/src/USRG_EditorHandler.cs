/*
 * Declares an editor handler registered under "EditorHandler" whose only hook, OnEnterView, is
 * empty and virtual, so entering the view changes nothing unless a derived class overrides it.
 */
using QuanoLix;
using AlfaCore;
using QuanoLix.Cryptography;

using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class USRG_EditorHandler: AlfaExecutable
    {
        public USRG_EditorHandler()
            : base()
        {
        }
        #region Event Handlers

        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {

        }

        #endregion Event Handlers
    }

}
