/*
 * Keeps the display state of platform matrix views and handles their view actions. The two flags
 * for showing the standard or the embedded platform are never both set. They are read from the
 * matrix's context instance and written back on every toggle. UpdateButtons mirrors these flags
 * and enables the add buttons only when unassigned local components exist. HideAxisElement records
 * a tier or layer as hidden on the platform's view instance. dsUnassignedLocal and platRef are
 * read here but not assigned in this class.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    public class PlatformMatrixBase : AlfaExecutable
    {
        /// <summary>
        /// When null or empty, UpdateButtons disables both add buttons.
        /// </summary>
        protected AlfaDataSet dsUnassignedLocal;

        protected AlfaRefArray layerRefs = new AlfaRefArray();
        protected AlfaRefArray tierRefs = new AlfaRefArray();


        protected bool bShowBasePlatform;
        /// <summary>
        /// Platform whose view instance receives hidden tiers and layers; Empty as initialized
        /// here.
        /// </summary>
        protected AlfaReference platRef = AlfaReference.Empty;


        protected bool bShowEmbeddedPlatform;
        protected AlfaRefArray selfElements = new AlfaRefArray();
        protected Dictionary<AlfaReference, AlfaRefArray> topSPLDict = new Dictionary<AlfaReference, AlfaRefArray>();
        protected Dictionary<AlfaReference, AlfaReference> selfElDict = new Dictionary<AlfaReference, AlfaReference>();

        public PlatformMatrixBase()
			: base()
        {
        }

        #region Methods

        protected void ReadViewOptions(AlfaMatrix anObject)
        {
            bShowBasePlatform =
                Cntx.GetBoolValue(anObject.ContextReference, "ShowStandardPlatform");
            bShowEmbeddedPlatform =
                Cntx.GetBoolValue(anObject.ContextReference, "ShowEmbeddedPlatform");

            // The standard platform wins when both stored flags are true, so at most one flag is
            // set after reading.
            if (bShowBasePlatform ) bShowEmbeddedPlatform = false;
        }

        /// <summary>
        /// True when either display mode is on, not only the standard platform flag.
        /// </summary>
        protected bool ShowStandardPlatform
            => bShowBasePlatform || bShowEmbeddedPlatform;

        /// <summary>
        /// Buttons not found are skipped. The two checkable buttons mirror the flags, and both add
        /// buttons are enabled only when dsUnassignedLocal has rows.
        /// </summary>
        protected virtual void UpdateButtons(AlfaMatrix anObject)
        {
            AlfaButton button = anObject.FindButtonByName("ShowStandardPlatform");
            if (button != null)
            {
                button.Checked = bShowBasePlatform;
            }

            button = anObject.FindButtonByName("ShowEmbeddedPlatform");
            if (button != null)
            {
                button.Checked = bShowEmbeddedPlatform;
            }

            button = anObject.FindButtonByName("&AddLocalComponent");
            if (button != null)
            {
                button.Enabled = !AlfaDataSet.IsNullOrEmpty(dsUnassignedLocal);
            }

            button = anObject.FindButtonByName("&AddPlatformElement");
            if (button != null)
            {
                button.Enabled = !AlfaDataSet.IsNullOrEmpty(dsUnassignedLocal);
            }
        }
        #endregion Methods

        #region Action

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(
            AlfaPresentationObject anObject,
            AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    // Each toggle flips its flag, clears the other one when switching on, writes
                    // both flags to the context instance so ReadViewOptions later reads the same
                    // state, and refreshes the view. With the standard view on, choosing embedded
                    // gives embedded true and standard false.
                    case "ShowStandardPlatform":
                        bShowBasePlatform = !bShowBasePlatform;
                        if (bShowBasePlatform ) bShowEmbeddedPlatform = false;
                        Cntx.PutValue(anObject.ContextReference, "ShowStandardPlatform", bShowBasePlatform);
                        Cntx.PutValue(anObject.ContextReference, "ShowEmbeddedPlatform", bShowEmbeddedPlatform);

                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShowEmbeddedPlatform":
                        bShowEmbeddedPlatform = !bShowEmbeddedPlatform;
                        if (bShowEmbeddedPlatform ) bShowBasePlatform = false;
                        Cntx.PutValue(anObject.ContextReference, "ShowStandardPlatform", bShowBasePlatform);
                        Cntx.PutValue(anObject.ContextReference, "ShowEmbeddedPlatform", bShowEmbeddedPlatform);

                        anObject.View.UpdateContextInstance();
                        break;

                    // A reference of class PlatformTier is added to HiddenTiers; any other
                    // reference is treated as a layer and added to HiddenLayers.
                    case "HideAxisElement":
                        var platformInstance = PlatformManager.GetPlatformViewInstance(Cntx, platRef, true);
                        var tierClassId = Cntx.GetClassId("PlatformTier");
                        if (anInfo.Reference.ClassId == tierClassId)
                        {
                            Cntx.AddRelation(platformInstance.Reference, "HiddenTiers", anInfo.Reference);
                        }
                        else
                        {
                            Cntx.AddRelation(platformInstance.Reference, "HiddenLayers", anInfo.Reference);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        #endregion Action
    }
}
