using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary> This class implements the handler of the RiskMitigation editor.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class RISKMTG_EditorHandler : ArtifactEditorHandler
	{
        /// <summary>
        /// Initializes an instance of the class
        /// </summary>
        public RISKMTG_EditorHandler()
			: base()
		{

		}		

        #region View handling                

        /// <summary>
        /// Executes handling on exit from View.
        /// </summary>
        /// <param name="aView">A reference to the view</param>
        /// <param name="bRes">bRes indicates if the View was exited using OK or CANCEL button</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            base.OnExitView(aView, bRes);

            // Copying stops if the base save reported an error.
            if (aView.ErrorState.IsError)
            {
                return;
            }

            try
            {
                // Template data and the affected architecture are copied only when the mitigation
                // is first created.
                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    AlfaRefArray recievedAA = new AlfaRefArray();
                    AlfaReference cClassRef = Cntx.GetRefValue(aView.BaseReference, "Object");            	
					
	                if (!cClassRef.IsEmpty)
	                {
		                recievedAA.Add(cClassRef);
	                }

                    AlfaRefArray tAA = new AlfaRefArray();
                    AlfaReference tRef = Cntx.GetRefValue(aView.BaseReference, "Template");

                    if (!tRef.IsEmpty)
                    {
                        // When no template is set, tAA stays empty and only the Object reference
                        // is assigned.
                        tAA = RiskManager.CopyAffectedArchitecture(Cntx, tRef, aView.BaseReference);
                        RiskManager.CopyRoles(Cntx, tRef, aView.BaseReference);
                    }

                    if (recievedAA.Count > 0)
                    {
                        RiskManager.AssignAffectedArchitecture(Cntx, aView.BaseReference, recievedAA, tAA);
                    }
                }
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        #endregion
    }
}
