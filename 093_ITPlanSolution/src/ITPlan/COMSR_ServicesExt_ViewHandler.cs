/*
 * Three view-handler callbacks fill control data sets. The first offers a fixed set of Person
 * properties as search properties, the second lists organisation units linked to integration
 * connections, and the third lists the available connections. The connections callback also hides
 * the search controls when no CentraSite_DBConnection is among them. Each callback catches its
 * exceptions and records them on the view's ErrorState instead of throwing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlan
{
    [AlfaClass("ViewHandler")]
    public class COMSR_ServicesExt_ViewHandler : AlfaExecutable
    {
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetSearchProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaClass pers = Cntx.FindClassByName("Person");
                // Fixed candidate names; each becomes a row only if Person actually defines that
                // property.
                AlfaStrArray fixProps = new AlfaStrArray("Name,EMail,USER_NAME,TECH_NAME", ",");
                // Names stored earlier in the view context; rows matching them are preselected.
                AlfaStrArray sc = Cntx.GetStrArrayValue(aView.ContextReference, "SearchProperties");
                AlfaDataSet dataSet = Cntx.CreateDataSet();
                dataSet.AddColumn("Name", AlfaValueType.String, false);
                for (int zu = 0; zu < fixProps.Count; zu++)
                {
                    AlfaProperty prop = pers.GetProperty(fixProps[zu]);
                    if (prop != null)
                    {
                        // The row keeps the property name as its value and shows the caption, so
                        // the selection maps back to the name.
                        AlfaStrValue val = new AlfaStrValue(prop.Name, Cntx.GetPropertyCaption(pers, prop, true));
                        dataSet.AddEmptyRow();
                        // AddEmptyRow appends at the end, so Count - 1 addresses the new row, and
                        // column 0 is the only column added.
                        dataSet[dataSet.Count - 1][0].Set(val);
                        if (sc.Contains(prop.Name)) { dataSet.Select(prop.Name, true); }
                    }
                }
                aCtrl.DataSet = dataSet;
            }
            catch (Exception anException)
            {
                aView.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetOrgas(AlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql sql = new AlfaSql("OrgaUnit", "OrgaUnit.Name", "OrgaUnit.Name");
                sql.Distinct = true;
                // Only units that appear as Object in some IntegrationConnectionUsage qualify.
                // Distinct keeps a unit used by several connections from repeating.
                sql.Join = "INNERJOIN IntegrationConnectionUsage ON IntegrationConnectionUsage.Object = OrgaUnit.RefStr";
                AlfaRefArray conns = Cntx.GetRefArrayValue(aView.ContextInstance, "Conns");
                // With no connections chosen, no Where is set, so every unit with any usage is
                // listed.
                if ((conns.Count > 0))
                {
                    sql.Where = "IntegrationConnectionUsage.Connection ContainsOR " + conns.ToSqlString();
                }
                AlfaDataSet orgsDs = Cntx.ModelSource.GetDataSet(sql);
                AlfaRefArray orgs = Cntx.GetRefArrayValue(aView.ContextInstance, "Orgas");
                // Preselects the units already stored in the instance's Orgas value.
                orgsDs.Select(orgs, true);
                aCtrl.DataSet = orgsDs;
            }
            catch (Exception anException)
            {
                aView.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetConns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var crManager = ITPlanSolution.ServiceRegistryManager.GetManager(Cntx, aView);

                AlfaRefArray refs = new AlfaRefArray();
               
                // The manager fills refs in place; the data set below is built from whatever it
                // added.
                crManager.GetAvailableConnections(refs); 

                AlfaDataSet dataSet = Cntx.GetDataSet(refs, "Name", "Name");
                aCtrl.DataSet = dataSet;
                AlfaClass centrasite_DBConnection = Cntx.FindClassByName("CentraSite_DBConnection");
                // When none of the connections is of class CentraSite_DBConnection, the
                // search-property, Orgas and search-text controls are hidden. Each is hidden only
                // if the view contains it.
                if (((refs.GetArrayIfClass(centrasite_DBConnection.Id, true)).Count == 0))
                {
                    IAlfaControl ctrl = null;

                    ctrl = aView.FindControl("cmbSearchProps");
                    if ((ctrl != null))
                    {
                        ctrl.Visible = false;
                    }

                    ctrl = aView.FindControl("Orgas");
                    if ((ctrl != null))
                    {
                        ctrl.Visible = false;
                    }

                    ctrl = aView.FindControl("edtSearch");
                    if ((ctrl != null))
                    {
                        ctrl.Visible = false;
                    }
                }
            }
            catch (Exception anException)
            {
                aView.ErrorState.Set(anException, AppError.Error);
            }
        }
    }
}
