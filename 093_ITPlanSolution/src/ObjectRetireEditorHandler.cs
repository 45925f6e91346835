/*
 * Retires an object from an editor view and cascades the retirement to dependent objects. On
 * entry, after the base handler, it loads the object's phase container, clears its active phase,
 * and hands it to a control through OnGetPhaseContainer. On a confirmed exit, after the base
 * handler succeeds, it saves the life cycle, sets ObjectState to the retired state name, and
 * retires connected objects using the object's EndDate. Applications also retire their business
 * support objects. Each affected dependent has its TimeStatus phase rows rebuilt into a container,
 * aligned to end at the retire date, and written back.
 */
using System;
using System.Collections;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ObjectRetireEditorHandler : ArtifactEditorHandler
    {
        private AlfaInstance appInst;
        /// <summary>
        /// Phase container of the edited object, shared between OnEnterView, the phase control and
        /// OnExitView. It is null when the object has none.
        /// </summary>
        private ObjectPhaseContainer container;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base handler runs first, and this handler does nothing further if the base
            // reported an error.
            base.OnEnterView(aView);
            if (aView.ErrorState.IsError)
                return;

            try
            {
                appInst = Cntx.GetInstance(aView.BaseReference);
                container = ObjectLifeCycleManager.GetPhaseContainer(Cntx, aView.BaseReference);
                if (container != null)
                    container.ActivePhase = null;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPhaseContainer(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The control receives the container as its user data. A control that is not an
            // AlfaControl makes the cast throw, and the error lands on the view.
            try
            {
                ((AlfaControl)aCtrl).UserData = container;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled exit skips the base handler as well.
            if (!bRes)
                return;

            // The base handler saves first, and any error it reports stops the retirement cascade.
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
                return;

            try
            {
                if (container != null)
                    ObjectLifeCycleManager.UpdateLifeCycle(Cntx, aView.BaseReference, container);

                string objState = ObjectStateManager.GetRetiredStateName(Cntx);
                Cntx.PutValue(aView.BaseReference, "ObjectState", objState);

                // The retired object's EndDate becomes the retire date written to every dependent
                // updated below.
                DateTime appEnd = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                RetireDependentObjects(aView.BaseReference, objState, appEnd);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        private void RetireDependentObjects(AlfaReference aBaseRef, string aRetiredState, DateTime aRetireDate)
        {
            // Only these three class names cascade. Any other class is retired alone.
            string className = Cntx.GetClassName(aBaseRef);
            if (className == "Application")
            {
                AlfaRefArray appRefArr = new AlfaRefArray(aBaseRef);
                AlfaDataSet ds = ApplicationManager.GetConnectionsDataSet(Cntx, appRefArr);
                RetireObjects(ds, aRetiredState, aRetireDate);

                AlfaDataSet bsDataSet = BusinessSupportManager.GetObjectBusinessSupportDataSet(Cntx, aBaseRef);
                RetireObjects(bsDataSet, aRetiredState, aRetireDate);
            }
            else if (className == "Device" || className == "Component")
            {
                AlfaRefArray appRefArr = new AlfaRefArray(aBaseRef);
                AlfaDataSet ds = ApplicationManager.GetConnectionsDataSet(Cntx, appRefArr);
                RetireObjects(ds, aRetiredState, aRetireDate);
            }
        }

        private void RetireObjects(AlfaDataSet ds, string aRetiredState, DateTime aRetireDate)
        {
            // One update clause, shared by all dependents, sets the retired state and pulls
            // EndDate to the retire date.
            string update = "ObjectState = N'" + aRetiredState + "', EndDate = '" + Cntx.GetDateSqlString(aRetireDate) + "'";

            AlfaRefArray deps = new AlfaRefArray();
            AlfaIntArray rows = new AlfaIntArray();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference depRef = ds[i].Reference;
                string objState = ds.GetString(i, "ObjectState", false);
                DateTime depEnd = ds.GetDate(i, "EndDate");

                //If not Retired or EndDate is greater than Retire Date 
                if (objState != aRetiredState || (depEnd != DateTime.MinValue && depEnd > aRetireDate))
                {
                    // For example, a dependent already retired but ending after the retire date is
                    // still updated. A retired one with no EndDate (MinValue) is skipped.
                    AlfaObjectUpdateSql sql = new AlfaObjectUpdateSql(Cntx.GetClassName(depRef), depRef);
                    sql.Update = update;
                    Cntx.ModelSource.ExecuteCommandSql(sql);

                    // Row indexes are kept alongside references so the same rows can be revisited
                    // later for their stereotype.
                    deps.Add(depRef);
                    rows.Add(i);
                }
            }

            if (deps.Count > 0)
            {
                // All TimeStatus rows owned by the updated dependents are read in one query,
                // ordered by start and end. They are then indexed by Owner for GetContainer.
                AlfaSql phaseSql = new AlfaSql("TimeStatus", "Owner,Status,StartDate,EndDate", "StartDate,EndDate");
                phaseSql.Where = "Owner ContainsOR " + deps.ToSqlString();
                AlfaDataSet dsPhases = Cntx.GetDataSet(phaseSql);
                Hashtable hashPhases = dsPhases.CreateHashTableForColumn("Owner");
                for (int i = 0; i < rows.Count; i++)
                {
                    int r = rows[i];
                    AlfaReference appRef = ds[r].Reference;
                    int stereo = ds[r].Stereotype;
                    ObjectPhaseContainer container = GetContainer(appRef, stereo, dsPhases, hashPhases);
                    // Only dependents whose rebuilt container has an active period-end phase get
                    // their phases realigned and saved.
                    if (container != null && HasActivePeriodEnd(container))
                    {
                        AlignContainer(container, aRetireDate);
                        UpdateContainer(container);
                    }
                }
            }
        }

        /// <summary>
        /// Scans phases in order up to the first active period-end phase. It records the active
        /// phase covering the date and the active phases before the period-end, and does nothing if
        /// no active period-end exists. If an earlier phase covers the date, active phases from the
        /// last back to that one are deactivated, and the period-end phase takes over that phase's
        /// start. For example, with Plan 1–10, Run 11–20, End 21–30 and a retire day of 15, Run is
        /// dropped and End becomes 11–15.
        /// </summary>
        private void AlignContainer(ObjectPhaseContainer aContainer, DateTime anAppEndDate)
        {
            ObjectPhase periodEndPhase = null;
            ObjectPhase curPhase = null;
            ObjectPhaseArray activePhases = new ObjectPhaseArray();
            for (int i = 0; i < aContainer.Phases.Count; i++)
            {
                ObjectPhase phase = aContainer.Phases[i];
                if (phase.IsActive)
                {
                    if (phase.Start <= anAppEndDate && phase.End >= anAppEndDate)
                        curPhase = phase;
                    if (phase.IsActivePeriodEnd)
                    {
                        periodEndPhase = phase;
                        break;
                    }
                    if (phase.IsActive)
                        activePhases.Add(phase);
                }
            }
            if (periodEndPhase == null)
                return;

            if (curPhase != periodEndPhase && curPhase != null)
            {
                for (int i = activePhases.Count - 1; i >= 0; i--)
                {
                    ObjectPhase phase = activePhases[i];
                    phase.IsActive = false;
                    if (phase == curPhase)
                    {
                        periodEndPhase.Start = phase.Start;
                        break;
                    }
                }
            }
            periodEndPhase.End = anAppEndDate;
        }

        /// <summary>
        /// Inactive phases that have a stored row are deleted, and active phases with a row get new
        /// start and end dates. Phases without a reference are not written.
        /// </summary>
        private void UpdateContainer(ObjectPhaseContainer aContainer)
        {
            for (int i = 0; i < aContainer.Phases.Count; i++)
            {
                ObjectPhase phase = aContainer.Phases[i];
                AlfaReference r = phase.Reference;
                if (!phase.IsActive)
                {
                    if (!r.IsEmpty)
                        Cntx.DeleteInstance(r);
                }
                else if (!r.IsEmpty)
                {
                    AlfaObjectUpdateSql sql = new AlfaObjectUpdateSql("TimeStatus", r);
                    sql.Update = "StartDate = '" + Cntx.GetDateSqlString(phase.Start) + "', EndDate = '" + Cntx.GetDateSqlString(phase.End) + "'";
                    Cntx.ModelSource.ExecuteCommandSql(sql);
                }
            }
        }

        /// <summary>
        /// True when any phase in the container is marked as an active period end.
        /// </summary>
        private bool HasActivePeriodEnd(ObjectPhaseContainer aContainer)
        {
            for (int i = 0; i < aContainer.Phases.Count; i++)
            {
                ObjectPhase phase = aContainer.Phases[i];
                if (phase.IsActivePeriodEnd)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a container from the class-and-stereotype life cycle template. It returns null
        /// when the class has no life cycle or no TimeStatus rows exist for this object.
        /// </summary>
        private ObjectPhaseContainer GetContainer(AlfaReference aRef, int aStereotype, AlfaDataSet dsPhases, Hashtable hashPhases)
        {
            string className = Cntx.ModelSource.GetClassAndStereotypeName(aRef, aStereotype);
            ObjectLifeCycle lifeCycle = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, className);
            if (lifeCycle == null)
                return null;
            AlfaIntArray rows = (AlfaIntArray)hashPhases[aRef];
            if (rows == null || rows.Count == 0)
                return null;

            ObjectPhaseContainer container = new ObjectPhaseContainer();
            container.KeepPhaseDuration = true;     //Keep phase duration if possible

            for (int i = 0; i < lifeCycle.Phases.Count; i++)
            {
                // Each template phase starts inactive. A row whose Status matches the phase name
                // copies its dates and reference into it, and only a row with both dates set makes
                // the phase active and ends the search.
                ObjectPhase phTmp = new ObjectPhase(lifeCycle.Phases[i]);
                phTmp.IsActive = false;
                container.Phases.Add(phTmp);

                for (int j = 0; j < rows.Count; j++)
                {
                    int r = rows[j];
                    if (dsPhases.GetString(r, "Status", false) == phTmp.Name)
                    {
                        phTmp.Start = dsPhases.GetDate(r, "StartDate");
                        phTmp.End = dsPhases.GetDate(r, "EndDate");
                        phTmp.Reference = dsPhases[r].Reference;
                        if (!(phTmp.Start == DateTime.MinValue) && !(phTmp.End == DateTime.MinValue))
                        {
                            phTmp.IsActive = true;
                            break;
                        }
                    }
                }
            }
            return container;
        }
    }
}
