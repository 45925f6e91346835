/*
 * Picks the technical environment definition that applies to the viewed object and serves that
 * object's environment data. OnEnterView queries the definitions whose ApplyToClasses contains the
 * object's class and stereotype name. It keeps those with no profile or with the current user's
 * profile, and stores the selected definition in the view context under "EnvironmentDef".
 * GetEnvironmentDefDataSet hands this list to a control, OnGetDataSet asks EnvironmentManager for
 * the data of the chosen definition, and Save passes edits from the "dsPresentation" control back
 * to it. The other methods read dsEnvironments, which only OnEnterView fills.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for the html.ENV_ObjectEnvironment view
    /// </summary>
    public class ENV_ObjectEnvironment_Handler : AlfaExecutable
    {
        /// <summary>
        /// Environment Def dataset
        /// </summary>
        protected AlfaDataSet dsEnvironments;

        /// <summary>
        /// dataset
        /// </summary>
        protected AlfaDataSet ds;

        /// <summary>
        /// OnEnterView
        /// </summary>
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The combined class and stereotype name is the value matched against each
                // definition's ApplyToClasses list.
                string sClassStereo = Cntx.ModelSource.GetClassAndStereotypeName(aView.BaseReference);
                // Rows come sorted by definition name, which decides which definition becomes the
                // default below. Through the left join, a definition linked to several profiles
                // can yield one row per profile, and one linked to none yields a row with an empty
                // profile column.
                AlfaSql sql = new AlfaSql("EnvironmentDef", "EnvironmentDef.Name,ALFA_USERPROFILE.REFSTR", "EnvironmentDef.Name");
                sql.Join = "LEFTJOIN ALFA_USERPROFILE ON EnvironmentDef.Profiles = ALFA_USERPROFILE.REFSTR";
                // The class and stereotype name goes through AlfaSql.GetSqlString before it is
                // placed between the quotes.
                sql.Where = "EnvironmentDef.ApplyToClasses CONTAINSOR '" + AlfaSql.GetSqlString(sClassStereo) + "'";
                this.dsEnvironments = Cntx.GetDataSet(sql);

                AlfaReference curUserProfRef = Cntx.GetCurrentUserProfile();

                // Holds the definitions already kept for the current user's profile, so further
                // rows of the same definition are dropped.
                AlfaRefArray refArr = new AlfaRefArray();
                // Runs from the last row down so that RemoveAt never shifts a row still to be
                // visited. Example: definition D has rows for profiles P1 and P2 and the current
                // profile is P2. The P2 row is kept and recorded, and the P1 row is removed,
                // whichever of the two is visited first.
                for (int i = this.dsEnvironments.Count - 1; i >= 0; i--)
                {
                    if (refArr.Contains(this.dsEnvironments[i].Reference))
                    {
                        this.dsEnvironments.Rows.RemoveAt(i);
                        continue;
                    }

                    AlfaReference ref2 = this.dsEnvironments.GetReference(i, "ALFA_USERPROFILE.REFSTR");
                    // An empty profile means the definition is not tied to any profile, so the row
                    // stays for every user.
                    if (ref2.IsEmpty)
                    {
                        continue;
                    }

                    // A definition linked only to other profiles disappears from the list
                    // entirely.
                    if (!ref2.Equals(curUserProfRef))
                    {
                        this.dsEnvironments.Rows.RemoveAt(i);
                    }
                    else
                    {
                        refArr.Add(this.dsEnvironments[i].Reference);
                    }
                }
                // The profile column is dropped once filtering is done, leaving the name for the
                // control.
                this.dsEnvironments.RemoveColumn("ALFA_USERPROFILE.REFSTR");

                // With no definition left, the stored choice is cleared and the top panel hidden;
                // OnGetDataSet then shows its error caption.
                if (AlfaDataSet.IsNullOrEmpty(this.dsEnvironments))
                {
                    base.Cntx.ClearValue(aView.ContextReference, "EnvironmentDef");
                    AlfaControl topPanel = (AlfaControl)aView.FindControl("topPanel");
                    if (topPanel != null)
                    {
                        topPanel.Visible = false;
                    }
                    return;
                }

                AlfaReference refValue = base.Cntx.GetRefValue(aView.ContextReference, "EnvironmentDef");
                // If nothing was chosen before, or the stored choice is not in the filtered list,
                // the first definition in name order is selected and stored as the default.
                if (refValue.IsEmpty || this.dsEnvironments.Rows.FindRowByReference(refValue) == null)
                {
                    this.dsEnvironments.Select(0, true);
                    // Writing the default back means OnGetDataSet and Save read the same
                    // definition from the context.
                    base.Cntx.PutValue(aView.ContextReference, "EnvironmentDef", this.dsEnvironments[0].Reference);
                }
                else
                {
                    // The stored reference is in the filtered list, so it is selected.
                    this.dsEnvironments.Select(refValue, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Gets the Environments dataset
        /// </summary>
        public virtual void GetEnvironmentDefDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Before OnEnterView has filled the list, the control keeps whatever dataset it
                // had.
                if (dsEnvironments != null)
                {
                    aCtrl.DataSet = dsEnvironments;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        protected void Save(IAlfaView aView)
        {
            try
            {
                // Without rows in the presentation control there is nothing to pass on.
                AlfaDataSet presDS = aView.GetControlDataSet("dsPresentation");
                if (AlfaDataSet.IsNullOrEmpty(presDS))
                {
                    return;
                }

                AlfaReference refValue = Cntx.GetRefValue(aView.ContextReference, "EnvironmentDef");
                // When the view context holds no choice, the view's Globals entry is used; a null
                // entry is caught by the next check.
                if (refValue.IsEmpty)
                {
                    refValue = (AlfaReference)aView.Globals["EnvironmentDef"];
                }

                if ((refValue == null) || refValue.IsEmpty)
                {
                    return;
                }

                EnvironmentManager envMgr = new EnvironmentManager(Cntx);
                // Changes are stored for the viewed object under the chosen definition.
                envMgr.UpdateChanges(aView.BaseReference, refValue, presDS);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnGetDataSetEvent
        /// </summary>
        public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that each early return below leaves the control without data.
                anObject.DataSet = null;

                if (AlfaDataSet.IsNullOrEmpty(dsEnvironments))
                {
                    anObject.CaptionBarType = CaptionBarType.Error;
                    anObject.CaptionBarString = SolTr.Translate("No technical environments have been created for the selected object.");
                    anObject.EnableAllButtons(false);
                    return;
                }

               // Editing needs both the Edit right and the "InlineEditor" control parameter; for
               // example, a user with the Edit right in a control without that parameter still
               // gets read-only data.
               AccessRights accessFlags = Cntx.RightsManager.GetInstanceRights(anObject.BaseReference);
                bool readOnly = false;
                if(((accessFlags & AccessRights.Edit) == AccessRights.None) || (anObject.ControlParameters != "InlineEditor"))
                {
                    readOnly = true;
                }

                // In the inline editor the GroupEdit button is hidden.
                if(anObject.ControlParameters == "InlineEditor")
                {
                    AlfaButton editBut = anObject.FindButtonByName("GroupEdit");
                    if(editBut != null)
                    {
                        editBut.Visible = false;
                    }
                }

                // Same lookup order as Save: the view context first, then the Globals entry.
                AlfaReference refValue = Cntx.GetRefValue(anObject.ContextReference, "EnvironmentDef");
                if (refValue.IsEmpty)
                {
                    refValue = (AlfaReference)anObject.Globals["EnvironmentDef"];
                }

                if ((refValue == null) || refValue.IsEmpty)
                {
                    return;
                }

                EnvironmentManager envMgr = new EnvironmentManager(Cntx);
                // The result is also kept in the ds field; a null result leaves the control empty.
                ds = envMgr.GetEnvironmentDataSet(anObject.BaseReference, refValue, readOnly);
                
                if (ds == null)
                {
                    return;
                }

                anObject.DataSet = ds;
           }
           catch (Exception ex)
            {
                  anObject.ErrorState.Set(ex);
           }
        }
    }
}
