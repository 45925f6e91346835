/*
 * Fills the choice controls of a demand management view with statuses, stereotypes,
 * classifications, role types and date search modes. Each handler builds a data set of options,
 * reads what was stored earlier under the control's name in the view's context reference, and
 * marks those options as selected. It then assigns the data set to the control. The handlers share
 * no state, and any exception is recorded on the view's error state rather than passed on.
 */
using System;
using QuanoLix;
using ZendeLin;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// 1.	Type ‘DEM_ManagementViewHandler’
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class DEM_ManagementViewHandler : AlfaExecutable
    {
        public DEM_ManagementViewHandler()
        {
        }

        /// <summary>
        /// This method gets the statuses for the StatusSet control.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Takes every status known for "Demand" objects and wraps them in a string data
                // set, which is then translated in place.
                AlfaStrArray list = Cntx.ReleaseStatusManager.GetObjectAllStatuses("Demand");
                AlfaDataSet dst = Cntx.CreateStringDataSet(list, false, false, false);
                CommonUtil.TranslateMMDataSet(dst);
                // The stored selection is read as one text value, and SetFromText splits it into
                // items; an empty string restores nothing.
                string sel = Cntx.GetStrValue(aView.ContextReference, "StatusSet", false);
                // When the data set is null, restoring is skipped and the control is given null.
                if (dst != null && sel != "")
                {
                    AlfaStrArray selItems = new AlfaStrArray();
                    // Each stored item is selected by its text, so a stored value that matches no
                    // option simply selects nothing.
                    selItems.SetFromText(sel);
                    for (int i = 0; i < selItems.Count; ++i)
                        dst.Select(selItems[i], true);
                }
                aCtrl.DataSet = dst;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// This method gets the stereotypes for the StereotypeSet control.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStereotypeSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Stereotypes come from the model class "Demand", so the list follows the model
                // rather than stored data.
                AlfaStereotypeArray alfaStereotypes = Cntx.ModelSource.FindClassByName("Demand").Stereotypes;
                AlfaStrArray list = new AlfaStrArray();
                for (int i = 0; i < alfaStereotypes.Count; i++)
                {
                    string str = alfaStereotypes[i].Caption;
                    // A stereotype without a caption falls back to its name, so every entry has
                    // some label before translation.
                    if (string.IsNullOrEmpty(str))
                        str = alfaStereotypes[i].Name;

                    str = Tr.TranslateMM(str);
                    list.Add(str);
                }
                // Duplicates are removed after translation, so two stereotypes whose labels
                // translate to the same text show as one option.
                list.RemoveDuplications();
                // Empty lines are dropped, which removes a stereotype whose caption, name and
                // translation all end up empty.
                list.RemoveAllEmptyLines();
                AlfaDataSet dst = Cntx.CreateStringDataSet(list, false, false, false);
                string sel = Cntx.GetStrValue(aView.ContextReference, "StereotypeSet", false);
                if (dst != null && sel != "")
                {
                    AlfaStrArray selItems = new AlfaStrArray();
                    selItems.SetFromText(sel);
                    for (int i = 0; i < selItems.Count; ++i)
                        dst.Select(selItems[i], true);
                }
                aCtrl.DataSet = dst;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// This method gets the classifications for the ClassificationSet control.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetClassificationSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The options come from the "DemandClassification" enumeration instead of a
                // hand-built list.
                AlfaDataSet dst = Cntx.CreateEnumDataSet("DemandClassification", true, false);
                string sel = Cntx.GetStrValue(aView.ContextReference, "ClassificationSet");
                if (dst != null && sel != "")
                {
                    AlfaStrArray selItems = new AlfaStrArray();
                    selItems.SetFromText(sel);
                    for (int i = 0; i < selItems.Count; ++i)
                        dst.Select(selItems[i], true);
                }
                aCtrl.DataSet = dst;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// This method gets the roles for the RoleTypeSet control.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetRoleSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Role types are read as references from the class configuration of "Demand", and
                // both data set columns are taken from their "Name".
                AlfaRefArray rta = new ClassConfigurationManager(Cntx).GetConfRefArray("Demand", "RoleTypes");
                AlfaDataSet dst = Cntx.GetDataSet(rta, "Name", "Name");
                // Role selections are stored as references, so the whole array is assigned as the
                // selection instead of being matched item by item.
                AlfaRefArray sel = Cntx.GetRefArrayValue(aView.ContextReference, "RoleTypeSet");
                // An empty stored array leaves the data set's default selection untouched.
                if (dst != null && sel.Count > 0)
                    dst.Selection = sel;
                aCtrl.DataSet = dst;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDateSrchMode(IAlfaView aView, IAlfaControl aCtrl)
        {
            // s holds the untranslated option keys and trs their translations, so both lists must
            // keep the same order.
            AlfaStrArray s = new AlfaStrArray();
            AlfaStrArray trs = new AlfaStrArray();
            s.Add("Target Date Before");
            s.Add("Target Date After");
            s.Add("Creation Date Before");
            s.Add("Creation Date After");
            trs.Add(SolTr.Translate("Target Date Before"));
            trs.Add(SolTr.Translate("Target Date After"));
            trs.Add(SolTr.Translate("Creation Date Before"));
            trs.Add(SolTr.Translate("Creation Date After"));
            try
            {
                AlfaDataSet dst = Cntx.CreateStringDataSet(s, false, false, false);

                // The translations replace the displayed texts of the keyed rows.
                CommonUtil.TranslateStringDataSet(dst, trs);
                dst.InsertRow(0);
                string sel = Cntx.GetStrValue(aView.ContextReference, "DateSrchMode");

                // For example, a stored "Creation Date Before" gives index 2, so row 3 is
                // selected; an empty or unknown value gives -1 and leaves only the blank row.
                int idx = s.IndexOf(sel);
                // The index comes from the list without the empty row, so it is shifted by one to
                // account for that row.
                if (idx != -1)
                    dst.Select(idx + 1, true);
                aCtrl.DataSet = dst;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
