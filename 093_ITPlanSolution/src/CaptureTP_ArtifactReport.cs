/*
 * Serves as the base view handler for artifact views that offer a vendor product lookup. When a
 * view is entered, the lookup buttons of its first presentation object are hidden if
 * TechnopediaManager reports it is not active. The class also holds the tpInfo and tp_id fields,
 * which subclasses fill from the view's base object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CaptureTP_ArtifactReport : CaptureArtifactReport
    {
        protected TechnopediaManager.ProductInfo tpInfo;
        /// <summary>
        /// Starts empty and is set by subclasses while they initialise presentation objects.
        /// </summary>
        protected String tp_id = "";

        public CaptureTP_ArtifactReport() { }

        public override void OnEnterView(IAlfaView aView)
        {
            // The base entry runs outside the try, so its errors are not captured in the view's
            // error state.
            base.OnEnterView(aView);
            
            try
            {
                // Only the first presentation object's buttons are examined, and a view without
                // one is left as it is.
                if (aView.ViewDef.PresentationObjects.Count == 0)
                {
                    return;
                }
            
                AlfaPresentationDef refObj = (AlfaPresentationDef)aView.ViewDef.PresentationObjects[0];
                EnableButtons(refObj);
            }
            catch (Exception anError)
            {
                aView.ErrorState.Set(anError);
            }
        }

        /// <summary>
        /// Searches the button tree recursively for five named buttons: the create and new-version
        /// buttons in plain and hardware forms, plus the SepTechnopedia separator. The manager is
        /// created on the first button found, so none is built when no button exists. An inactive
        /// manager hides every button found, and an active one leaves visibility unchanged.
        /// </summary>
        protected void EnableButtons(AlfaPresentationDef anObj)
        {
            TechnopediaManager mngr = null;

            AlfaButton button = anObj.Buttons.FindByNameRecursive("CreateFromTechnopedia");
            if (button != null)
            {
                if (mngr == null)
                {
                    mngr = new TechnopediaManager(Cntx);
                }

                if (!mngr.IsActive)
                {
                    button.Visible = false;
                }
            }

            button = anObj.Buttons.FindByNameRecursive("CreateNewVersionWithTechnopedia");
            if (button != null)
            {
                if (mngr == null)
                {
                    mngr = new TechnopediaManager(Cntx);
                }

                if (!mngr.IsActive)
                {
                    button.Visible = false;
                }
            }

            button = anObj.Buttons.FindByNameRecursive("CreateFromTechnopedia_HW");
            if (button != null)
            {
                if (mngr == null)
                {
                    mngr = new TechnopediaManager(Cntx);
                }

                if (!mngr.IsActive)
                {
                    button.Visible = false;
                }
            }

            button = anObj.Buttons.FindByNameRecursive("CreateNewVersionWithTechnopedia_HW");
            if (button != null)
            {
                if (mngr == null)
                {
                    mngr = new TechnopediaManager(Cntx);
                }

                if (!mngr.IsActive)
                {
                    button.Visible = false;
                }
            }

            button = anObj.Buttons.FindByNameRecursive("SepTechnopedia");
            if (button != null)
            {
                if (mngr == null)
                {
                    mngr = new TechnopediaManager(Cntx);
                }

                if (!mngr.IsActive)
                {
                    button.Visible = false;
                }
            }
        }

    }
}
