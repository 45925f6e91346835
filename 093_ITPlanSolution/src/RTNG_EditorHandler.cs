/*
 * Sets the caption of the rating editor's labArtifact label. The caption is a translated "Rating
 * for …" heading naming the rated artifact's class or stereotype, followed on a new line by the
 * artifact's display text. The display text comes from the solution's configured image properties
 * and format string for that class, with defaults when none are configured.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class RTNG_EditorHandler : AlfaExecutable
    {
        #region Fields ----------------------------------------------------------

        #endregion

        #region Constructors ----------------------------------------------------

        public RTNG_EditorHandler()
            : base()
        {
        }

        #endregion

        #region Properties ------------------------------------------------------
        #endregion

        #region Methods ---------------------------------------------------------

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                IAlfaControl ctrl = aView.FindControl("labArtifact");
                if (ctrl != null)
                {
                    // Without an Artifact instance, or when the label is missing, the caption is
                    // left as it is.
                    AlfaReference aRef = Cntx.GetRefValue(aView.BaseReference, "Artifact");
                    AlfaInstance anInst = Cntx.GetInstance(aRef);
                    if (anInst != null)
                    {
                        AlfaClass c = anInst.Class;

                        // Uses the solution's image properties for the class if defined. Otherwise
                        // it falls back to "Name", or to "LevelID,Name" when the class has a
                        // LevelID property.
                        string inst_props = Cntx.ModelSource.Solution.GetClassImageProperties(c.Name);
                        if (string.IsNullOrEmpty(inst_props))
                        {
                            inst_props = "Name";

                            if (c.HasProperty("LevelID"))
                                inst_props = "LevelID,Name";
                        }

                        string format = Cntx.ModelSource.Solution.GetClassFormatString(c.Name);

                        // Only the chosen properties are read, with no sort order.
                        AlfaDataSet ds = Cntx.GetDataSet(aRef, inst_props, "");
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            string info = "";
                            // A configured format string is applied to the chosen properties.
                            // Without one, the data set's default reference image is used.
                            if (!string.IsNullOrEmpty(format))
                                info = ds.GetFormatImage(0, new AlfaStrArray(inst_props), format);
                            else
                                info = ds.GetRefImage(0).Image;

                            string cref = Tr.TranslateMM(c.Caption);
                            // A non-empty Stereotype value replaces the class caption in the
                            // heading, and it is translated the same way.
                            if (c.HasProperty("Stereotype"))
                            {
                                string st = Cntx.GetStrValue(anInst, "Stereotype");
                                if (!string.IsNullOrEmpty(st))
                                    cref = Tr.TranslateMM(st);
                            }

                            // For example, class caption "Application" and image "App1" give
                            // "Rating for Application" and "App1" on two lines, with the heading
                            // passed through the solution translation.
                            info = string.Format(SolTr.Translate("Rating for {0}"), cref) + "\r\n" + info;
                            ctrl.Caption = info;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
    }
}
