/*
 * Evaluates a color rule. It runs the rule's stored queries, stores one ColorRuleResult per
 * distinct object found, tagged with the rule's color, and records on the rule whether it is
 * active, when it ran and how many objects matched. Results and rule flags are written by direct
 * commands and bulk inserts. Their transaction flag is true only when the database has no open
 * transaction. A static helper builds the grouped rule list for an editor.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ColorRuleManager
	{
		#region Variables

		private IAlfaContext cntx;
		private AlfaReference ruleRef = AlfaReference.Empty;
		#endregion

		#region Constructors
		public ColorRuleManager(IAlfaContext aCntx, AlfaReference aRuleRef)
		{
			cntx = aCntx;
			ruleRef = aRuleRef;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Deletes the rule's results and marks the rule inactive, with no activation date and a
		/// zero count.
		/// </summary>
		public void ClearRuleObjects()
		{
			bool intrans = (!cntx.ModelSource.DB.IsInTransaction);
			AlfaDeleteSql sql = new AlfaDeleteSql("ColorRuleResult");
			sql.Where = "Owner CONTAINS '" + ruleRef + "'";
			cntx.ModelSource.ExecuteCommandSqlDirect(sql, intrans);

			AlfaObjectUpdateSql sql2 = new AlfaObjectUpdateSql("ColorRule", ruleRef);
			sql2.Update = "IsActive = 0, ActivationDate = NULL, ObjectsCount = 0";
			cntx.ModelSource.ExecuteCommandSqlDirect(sql2, intrans);
		}

		/// <summary>
		/// The rule is reset and its old results deleted first. So empty queries or no matches
		/// leave it inactive with no results, and the method returns 0. Only after every result is
		/// inserted is the rule marked active with today's date and the count. The return value
		/// equals the number of distinct objects inserted.
		/// </summary>
		public int ExecuteRule(AlfaReference aBaseRef, AlfaReference aCntxRef)
		{
			bool intrans = (!cntx.ModelSource.DB.IsInTransaction);
			AlfaObjectUpdateSql sql2 = new AlfaObjectUpdateSql("ColorRule", ruleRef);
			sql2.Update = "IsActive = 0, ActivationDate = NULL, ObjectsCount = 0";
			cntx.ModelSource.ExecuteCommandSqlDirect(sql2, intrans);

			AlfaClass resCl = cntx.ModelSource.FindClassByName("ColorRuleResult");
			if (resCl == null) {
				throw new AlfaSolutionException(SolTr.Translate("Class ColorRuleResult does not exist."));
			}
			int result = 0;

			// Delete old color rule results
			AlfaDeleteSql delSql = new AlfaDeleteSql("ColorRuleResult");
			delSql.Where = "Owner CONTAINS '" + ruleRef + "'";
			cntx.ModelSource.ExecuteCommandSqlDirect(delSql, intrans);

			// Read rule color and queries
			AlfaInstance r = cntx.GetInstance(ruleRef);
			string color = cntx.GetStrValue(r, "Color");
			string search = cntx.GetStrValue(r, "Queries");
			// Whitespace-only query text counts as empty.
			search = search.Trim(new char[] { ' ', '\r', '\n', '\t' });
			if (search == "") {
				return result;
			}
			// Process queries executing them, building an array of queries and inserting
			// objects into the ColorRuleResult class
			ArrayList queries = ReadSearchQueriesFromXml(search);
			AlfaRefArray refs = new AlfaRefArray();
			for (int i = 0; i < queries.Count; i++) {
				AlfaSearchEntry se = (AlfaSearchEntry)queries[i];
				AlfaDataSet rs = ExecuteQuery(se.Query, aBaseRef, aCntxRef);
				if (rs != null && rs.Count > 0) {
					refs.Add(rs.GetRowsReferences());
				}
			}
			// An object matched by several queries gets a single result row.
			refs.RemoveDuplications();
			if (refs.Count == 0) {
				return result;
			}
			AlfaInstArray aia = new AlfaInstArray(200);
			// A block of ids is reserved and handed out consecutively, starting from the returned
			// first id.
			int nextId = cntx.ModelSource.ReserveInstanceId(resCl, refs.Count + 1);
			for (int i = 0; i < refs.Count; i++) {
				AlfaInstance ai = resCl.CreateInstance(nextId++);
				result++;
				ai.PutValue("Owner", ruleRef);
				ai.PutValue("Color", color);
				ai.PutValue("Object", refs[i]);
				aia.Add(ai);
				// Inserts go in batches of 200. For example, 450 objects are inserted as 200 and
				// 200, then the remaining 50 after the loop.
				if (aia.Count == 200) {
					cntx.ModelSource.InsertInstancesIntoDatabase(aia, intrans);
					aia.Clear();
				}
			}
			if (aia.Count > 0) {
				cntx.ModelSource.InsertInstancesIntoDatabase(aia, intrans);
				aia.Clear();
			}
			sql2 = new AlfaObjectUpdateSql("ColorRule", ruleRef);
			sql2.Update = "IsActive = 1, ActivationDate = " + AlfaSql.GetDateSql(DateTime.Today, cntx.ModelSource.DatabaseDriver) +
									", ObjectsCount = " + refs.Count;
			cntx.ModelSource.ExecuteCommandSqlDirect(sql2, intrans);

			return result;
		}

		/// <summary>
		/// AQL text is parametrized with the base and context references and run as it is. Native
		/// SQL must be a SELECT or an exception is thrown. Its first column is read as the row
		/// reference and then dropped, so the rows carry references like AQL results. A result with
		/// no columns is returned unchanged.
		/// </summary>
		private AlfaDataSet ExecuteQuery(string anSql, AlfaReference aBaseRef, AlfaReference aCntxRef)
		{
			if (AlfaSqlParser.IsAQL(anSql)) {
				anSql = AlfaSql.GetParametrizedSql(cntx.ModelSource, anSql, aBaseRef, aCntxRef, null);
				return cntx.ModelSource.GetDataSet(anSql);
			}
			// Native SQL query
			if (!NativeSqlParser.IsSelectStatement(anSql, cntx.ModelSource, null)) {
				throw new AlfaSolutionException(SolTr.Translate("Only SELECT statements in native SQL are allowed."));
			}
			anSql = AlfaSql.GetParametrizedSql(cntx.ModelSource, anSql, aBaseRef, aCntxRef, null);
			AlfaNativeSql sql = new AlfaNativeSql(anSql);
			AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
			// The first column must be any reference
			if (ds.Columns.Count >= 1) {
				for (int i = 0; i < ds.Count; i++) {
					ds[i].Reference = new AlfaReference(ds[i][0].ToString());
				}
				ds.RemoveColumn(0);
			}
			return ds;
		}

		/// <summary>
		/// Turns every Query element of the rule's XML into a search entry, with external
		/// resolution switched off. Any exception ends parsing, and the entries read before it are
		/// returned, so malformed text yields a partial or empty list.
		/// </summary>
		private ArrayList ReadSearchQueriesFromXml(string anXmlDef)
		{
			ArrayList queries = new ArrayList();
			MemoryStream s = null;
			try {
				s = new MemoryStream();
				StreamWriter writer = new StreamWriter(s, System.Text.Encoding.UTF8);
				writer.Write(anXmlDef);
				writer.Flush();
				s.Position = 0;

				XmlTextReader xmlReader = new XmlTextReader(s);
				xmlReader.XmlResolver = null;
				while (xmlReader.Read()) {
					switch (xmlReader.NodeType) {
						case XmlNodeType.Element:
							if (xmlReader.Name == "Query") {
								AlfaSearchEntry sd = new AlfaSearchEntry();
								sd.ReadXml(xmlReader);
								queries.Add(sd);
							}
							break;
						case XmlNodeType.EndElement:
							break;
					}
				}
			}
			catch {
			}
			finally {
				if (s != null) {
					s.Close();
				}
			}
			return queries;
		}

		/// <summary>
		/// Builds a one-column tree: group rows with their rules beneath them. If any rules have no
		/// group, a translated placeholder group holding them follows. Child rows get a ". . "
		/// prefix so nesting shows as plain text.
		/// </summary>
		public static AlfaDataSet GetColorRulesDataSetForEditor(IAlfaContext aCntx)
		{
			AlfaSql sql = new AlfaSql("ColorRuleGroup", "ColorRuleGroup.Name,ColorRule.Group,ColorRule.REFSTR,ColorRule.Name,ColorRule.Color,ColorRule.IsActive,"
							+ "ColorRule.ActivationDate,ColorRule.ObjectsCount", "ColorRuleGroup.Name,ColorRule.Name");
			sql.Join = "INNERJOIN ColorRule ON ColorRule.Group = ColorRuleGroup.REFSTR";
			sql.Instructions = "GROUPBY_EX(\"ColorRule.Group\",\"ColorRule.REFSTR\",\"ColorRuleGroup\", 0);";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			ds.RemoveColumns("ColorRule.REFSTR,ColorRule.Group");

			// Standalone rules
			sql = new AlfaSql("ColorRule", "ColorRule.Name,ColorRule.Color,ColorRule.IsActive,ColorRule.ActivationDate,ColorRule.ObjectsCount", "ColorRule.Name");
			sql.SetVersion5();
			sql.Where = "ColorRule.Group IS NULL";
			AlfaDataSet ds2 = aCntx.GetDataSet(sql);
			ds2.InsertColumn(0, "ColorRuleGroup.Name", AlfaValueType.String, false);
			if (ds2.Count > 0) {
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "ColorRuleGroup.Name", SolTr.Translate("The rules have not been assigned to a group."));
				ds[ds.Count - 1].AddRows(ds2.Rows);
			}

			// Merges the group and rule names into ColorRuleGroup.Name, the only column kept at
			// the end.
			ds.JoinColumns("ColorRuleGroup.Name,ColorRule.Name", "ColorRuleGroup.Name", "");
			ds.ExpandAllRows();

			for (int i = 0; i < ds.Count; i++) {
				if (ds[i].Level != 0) {
					AlfaStrValue val = (AlfaStrValue)ds[i][0];
					if (val.Defined()) {
						val.Datum = ". . " + val.Datum;
						if (val.TranslationDefined()) {
							val.TranslatedDatum = ". . " + val.TranslatedDatum;
						}
					}
				}
			}
			// Remove the extra columns
			for (int i = ds.Columns.Count - 1; i >= 1; i--) {
				ds.RemoveColumn(ds.Columns[i]);
			}
			return ds;
		}

		#endregion
	}
}
