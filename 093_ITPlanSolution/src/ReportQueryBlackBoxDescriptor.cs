/*
 * Binds report query objects to the property grid through template classes named by type string.
 * The base descriptor shows the query-language editor or the native SQL editor according to the
 * current query text, and checks again after construction and after each handled change to a query
 * member. It also controls whether Name is shown and fills the class selector of the
 * query-language editor. ReportQueryDescriptor only supplies its own template and reads the query
 * from IReportQuery.
 */
using System;
using AlfaCore;
using QuanoLix;

using PrideRen;

namespace ITPlanSolution
{
	public class ReportQueryDescriptor : ReportQueryBaseDescriptor
	{
		public ReportQueryDescriptor(IAlfaPropertyGrid aGrid, ReportQueryDef anObject) : base(aGrid, (IReportQuery) anObject, "Report Query Description", "ITPlanSolution.ReportQueryTemplate,ITPlan")
		{
		}

		protected override string GetQueryString()
		{
			return ((IReportQuery) BaseObject).Query;
		}
	}

	public class ReportQueryBaseDescriptor : AlfaObjDescriptor
	{
		private const string defaultTemplate = "ITPlanSolution.ReportQueryBaseTemplate,ITPlan";

		/// <summary>
		/// Uses the base template, so the Cascading member of ReportQueryTemplate is not shown.
		/// </summary>
		public ReportQueryBaseDescriptor(IAlfaPropertyGrid aGrid, ReportQueryDef anObject) : this(aGrid, (IReportQuery) anObject, "Report Query Description", "ITPlanSolution.ReportQueryBaseTemplate,ITPlan")
		{
		}
		
		/// <summary>
		/// Applied to the Name member only when NameVisible is set, not at construction.
		/// </summary>
		private bool bNameVisible = true;

		public ReportQueryBaseDescriptor(IAlfaPropertyGrid aGrid, IReportQuery anObject, string aDesc, string aTemplate) : base ( aGrid, anObject, aDesc, aTemplate)
		{
			CheckQueryVisibility();
		}

		
		public ReportQueryBaseDescriptor(IAlfaPropertyGrid aGrid, IReportQuery anObject, string aDesc) : this(aGrid, anObject, aDesc, "ITPlanSolution.ReportQueryBaseTemplate,ITPlan")
		{
		}

		public bool NameVisible
		{
			get
			{
				return bNameVisible;
			}

			set
			{
				bNameVisible = value;
				CheckNameVisibility();
			}
		}
			
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Query-language text is checked with CheckSql before the base applies the value;
			// native SQL text skips this check.
			if (md.Name == "Query")
			{
				if (AlfaSqlParser.IsAQL((string)aVal))
				{
					AlfaSql.CheckSql(ms, (string)aVal, false);
				}
			}

			bool bHandled = base.ChangeMember(md, aVal);
			// Editor visibility is re-evaluated only for changes that the base reports as handled.
			if (bHandled)
			{
				if (md.Name == "Query" || md.Name == "NativeSql" || md.Name == "AQLEditor" || md.Name == "NativeSqlEditor")
				{
					CheckQueryVisibility();
				}
			}
			return bHandled;
		}

		public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
		{
			if (pd.Name == "AQLEditor")
			{
				// In expand mode, classes that cannot be found or have Visibility.Hidden are
				// removed. The list is walked backwards so that RemoveAt does not skip entries.
				AlfaStrArray strArr = AlfaRunTimeEnv.ModelSource.GetAllSubClassesNames("SEMANTICCLASS");
				// The root class itself is removed so that only its subclasses remain.
				strArr.Remove("SEMANTICCLASS");
				if (ms.ExpandManager.IsExpand)
				{
					for (int i = strArr.Count - 1; i >= 0; i--)
					{
						AlfaClass cls = AlfaRunTimeEnv.ModelSource.FindClassByName(strArr[i]);
						if (cls == null || cls.Visibility == Visibility.Hidden)
						{
							strArr.RemoveAt(i);
						}
					}
				}
				// ClassConfiguration is added after the filter, so it stays listed even in expand
				// mode.
				strArr.Add("ClassConfiguration");

				strArr.Sort();
				return strArr;
			}
			
			// No other selector has a list here.
			return null;
		}

		protected void CheckQueryVisibility()
		{
			string qs = GetQueryString();

			AlfaMemberDescriptor mdAQL = FindMember("AQLEditor");
			AlfaMemberDescriptor mdSql = FindMember("NativeSqlEditor");

			// An empty query leaves both editors visible; non-empty text shows exactly one, e.g.
			// query-language text hides NativeSqlEditor.
			bool bIsAQL = true;
			bool bIsSql = true;

			if (qs != "")
			{
				bIsAQL = AlfaSqlParser.IsAQL(qs);
				bIsSql = !bIsAQL;
			}

			if (mdAQL != null)
			{
				mdAQL.Visible = bIsAQL;
			}
			if (mdSql != null)
			{
				mdSql.Visible = bIsSql;
			}
		}

		protected void CheckNameVisibility()
		{
			AlfaMemberDescriptor mdAQL = FindMember("Name");
			if (mdAQL != null)
			{
				mdAQL.Visible = bNameVisible;
			}
		}

		/// <summary>
		/// Virtual so that subclasses can read the query from their own object type.
		/// </summary>
		protected virtual string GetQueryString()
		{
			return ((IReportQuery) BaseObject).Query;
		}
	}
}
