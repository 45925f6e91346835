/*
 * How a data table query is given: AQL, native SQL or a stored procedure, with AQL as 0.
 */
namespace PrideRen
{
	public enum DTSqlType
	{
		AQL = 0,
		NativeSql = 1,
		StoredProcedure = 2
	}
}
