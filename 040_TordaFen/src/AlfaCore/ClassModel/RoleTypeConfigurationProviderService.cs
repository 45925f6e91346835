using QuanoLix;
using AlfaCore.Extensions;
using AlfaCore.ModelSource.ModelSourceServices;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlfaCore.ClassModel
{
    // Here we manage queries regarding role types applicable to the class properties
    internal class RoleTypeConfigurationProviderService
    {
        private const string PROP_GROUP_COL_NAME = "RoleTypeConfig.PropertyGroup";
        private const string ROLETYPE_NAME_COL_NAME = "RoleType.Name";

        public RoleTypeConfigurationProviderService(IUserSessionModelSourceAccessor userSessionModelSourceAccessor):
            this(
                datasetService: userSessionModelSourceAccessor.UserModelSource,
                classConfigurationManager: new ClassConfigurationManager(
                    userSessionModelSourceAccessor.UserModelSource.Context)
                )
        { }

        /// <summary>
        /// Looks up role types grouped by property group for a class's configuration.
        /// </summary>
        public RoleTypeConfigurationProviderService(IAlfaDataSetService datasetService, ClassConfigurationManager classConfigurationManager)
        {
            this._datasetService = datasetService;
            this._classConfigurationManager = classConfigurationManager;
        }

        private static string joinClause =
            $" INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.REFSTR";
        private static string columnsList = "RoleType.Name" + "," + PROP_GROUP_COL_NAME;


        private readonly IAlfaDataSetService _datasetService;
        private readonly ClassConfigurationManager _classConfigurationManager;

        /// <summary>
        /// Returns the names of the role types applicable for the qualified class name grouped by
        /// property group name. If {propertyGroupName} is provided filters for that property group.
        /// If {propertyGroupName} is null or an empty string filters for all property groups that have a 
        /// non-null value specified.
        /// </summary>
        /// <param name="fullyQualifiedClassName"></param>
        /// <param name="propertyGroupName">If {propertyGroupName} is not empty only roles 
        /// in such property group are selected.
        /// Otherwise roles in any property group are selected, excluding roles 
        /// that are not assigned to any property group</param>
        public Dictionary<string, (string roleTypeName, string roleTypeFullName)[]> GetRoleTypeNamesByPropertyGroups(
                string fullyQualifiedClassName, string? propertyGroupName)
        {
            // A class without a configuration object yields an empty dictionary instead of running
            // a query.
            var classViewDef = _classConfigurationManager.GetConfigurationObject(fullyQualifiedClassName);
            if (AlfaReference.IsNullOrEmpty(classViewDef))
            {
                return new Dictionary<string, (string, string)[]>();
            }

            // The filter always ANDs the configuration reference with a property-group condition,
            // so role types with no property group are never returned.
            var wb = new StringBuilder("(AND ")
                .Append("RoleTypeConfig.ClassConfiguration=").Append(classViewDef.ToSqlString())
                .Append(" ")
                .Append(PROP_GROUP_COL_NAME);
            // An empty group name is treated like null, meaning any non-null property group.
            if (string.IsNullOrEmpty(propertyGroupName))
            {
                wb.Append(" IS NOT NULL");
            }
            else
            {
                wb.Append(" = '").Append(propertyGroupName.EscapeSqlString()).Append("'");
            }
            wb.Append(")");

            var sql = new AlfaSql(aClassName:"RoleType", aShow:columnsList) 
                {
                    Join= joinClause,
                    Where = wb.ToString()
                };
            sql.SetVersion5();
            var dsite = this._datasetService.GetDataSet(sql);
            var propGroupColInd = dsite.GetColIndex(PROP_GROUP_COL_NAME);
            var roleTypeNameColInd = dsite.GetColIndex(ROLETYPE_NAME_COL_NAME);
            // Keys are the unhashed property group names; each array holds a role type's plain
            // name and its hashed form, in the order the dataset returns them.
            return dsite.Rows.GroupBy((row) => row.GetString(propGroupColInd, bGetTranslated: false))
                .ToDictionary(gr => gr.Key,
                    gr => gr.Select((row) => ( roleTypeName: row.GetString(roleTypeNameColInd, bGetTranslated: false),
                                              roleTypeFullName: row.GetString(roleTypeNameColInd, bGetTranslated: true) 
                                               )).ToArray());
        }
    }
}
