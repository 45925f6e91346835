namespace AlfaCore
{
	/// <summary>
	/// Unknown is 0 and the rest count up implicitly, so their order fixes their numbers.
	/// </summary>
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
		PropNode = 13,
		NaturalJoin = 14,
		OrNode = 17,
		AndNode = 19,
		/// New member: the DISTINCT node (a switch handles it next to None, so it needs a value of its own).
		Distinct = 20,
	}

}
