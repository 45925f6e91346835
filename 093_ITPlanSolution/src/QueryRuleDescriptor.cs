using System;
using System.Collections;
using System.ComponentModel;

using AlfaCore;
using QuanoLix;
using PrideRen;
using static System.ComponentModel.TypeConverter;

namespace ITPlanSolution
{
	// **************************  QueryRuleDescriptor  ***************//

	[AlfaClass( "AlfaDesignTemplate" )]
	public class QueryRuleTemplate
	{
		[AlfaDMember( "Name", "Name", Group = "Common" )]
		public string Name;

		[AlfaDMember( "Type", "Type", Group = "Common" )]
		public string Type;

		[AlfaDMember( "Query", "Query", Group = "Common" )]
		public string Query;

		/// <summary>
		/// Used when the query is empty: the rule picks every diagram object of the class.
		/// </summary>
		[AlfaDMember( "Class Name", "ClassName", IsEditable = true, HasConverter = true, Group = "Common" )]
		public string ClassName;

		/// <summary>
		/// Colours ("BackColor;ForeColor") of a simple or colour rule, "EvaluationType/IndicatorType"
		/// of an indicator rule.
		/// </summary>
		[AlfaDMember( "Target", "Target", IsEditable = true, HasConverter = true, Group = "Common" )]
		public string Target;
	}

	/// <summary>
	/// A rule of a query group of the primary diagram report designers. An indicator rule picks its
	/// target from the indicator types.
	/// </summary>
	public class QueryRuleDescriptor : AlfaObjDescriptor
	{
		private Hashtable indTypeHash;

		/// <summary>
		/// The hash maps each indicator type reference to "EvaluationType/IndicatorType", the form
		/// of an indicator rule's target.
		/// </summary>
		public QueryRuleDescriptor( IAlfaPropertyGrid aGrid, QueryRule anObject, Hashtable aTypeHash ) : base( aGrid, anObject, "Query Rule Description", "ITPlanSolution.QueryRuleTemplate,ITPlan" )
		{
			indTypeHash = aTypeHash;
		}

		public override bool HasMemberCollection( AlfaMemberDescriptor md )
		{
			if (md.Name == "ClassName")
				return true;
			if (md.Name == "Target")
				return ((QueryRule)BaseObject).Type == QueryRuleType.Indicator;

			return base.HasMemberCollection( md );
		}

		public override StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md )
		{
			if (md.Name == "ClassName")
			{
				AlfaStrArray names = ms.GetAllClassNames( true, IsDesignLight, true, false );
				names.Sort();
				if (names.Count > 0)
					return new StandardValuesCollection( names );
			}

			if (md.Name == "Target" && indTypeHash != null)
			{
				AlfaStrArray targets = new AlfaStrArray( indTypeHash.Count );
				foreach (object target in indTypeHash.Values)
					targets.Adjoin( (string)target );
				targets.Sort();
				if (targets.Count > 0)
					return new StandardValuesCollection( targets );
			}

			return base.GetMemberCollection( md );
		}
	}
}
