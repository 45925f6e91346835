/*
 * Node kinds for SQL clauses, joins, logic, classes and properties; Unknown is zero.
 */
namespace AlfaCore
{
	public enum SqlNodeType 
	{
		Unknown = 0, 
		Select, 
		From,   
		InnerJoin,
		LeftJoin,
		RightJoin,
		FullJoin,
		Where,  
		And, 
		Or, 
		Class, 
		Property, 
		CompanyId, 
	}

}
