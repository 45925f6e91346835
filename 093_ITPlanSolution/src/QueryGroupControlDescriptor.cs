using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	// **************************  QueryGroupControlDescriptor  ***************//

	[AlfaClass( "AlfaDesignTemplate" )]
	public class QueryGroupControlTemplate
	{
		[AlfaDMember( "Name", "Name", Group = "Common" )]
		public string Name;

		[AlfaDMember( "Caption", "Caption", Group = "Common" )]
		public string Caption;
	}

	/// <summary>
	/// A query group of the primary diagram report designers: the combo box's name and caption.
	/// </summary>
	public class QueryGroupControlDescriptor : AlfaObjDescriptor
	{
		public QueryGroupControlDescriptor( IAlfaPropertyGrid aGrid, QueryRuleGroup.QueryGroupControl anObject ) : base( aGrid, anObject, "Query Group Description", "ITPlanSolution.QueryGroupControlTemplate,ITPlan" )
		{
		}
	}
}
