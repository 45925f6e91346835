/*
 * Builds data sets of model objects that belong to a domain and keeps a per-domain glossary of
 * those objects in step with the model. Objects count as belonging either through a reference
 * property such as Domain or, for named use cases, through a link class such as DemandArch or
 * ITPolicyArch. When a domain's stereotype allows it, objects listed in the domain's
 * AssociatedObjects are added by a second query; rows from the first query are tagged "Primary"
 * and rows from the second "Associated". CreateGlossary walks the class names in objectTypes,
 * fetches each class's domain objects, creates missing GlossaryItem instances and deletes stale
 * ones, then rebuilds the search index. Average application age per domain and a stereotype check
 * of an object against its domain complete the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for DomainManager.
	/// </summary>
	public class DomainManager : SolutionStereotypeManager
	{
		/// <summary>
		/// Sets baseClass to the Domain class and loads the optional XML definition before filling
		/// objectTypes. The order of the names added here is the order in which CreateGlossary
		/// processes the classes.
		/// </summary>
		public DomainManager(IAlfaContext aCntx) : base(aCntx)
		{
			baseClass = Cntx.FindClassByName("Domain");
			// Any exception from ReadXml is discarded, so a missing or malformed definition never
			// stops construction.
			try
			{
				ReadXml();
			}
			catch { };

			objectTypes.Add("FunctionalModule");
			objectTypes.Add("BusinessProcess");
			objectTypes.Add("BusinessFunction");
			objectTypes.Add("BusinessObject");
			objectTypes.Add("ICTObject");
			objectTypes.Add("Application");
			objectTypes.Add("Component");
			objectTypes.Add("StandardPlatform");
			objectTypes.Add("VendorProduct");
			objectTypes.Add("MarketProduct");

		}

		/// <summary>
		/// Loads the XML definition registered under "DomainManager" and hands each DomainManager
		/// element it reaches to the ReadXml(XmlTextReader) overload. It returns at once when no
		/// definition exists or its text is empty. The reader stops at the first end tag it meets.
		/// </summary>
		public void ReadXml()
		{
			string className = "DomainManager";
			// The view manager supplies the definition as an object whose XmlDef property holds
			// the raw XML text.
			AlfaXmlObject xmlDef = (AlfaXmlObject)Cntx.ModelSource.ViewManager.GetXmlObjectDef(className);
			if (xmlDef == null || xmlDef.XmlDef == "")
				return;
			MemoryStream ms = null;
			XmlTextReader reader = null;
			try
			{
				// The string is written into a memory stream so that XmlTextReader can parse it as
				// a stream.
				ms = new MemoryStream();
				StreamWriter writer = new StreamWriter(ms);
				writer.Write(xmlDef.XmlDef);
				// Flush pushes the buffered text into the stream; without it the stream could
				// still be empty when parsing starts.
				writer.Flush();
				// Writing leaves the position at the end of the stream, so it must be rewound or
				// the reader would find no content.
				ms.Position = 0;
				reader = new XmlTextReader(ms);
				// With no resolver, external DTDs and entities are not fetched while the text is
				// parsed.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "DomainManager")
						{
							ReadXml(reader);
						}
					}
					else if (reader.NodeType == XmlNodeType.EndElement)
						break;
				}
			}
			finally
			{
				// The memory stream is closed in finally, so it is released even when parsing
				// throws.
				if (ms != null)
					ms.Close();
			};
		}

		/// <summary>
		/// Returns the Name rows of aClass whose Domain reference contains aDomainRef, optionally
		/// limited to one stereotype and given an icon column. It returns null when aClass has no
		/// Domain property or that property is static, not persistent, or not a reference.
		/// </summary>
		public AlfaDataSet GetDomainSubNodes(AlfaReference aDomainRef, AlfaClass aClass, string aStereotypeName, bool bWithIcon)
		{
			AlfaProperty prop = aClass.GetProperty("Domain");
			if (prop == null || prop.IsStatic || !prop.IsPersistent || prop.Type != AlfaValueType.Reference)
				return null;
			string showProps = "Name";
			string sortProps = "Name";
			// The version is shown and sorted after the name, so two versions of the same object
			// stay next to each other.
			if (aClass.HasProperty("Version"))
			{
				showProps += ",Version";
				sortProps += ",Version";
			}
			// For classes with a level, the column list is replaced completely, which drops
			// Version, and rows are ordered by the numeric level alone.
			if (aClass.HasProperty("LevelIDNum"))
			{
				showProps = "LevelIDNum,LevelID,Name";
				sortProps = "LevelIDNum";
			}
			if (bWithIcon)
			{
				showProps = ExplorerManager.AdjoinIconProperty(Cntx, aClass.Name, showProps);
			}
			AlfaSql sql = new AlfaSql(aClass.Name, showProps, sortProps);
			// The reference is put between quotes as its string form; CONTAINS also matches when
			// Domain holds several references.
			sql.Where = "Domain CONTAINS '" + aDomainRef + "'";
			// An empty stereotype name means no stereotype filter. The filter is also skipped when
			// the class has no Stereotype property.
			if (aStereotypeName != "" && aClass.HasProperty("Stereotype"))
			{
				// Single quotes are doubled so the name stays inside the SQL literal, e.g. a'b
				// becomes a''b.
				aStereotypeName = aStereotypeName.Replace("'", "''");
				// The framework's SQL writes conditions in prefix form: "(AND x y)" requires both
				// the domain condition and the stereotype match.
				sql.Where = "(AND " + sql.Where + " Stereotype like '" + aStereotypeName + "' )";
			}
			AlfaDataSet dsNode = Cntx.GetDataSet(sql);
			// The numeric level is needed only for sorting and is dropped before the rows are
			// shown.
			dsNode.RemoveColumn("LevelIDNum");
			// Merges Version into the Name column with " v." between them, so one display column
			// carries both values.
			if (dsNode.Columns.Contains("Version"))
				dsNode.JoinColumns("Name,Version", "Name", " v.");
			// Puts the level text in front of the name, separated by a space.
			if (dsNode.Columns.Contains("LevelID"))
				dsNode.JoinColumns("LevelID,Name", "Name", " ");
			if (bWithIcon)
			{
				ExplorerManager.AdjoinIconColumn(dsNode);
			}
			return dsNode;
		}


		/// <summary>
		/// Holds the class names that CreateGlossary builds glossary items for. The ObjectTypes
		/// property returns this same array.
		/// </summary>
		private AlfaStrArray objectTypes = new AlfaStrArray();
		public AlfaStrArray ObjectTypes
		{
			get
			{
				return objectTypes;
			}
		}

		/// <summary>
		/// Reads the domain's AssociatedObjects references and filters them by the class id of
		/// aClassName through RemoveIfClass. An empty array is returned as it is, without looking
		/// up the class.
		/// </summary>
		public AlfaRefArray GetAssociatedObjectsByClass(AlfaReference aDomainRef, string aClassName)
		{
			AlfaRefArray refs = Cntx.GetRefArrayValue(aDomainRef, "AssociatedObjects");
			if (refs.Count == 0)
				return refs;
			int classId = Cntx.GetClassId(aClassName);
			refs.RemoveIfClass(classId, false);
			return refs;
		}
		/// <summary>
		/// Decides whether associated objects are included from the AllowAssociatedObjects flag of
		/// the domain's stereotype. A domain without a stereotype gets false, then the call goes on
		/// to the overload that takes the flag.
		/// </summary>
		public AlfaDataSet GetDomainObjectsDataSet(AlfaReference aDomain, string aClassName, AlfaReference aSolDomain = null, AlfaProperty prop = null)
		{
			ArtifactStereotype art = GetObjectStereotype(aDomain);
			bool bAssoc = false;
			if (art != null)
				bAssoc = art.GetBoolProperty("AllowAssociatedObjects");
			return GetDomainObjectsDataSet(aDomain, aClassName, bAssoc, aSolDomain, prop);
		}
		/// <summary>
		/// Central entry point for one class or use-case name. A "CustomReferences_" name is passed
		/// to GetCustomDomainObjectsDataSet. A name that is no class but parses as a UseCaseTypes
		/// value goes to the use-case overload. Any other class must have a global Domain property
		/// and is queried through it.
		/// </summary>
		public AlfaDataSet GetDomainObjectsDataSet(AlfaReference aDomain, string aClassName, bool bAssoc, AlfaReference aSolDomain = null, AlfaProperty prop = null)
		{
			if (aClassName.StartsWith("CustomReferences_"))
			{
				// The prefix is removed and only the text before the first comma is kept, e.g.
				// "CustomReferences_Application,X" gives "Application".
				aClassName = aClassName.Replace("CustomReferences_", "");
				aClassName = aClassName.Split(',')[0];
				AlfaClass aClass1 = Cntx.FindClassByName(aClassName);
				return GetCustomDomainObjectsDataSet(aDomain, aClass1, prop, bAssoc);
			}
			AlfaClass aClass = Cntx.FindClassByName(aClassName);
			if (aClass == null)
			{
				// The two policy use cases are not class names themselves, so they are resolved to
				// the ITPolicy class that holds their rows.
				if (aClassName == DomainPlanManager.UseCaseTypes.AffectingPolicies.ToString() || aClassName == DomainPlanManager.UseCaseTypes.ImplementedPolicies.ToString())
				{
					aClass = Cntx.FindClassByName("ITPolicy");
				}
				if (aClass == null)
					return null;
			}
			if (!aClass.GlobalProperties.Contains("Domain"))
			{
				// Classes without a Domain property can still be listed when the name is a use
				// case; the use-case overload then finds the objects through link classes.
				if (Enum.TryParse(aClassName, out DomainPlanManager.UseCaseTypes useCase))
				{
					return GetDomainObjectsDataSet(aDomain, aSolDomain, aClass, bAssoc, useCase);
				}
				return null;
			}
			AlfaStrArray props = new AlfaStrArray("Name");
			if (aClass.HasProperty("Version"))
				props.Add("Version");
			if (aClass.HasProperty("LevelIDNum"))
			{
				props.Insert(0, "LevelIDNum");
				props.Insert(0, "LevelID");
			}
			// Each column is qualified with the class name so it cannot clash with the joined
			// Domain.Name, e.g. Name,Version becomes Application.Name,Application.Version.
			props.AddPrefix(aClass + ".");
			props.Add("Domain.Name");
			if (!aClass.GlobalProperties.Contains("Domain"))
				return null;

			AlfaSql sql = new AlfaSql(aClassName, props.ToCommaString(), props.ToCommaString());
			// A left join keeps every object of the class, and Domain.Name is filled from the
			// domain row the object points to.
			sql.Join = "LEFTJOIN Domain ON Domain.REFSTR = " + aClassName + ".Domain";
			sql.Where = aClassName + ".Domain CONTAINS '" + aDomain + "'";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// All rows of the first query are marked Primary so the associated rows added below
			// can be told apart from them.
			for (int i = 0; i < ds.Count; i++)
				ds[i].Category = "Primary";
			if (bAssoc)
			{
				AlfaRefArray refs = GetAssociatedObjectsByClass(aDomain, aClassName);
				if (refs.Count > 0)
				{
					sql = new AlfaSql(aClassName, props.ToCommaString(), props.ToCommaString());
					sql.Join = "LEFTJOIN Domain ON Domain.REFSTR = " + aClassName + ".Domain";
					// Builds one OR condition over all associated references, e.g. "(OR
					// Application.REFSTR = 'r1' Application.REFSTR = 'r2')" for two references r1
					// and r2.
					sql.Where = "(OR";
					for (int i = 0; i < refs.Count; i++)
						sql.Where += " " + aClassName + ".REFSTR = '" + refs[i] + "'";
					sql.Where += ")";
					AlfaDataSet ds2 = Cntx.GetDataSet(sql);
					if (ds2.Count > 0)
					{
						for (int i = 0; i < ds2.Count; i++)
							ds2[i].Category = "Associated";
						ds.AddDataSet(ds2, false);
					}
				}
			}
			// The column names carry the class prefix here, so the checks and merges use qualified
			// names, unlike GetDomainSubNodes.
			if (ds.Columns.Contains(aClassName + ".Version"))
				ds.JoinColumns(aClassName + ".Name," + aClassName + ".Version", aClassName + ".Name", " v.");
			if (ds.Columns.Contains(aClassName + ".LevelIDNum"))
			{
				ds.JoinColumns(aClassName + ".LevelID," + aClassName + ".Name", aClassName + ".Name", " ");
				ds.RemoveColumn(aClassName + ".LevelIDNum");
			}
			return ds;
		}

		/// <summary>
		/// Variant of the domain query in which the reference to the domain is held in the property
		/// prop rather than in Domain. A null class or property gives an empty data set with the
		/// expected columns. Exceptions are logged, not rethrown, and the method then returns
		/// whatever dsAll held.
		/// </summary>
		public AlfaDataSet GetCustomDomainObjectsDataSet(AlfaReference aDomain, AlfaClass aClass, AlfaProperty prop, bool bAssoc)
		{
			AlfaDataSet dsAll = null;
			try
			{
				if (aClass == null || prop == null)
				{
					// With no class, the column list falls back to the unqualified
					// "Name,Domain.Name".
					return new AlfaDataSet((aClass != null ? aClass.Name + "." : "") + "Name,Domain.Name");
				}
				string aClassName = aClass.Name;

				AlfaStrArray props = new AlfaStrArray();
				// Name is included only if the class has it; classes without one get a Name column
				// filled further down.
				if (aClass.HasProperty("Name"))
					props.Add("Name");
				if (aClass.HasProperty("Version"))
					props.Add("Version");
				if (aClass.HasProperty("LevelIDNum"))
				{
					props.Insert(0, "LevelIDNum");
					props.Insert(0, "LevelID");
				}
				props.AddPrefix(aClass + ".");
				props.Add("Domain.Name");

				string aDomainPropName = prop.Name; ;


				AlfaSql sql = new AlfaSql(aClassName, props.ToCommaString(), props.ToCommaString());
				// Both the join and the filter use the custom property, so Domain.Name shows the
				// domain that this property refers to.
				sql.Join = "LEFTJOIN Domain ON Domain.REFSTR = " + aClassName + "." + aDomainPropName;

				sql.Where = aClassName + "." + aDomainPropName + " CONTAINS '" + aDomain + "'";

				AlfaDataSet dsTmp = Cntx.GetDataSet(sql);
				for (int i = 0; i < dsTmp.Count; i++)
					dsTmp[i].Category = "Primary";

				if (bAssoc)
				{
					AlfaRefArray refs = GetAssociatedObjectsByClass(aDomain, aClassName);
					if (refs.Count > 0)
					{
						sql = new AlfaSql(aClassName, props.ToCommaString(), props.ToCommaString());
						sql.Join = "LEFTJOIN Domain ON Domain.REFSTR = " + aClassName + "." + aDomainPropName;
						sql.Where = "(OR";
						for (int i = 0; i < refs.Count; i++)
						{
							sql.Where += " " + aClassName + ".REFSTR = '" + refs[i] + "'";
						}
						sql.Where += ")";
						AlfaDataSet ds2 = Cntx.GetDataSet(sql);
						if (ds2.Count > 0)
						{
							for (int i = 0; i < ds2.Count; i++)
								ds2[i].Category = "Associated";
							dsTmp.AddDataSet(ds2, false);
						}
					}
				}

				// dsAll is always null at this point, so it simply takes the result of the query.
				if (dsAll == null)
				{
					dsAll = dsTmp;
				}
				else
				{
					dsAll.AddDataSet(dsTmp, false);
				}


				if (dsAll != null)
				{
					// RemoveDuplications returns a data set that replaces dsAll, so objects found
					// by both queries are cut back to unique rows.
					dsAll = dsAll.RemoveDuplications();
					// Classes without a Name property get a display column filled with each row's
					// reference text, so callers can always read "<Class>.Name".
					if (!dsAll.Columns.Contains(aClassName + ".Name"))
					{
						dsAll.AddColumn(aClassName + ".Name", AlfaValueType.Text, true);
						for (int i = 0; i < dsAll.Count; i++)
						{
							dsAll.PutValue(i, aClassName + ".Name", dsAll[i].Reference.ToString());
						}
					}
					if (dsAll.Columns.Contains(aClassName + ".Version"))
					{
						dsAll.JoinColumns(aClassName + ".Name," + aClassName + ".Version", aClassName + ".Name", " v.");
					}
					if (dsAll.Columns.Contains(aClassName + ".LevelIDNum"))
					{
						dsAll.JoinColumns(aClassName + ".LevelID," + aClassName + ".Name", aClassName + ".Name", " ");
						dsAll.RemoveColumn(aClassName + ".LevelIDNum");
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged only; the caller receives null or a partly built set instead
				// of an exception.
				LogHelper.WriteError(LogSubjects.Application, ex.Message, ex);
			}

			return dsAll;
		}


		/// <summary>
		/// Lists objects of aClassName whose property aDomainPropName contains aDomain, optionally
		/// ANDed with an extra filter expression. Associated objects are added under the same
		/// filter. Used by the use cases that link objects to a domain through properties such as
		/// XObjects2Refs, Object or XObject.
		/// </summary>
		private AlfaDataSet GetDomainObjectsDataSetNoDomainProp(AlfaReference aDomain, bool bAssoc, AlfaStrArray aShowProps, string aClassName, string aDomainPropName, string filter = "")
		{
			AlfaSql sql = new AlfaSql(aClassName, aShowProps.ToString(), aShowProps.ToCommaString());
			sql.Join = "LEFTJOIN Domain ON Domain.REFSTR = " + aClassName + "." + aDomainPropName;
			if (!string.IsNullOrEmpty(filter))
			{
				// The opening "(AND filter" is closed after the domain condition, e.g. "(AND f
				// C.P CONTAINS r )" where f is the filter text and r the quoted reference.
				sql.Where = "(AND " + filter + " ";
			}
			// ToSqlString supplies the reference already formatted as an SQL value, so no quotes
			// are added here.
			sql.Where += $" { aClassName }.{ aDomainPropName} CONTAINS { aDomain.ToSqlString()} ";

			if (!string.IsNullOrEmpty(filter))
			{
				sql.Where += ")";
			}

			AlfaDataSet ds = Cntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
				ds[i].Category = "Primary";

			if (bAssoc)
			{
				AlfaRefArray refs = GetAssociatedObjectsByClass(aDomain, aClassName);
				if (refs.Count > 0)
				{
					sql = new AlfaSql(aClassName, aShowProps.ToString(), aShowProps.ToString());
					sql.Join = "LEFTJOIN Domain ON Domain.REFSTR = " + aClassName + "." + aDomainPropName;
					// Where is reset because sql is a new object and the text is appended to
					// below.
					sql.Where = "";
					if (!string.IsNullOrEmpty(filter))
					{
						sql.Where = "(AND " + filter + " ";
					}
					// Gives "(AND f  (OR ...))" with a filter and " (OR ...)" without one.
					sql.Where += " (OR";
					for (int i = 0; i < refs.Count; i++)
						sql.Where += " " + aClassName + ".REFSTR = '" + refs[i] + "'";
					sql.Where += ")";
					if (!string.IsNullOrEmpty(filter))
					{
						sql.Where += ")";
					}

					AlfaDataSet ds2 = Cntx.GetDataSet(sql);
					if (ds2.Count > 0)
					{
						for (int i = 0; i < ds2.Count; i++)
							ds2[i].Category = "Associated";
						ds.AddDataSet(ds2, false);
					}
				}
			}
			return ds;
		}

		/// <summary>
		/// Lists link objects of aClassName whose XObject contains the domain and whose YObject and
		/// Object are both set. The left joins to Application, OrgaUnit and MarketProduct let the
		/// show columns read values from the linked objects.
		/// </summary>
		private AlfaDataSet GetDomainObjectsDataSet_BusinessSupport(AlfaReference aDomain, bool bAssoc, AlfaStrArray aShowProps, string aClassName = "BusinessSupport")
		{
			AlfaSql sql = new AlfaSql(aClassName, aShowProps.ToString(), aShowProps.ToString());
			sql.Join = $"LEFTJOIN Domain ON Domain.REFSTR = { aClassName}.XObject" +
				$" LeftJoin Application ON { aClassName}.Object = Application.RefStr" +
				$" LeftJoin OrgaUnit ON { aClassName}.YObject = OrgaUnit.RefStr" +
				$" LeftJoin MarketProduct ON { aClassName}.YObject = MarketProduct.RefStr";
			// Three conditions in one AND: the link belongs to the domain, and both ends of the
			// link are filled.
			sql.Where = $"(AND { aClassName}.XObject Contains { aDomain.ToSqlString()} { aClassName}.YObject IS NOT NULL { aClassName}.Object IS NOT NULL)";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
				ds[i].Category = "Primary";

			if (bAssoc)
			{
				AlfaRefArray refs = GetAssociatedObjectsByClass(aDomain, aClassName);
				if (refs.Count > 0)
				{
					sql = new AlfaSql(aClassName, aShowProps.ToString(), aShowProps.ToString());
					sql.Join = $"LEFTJOIN Domain ON Domain.REFSTR = { aClassName}.XObject" +
				$" LeftJoin Application ON { aClassName}.Object = Application.RefStr" +
				$" LeftJoin OrgaUnit ON { aClassName}.YObject = OrgaUnit.RefStr" +
				$" LeftJoin MarketProduct ON { aClassName}.YObject = MarketProduct.RefStr";
					sql.Where = "(OR";
					for (int i = 0; i < refs.Count; i++)
						sql.Where += " " + aClassName + ".REFSTR = '" + refs[i] + "'";
					sql.Where += ")";
					AlfaDataSet ds2 = Cntx.GetDataSet(sql);
					if (ds2.Count > 0)
					{
						for (int i = 0; i < ds2.Count; i++)
							ds2[i].Category = "Associated";
						ds.AddDataSet(ds2, false);
					}
				}
			}
			return ds;
		}

		/// <summary>
		/// Lists the user groups named in ResponsibleUserGroups of aSolProj, each labelled with the
		/// project's Name in a Domain.Name column. With no groups it returns an empty set whose
		/// columns are the show columns, Domain.Name included.
		/// </summary>
		private AlfaDataSet GetDomainObjectsDataSet_AuthorizedUserGroups(AlfaReference aSolProj, bool bAssoc, AlfaStrArray aShowProps)
		{
			AlfaRefArray refs = Cntx.GetRefArrayValue(aSolProj, "ResponsibleUserGroups");
			if (refs.Count == 0)
				return new AlfaDataSet(aShowProps.ToString());

			// Domain.Name is removed from the caller's array because user groups are selected by
			// reference with no join to a domain. The only shown caller does not use the array
			// afterwards.
			aShowProps.Remove("Domain.Name");
			// AlfaSelectSql selects the given references directly, so the "UserGroup." prefix is
			// removed from the column names.
			AlfaSelectSql sql = new AlfaSelectSql("UserGroup", refs, aShowProps.ToString().Replace("UserGroup.", ""), aShowProps.ToString().Replace("UserGroup.", ""));
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// The column is added and filled by hand so the result has the same Domain.Name column
			// as the other use cases.
			ds.AddColumn("Domain.Name", AlfaValueType.Text, true);
			AlfaValue domainName = Cntx.GetValue(aSolProj, "Name");
			for (int i = 0; i < ds.Count; i++)
			{
				ds[i].Category = "Primary";
				ds.PutValue(i, "Domain.Name", domainName);
			}
			if (bAssoc)
			{
				AlfaRefArray refs2 = GetAssociatedObjectsByClass(aSolProj, "UserGroup");
				if (refs2.Count > 0)
				{
					sql = new AlfaSelectSql("UserGroup", refs2, aShowProps.ToString().Replace("UserGroup.", ""), aShowProps.ToString().Replace("UserGroup.", ""));
					AlfaDataSet ds2 = Cntx.GetDataSet(sql);
					ds2.AddColumn("Domain.Name", AlfaValueType.Text, true);
					if (ds2.Count > 0)
					{
						for (int i = 0; i < ds2.Count; i++)
						{
							ds2[i].Category = "Associated";
							ds2.PutValue(i, "Domain.Name", domainName);
						}
						ds.AddDataSet(ds2, false);
					}
				}
			}
			return ds;
		}

		/// <summary>
		/// Lists objects of mainClassName that are tied to the domain through a link class
		/// aClassNameTmp. The link's mainClassProp points to the object and its aDomainProp
		/// contains the domain. For AffectingPolicies, for example, main ITPolicy is joined on
		/// ITPolicyArch.Policy and filtered by ITPolicyArch.Object and ITPolicyArch.Type = 'Is
		/// Affected'.
		/// </summary>
		private AlfaDataSet GetDomainObjectsDataSetArch(AlfaReference aDomain, bool bAssoc, AlfaStrArray aShowProps, string aClassNameTmp, string aDomainProp, string mainClassName, string mainClassProp, string filter = "")
		{
			AlfaSql sql = new AlfaSql(mainClassName, aShowProps.ToCommaString(), aShowProps.ToCommaString());
			// The first join connects each main object to its link rows; the second follows the
			// link's domain property to read Domain.Name.
			sql.Join = " LEFTJOIN " + aClassNameTmp + " ON " + mainClassName + ".REFSTR = " + aClassNameTmp + "." + mainClassProp;
			sql.Join += " LEFTJOIN Domain ON Domain.REFSTR = " + aClassNameTmp + "." + aDomainProp;
			if (!string.IsNullOrEmpty(filter))
			{
				sql.Where = "(AND " + filter + " ";
			}

			// The reference is quoted here, not passed through ToSqlString as in the other
			// helpers.
			sql.Where += $"{aClassNameTmp}.{aDomainProp} CONTAINS '{aDomain}'";
			if (!string.IsNullOrEmpty(filter))
			{
				sql.Where += " ) ";
			}
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
				ds[i].Category = "Primary";
			if (bAssoc)
			{
				// Associated objects are taken for the main class and matched through the link's
				// pointer to the object, not through the object's own REFSTR.
				AlfaRefArray refs = GetAssociatedObjectsByClass(aDomain, mainClassName);
				if (refs.Count > 0)
				{
					sql = new AlfaSql(mainClassName, aShowProps.ToCommaString(), aShowProps.ToCommaString());
					sql.Join = " LEFTJOIN " + aClassNameTmp + " ON " + mainClassName + ".REFSTR = " + aClassNameTmp + "." + mainClassProp;
					sql.Join += " LEFTJOIN Domain ON Domain.REFSTR = " + aClassNameTmp + "." + aDomainProp;
					sql.Where = "";
					if (!string.IsNullOrEmpty(filter))
					{
						sql.Where = "(AND " + filter + " ";
					}
					sql.Where += "(OR";
					for (int i = 0; i < refs.Count; i++)
					{
						sql.Where += $" {aClassNameTmp}.{mainClassProp} = '{refs[i]}'";
					}
					sql.Where += ")";

					if (!string.IsNullOrEmpty(filter))
					{
						sql.Where += " ) ";
					}

					AlfaDataSet ds2 = Cntx.GetDataSet(sql);

					if (ds2.Count > 0)
					{
						for (int i = 0; i < ds2.Count; i++)
							ds2[i].Category = "Associated";
						ds.AddDataSet(ds2, false);
					}
				}
			}
			return ds;
		}
		/// <summary>
		/// Maps a use case to its query helper and the link class, property and filter that helper
		/// needs. It returns null for a null class or an unlisted use case. Results are
		/// de-duplicated, then Version and LevelID are merged into the Name column.
		/// </summary>
		public AlfaDataSet GetDomainObjectsDataSet(AlfaReference aDomain, AlfaReference aSolDomain, AlfaClass aClass, bool bAssoc, DomainPlanManager.UseCaseTypes useCase)
		{
			AlfaDataSet dsAll = null;
			try
			{
				if (aClass == null)
				{
					return null;
				}
				string aClassName = aClass.Name;

				// Show columns are built as in the Domain-property path, so callers see the same
				// column layout whichever use case was chosen.
				AlfaStrArray props = new AlfaStrArray("Name");
				if (aClass.HasProperty("Version"))
					props.Add("Version");
				if (aClass.HasProperty("LevelIDNum"))
				{
					props.Insert(0, "LevelIDNum");
					props.Insert(0, "LevelID");
				}
				props.AddPrefix(aClass + ".");
				props.Add("Domain.Name");
				AlfaDataSet ds;
				if (useCase == DomainPlanManager.UseCaseTypes.Demand)
				{
					// Demand objects are found through DemandArch rows whose Object contains the
					// domain and whose property named after the class points to the object.
					ds = GetDomainObjectsDataSetArch(aDomain, bAssoc, props, "DemandArch", "Object", aClassName, aClassName);
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.ITStrategyMap)
				{
					ds = GetDomainObjectsDataSetNoDomainProp(aDomain, bAssoc, props, aClassName, "XObjects2Refs");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.ITMasterPlanMap)
				{
					ds = GetDomainObjectsDataSetNoDomainProp(aDomain, bAssoc, props, aClassName, "XObjects2Refs");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.BusinessSupport)
				{
					ds = GetDomainObjectsDataSet_BusinessSupport(aDomain, bAssoc, props, aClassName);
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.Project)
				{
					// Project uses the ProjectArch link, but only links of Type 'Input'.
					ds = GetDomainObjectsDataSetArch(aDomain, bAssoc, props, "ProjectArch", "Object", aClassName, aClassName, " ProjectArch.Type = 'Input' ");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.Role)
				{
					// Role and UserGroup are looked up from aSolDomain, not aDomain, so callers
					// must pass the solution domain for these two cases.
					ds = GetDomainObjectsDataSetNoDomainProp(aSolDomain, bAssoc, props, aClassName, "Object");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.ITSolutionMap)
				{
					ds = GetDomainObjectsDataSetNoDomainProp(aDomain, bAssoc, props, aClassName, "XObjects2Refs");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.StrategicBusinessSupport)
				{
					ds = GetDomainObjectsDataSet_BusinessSupport(aDomain, bAssoc, props, aClassName);
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.TacticalBusinessSupport)
				{
					ds = GetDomainObjectsDataSet_BusinessSupport(aDomain, bAssoc, props, aClassName);
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.ValueNode)
				{
					ds = GetDomainObjectsDataSetArch(aDomain, bAssoc, props, "ValueNodeArch", "Object", aClassName, aClassName);
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.AffectingPolicies)
				{
					ds = GetDomainObjectsDataSetArch(aDomain, bAssoc, props, "ITPolicyArch", "Object", "ITPolicy", "Policy", " ITPolicyArch.Type = 'Is Affected' ");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.ImplementedPolicies)
				{
					ds = GetDomainObjectsDataSetArch(aDomain, bAssoc, props, "ITPolicyArch", "Object", "ITPolicy", "Policy", " ITPolicyArch.Type = 'Implements' ");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.BusinessAppraisal)
				{
					ds = GetDomainObjectsDataSetNoDomainProp(aDomain, bAssoc, props, aClassName, "XObject");
				}
				else if (useCase == DomainPlanManager.UseCaseTypes.UserGroup)
				{
					ds = GetDomainObjectsDataSet_AuthorizedUserGroups(aSolDomain, bAssoc, props);
				}
				else
				{
					return null;
				}
				// dsAll is assigned only after the helper returns, so an exception inside the
				// helper leads to a null result.
				dsAll = ds;

				if (dsAll != null)
				{
					dsAll = dsAll.RemoveDuplications();
					if (dsAll.Columns.Contains(aClassName + ".Version"))
					{
						dsAll.JoinColumns(aClassName + ".Name," + aClassName + ".Version", aClassName + ".Name", " v.");
					}
					if (dsAll.Columns.Contains(aClassName + ".LevelIDNum"))
					{
						dsAll.JoinColumns(aClassName + ".LevelID," + aClassName + ".Name", aClassName + ".Name", " ");
						dsAll.RemoveColumn(aClassName + ".LevelIDNum");
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown; callers must handle a null result.
				LogHelper.WriteError(LogSubjects.Application, ex.Message, ex);
			}

			return dsAll;
		}

		#region "Glossary"
		/// <summary>
		/// Names the search group used both when the glossary index is deleted and when it is
		/// built. CreateGlossary throws if no group of this name exists.
		/// </summary>
		public static string GlossarySearchGroup = "Domain Glossary";
		/// <summary>
		/// Searches the domain's glossary items by alias across six artifact classes, one
		/// inner-joined query per class. Each class's display name is merged into one ObjectName
		/// column. aMaxRecCount of -1 means no limit. Otherwise each query is capped on its own and
		/// the method returns once the running total reaches the cap. So a cap of 10 with 6
		/// ICTObject rows and 10 Application rows returns 16.
		/// </summary>
		public AlfaDataSet GetGlossaryDataSet(AlfaReference aDomainRef, string aSearchStr, string aShowProps, string aSortProps, int aMaxRecCount)
		{
			// An empty search text becomes "%", so the LIKE condition matches every alias.
			if (aSearchStr == "")
				aSearchStr = "%";

			AlfaClass baseClass = Cntx.ModelSource.FindClassByName("GlossaryItem");
			// ArtifactReference and ArtifactClassName are always shown, because callers such as
			// CreateUpdateClassGlossaryItems read the artifact reference from the result.
			if (aShowProps != "")
				aShowProps += ",ArtifactReference,ArtifactClassName";
			else
				aShowProps = "ArtifactReference,ArtifactClassName";

			if (aSortProps != "")
				aSortProps += ",ArtifactClassName";
			else
				aSortProps = "ArtifactClassName";

			AlfaStrArray alfaSearchStrArray = new AlfaStrArray(aShowProps, ',');
			for (int i = 0; i < alfaSearchStrArray.Count; i++)
			{
				alfaSearchStrArray[i] = "GlossaryItem." + alfaSearchStrArray[i];
			}
			aShowProps = alfaSearchStrArray.ToCommaString();
			alfaSearchStrArray = new AlfaStrArray(aSortProps, ',');
			// Runs backwards so RemoveAt does not shift entries that have not been checked yet.
			// Sort columns that are not sortable are dropped before they are qualified.
			for (int i = alfaSearchStrArray.Count - 1; i >= 0; i--)
			{
				if (!baseClass.GetProperty(alfaSearchStrArray[i]).IsSortable)
				{
					alfaSearchStrArray.RemoveAt(i);
				}
			}
			for (int i = 0; i < alfaSearchStrArray.Count; i++)
			{
				alfaSearchStrArray[i] = "GlossaryItem." + alfaSearchStrArray[i];
			}
			aSortProps = alfaSearchStrArray.ToCommaString();
			string showProps = aShowProps + ",ICTObject.Name";
			AlfaSql sql = new AlfaSql("GlossaryItem", showProps, aSortProps);
			sql.MaxRecCount = aMaxRecCount;
			// The inner join keeps only items whose artifact is an ICTObject; each later query
			// does the same for its own class.
			sql.Join = "InnerJoin ICTObject ON ICTObject.RefStr = GlossaryItem.ArtifactReference";
			// The search text goes through AlfaSql.GetSqlString before it is quoted; the domain
			// reference is inserted as its string form.
			sql.Where = "(AND GlossaryItem.Glossary Contains '" + aDomainRef + "' GlossaryItem.Alias like '" + AlfaSql.GetSqlString(aSearchStr) + "')";
			AlfaDataSet ds1 = Cntx.GetDataSet(sql);
			ds1.RenameColumn("ICTObject.Name", "ObjectName");
			// This early exit returns before the first Sort call, so the rows keep the query's own
			// order.
			if (aMaxRecCount != -1 && ds1.Count >= aMaxRecCount)
				return ds1;
			showProps = aShowProps + ",Application.Name,Application.Version";
			sql = new AlfaSql("GlossaryItem", showProps, aSortProps);
			sql.MaxRecCount = aMaxRecCount;
			sql.Join = "InnerJoin Application ON Application.RefStr = GlossaryItem.ArtifactReference";
			sql.Where = "(AND GlossaryItem.Glossary Contains '" + aDomainRef + "' GlossaryItem.Alias like '" + AlfaSql.GetSqlString(aSearchStr) + "')";
			AlfaDataSet ds2 = Cntx.GetDataSet(sql);
			// Application names and versions are merged into a single column before it is renamed,
			// so ObjectName holds both.
			ds2.JoinColumns("Application.Name,Application.Version", "Application.Name");
			ds2.RenameColumn("Application.Name", "ObjectName");
			ds1.AddDataSet(ds2, false);
			if (aMaxRecCount != -1 && ds1.Count >= aMaxRecCount)
			{
				ds1.Sort();
				return ds1;
			}
			showProps = aShowProps + ",BusinessProcess.LevelID,BusinessProcess.Name";
			sql = new AlfaSql("GlossaryItem", showProps, aSortProps);
			sql.MaxRecCount = aMaxRecCount;
			sql.Join = "InnerJoin BusinessProcess ON BusinessProcess.RefStr = GlossaryItem.ArtifactReference";
			sql.Where = "(AND GlossaryItem.Glossary Contains '" + aDomainRef + "' GlossaryItem.Alias like '" + AlfaSql.GetSqlString(aSearchStr) + "')";
			ds2 = Cntx.GetDataSet(sql);
			// Business processes show their level text together with the name, as elsewhere in
			// this class.
			ds2.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
			ds2.RenameColumn("BusinessProcess.Name", "ObjectName");
			ds1.AddDataSet(ds2, false);
			if (aMaxRecCount != -1 && ds1.Count >= aMaxRecCount)
			{
				ds1.Sort();
				return ds1;
			}
			showProps = aShowProps + ",BusinessFunction.Name";
			sql = new AlfaSql("GlossaryItem", showProps, aSortProps);
			sql.MaxRecCount = aMaxRecCount;
			sql.Join = "InnerJoin BusinessFunction ON BusinessFunction.RefStr = GlossaryItem.ArtifactReference";
			sql.Where = "(AND GlossaryItem.Glossary Contains '" + aDomainRef + "' GlossaryItem.Alias like '" + AlfaSql.GetSqlString(aSearchStr) + "')";
			ds2 = Cntx.GetDataSet(sql);
			ds2.RenameColumn("BusinessFunction.Name", "ObjectName");
			ds1.AddDataSet(ds2, false);
			if (aMaxRecCount != -1 && ds1.Count >= aMaxRecCount)
			{
				ds1.Sort();
				return ds1;
			}
			showProps = aShowProps + ",BusinessObject.Name";
			sql = new AlfaSql("GlossaryItem", showProps, aSortProps);
			sql.MaxRecCount = aMaxRecCount;
			sql.Join = "InnerJoin BusinessObject ON BusinessObject.RefStr = GlossaryItem.ArtifactReference";
			sql.Where = "(AND GlossaryItem.Glossary Contains '" + aDomainRef + "' GlossaryItem.Alias like '" + AlfaSql.GetSqlString(aSearchStr) + "')";
			ds2 = Cntx.GetDataSet(sql);
			ds2.RenameColumn("BusinessObject.Name", "ObjectName");
			ds1.AddDataSet(ds2, false);
			if (aMaxRecCount != -1 && ds1.Count >= aMaxRecCount)
			{
				ds1.Sort();
				return ds1;
			}
			showProps = aShowProps + ",FunctionalModule.Name";
			sql = new AlfaSql("GlossaryItem", showProps, aSortProps);
			sql.MaxRecCount = aMaxRecCount;
			sql.Join = "InnerJoin FunctionalModule ON FunctionalModule.RefStr = GlossaryItem.ArtifactReference";
			sql.Where = "(AND GlossaryItem.Glossary Contains '" + aDomainRef + "' GlossaryItem.Alias like '" + AlfaSql.GetSqlString(aSearchStr) + "')";
			ds2 = Cntx.GetDataSet(sql);
			ds2.RenameColumn("FunctionalModule.Name", "ObjectName");
			ds1.AddDataSet(ds2, false);
			if (aMaxRecCount != -1 && ds1.Count >= aMaxRecCount)
			{
				ds1.Sort();
				return ds1;
			}
			// Rows from all six queries are sorted together once more, because each query was
			// ordered only within itself.
			ds1.Sort();
			return ds1;
		}
		/// <summary>
		/// Deletes every GlossaryItem of the domain with one SQL delete, then removes the domain's
		/// entry from the glossary search index.
		/// </summary>
		public void ClearGlossary(AlfaReference aDomainRef)
		{
			AlfaDeleteSql sql = new AlfaDeleteSql("GlossaryItem");
			sql.Where = "Glossary Contains '" + aDomainRef + "'";
			Cntx.ModelSource.ExecuteCommandSqlDirect(sql);
			Cntx.ModelSource.SearchManager.DeleteTextSearchIndex(Cntx.ModelSource, DomainManager.GlossarySearchGroup, aDomainRef);
		}
		/// <summary>
		/// Brings the domain's glossary in line with its current objects and returns how many items
		/// were created; deleted items are not counted. The work runs under a lock named after the
		/// domain, released in finally even if it throws. If the search group is missing, it throws
		/// after the items have been created, and the committed items stay in place.
		/// </summary>
		public int CreateGlossary(AlfaReference aDomainRef)
		{
			string lockName = "CreateDomainGlossary_" + aDomainRef;

			int count = 0;
			Cntx.ModelSource.SetLock(lockName);
			try
			{
				// Existing items of all classes are read once, with no limit, before any class is
				// processed. So items created during this run are not in the set and cannot be
				// deleted by a later class in the loop.
				AlfaDataSet ds = GetGlossaryDataSet(aDomainRef, "*", "", "", -1);
				for (int i = 0; i < objectTypes.Count; i++)
				{
					AlfaClass acl = Cntx.FindClassByName(objectTypes[i]);
					// Names in objectTypes for which the model has no class are skipped.
					if (acl == null)
						continue;

					// Associated objects are left out, so only objects that belong to the domain
					// directly get glossary items.
					AlfaDataSet dsClass = GetDomainObjectsDataSet(aDomainRef, acl.Name, false);
					count += CreateUpdateClassGlossaryItems(aDomainRef, ds, dsClass, acl.Name);
				}
			}
			finally
			{
				Cntx.ModelSource.ReleaseLock(lockName);
			};
			AlfaSearchManager sm = Cntx.ModelSource.SearchManager;
			SearchGroup sg = sm.GetSearchGroup(GlossarySearchGroup);
			if (sg == null)
			{
				string s1 = SolTr.Translate("The glossary has been created but an index cannot be generated.");
				string s2 = string.Format(SolTr.Translate("The search group {0} has not been found."), GlossarySearchGroup);
				throw new AlfaSolutionException(s1 + ".\r\n" + s2 + ".");
			}
			// The index is built only after the lock is released and the search group has been
			// found.
			sm.CreateGroupIndex(Cntx.ModelSource, DomainManager.GlossarySearchGroup, aDomainRef);
			return count;
		}

		/// <summary>
		/// Creates an item for each domain object of the class that has none, then deletes each
		/// existing item of this class whose artifact is no longer among the domain objects. Each
		/// create and each delete runs in its own transaction, so one failure does not undo the
		/// rest.
		/// </summary>
		private int CreateUpdateClassGlossaryItems(AlfaReference aDomainRef, AlfaDataSet dsGlossary, AlfaDataSet ds, string aClassName)
		{
			// The artifact references already in the glossary are collected so objects that have
			// an item are not given a second one.
			AlfaRefArray refs = dsGlossary.GetColumnRefArray("GlossaryItem.ArtifactReference");
			int count = 0;
			for (int i = 0; i < ds.Count; i++)
			{
				if (!refs.Contains(ds[i].Reference))
				{
					bool ok = false;
					Cntx.StartTransaction();
					try
					{
						// The alias is the merged display name, e.g. an object named CRM with
						// version 2 gets "CRM v.2".
						string s = ds.GetString(i, aClassName + ".Name");
						CreateGlossaryItem(aDomainRef, ds[i].Reference, s, aClassName);
						count++;
						ok = true;
					}
					finally
					{
						// ok stays false if CreateGlossaryItem throws, so EndTransaction then
						// closes the transaction with false.
						Cntx.EndTransaction(ok);
					}
				}
			}
			int cid = Cntx.GetClassId(aClassName);
			for (int i = 0; i < dsGlossary.Count; i++)
			{
				AlfaReference aobjRef = dsGlossary.GetReference(i, "GlossaryItem.ArtifactReference");
				// The class id check keeps items of other classes untouched, since dsGlossary
				// holds the whole glossary.
				if (aobjRef.ClassId == cid && ds.Rows.IndexOf(aobjRef) == -1)
				{
					bool ok = false;
					Cntx.StartTransaction();
					try
					{
						Cntx.DeleteInstance(dsGlossary[i].Reference);
						ok = true;
					}
					finally
					{
						Cntx.EndTransaction(ok);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Creates a GlossaryItem that records the alias, the glossary domain, the artifact and the
		/// artifact's class name. It does not open a transaction itself;
		/// CreateUpdateClassGlossaryItems wraps each call in one.
		/// </summary>
		public AlfaInstance CreateGlossaryItem(AlfaReference aDomainRef, AlfaReference anObjRef, string anObjImage, string aClassName)
		{
			AlfaInstance gitem = Cntx.CreateInstance("GlossaryItem");
			gitem.PutValue("Alias", anObjImage);
			gitem.PutValue("Glossary", aDomainRef);
			gitem.PutValue("ArtifactReference", anObjRef);
			gitem.PutValue("ArtifactClassName", aClassName);
			return gitem;
		}
		#endregion

		/// <summary>
		/// Returns one row per domain reference with its level and name merged, plus the average
		/// age of its Applications and a picture index chosen from that average. Domains without
		/// counted applications keep Age and PictureIndex empty.
		/// </summary>
		public AlfaDataSet GetDomainAverageAge(AlfaRefArray refs)
		{
			AlfaDataSet ds = Cntx.GetDataSet(refs, "LevelIDNum,LevelID,Name", "LevelIDNum");
			ds.RemoveColumn("LevelIDNum");
			ds.JoinColumns("LevelID,Name", "Name", " ");
			ds.AddColumn("Age", AlfaValueType.Real, false);
			ds.AddColumn("PictureIndex", AlfaValueType.Text, false);
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaSql sql = new AlfaSql("Application", "Domain,StartDate");
				sql.Where = "Domain CONTAINS '" + ds[i].Reference + "'";
				AlfaDataSet ds2 = Cntx.GetDataSet(sql);
				int year = System.DateTime.Today.Year;
				int count = 0;
				int age = 0;
				for (int j = 0; j < ds2.Count; j++)
				{
					DateTime dt = ds2.GetDate(j, "StartDate");
					// Applications with no start date or a start date in the future are left out
					// of the average.
					if (dt == DateTime.MinValue || dt > System.DateTime.Today)
						continue;
					// Age counts the start year itself, so an application started this year counts
					// 1 and one started three years earlier counts 4; those two average 2.5.
					int apage = year - dt.Year + 1;
					age += apage;
					count++;
				}
				if (count > 0)
				{
					double davg = ((double)age) / ((double)count);
					ds.SetValue(i, "Age", davg);
					int pi = 1;
					// Below 1 gives 2, below 5 gives 3, and anything else gives 1; an average of
					// 2.5 gives index 3.
					if (davg < 1)
						pi = 2;
					else
					if (davg < 5)
						pi = 3;
					else
						pi = 1;
					ds.SetValue(i, "PictureIndex", pi.ToString());
				}
			}
			return ds;
		}

		/// <summary>
		/// Returns true when the domain has no stereotype. Otherwise the object's class and
		/// stereotype name must be accepted by the domain stereotype's IsArtifactAllowed.
		/// </summary>
		public bool ValidateObjectDomain(AlfaReference aDomainRef, AlfaReference anObjRef)
		{
			ArtifactStereotype arts = GetObjectStereotype(aDomainRef);
			if (arts == null)
				return true;
			string artName = Cntx.ModelSource.GetClassAndStereotypeName(anObjRef);
			return arts.IsArtifactAllowed(artName);
		}

	}
}
