/*
 * Builds SQL Server catalog queries and permission statements for managing user rights. The query
 * methods return SqlCommand objects with no connection, which the caller must attach to a
 * connection and run. The grant, deny and revoke methods return plain statement text, but only
 * after both names pass a character whitelist.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using AlfaCore.DB;

namespace EvdeLio
{
public class AlfaDbDatabaseUserRightsInfoSQL : DatabaseUserRightsInfo
{
	public override IDbCommand GetDbPrincipalsSQL()
	{
		// Returns name, type and authentication type for database users, keeping types U and S
		// that have a default schema and authentication types 1, 2 or 3.
		return new SqlCommand("select usr.name, usr.type_desc, usr.authentication_type_desc from sys.database_principals as usr where type in ('U','S') and [default_schema_name] is not null and [sid] NOT IN (0x00) and [authentication_type] in (1,2,3)");
	}

	public override IDbCommand GetDbRolesForUserSQL(string userName)
	{
		// A null, empty or whitespace-only name yields null instead of a command, so callers must
		// check the result.
		if (string.IsNullOrWhiteSpace(userName))
			return null;

		// USER_ID resolves the bound name to a principal id; an unknown name gives NULL, which
		// matches no row, so the result is empty rather than an error.
		var query = @"select rp.name as database_role, mp.name as database_user
from sys.database_role_members drm
join sys.database_principals rp on (drm.role_principal_id = rp.principal_id)
join sys.database_principals mp on (drm.member_principal_id = mp.principal_id) 
where mp.principal_id = USER_ID(@UserName)";

		var cmd = new SqlCommand(query);


		var pm = new SqlParameter
		{
			ParameterName = "@UserName",
			Value = userName
		};
		cmd.Parameters.Add(pm);
		return cmd;
	}

	public override IDbCommand GetDbObjectPermissionsForUserSQL(string userName)
	{
		if (string.IsNullOrWhiteSpace(userName))
			return null;

		// The table variable's name columns are sysname, so any object or permission name fits
		// them.
		var query = @"DECLARE @t AS TABLE (TableName sysname, [Permission] sysname, GrantType varchar(25));
insert into @t SELECT Obj.name AS object,dp.permission_name AS permission, dp.state_desc AS GrantType FROM sys.database_permissions AS DP
JOIN sys.sysobjects Obj
ON DP.major_id = Obj.id
WHERE DP.grantee_principal_id = USER_ID(@UserName)
select TableName, [SELECT], [DELETE], [INSERT], [UPDATE], [ALTER], [CONTROL], [REFERENCES], [TAKE OWNERSHIP], [VIEW CHANGE TRACKING], [VIEW DEFINITION]
from @t
PIVOT (max(GrantType) FOR [Permission] IN ([SELECT], [DELETE], [INSERT], [UPDATE], [ALTER], [CONTROL], [REFERENCES], [TAKE OWNERSHIP], [VIEW CHANGE TRACKING], [VIEW DEFINITION])) AS pvt";


		// The PIVOT yields one row per object, with one column per listed permission holding its
		// state (such as GRANT or DENY) or NULL when absent; permissions outside the list are
		// dropped.
		var cmd = new SqlCommand(query);
		cmd.Parameters.AddWithValue("@UserName", userName);

		return cmd;
	}


	/// <summary>
	/// Accepts 1 to 60 characters drawn from ASCII letters, apostrophe, backslash, dot and
	/// whitespace; for example dbo.Orders passes while Orders2 fails on the digit.
	/// </summary>
	private static bool ContainsOnlyAllowedChars(string inputString)
	{
		var r = new Regex(@"^[a-zA-Z'\\\.\s]{1,60}$");
		var b = r.IsMatch(inputString);
		return b;
	}

	public override string GrantRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight)
	{
		if (!ContainsOnlyAllowedChars(userName))
			return null;
		if (!ContainsOnlyAllowedChars(tableName))
			return null;

		// Either name failing the check gives null; otherwise each name is placed inside square
		// brackets.
		return $"GRANT {SQLRightStrings.ToFriendlyString(sqlRight)} ON [{tableName}] TO [{userName}]";
	}

	public override string DenyRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight)
	{
		if (!ContainsOnlyAllowedChars(userName))
			return null;
		if (!ContainsOnlyAllowedChars(tableName))
			return null;
		return $"DENY {SQLRightStrings.ToFriendlyString(sqlRight)} ON [{tableName}] TO [{userName}]";
	}

	public override string RevokeRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight)
	{
		if (!ContainsOnlyAllowedChars(userName))
			return null;
		if (!ContainsOnlyAllowedChars(tableName))
			return null;
		return $"REVOKE {SQLRightStrings.ToFriendlyString(sqlRight)} ON [{tableName}] TO [{userName}]";
	}

}

}
