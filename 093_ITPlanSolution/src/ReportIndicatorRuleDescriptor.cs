/*
 * Lets a property grid edit an indicator rule: the template lists the editable members in Common
 * and Data groups, and the descriptor supplies pick lists and member visibility for a
 * ReportIndicatorRule. The descriptor is given a hashtable that maps each evaluation type name to
 * an AlfaStrArray of indicator type names. Its keys feed the EvaluationType list, and the current
 * evaluation type's entry feeds the IndicatorType list. A successful edit of EvaluationType clears
 * an IndicatorType that is no longer listed, and an edit of Type recomputes which members are
 * shown.
 */
using System;
using System.Drawing;
using System.Linq.Expressions;

using AlfaCore;
using QuanoLix;
using ZendeLin;
 
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;

using PrideRen;
using static System.ComponentModel.TypeConverter;

namespace ITPlanSolution
{
	// **************************  ReportIndicatorRuleDescriptor  ***************//

	[AlfaClass( "AlfaDesignTemplate" )]
	public class ReportIndicatorRuleTemplate : ReportQueryBaseTemplate
	{
		/// <summary>
		/// The three members flagged HasConverter are the ones for which the descriptor offers its
		/// own exclusive value lists.
		/// </summary>
		[AlfaDMember( "Class Name", "ClassName", HasConverter = true, Group = "Common" )]
		public string ClassName;

		[AlfaDMember( "Evaluation Type", "EvaluationType", HasConverter = true, Group = "Common" )]
		public string EvaluationType;

		[AlfaDMember( "Indicator Type", "IndicatorType", HasConverter = true, Group = "Common" )]
		public string IndicatorType;

        /// <summary>
        /// The member name Type is what ChangeMember checks before rerunning CheckColumnVisibility.
        /// </summary>
        [AlfaDMember("Type", "Type", Group = "Common")]
        public string ruleType;

		[AlfaDMember( "Legend Row Item Count", "LegendRowItemCount", Group = "Common" )]
		public int legendRowItemCount;

		[AlfaDMember( "Legend Caption", "LegendCaption", Group = "Common" )]
		public string legendCaption;

		[AlfaDMember( "Indicator Index", "IndicatorIndex", Group = "Common" )]
		public int IndicatorIndex;

        [AlfaDMember("Icon Column", "IconColumn", Group = "Data")]
		public int IconColumn;

        [AlfaDMember("Picture Column", "PictureColumn", Group = "Data")]
		public int PictureColumn;

		[AlfaDMember( "Object Column", "ObjectColumn", Group = "Data" )]
		public int ObjectColumn;

		[AlfaDMember( "Tooltip Column", "TooltipColumn", Group = "Data" )]
		public int TooltipColumn;

		[AlfaDMember( "View Column", "ViewColumn", Group = "Data" )]
		public int ViewColumn;

		[AlfaDMember( "Navigation Object Column", "NavigationObjectColumn", Group = "Data" )]
		public int NavigationObjectColumn;

		[AlfaDMember( "Legend Group Column", "LegendGroupColumn", Group = "Data" )]
		public int LegendGroupColumn;

		[AlfaDMember( "Legend Entry Column", "LegendEntryColumn", Group = "Data" )]
		public int LegendEntryColumn;

        /// <summary>
        /// This member and the next two make up _typeQueryDescriptorMembers and are shown only when
        /// the rule Type is TypeQuery.
        /// </summary>
        [AlfaDMember("Legend Caption Column", "LegendCaptionColumn", Group = "Common")]
        public string legendCaptionColumn;

        [AlfaDMember("Indicator Reference Column", "IndicatorTypeReferenceColumn", Group = "Common")]
        public string indicatorReferenceColumn;

        [AlfaDMember("Indicator Value Column", "IndicatorTypeValueColumn", Group = "Common")]
        public string indicatorValueColumn;
	}

	public class ReportIndicatorRuleDescriptor : ReportQueryBaseDescriptor
	{
		/// <summary>
		/// Shared by GetMemberCollection and UpdateIndicatorTypeValue; keys are evaluation type
		/// names, and values are AlfaStrArray lists of indicator type names.
		/// </summary>
		private Hashtable evTypeHash;

		public ReportIndicatorRuleDescriptor( IAlfaPropertyGrid aGrid, ReportIndicatorRule anObject, Hashtable aTypeHash ) : base( aGrid, anObject, "Indicator Rule Description", "ITPlanSolution.ReportIndicatorRuleTemplate,ITPlan" )
		{
			evTypeHash = aTypeHash;

			// Runs here so the grid opens with members matching the rule's current Type, before
			// any edit.
			CheckColumnVisibility();
		}

		protected override string GetQueryString()
		{
			return ((ReportIndicatorRule)BaseObject).Query;
		}


		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal )
		{
			// Follow-up work happens only when the base accepted the change, so the rule already
			// holds the new value.
			bool result = base.ChangeMember( md, aVal );

			if (result)
			{
				if (md.Name == "EvaluationType")
					UpdateIndicatorTypeValue();

				if (md.Name == "Type")
					CheckColumnVisibility();
			}

			return result;
		}

		public override bool HasMemberCollection( AlfaMemberDescriptor md )
		{
			if (md.Name == "ClassName")
				return true;
			if (md.Name == "EvaluationType")
				return true;
			if (md.Name == "IndicatorType")
				return true;

			// Members other than the three pick-list members keep the base behaviour.
			return base.HasMemberCollection( md );
		}

		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md )
		{
			if (md.Name == "ClassName")
				return true;
			if (md.Name == "EvaluationType")
				return true;
			if (md.Name == "IndicatorType")
				return true;

			return base.IsMemberCollectionExclusive( md );
		}

		public override StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md )
		{
			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

			if (md.Name == "ClassName")
			{
				// With no descriptor classes, the code falls through to the base collection.
				AlfaStrArray classes = GridReport.GetDescriptorClasses( ms );

				if (classes.Count > 0)
					return new StandardValuesCollection( classes );
			}

			if (md.Name == "EvaluationType")
			{
				AlfaStrArray evalTypes = new AlfaStrArray( 10 );

                IDictionaryEnumerator iEnum = evTypeHash.GetEnumerator();
                while (iEnum.MoveNext())
                    evalTypes.Add((string)iEnum.Key);

				// Hashtable enumeration order is unspecified, so sorting keeps the drop-down
				// alphabetical.
				evalTypes.Sort(); 

				if (evalTypes.Count > 0)
					return new StandardValuesCollection( evalTypes );
			}

			if (md.Name == "IndicatorType")
			{
				string evType = ((ReportIndicatorRule)BaseObject).EvaluationType;
				// A missing key makes the Hashtable indexer return null, and the base collection
				// is then returned instead.
				AlfaStrArray indTypes = (AlfaStrArray)evTypeHash[evType];

				if (indTypes != null)
				{
					indTypes.Sort();
					return new StandardValuesCollection( indTypes );
				}
			}

			return base.GetMemberCollection( md );
		}

		private void UpdateIndicatorTypeValue()
		{
			ReportIndicatorRule repInd = (ReportIndicatorRule)BaseObject;

			string evType = repInd.EvaluationType; // where is the requested indicator type located

			AlfaStrArray indTypes = (AlfaStrArray)evTypeHash[evType]; // get array of indicator types for this evaluation type

			// For example, if EvaluationType becomes one whose list lacks the current
			// IndicatorType, or has no entry at all, IndicatorType is blanked rather than left
			// naming a type of another evaluation.
			if (indTypes == null || !indTypes.Contains( repInd.IndicatorType )) // check if indicator type is in array
				repInd.IndicatorType = ""; // if not, set to empty to make sure it is still valid
		}

        /// <summary>
        /// Member names shown only for TypeQuery rules, in place of LegendCaption.
        /// </summary>
        private static readonly string[] _typeQueryDescriptorMembers = new string[] { "IndicatorTypeReferenceColumn", "IndicatorTypeValueColumn", "LegendCaptionColumn" };
    
		protected void CheckColumnVisibility()
		{
			ReportIndicatorRule repInd = (ReportIndicatorRule)BaseObject;

			bool bIsColumnQuery = true;
			// TypeQuery, PictureQuery and IconQuery count as non-column queries; every other rule
			// type is treated as a column query.
			switch (repInd.Type)
			{
				case ReportIndicatorRule.RuleType.TypeQuery:
				case ReportIndicatorRule.RuleType.PictureQuery:
				case ReportIndicatorRule.RuleType.IconQuery:
					bIsColumnQuery = false;
					break;
				default:
					bIsColumnQuery = true;
					break;
			}

			// Non-column queries show the evaluation and indicator type pick lists; column queries
			// show instead the members that map result columns to indicator data.
			SetMemberVisible( new string[] { "EvaluationType", "IndicatorType" }, !bIsColumnQuery );
			SetMemberVisible( new string[] { "ObjectColumn", "TooltipColumn", "ViewColumn", "NavigationObjectColumn", "LegendGroupColumn", "LegendEntryColumn" }, bIsColumnQuery );

			bool bIconQuery = repInd.Type == ReportIndicatorRule.RuleType.IconQuery;
			SetMemberVisible( "IconColumn", bIsColumnQuery && bIconQuery );
			SetMemberVisible( "PictureColumn", bIsColumnQuery && !bIconQuery );

			bool bTypeQuery = repInd.Type == ReportIndicatorRule.RuleType.TypeQuery;
			// TypeQuery rules swap the fixed LegendCaption for the three column-driven members;
			// other types do the reverse.
			SetMemberVisible( "LegendCaption", !bTypeQuery );
			SetMemberVisible( _typeQueryDescriptorMembers, bTypeQuery );
        }
    }
}
