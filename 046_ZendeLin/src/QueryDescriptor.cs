/*
 * Shows and edits a text template query in a property grid. The query can be edited through a
 * query-builder member, a native SQL member and a plain text member. CheckQueryVisibility shows
 * only the editor that matches the current Query. CheckReturnsHTMLVisibility shows ReturnsHTML
 * only for HTML templates. Both run in the constructor, and the query check runs again after any
 * query edit.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ZendeLin
{
	[AlfaClassAttribute("AlfaDesignTemplate")]
	public class AlfaTextTemplateQueryTemplate
	{
		[AlfaDMemberAttribute("Name", "Name", Group = "Common")]
		public string Name;

		[AlfaDMemberAttribute("Briritor Query", "AQLEditor", Group = "Query", IsEditable = true, DesignEditorType=AlfaPropGridEditorTypes.AQLEditor, Description = "Use the Briritor Query Builder to define an Briritor query for a configured report for which the Type attribute is set to Query.")]
		public string sql;

		[AlfaDMemberAttribute("Native SQL Query", "NativeSqlEditor", Group = "Query", IsEditable = true, DesignEditorType=AlfaPropGridEditorTypes.TextEditor, Description = "Define a native SQL query for a report of the Type NativeSQL using a text editor.")]
		public string nativeSql;

		[AlfaDMemberAttribute("Query as Text", "Query", Group = "Query", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define a query for a report using a text editor.")]
		public string sqlAsText;

		[AlfaDMemberAttribute("Returns HTML", "ReturnsHTML", Group = "Query", Description = "If the 'Returns HMTL' attribute is set to True, " +
		                                                                                   "the result of the query will be added to the HTML text in the text template, " +
		                                                                                   "thereby allowing the solution designer to apply conditional formatting to the query result.")]
		public bool returnsHTML;
	}

	public class AlfaTextTemplateQueryDescriptor : AlfaObjDescriptor
	{
		public AlfaTextTemplateQueryDescriptor(IAlfaPropertyGrid aGrid, AlfaTextTemplateQuery anObject) : base(aGrid, anObject, "Text Template Query Description", "ZendeLin.AlfaTextTemplateQueryTemplate,ZendeLin")
		{
			CheckQueryVisibility();
			CheckReturnsHTMLVisibility();
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Only text entered through the Query member is validated, and only when it parses as
			// the query language, so native SQL is not checked here. A failed check throws before
			// the value is applied.
			if (md.Name == "Query" && AlfaSqlParser.IsAQL((string)aVal))
				AlfaSql.CheckSql(ms, (string)aVal, false);

			bool changed = base.ChangeMember(md, aVal);
			if (changed)
			{
				// After a change through any of the three query members, editor visibility is
				// recomputed from the current Query.
				if (md.Name == "Query" || md.Name == "AQLEditor" || md.Name == "NativeSqlEditor")
					CheckQueryVisibility(); 
			}
			return changed;
		}

		protected void CheckQueryVisibility()
		{
			string curQuery = ((AlfaTextTemplateQuery) baseObject).Query;

			AlfaMemberDescriptor mdAQL = FindMember("AQLEditor");
			AlfaMemberDescriptor mdSQL = FindMember("NativeSqlEditor");

			// An empty query shows both editors. A non-empty one shows exactly one of them: a
			// query that IsAQL accepts shows only AQLEditor, and any other shows only
			// NativeSqlEditor.
			bool showAQL = true;
			bool showSQL = true;
			if (curQuery != "")
			{
				showAQL = AlfaSqlParser.IsAQL(curQuery);
				showSQL = !showAQL;
			}

			// A member missing from the template is skipped rather than dereferenced.
			if (mdAQL != null)
				((AlfaObjPropDescriptor) mdAQL).Visible = showAQL;

			if (mdSQL != null)
				((AlfaObjPropDescriptor) mdSQL).Visible = showSQL;
		}

		protected void CheckReturnsHTMLVisibility()
		{
			AlfaTextTemplateQuery query = (AlfaTextTemplateQuery)baseObject;
			AlfaMemberDescriptor md = FindMember("ReturnsHTML");

			// Visibility follows IsHtmlTemplate only when the descriptor is built, because
			// ChangeMember does not call this again.
			bool showHTML = query.IsHtmlTemplate;
			if (md != null)
				((AlfaObjPropDescriptor)md).Visible = showHTML;
		}
	}
}
