/*
 * Shows the local components of a base object in a grid, with hidden ones greyed, and handles
 * creating, copying, deleting, enabling/disabling and adding them. OnGetData loads the components,
 * makes sure a Visible column is present and greys rows whose Visible is false. It also caches the
 * technical stereotype that OnCreateInstance and OnDuplicateInstance later stamp on new instances,
 * so those handlers rely on OnGetData having run first on the same handler object. Every handler
 * catches its exceptions and records them in the presentation object's ErrorState instead of
 * rethrowing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COM_SOL_ComponentsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Built on first use by ComponentMngr and reused for the life of this handler.
        /// </summary>
        ComponentManager _compMngr = null;
        /// <summary>
        /// Written in OnGetData and read by OnCreateInstance and OnDuplicateInstance; until
        /// OnGetData runs it keeps its initial value.
        /// </summary>
        string techStereotype = "";

        public COM_SOL_ComponentsDataSet()
        {
        }
        /// <summary>
        /// Lazy accessor that builds the manager from Cntx once and caches it in _compMngr.
        /// </summary>
        ComponentManager ComponentMngr
        {
            get
            {
                if (_compMngr == null)
                {
                    _compMngr = SolutionFactory.CreateComponentManager(Cntx);
                }
                return _compMngr;
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that a failure further down leaves no earlier data set
                // attached; the catch then only records the error.
                anObject.DataSet = null;
                ReadDefinition(anObject);

                techStereotype = ComponentManager.GetLocalComponentTechStereotype(Cntx);
                string propStr = vx.GetDataSetColumns();
                // Visible is appended when absent so the greying loop below can read it even if
                // the configured columns leave it out; the test is a substring match, so any
                // column name containing "Visible" also counts.
                if (propStr.IndexOf("Visible") == -1)
                {
                    propStr += ",Visible";
                }
                // The sort list gets the same treatment as the column list.
                string sortProps = vx.SortProps;
                if (sortProps.IndexOf("Visible") == -1)
                {
                    sortProps += ",Visible";
                }
                AlfaRefArray refs = ApplicationManager.GetLocalComponents(Cntx, anObject.BaseReference);
                AlfaDataSet ds = Cntx.GetDataSet(refs, propStr, sortProps);
                ds.SortColumns.Clear();
                ds.Sort(true);
                for (int i = 0; i < ds.Count; i++)
                {
                    // A component with Visible false stays in the list but gets a grey row.
                    if (!ds.GetBool(i, "Visible"))
                    {
                        ds[i].RowInfo = new AlfaDataSetRowInfo(Color.Gray);
                    }
                }
                vx.CreateDataSetInfo(ds, null);
                // Assigned only after every row has been styled, so the view never receives a
                // half-prepared data set.
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The base class creates the instance first. The new component then starts visible
                // and takes the base object's Project as its Project relation.
                base.OnCreateInstance(anObject, anInfo);
                Cntx.PutValue(anInfo.Instance, "Visible", true);
                AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
                Cntx.AddRelation(anInfo.Reference, "Project", projRef);
                // Uses the stereotype cached by the most recent OnGetData.
                anInfo.Instance.SetStereotypeAndID(techStereotype);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The copy is made first. Owner, Visible and Project are then overwritten, so a
                // copy of a component from elsewhere lands under this base object, enabled, in its
                // project.
                ComponentMngr.CreateLocalComponentAsCopy(aSrcRef, anInfo.Instance);
                anInfo.Instance.PutValue("Owner", anObject.BaseReference);
                anInfo.Instance.PutValue("Visible", true); 
                AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
                anInfo.Instance.PutValue("Project", projRef);
                anInfo.Instance.SetStereotypeAndID(techStereotype);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The check runs only while the base object is flagged Updating. It looks for
                // updating flows in the same project whose From or To contains this component. Any
                // match throws, the catch records the message, and the base delete is skipped.
                if (Cntx.GetBoolValue(anObject.BaseReference, "Updating"))
                {
                    AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
                    AlfaSql sql = new AlfaSql("SolutionInformationFlow", "");
                    sql.Where = "( AND Project Contains " + projRef.ToSqlString() +
                    " Updating = '1' (OR From Contains " + anInfo.Reference.ToSqlString()
                    + " To Contains " + anInfo.Reference.ToSqlString() + "))"
                    ;
                    if (Cntx.GetDataSet(sql).Count > 0)
                    {
                        throw new Exception(SolTr.Translate("The component has updating source or target information flow(s)."));
                    }
                }
                // Reached only when the base object is not updating or no blocking flow was found.
                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaPresentationDataSet pds = (AlfaPresentationDataSet)anObject;
            try
            {
                // The Visible value of the action's own reference is read once, and its negation
                // is written to every selected row, so a mixed selection ends uniform. For
                // example, if that row is visible and three rows are selected with mixed states,
                // all three become hidden. Rows for which GetInstanceForUpdate returns null are
                // skipped.
                if (anInfo.Name == "EnableDisableComponent")
                {
                    bool visibility = Cntx.GetBoolValue(anInfo.Reference, "Visible");
                    AlfaRefArray selection = pds.GetSelection(); 
                    for (int i = 0; i < selection.Count; i++)
                    {
                        AlfaInstance inst = Cntx.GetInstanceForUpdate(selection[i]);
                        if (inst != null)
                        {
                            Cntx.PutValue(inst, "Visible", !visibility);
                        }
                    }
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception ex)
            {
                pds.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Builds the AddSolutionComponent picker from the project's SolutionComponents,
                // showing Name and Version. Rows flagged Deleted or Updating are left out, and a
                // NULL flag counts as not set.
                if (anInfo.Name == "AddSolutionComponent")
                {
                    AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
                    AlfaSql sql = new AlfaSql("SolutionComponent", "Name,Version");
                    sql.Where = "(AND Project Contains '" + projRef + "' (OR Deleted IS NULL Deleted = 0) (OR Updating IS NULL Updating = 0) )";
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    // The list is cleared before SolutionComponent is added, so that class is the
                    // only selectable one.
                    anInfo.SelectorInfo.SelectableClasses.Clear();
                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Solution Component");
                    anInfo.SelectorInfo.SelectableClasses.Add("SolutionComponent");
                    anInfo.SelectorInfo.StartClass = "SolutionComponent";
                }
                else
                {
                    base.OnGetSelector(anObject, anInfo);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }


}
