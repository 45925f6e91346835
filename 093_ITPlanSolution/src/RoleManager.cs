using AlfaCore;
using QuanoLix;
using System;
using System.Text;
using System.Data;

namespace ITPlanSolution
{
    /// <summary>
    /// RoleManager is used as a context of variable definitions required by the ITPlan exe,
    /// mainly via Custom Class.
    /// </summary>
    public class RoleManager
    {
        // RoleTypes DataSet columns
        public const string RoleDsColName = "Name";
        /// <summary>
        /// These names are the column names of every dataset GetRoleTypesInfo returns.
        /// GetConfigurationRoleTypes renames its query columns to them and
        /// CreateDefaultRoleTypesInfo adds them, so any change here must be matched in both.
        /// </summary>
        public const string RoleDsColDescription = "Description";
        public const string RoleDsColPersonAvailable = "PersonAvailable";
        public const string RoleDsColPersonPlurality = "PersonPlurality";
        public const string RoleDsColOrgaUnitAvailable = "OrgaUnitAvailable";
        public const string RoleDsColOrgaUnitPlurality = "OrgaUnitPlurality";
        public const string RoleDsColAllowDuplicated = "AllowDuplicated";
        public const string RoleDsColRoleTypeConfig = "RoleTypeConfig";
        public const string RoleDsColRoleTransitioningWorkflow = "RoleTransitioningWorkflow";
        public const string RoleDsColManageTransitions = "ManageTransitions";
        public const string RoleDsColDisableDeletion = "DisableDeletion";

        public RoleManager()
        {
        }

        #region Gets & Puts

        /// <summary>
        /// The custom class needs a general Role picture for the role Manager and
        /// a specific picture for the role Vendor / Manufacturer
        /// </summary>
        /// <param name="aRoleType"></param>
        /// <returns></returns>
        public static string GetRolePictureFromType(string aRoleType)
        {
            // The match is exact and case-sensitive. Any other type name, including null, gets the
            // generic "Role" picture.
            switch (aRoleType)
            {
                case "Manager": return "Cheef";
                case "Vendor / Manufacturer": return "Vendor";
                default: return "Role";
            }
        }

        /// <summary>
        /// Gets the Role ID from the RoleType Name. The ID is used to display all
        /// the Roles of the same type (i.e. manager, vendor/manufacturer) in a same
        /// presentation
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aRoleType"></param>
        /// <returns></returns>
        public static string GetRoleID(IAlfaContext aCntx, string aRoleType)
        {
            AlfaSql sql = new AlfaSql("RoleType", "");
            // The type name is escaped through GetSqlString before it is placed between the
            // quotes.
            sql.Where = "Name = '" + AlfaSql.GetSqlString(aRoleType) + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            // If no role type has this name, the result is an empty string. If several do, the
            // first returned row wins.
            if (ds.Count > 0)
                return ds[0].Reference.ToString();
            else
                return "";
        }

        public static AlfaReference GetCurrentPerson(IAlfaContext aCntx)
        {
            string aUserName = aCntx.GetCurrentUserName();
            // With no user name the method returns Empty without querying Person.
            if (aUserName == "")
                return AlfaReference.Empty;

            AlfaSql sql = new AlfaSql("Person", "");
            sql.Where = "USER_NAME = '" + AlfaSql.GetSqlString(aUserName) + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            if (ds.Count > 0)
                return ds[0].Reference;
            else
                return AlfaReference.Empty;
        }

        /// <summary>
        /// Returns null when there is no current person. Otherwise the new Role is filled with the
        /// person, the object and the type, and handed back to the caller.
        /// </summary>
        public static AlfaInstance CreateCurrentUserRole(IAlfaContext aCntx, AlfaReference anObjRef,
                AlfaReference aRoleType)
        {
            AlfaInstance aPersonInstance = GetOrCreateCurrentPerson(aCntx);
            if( aPersonInstance == null )
                return null;

            AlfaInstance roleInstance = aCntx.CreateInstance("Role");
            roleInstance.PutValue("Responsible", aPersonInstance.Reference);
            roleInstance.PutValue("Object", anObjRef);
            roleInstance.PutValue("RoleType", aRoleType);

            return roleInstance;
        }

        public static void DenormalizeRole(IAlfaContext aCntx, AlfaReference aRoleRef)
        {
        }

        public static void DenormalizeRole(IAlfaContext aCntx, AlfaInstance anInst)
        {
        }

        /// <summary>
        /// Create a default Role so as to someone can be linked to de Object inmediately
        /// Ensure this is done _after_ the CreateMyRole, so that the CreateBy contains the value already
        /// </summary>
        /// <param name="anInst"></param>
        public static void CreateObjectDefaultRole(IAlfaContext aCntx, AlfaInstance anInst)
        {
            // When the class configuration has no DefaultRoleType, no role is created.
            AlfaReference aDefRoleTypeRef = new ClassConfigurationManager(aCntx).GetConfReference(anInst, "DefaultRoleType");
            if (aDefRoleTypeRef.IsEmpty)
                return;

            // The created instance is not used here.
            CreateCurrentUserRole(aCntx, anInst.Reference, aDefRoleTypeRef);
        }
        #endregion Gets & Puts

        /// <summary>
        /// Returns the current user person.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns>AlfaInstance with the current person, or null</returns>
        public static AlfaInstance GetOrCreateCurrentPerson(IAlfaContext aCntx)
        {
            // The person comes from the rights manager, not from the USER_NAME lookup that
            // GetCurrentPerson uses. The two can disagree.
            AlfaReference aPersonRef = aCntx.RightsManager.PersonRef;
            if (aPersonRef.IsEmpty)
                return null;

            return aCntx.GetInstance(aPersonRef);
        }

        /// <summary>
        /// Copies the public properties and the role data of one role into another
        /// </summary>
        public static void CopyObjectRole(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            // The context must really be an AlfaContext. Any other IAlfaContext implementation
            // makes this cast throw InvalidCastException.
            AlfaModelSource aModelSource = ((AlfaContext)aCntx).ModelSource;
            aModelSource.CopyInstancePublicProperties(fromInst, toInst);
            // Public properties are copied first, and then only these three role fields.
            aModelSource.CopyInstance(fromInst, toInst, "Description,RoleType,Responsible");
        }

        /// <summary>
        /// Gets the role types info for the class (and stereotype) of the given object
        /// </summary>
        public static AlfaDataSet GetRoleTypesInfo(IAlfaContext aCntx, AlfaReference aBaseRef)
        {
            string aClassName = aCntx.ModelSource.GetClassAndStereotypeName(aBaseRef);
            return GetRoleTypesInfo(aCntx, aClassName);
        }

        /// <summary>
        /// Gets the transitioning workflow configured for a role type on the given object
        /// </summary>
        public static string GetRoleTypeTransitionWorkflow(IAlfaContext Cntx, AlfaReference roleTypeRef, AlfaReference baseRef)
        {
            string strWorkflow = "";
            AlfaDataSet ds = GetRoleTypesInfo(Cntx, baseRef);
            // The row is looked up by the role type reference. An unconfigured type gives an empty
            // workflow.
            int foundIndex = ds.Rows.IndexOf(roleTypeRef);
            if (foundIndex != -1)
                strWorkflow = ds.GetString(foundIndex, RoleDsColRoleTransitioningWorkflow);
            return strWorkflow;
        }

        /// <summary>
        /// Gets the role types info for a class name; if no configuration is found,
        /// all the role types are returned with default settings
        /// </summary>
        public static AlfaDataSet GetRoleTypesInfo(IAlfaContext aCntx, string aClassName)
        {
            string aStereotype = "";
            // ParseClassName fills the stereotype through the ref argument. It stays empty for a
            // plain class name.
            AlfaClass.ParseClassName(aClassName, ref aStereotype);
            ClassConfigurationManager aConfManager = new ClassConfigurationManager(aCntx);
            AlfaReference aConfRef = AlfaReference.Empty;
            AlfaDataSet ds = null;

            // Lookup order: the stereotype-specific configuration first, then the lookup with the
            // second argument true, and finally the default role types.
            if (aStereotype != "")
            {
                aConfRef = aConfManager.GetConfigurationObject(aClassName, false);
                ds = GetConfigurationRoleTypes(aCntx, aConfRef);
            }

            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                aConfRef = aConfManager.GetConfigurationObject(aClassName, true);
                ds = GetConfigurationRoleTypes(aCntx, aConfRef);
            }

            // The result is never null. It is empty only when the RoleType table itself is empty.
            if (AlfaDataSet.IsNullOrEmpty(ds))
                ds = CreateDefaultRoleTypesInfo(aCntx);

            return ds;
        }

        /// <summary>
        /// Gets the role types configured in a class configuration
        /// </summary>
        public static AlfaDataSet GetConfigurationRoleTypes(IAlfaContext aCntx, AlfaReference aConfRef)
        {
            AlfaDataSet ds = null;
            // An empty configuration reference yields null, which callers treat like an empty set
            // through IsNullOrEmpty.
            if (!aConfRef.IsEmpty)
            {
                AlfaSql sql = new AlfaSql("RoleType", "RoleType.Name,RoleType.Description,RoleTypeConfig.PersonAvailable,RoleTypeConfig.PersonPlurality,RoleTypeConfig.OrgaUnitAvailable,RoleTypeConfig.OrgaUnitPlurality,RoleTypeConfig.AllowDuplicated,RoleTypeConfig.RefStr,RoleTypeConfig.ManageTransitions,RoleTypeConfig.RoleTransitioningWorkflow,RoleTypeConfig.DisableDeletion", "RoleType.Name");
                // The inner joins keep only role types that have a RoleTypeConfig row for this
                // configuration.
                sql.Join = " INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
                sql.Where = " ClassConfiguration.RefStr = " + aConfRef.ToSqlString();
                ds = aCntx.GetDataSet(sql);

                // Each rename must name a column in the select list above. Otherwise the column
                // keeps its qualified name and lookups by the RoleDsCol names miss it.
                ds.RenameColumn("RoleType.Name", RoleDsColName);
                ds.RenameColumn("RoleType.Description", RoleDsColDescription);
                ds.RenameColumn("RoleTypeConfig.PersonAvailable", RoleDsColPersonAvailable);
                ds.RenameColumn("RoleTypeConfig.PersonPlurality", RoleDsColPersonPlurality);
                ds.RenameColumn("RoleTypeConfig.OrgaUnitAvailable", RoleDsColOrgaUnitAvailable);
                ds.RenameColumn("RoleTypeConfig.OrgaUnitPlurality", RoleDsColOrgaUnitPlurality);
                ds.RenameColumn("RoleTypeConfig.AllowDuplicated", RoleDsColAllowDuplicated);
                ds.RenameColumn("RoleTypeConfig.RefStr", RoleDsColRoleTypeConfig);
                ds.RenameColumn("RoleTypeConfig.ManageTransitions", RoleDsColManageTransitions);
                ds.RenameColumn("RoleTypeConfig.RoleTransitioningWorkflow", RoleDsColRoleTransitioningWorkflow);
                ds.RenameColumn("RoleTypeConfig.DisableDeletion", RoleDsColDisableDeletion);
                // Rows are sorted so that both the configured and the default sets come back in
                // the same order.
                ds.Sort();
            }
            return ds;
        }

        /// <summary>
        /// All the role types with default settings
        /// </summary>
        private static AlfaDataSet CreateDefaultRoleTypesInfo(IAlfaContext aCntx)
        {
            AlfaSql sql = new AlfaSql("RoleType", "Name,Description", RoleDsColName);
            AlfaDataSet ds = aCntx.GetDataSet(sql);

            ds.AddColumn(RoleDsColPersonAvailable, AlfaValueType.Boolean, false);
            ds.AddColumn(RoleDsColPersonPlurality, AlfaValueType.Boolean, false);
            ds.AddColumn(RoleDsColOrgaUnitAvailable, AlfaValueType.Boolean, false);
            ds.AddColumn(RoleDsColOrgaUnitPlurality, AlfaValueType.Boolean, false);
            ds.AddColumn(RoleDsColAllowDuplicated, AlfaValueType.Boolean, false);
            ds.AddColumn(RoleDsColRoleTypeConfig, AlfaValueType.Text, false);
            ds.AddColumn(RoleDsColManageTransitions, AlfaValueType.Text, false);
            ds.AddColumn(RoleDsColRoleTransitioningWorkflow, AlfaValueType.Text, false);
            ds.AddColumn(RoleDsColDisableDeletion, AlfaValueType.Boolean, false);

            // Defaults: persons and organization units are both allowed and may be plural,
            // duplicates are refused, deletion is allowed, and there is no transition workflow.
            for (int i = 0; i < ds.Count; i++)
            {
                ds.SetValue(i, RoleDsColPersonAvailable, true);
                ds.SetValue(i, RoleDsColOrgaUnitAvailable, true);
                ds.SetValue(i, RoleDsColPersonPlurality, true);
                ds.SetValue(i, RoleDsColOrgaUnitPlurality, true);
                ds.SetValue(i, RoleDsColAllowDuplicated, false);
                ds.SetValue(i, RoleDsColManageTransitions, null);
                ds.SetValue(i, RoleDsColRoleTransitioningWorkflow, null);
                ds.SetValue(i, RoleDsColDisableDeletion, false);
            }

            ds.Sort();
            return ds;
        }
    }
}
