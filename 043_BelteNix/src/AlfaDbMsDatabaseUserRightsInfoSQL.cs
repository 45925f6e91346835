/*
 * Builds SQL Server commands and statement text for reading and changing database users' rights.
 * The three read methods each return a new SqlCommand for the caller to run. The user-specific
 * ones carry the name as a @UserName parameter and return null for a blank name. The three write
 * methods build GRANT, DENY or REVOKE text for one table and user, and return null unless both
 * names pass the same character check. No state is kept between calls.
 */
using AlfaCore.DB;
using System.Data;
using System.Text.RegularExpressions;

namespace BelteNix
{
    public class AlfaDbMsDatabaseUserRightsInfoSQL : DatabaseUserRightsInfo
    {
        public override IDbCommand GetDbPrincipalsSQL()
        {
            // Returns the name, type and authentication description of principals of type U or S
            // that have a default schema, excluding sid 0x00.
            return new Microsoft.Data.SqlClient.SqlCommand("select usr.name, usr.type_desc, usr.authentication_type_desc " +
                "from sys.database_principals as usr where type in ('U','S') and [default_schema_name] is not null and [sid] NOT IN (0x00) and [authentication_type] in (1,2,3)");
        }

        public override IDbCommand GetDbRolesForUserSQL(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
                return null;

            // USER_ID turns the name into a principal id in the current database; an unknown name
            // yields NULL, so no rows come back.
            Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand("select rp.name as database_role, mp.name as database_user\r\nfrom sys.database_role_members drm\r\njoin sys.database_principals rp on (drm.role_principal_id = rp.principal_id)\r\njoin sys.database_principals mp on (drm.member_principal_id = mp.principal_id) \r\nwhere mp.principal_id = USER_ID(@UserName)");
            Microsoft.Data.SqlClient.SqlParameter usernameParm = new Microsoft.Data.SqlClient.SqlParameter()
            {
                ParameterName = "@UserName",
                Value = userName
            };
                        
            cmd.Parameters.Add(usernameParm);

            return cmd;
        }

        public override IDbCommand GetDbObjectPermissionsForUserSQL(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
                return null;

            // Fills a table variable with one row per permission on an object, then pivots it so
            // each object becomes one row with a column per listed permission holding its state,
            // for example SELECT = GRANT, DELETE = DENY, and NULL where none is set; permissions
            // outside the list are dropped.
            Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand("DECLARE @t AS TABLE (TableName sysname, [Permission] varchar(25), GrantType varchar(25));\r\ninsert into @t SELECT Obj.name AS object,dp.permission_name AS permission, dp.state_desc AS GrantType FROM sys.database_permissions AS DP\r\nJOIN sys.sysobjects Obj\r\nON DP.major_id = Obj.id\r\nWHERE DP.grantee_principal_id = USER_ID(@UserName)\r\nselect TableName, [SELECT], [DELETE], [INSERT], [UPDATE], [ALTER], [CONTROL], [REFERENCES], [TAKE OWNERSHIP], [VIEW CHANGE TRACKING], [VIEW DEFINITION]\r\nfrom @t\r\nPIVOT (max(GrantType) FOR [Permission] IN ([SELECT], [DELETE], [INSERT], [UPDATE], [ALTER], [CONTROL], [REFERENCES], [TAKE OWNERSHIP], [VIEW CHANGE TRACKING], [VIEW DEFINITION])) AS pvt");
            cmd.Parameters.AddWithValue("@UserName", userName);
            
            return cmd;
        }

        
        /// <summary>
        /// Accepts 1 to 60 letters, apostrophes, backslashes, periods or whitespace, so "Sales
        /// Orders" passes while "Orders2" or "dbo_x" fail.
        /// </summary>
        static bool ContainsOnlyAllowedChars(string inputString)
        {
            // Definieer wat toegestaan is
            Regex regex = new Regex(@"^[a-zA-Z'\\.\s]{1,60}$"); // Hier zijn letters, apostrof, backslash, punt en spaties toegestaan.

            // Dan test je het inputstring tegen de regex
            return regex.IsMatch(inputString);
        }

        public override string? GrantRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight)
        {
            if (!ContainsOnlyAllowedChars(userName))
                return null;

            if (!ContainsOnlyAllowedChars(tableName))
                return null;

            // For table Orders and user appUser this gives "GRANT <right> ON [Orders] TO
            // [appUser]", where <right> is the text from SQLRightStrings.ToFriendlyString.
            return $"GRANT {SQLRightStrings.ToFriendlyString(sqlRight)} ON [{tableName}] TO [{userName}]";
        }

        public override string? DenyRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight)
        {
            if (!ContainsOnlyAllowedChars(userName))
                return null;

            if (!ContainsOnlyAllowedChars(tableName))
                return null;

            return $"DENY {SQLRightStrings.ToFriendlyString(sqlRight)} ON [{tableName}] TO [{userName}]";
        }

        public override string? RevokeRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight)
        {
            if (!ContainsOnlyAllowedChars(userName))
                return null;

            if (!ContainsOnlyAllowedChars(tableName))
                return null;

            return $"REVOKE {SQLRightStrings.ToFriendlyString(sqlRight)} ON [{tableName}] TO [{userName}]";
        }
    }
}
