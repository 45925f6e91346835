/*
 * Builds a two-level tree for a role group editor. Top rows are role types: those configured for
 * the object's class, or every RoleType when none are configured. Their children are the roles
 * attached to the object, with the responsible person or organisational unit. EnterView builds the
 * tree into the shared ds field, and OnGetData hands that same instance to the presentation
 * object.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ROLE_Group_EditorHandler : AlfaExecutable
    {
        #region Fields ----------------------------------------------------------

        /// <summary>
        /// Built by EnterView and read by OnGetData. It stays null if EnterView fails before the
        /// first query.
        /// </summary>
        AlfaDataSet ds;

        #endregion

        #region Constructors ----------------------------------------------------

        public ROLE_Group_EditorHandler()
            : base()
        {
        }

        #endregion

        #region Properties ------------------------------------------------------
        #endregion

        #region Methods ---------------------------------------------------------

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void EnterView(IAlfaView aView)
        {
            try
            {
                string className = Cntx.ModelSource.GetClassAndStereotypeName(aView.BaseReference);
                string simpleClassName = "";
                AlfaClass.ParseClassName(className, ref simpleClassName);

                ClassConfigurationManager logic = new ClassConfigurationManager(Cntx);
                // Role types restricted by the class configuration. An empty array means no
                // restriction, so all role types are queried.
                AlfaRefArray configRoles = logic.GetConfRefArray(className, "RoleTypes");

                AlfaSql sql = null;
                if (configRoles.Count == 0)
                {
                    sql = new AlfaSql("RoleType", "Name", "Name");
                    ds = Cntx.GetDataSet(sql);
                }
                else
                    ds = Cntx.GetDataSet(configRoles, "Name", "Name");

                // Renamed so the top rows and the child rows share the RoleType and Responsible
                // columns.
                ds.RenameColumn("Name", "RoleType");
                ds.AddColumn("Responsible", AlfaValueType.String, false);

                // prepeare ds
                sql = new AlfaSql("RoleType", "RoleType.Name,Role.REFSTR,Role.Responsible,Person.Name,Person.FirstName",
                    "RoleType.Name,Person.Name,Person.FirstName");
                sql.Join = "INNERJOIN Role ON Role.RoleType = RoleType.REFSTR\r\n" +
                   "INNERJOIN Person ON Role.Responsible = Person.REFSTR";
                sql.Where = "Role.Object CONTAINS '" + aView.BaseReference + "'";
                AlfaDataSet dsRoles = Cntx.GetDataSet(sql);

                dsRoles.JoinColumns("Person.Name,Person.FirstName", "Person.Name");
                dsRoles.RenameColumn("Person.Name", "ResponsibleName");

                // The same query for roles whose Responsible is an OrgaUnit, with Name and
                // ShortName merged.
                sql = new AlfaSql("RoleType", "RoleType.Name,Role.REFSTR,Role.Responsible,OrgaUnit.Name,OrgaUnit.ShortName",
                    "RoleType.Name,OrgaUnit.Name,OrgaUnit.ShortName");
                sql.Join = "INNERJOIN Role ON Role.RoleType = RoleType.REFSTR\r\n" +
                   "INNERJOIN OrgaUnit ON Role.Responsible = OrgaUnit.REFSTR";
                sql.Where = "Role.Object CONTAINS '" + aView.BaseReference + "'";
                AlfaDataSet dsRolesOu = Cntx.GetDataSet(sql);

                dsRolesOu.JoinColumns("OrgaUnit.Name,OrgaUnit.ShortName", "OrgaUnit.Name");
                dsRolesOu.RenameColumn("OrgaUnit.Name", "ResponsibleName");

                // Appends the organisational-unit roles after the person roles. Both sets have
                // ResponsibleName, so the loop below treats them the same way.
                dsRoles.AddDataSet(dsRolesOu, false);

                // Nested scan over types and roles. Row references of both sets come from RoleType
                // queries, so a role joins the type row it belongs to.
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaDataSet dsOfType = Cntx.CreateDataSet();
                    dsOfType.AddColumn("RoleType", AlfaValueType.String, false);
                    dsOfType.AddColumn("Responsible", AlfaValueType.String, true);

                    for (int j = 0; j < dsRoles.Count; j++)
                    {
                        if (ds[i].Reference.Equals(dsRoles[j].Reference))
                        {
                            dsOfType.AddEmptyRow();
                            // Each child row carries the Role reference, not the role type, so the
                            // child entries point to the Role instances.
                            dsOfType[dsOfType.Count - 1].Reference = dsRoles.GetReference(j, "Role.REFSTR");
                            dsOfType.PutValue(dsOfType.Count - 1, "Responsible", dsRoles.GetString(j, "ResponsibleName"));
                        }
                    }

                    dsOfType.Sort();
                    dsOfType.AddEmptyRow(); // HACK: sort doesn't affected empty rows
                    ds[i].AddRows(dsOfType.Rows);
                }

                // TreeLevel 2 matches the type rows plus one level of role children. Each column
                // gets a width value of 50.
                ds.IsTree = true;
                ds.Info = new AlfaDataSetInfo();
                ds.Info.TreeLevel = 2;
                ds.Info.CreateColInfo(SolTr.Translate("Role Type"), ds.GetColIndex("RoleType"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("Responsible"), ds.GetColIndex("Responsible"), 50);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception exception)
            {
                anObject.ErrorState.SetError(exception.Message);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void ExitView(IAlfaView aView, bool bRes)
        {

        }
    }
    #endregion
}
