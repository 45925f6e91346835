/*
 * Represents one node of a parsed query tree and turns that tree into SQL and into readable text.
 * Nodes are linked through the parent/children pair that the constructors and AddChild maintain.
 * Class, join, And/Or and property nodes differ only by their SqlNodeType, which the rendering
 * methods switch on. Before SQL is produced, SetAllClasses or SetClass must resolve class and
 * property metadata top-down, with a reference property handing its target class to its children,
 * and SetParameters must write the parameter values. GetSearchText, GetSearchText40 and
 * GetCompareText then recurse over the tree to build WHERE and join fragments, while the
 * GetPlainText methods render indented query text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using QuanoLix;
using AlfaCore.DataWorkbench;


namespace AlfaCore
{
	/// <summary>
	/// Each node keeps its children in order plus a link to its parent. Its fields fall into two
	/// groups: parsed text (name, propName, the right-side names, typeInfo, values) and resolved
	/// metadata (curClass, curProperty, rightClass, rightProperty). The resolved metadata is filled
	/// only by SetClass or SetAllClasses.
	/// </summary>
	public class AlfaSqlItem
	{
		private AlfaModelSource ms;
		/// <summary>
		/// Chooses the branch taken by Name, Image, the GetPlainText methods and the search
		/// builders. It can be changed through Type, and a change after construction changes how
		/// the same fields are rendered.
		/// </summary>
		private SqlNodeType type;
		/// <summary>
		/// The StringCase and MatchCase setters keep this in step with bMatchCase; Upper pairs with
		/// bMatchCase false.
		/// </summary>
		private SqlStringCase stringCase;

		private AlfaSqlItem parent;
		private AlfaSqlItemArray children = new AlfaSqlItemArray();

		private string op = "";
		private string name = "";
		private string propName = "";

		/// <summary>
		/// One entry per value slot of the operator, each holding a Parameter marker and the
		/// current Val text. BETWEEN is rendered only when there are exactly two entries.
		/// </summary>
		private AlfaSqlItemValueArray val = new AlfaSqlItemValueArray();
		private bool bMatchCase = true;
		/// <summary>
		/// Depth in the tree. The parented constructor sets it to the parent's level plus one, and
		/// the ItemLevel setter renumbers a whole subtree.
		/// </summary>
		private int itemLevel = 0;
		/// <summary>
		/// For reference properties, the first entry names the target class that SetClass and
		/// SetAllClasses look up; when empty it is filled from the property's own TypeInfo. An
		/// entry may carry a second word after a space, which GetTypeInfoPlainString prints.
		/// </summary>
		private AlfaStrArray typeInfo = new AlfaStrArray();
		private object userData;
		/// <summary>
		/// Set by MarkAsDeleted and read by RemoveItemsMarkedAsDeleted; no method here resets it to
		/// false.
		/// </summary>
		private bool bDeleteFlag;

		/// <summary>
		/// For class and join nodes this is the class behind the alias. For property nodes it
		/// depends on the resolver: SetAllClasses stores the owning class, while SetClass stores
		/// the referenced class for a reference property and null for a non-reference one.
		/// </summary>
		private AlfaClass curClass = null;
		private AlfaProperty curProperty = null;

		/// <summary>
		/// Alias of a second class when a property is compared with another class's property
		/// instead of a value. Empty means a value comparison, which is how Image, OperatorValue
		/// and GetSearchText tell the two apart.
		/// </summary>
		private string rightClassName = "";
		private string rightPropName = "";

		private AlfaClass rightClass = null;
		private AlfaProperty rightProperty = null;

		/// <summary>
		/// Creates a parentless Class node; itemLevel stays 0.
		/// </summary>
		public AlfaSqlItem(AlfaModelSource aSource)
		{
			parent = null;
			type = SqlNodeType.Class;
			ms = aSource;
		}

		/// <summary>
		/// The node adds itself to the parent's children here, so callers must not add it again.
		/// With a null parent it becomes a detached root at level 0.
		/// </summary>
		public AlfaSqlItem(AlfaModelSource aSource, AlfaSqlItem aParent, SqlNodeType aType)
		{
			type = aType;
			ms = aSource;
			parent = aParent;
			if (parent != null)
			{
				parent.children.Add(this);
				itemLevel = parent.itemLevel + 1;
			}
		}

		/// <summary>
		/// Deep copy detached from any parent: text fields, values and type info are duplicated,
		/// and each child is rebuilt through AddChild so the copies hang under this node. Resolved
		/// metadata (curClass, curProperty, rightClass, rightProperty), userData, the delete flag
		/// and bMatchCase keep their defaults. The copy therefore needs SetAllClasses or SetClass
		/// again before SQL is built from it. The copied operator is uppercased, as the Operator
		/// setter would do.
		/// </summary>
		public AlfaSqlItem(AlfaSqlItem anItem)
		{
			name = anItem.name;
			propName = anItem.propName;
			op = anItem.op.ToUpperInvariant();
			rightClassName = anItem.rightClassName;
			rightPropName = anItem.rightPropName;

			val = CopyValues(anItem.val);

			type = anItem.type;
			stringCase = anItem.stringCase;
			ms = anItem.ms;
			parent = null;

			typeInfo.Set(anItem.typeInfo);

			for (int i = 0; i < anItem.children.Count; i++)
				AddChild(anItem.children[i].type).Copy(anItem.children[i]);
		}

		/// <summary>
		/// Splits a dotted path into segments, applies Remove("") to the list, and trims each
		/// segment at its first ')', dropping whatever follows. Example: "Order.Customer)x.Name"
		/// splits into "Order", "Customer)x" and "Name", and the trim turns the middle segment into
		/// "Customer".
		/// </summary>
		public static AlfaStrArray GetItemPath(string anImage)
		{

			AlfaStrArray tmp = new AlfaStrArray(anImage, '.');
			tmp.Remove("");

			for (int i = 0; i < tmp.Count; i++)
			{
				string val = tmp[i];
				int pos    = val.IndexOf(')');
				if (pos != -1)
					tmp[i] = val.Substring(0, pos);
			}
			return tmp;
		}

		/// <summary>
		/// Depth-first search for a property node that has children, which marks a path continued
		/// through a reference. It returns at the first hit; this node itself is examined only
		/// through its parent.
		/// </summary>
		public bool HasReferenceProperty()
		{
			for (int i = 0; i < children.Count; i++)
			{
				AlfaSqlItem ci = children[i];
				if (ci.type == SqlNodeType.Property && ci.children.Count > 0)
				{// indicates "path.reference"
					return true;
				}

				if (ci.HasReferenceProperty())
					return true;
			}

			return false;
		}

		// make deep copy!!
		public void Copy(AlfaSqlItem anItem)
		{
			// Copies into an existing node without touching its parent or itemLevel. The copied
			// children are appended, so any children already present stay in front of them. As in
			// the copy constructor, resolved metadata is not copied.
			name = anItem.name;
			propName = anItem.propName;
			rightClassName = anItem.rightClassName;
			rightPropName = anItem.rightPropName;
			op = anItem.op.ToUpperInvariant();
			val = CopyValues(anItem.val);

			type = anItem.type;
			stringCase = anItem.stringCase;
			ms = anItem.ms;

			typeInfo = new AlfaStrArray(anItem.typeInfo);

			for (int i = 0; i < anItem.children.Count; i++)
				AddChild(anItem.children[i].type).Copy(anItem.children[i]);
		}

		// Each value is rebuilt from its parameter marker and then given the source's value, so
		// the copy shares no value objects with the source.
		private static AlfaSqlItemValueArray CopyValues(AlfaSqlItemValueArray source)
		{
			AlfaSqlItemValueArray copy = new AlfaSqlItemValueArray();
			for (int i = 0; i < source.Count; i++)
			{
				copy.Add(source[i].Parameter);
				copy[i].Val = source[i].Val;
			}
			return copy;
		}

		// do not remove duplicate names
		public void GetParameterNames(AlfaStrArray parNames)
		{
			// Pre-order walk: this node's markers are adjoined before those of its children, so
			// the resulting order follows the tree.
			var tmp = val.ParameterNames;

			parNames.Adjoin(tmp);

			for (int i = 0; i < children.Count; i++)
			{
				children[i].GetParameterNames(parNames);
			}
		}

		// do not remove duplicate names
		public void GetParameters(AlfaQueryParamArray parameters)
		{
			// Only nodes with at least one marker produce an AlfaQueryParam, which carries all of
			// this node's marker names together with the property and the operator. The walk is
			// pre-order, so parameters appear in tree order.
			var parNames = val.ParameterNames;

			if (parNames.Count > 0)
			{
				// A non-reference property resolved by SetClass has a null curClass, so the class
				// comes from the nearest ancestor that holds one. It stays null if no ancestor
				// does.
				AlfaClass parClass = curClass;
				if(parClass == null)
				{
					var p = GetFirstParentWithClass(this);
					if (p != null)
					{
						parClass = p.Class;
					}
				}
				var par = new AlfaQueryParam(parNames, parClass, curProperty, op);

				parameters.Add(par);
			}

			for (int i = 0; i < children.Count; i++)
			{
				children[i].GetParameters(parameters);
			}
		}

		/// <summary>
		/// Collects, in pre-order, each node whose values name at least one parameter. tmp is
		/// appended to, not cleared.
		/// </summary>
		public void GetNodesWithParameters(AlfaSqlItemArray tmp)
		{
			if (val.ParameterNames.Count > 0)
				tmp.Add(this);

			for (int i = 0; i < children.Count; i++)
			{
				children[i].GetNodesWithParameters(tmp);
			}
		}

		/// <summary>
		/// Looks the property up afresh by propName in curClass, unlike Property, which returns the
		/// value cached during resolution. Returns null when no class is set or the name is
		/// unknown.
		/// </summary>
		public AlfaProperty GetProperty()
		{
			AlfaProperty tmpProp = null;

			if (curClass != null)
			{
				tmpProp = curClass.GetProperty(propName);
			}

			return tmpProp;
		}

		/// <summary>
		/// Flags this node, then climbs while all siblings are flagged. Example: a parent with two
		/// children stays unflagged when the first child is marked; marking the second flags the
		/// parent, which then repeats the check among its own siblings. The test on
		/// parent.bDeleteFlag stops the climb at an ancestor that is already flagged.
		/// </summary>
		public void MarkAsDeleted()
		{
			bDeleteFlag = true;

			if (parent != null && !parent.bDeleteFlag)
			{
				// determine whether all of parents children is marked for delete, if so
				// mark the parent
				bool deleteParent = true;
				for (int i = 0; i < parent.children.Count; i++)
				{
					if (!parent.children[i].bDeleteFlag)
					{
						deleteParent = false;
						break;
					}
				}

				if (deleteParent)
				{
					parent.MarkAsDeleted();
				}
			}
		}

		public void RemoveItemsMarkedAsDeleted()
		{
			// Walks backwards so RemoveAt does not shift entries not yet visited. A flagged child
			// is dropped together with its whole subtree, without descending into it. The node
			// this is called on stays even if it is flagged, because only children are removed.
			for (int i = children.Count - 1; i >= 0; i--)
			{
				if (children[i].bDeleteFlag)
					children.RemoveAt(i);
				else
					children[i].RemoveItemsMarkedAsDeleted();
			}

		}


		/// <summary>
		/// Fills the value slots of property nodes from the collection, keyed by each slot's
		/// Parameter marker. It recurses through every node, so And, Or and class nodes just pass
		/// the call down. With bConvertValues set, values become SQL literals according to the
		/// resolved property type, so the tree must be resolved first.
		/// </summary>
		public void SetParameters(
			NameValueCollection parameters, 
			bool bConvertValues, 
			Func<string, bool> shouldSplitInOperatorExpression = null)
		{
			if (this.Type == SqlNodeType.Property)
			{
				// The default predicate splits every IN parameter. Assigning it once here means
				// the recursion hands the same predicate to all descendants.
				shouldSplitInOperatorExpression ??= paramName => true;
				for (int i = 0; i < this.val.Count; i++)
				{
					string paramName = this.val[i].Parameter;
					string val = parameters[paramName];
					// A marker missing from the collection leaves the slot's previous Val
					// unchanged.
					if (val == null)
						continue;
					// handling op IN values
					if (this.op.Equals("IN") || this.op.Equals("NOT IN"))
					{
						// ContextVar variables (IN should return a list of refs) and system variables stay as they are
						if (!ReportChartViewsSupport.IsRefsContextVarName(paramName) &&
						    shouldSplitInOperatorExpression(paramName) &&
						    paramName != "@BASES" && paramName != ":BASES")
						{
							// String and Path literals get the N prefix; when Property is
							// unresolved the prefix is empty.
							string prefix = this.Property?.Type == AlfaValueType.String || this.Property?.Type == AlfaValueType.Path
								? "N"
								: string.Empty;

							// Each comma-separated part that is not already a quoted literal is
							// escaped with AlfaSql.GetSqlString and wrapped in quotes. Example for
							// a String property: "'x',y" keeps "'x'" as given and turns y into
							// N'y' after escaping. The split ignores quoting, so a comma inside a
							// quoted part splits that part too.
							val = string.Join(",", val.Split(",").Select(val => IsQuotedSqlLiteral(val) ? val : prefix + "'" + AlfaSql.GetSqlString(val) + "'"));
						}
					}
					else if (bConvertValues)
					{
						// Reads Property.Type, so this path needs a resolved property. Types not
						// listed below pass through unconverted.
						switch (this.Property.Type)
						{
							// Numeric, Yn and ByteArray values are written as received.
							case AlfaValueType.Integer:
							case AlfaValueType.Real:
							case AlfaValueType.Currency:
							case AlfaValueType.Yn:
							case AlfaValueType.ByteArray:
								break;

							// Empty, "true" and "false" (in any case) become "0", "1" and "0".
							// Other text, such as "1", is kept as it is.
							case AlfaValueType.Boolean:
								if (val == "")
									val = "0";
								else if (val.ToLowerInvariant() == "true")
									val = "1";
								else if (val.ToLowerInvariant() == "false")
									val = "0";
								break;
							// An empty value becomes the wildcard %, so the condition matches
							// anything; otherwise the text is escaped. Either way the result is
							// then quoted. Example: "" gives "'%'".
							case AlfaValueType.Reference:
								if (val == "")
									val = "%";
								else
									val = AlfaSql.GetSqlString(val);
								val = "'" + val + "'";
								break;
							// Escaped and quoted, with no wildcard substitution for an empty
							// value.
							case AlfaValueType.Reference2:
								val = "'" + AlfaSql.GetSqlString(val) + "'";
								break;

							// An empty value becomes the quoted wildcard. Otherwise DateTime.Parse
							// reads the text using the current culture, and AlfaSql.GetDateSql
							// formats the result for the database driver. A parse failure is
							// logged and rethrown as AlfaCoreException citing the culture's short
							// date pattern.
							case AlfaValueType.Date:
								if (val == "")
									val = "'%'";
								else
								{
									DateTime dt = DateTime.MinValue;
									try
									{
										dt = DateTime.Parse(val);
									}
									catch (Exception ex)
									{
										LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
										
										throw new AlfaCoreException(string.Format(
											Tr.Translate("The date format {0} is invalid. The expected format is: {1}"), val, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern));
									}
									val = AlfaSql.GetDateSql(dt, ms.DatabaseDriver);
								}

								break;
							// Unlike Date there is no empty-value case, so an empty value reaches
							// DateTime.Parse and raises the format exception. Its message cites
							// both the short date and the short time patterns.
							case AlfaValueType.Timestamp:
							case AlfaValueType.Time:
								DateTime tmp = DateTime.MinValue;
								try
								{
									tmp = DateTime.Parse(val);
								}
								catch (Exception ex)
								{
									LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
									
									throw new AlfaCoreException(string.Format(
										Tr.Translate("The date format {0} is invalid. The expected format is: {1} {2}"), val, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern));
								}

								val = AlfaSql.GetDateTimeSql(tmp, ms.DatabaseDriver);
								break;

							// Same wildcard rule as Reference, and no N prefix is added here;
							// GetFormattedValueForNativeSql adds it when the literal is rendered.
							// Later, GetSearchText spots the resulting "'%'" and skips the
							// translated column.
							case AlfaValueType.String:
							case AlfaValueType.Memo:
							case AlfaValueType.Path:
							case AlfaValueType.Text:
								if (val == "")
									val = "%";
								else
									val = AlfaSql.GetSqlString(val);
								val = "'" + val + "'";
								break;
						}
					}

					// The converted or raw text overwrites the slot's Val. A second call therefore
					// converts again from the collection, not from the value stored here.
					this.val[i].Val = val;
				}
			}

			// Every node type recurses, whatever its own type.
			for (int i = 0; i < children.Count; i++)
			{
				children[i].SetParameters(
					parameters, bConvertValues, shouldSplitInOperatorExpression);
			}
		}

		/// <summary>
		/// True when the text is quoted at both ends and every quote inside is doubled. Examples:
		/// "'O''Brien'" leaves "O''Brien", and removing "''" gives "OBrien" with no quote, so it is
		/// true. "'a'b'" leaves "a'b", so it is false. "''" is true, and a lone quote is false
		/// because it is shorter than two characters.
		/// </summary>
		private static bool IsQuotedSqlLiteral(string value)
		{
			if (value.Length < 2 || value[0] != '\'' || value[value.Length - 1] != '\'')
				return false;

			return value.Substring(1, value.Length - 2).Replace("''", "").IndexOf('\'') == -1;
		}

		/// <summary>
		/// Appends an ESCAPE clause only for LIKE and NOT LIKE, and only when the query defines an
		/// escape character. It appends to the end of aStr, so it has to be called right after the
		/// pattern, before anything else follows.
		/// </summary>
		private void InsertEscapeStatementIfNeeded(AlfaSqlQuery aQuery, ref string aStr)
		{
			if (!aQuery.EscapeCharDefined)
				return;

			switch (op)
			{
				case "LIKE":
				case "NOT LIKE":
					aStr += " ESCAPE '" + aQuery.EscapeChar + "' ";
					break;
			}
		}

		/// <summary>
		/// Passes the flag through the MatchCase setter on each node of the subtree; nodes whose
		/// StringCase is not DontCare ignore it.
		/// </summary>
		public void SetMatchCase(bool bMatchCase)
		{
			MatchCase = bMatchCase;

			for (int i = 0; i < children.Count; i++)
			{
				children[i].SetMatchCase(bMatchCase);
			}
		}

		/// <summary>
		/// Only property nodes with at least one non-empty Parameter marker take the flag, so
		/// literal-valued conditions stay as they were. The recursion still visits every node.
		/// </summary>
		public void SetParameterMatchCase(bool bMatchCase)
		{
			if (Type == SqlNodeType.Property)
			{
				bool foundParam = false;
				for (int i = 0; i < val.Count; i++)
				{
					if (val[i].Parameter != "")
					{
						foundParam = true;
						break;
					}
				}

				if (foundParam)
					MatchCase = bMatchCase;
			}

			for (int i = 0; i < children.Count; i++)
			{
				children[i].SetParameterMatchCase(bMatchCase);
			}
		}


		/// <summary>
		/// The setter ignores values for node types other than joins, Class and Property, and the
		/// getter returns the enum name for those other types. Example: an And node returns "And"
		/// whatever was assigned.
		/// </summary>
		public string Name {
			set{
				switch (type)
				{
					case SqlNodeType.InnerJoin:
					case SqlNodeType.LeftJoin:
					case SqlNodeType.RightJoin:
					case SqlNodeType.FullJoin:
					case SqlNodeType.Class:
					case SqlNodeType.Property:
						name = value;
						break;
				}
			}
			get{
				switch (type)
				{
					case SqlNodeType.InnerJoin:
					case SqlNodeType.LeftJoin:
					case SqlNodeType.RightJoin:
					case SqlNodeType.FullJoin:
					case SqlNodeType.Class:
					case SqlNodeType.Property:
						return name;
				}
				
				return type.ToString();
			}
			
		}

		public AlfaStrArray TypeInfo {
			get { return typeInfo; }
		}

		/// <summary>
		/// Uppercasing on assignment lets the rest of the class compare against fixed uppercase
		/// strings such as "IN" or "NOT LIKE".
		/// </summary>
		public string Operator
		{
			get { return op; }
			set { op = value.ToUpperInvariant(); }
		}

		public AlfaSqlItemValueArray Value
		{
			get { return val; }
		}

		/// <summary>
		/// Readable one-line form of the node. It reads curClass.Name for class and join nodes, and
		/// for where-tree properties without an alias, so those need resolved classes. Example: a
		/// Person class aliased p gives "Person AS p".
		/// </summary>
		public string Image {
			get
			{
				switch (type)
				{
					case SqlNodeType.Class:
						if (name != curClass.Name)
							return curClass.Name + " AS " + name;
						else
							return name;
					// From-tree properties render a join condition such as "p.Id = o.OwnerId".
					// Traced for a where-tree property with alias p, property Name, StringCase
					// Upper and value 'x': "p.Name" becomes "(UPPER p.Name)", and OperatorValue
					// then adds " = 'x'".
					case SqlNodeType.Property:
						if (BelongsToFromTree())
							return name + "." + propName + " " + op + " " + rightClassName + "." + rightPropName;
						else if (BelongsToWhereTree())
						{
							string tmp = name + "." + propName;
							if (name == "")
								tmp = curClass.Name + "." + propName;
							if (stringCase != SqlStringCase.DontCare)
								tmp = "(" + stringCase.ToString().ToUpperInvariant() + " " + tmp + ")";

							if (typeInfo.Count > 0)
								tmp += "(" + typeInfo.ToString(", ") + ")";

							// right class can be empty
							if (rightClassName != "")
								tmp += " " + op + " " + rightClassName + "." + rightPropName;
							else
								tmp += this.OperatorValue;

							return tmp;
						}
						else
						{
							// A property in neither tree renders propName, its type info and the
							// operator value, with no alias.
							string tmp = propName;
							if (typeInfo.Count > 0)
								tmp += "(" + typeInfo.ToString(", ") + ")";
							tmp += this.OperatorValue;
							return tmp;
						}
					case SqlNodeType.InnerJoin:
					case SqlNodeType.LeftJoin:
					case SqlNodeType.RightJoin:
					case SqlNodeType.FullJoin:
						if (name != curClass.Name)
							return (type.ToString() + "  " + curClass.Name + " AS " + name);
						else
							return (type.ToString() + "  " + name);
					default:
						return type.ToString();
				}
			}
		}

		/// <summary>
		/// Starts with a space so it can be appended straight after a column, and a right class
		/// takes precedence over values. Example: op "=" with the value 'x' gives " = 'x'"; BETWEEN
		/// with 1 and 5 gives " BETWEEN  1 AND 5".
		/// </summary>
		public string OperatorValue
		{
			get
			{
				if (rightClassName != "")
					return " " + op + " " + rightClassName + "." + rightPropName;

				return " " + op + " " + GetFormattedValue(val.Values);
			}
		}

		public SqlNodeType Type
		{
			set { type = value; }
			get { return type; }
		}

		/// <summary>
		/// Upper clears bMatchCase, while Lower and DontCare set it. So Lower does not count as
		/// case-insensitive for code that reads MatchCase.
		/// </summary>
		public SqlStringCase StringCase
		{
			set
			{
				stringCase = value;
				if (stringCase == SqlStringCase.Upper)
					bMatchCase = false;
				else
					bMatchCase = true;
			}
			get { return stringCase; }
		}

		/// <summary>
		/// Acts only while StringCase is DontCare: false switches StringCase to Upper, and true
		/// keeps DontCare. Example: MatchCase = false followed by MatchCase = true leaves Upper in
		/// place, because the second call sees Upper and returns. Assigning StringCase = DontCare
		/// is the way back.
		/// </summary>
		public bool MatchCase
		{
			set
			{
				if (stringCase != SqlStringCase.DontCare)
					return;

				bMatchCase = value;
				if (bMatchCase)
					stringCase = SqlStringCase.DontCare;
				else
					stringCase = SqlStringCase.Upper;
			}
			get { return bMatchCase; }
		}

		public AlfaSqlItem Parent
		{
			get { return parent; }
		}

		public AlfaSqlItemArray Children
		{
			get { return children; }
		}

		public bool Logic
		{
			get { return this.type == SqlNodeType.And || this.type == SqlNodeType.Or; }
		}

		/// <summary>
		/// Renumbers the whole subtree. Example: setting 2 gives the children 3 and the
		/// grandchildren 4.
		/// </summary>
		public int ItemLevel
		{
			set
			{
				itemLevel = value;
				for (int i = 0; i < children.Count; i++)
				{
					children[i].ItemLevel = itemLevel + 1;
				}
			}
			get { return itemLevel; }
		}

		public string PropName
		{
			get
			{
				return propName;
			}
			set
			{
				propName = value;
			}
		}

		public string RightClassName
		{
			get
			{
				return rightClassName;
			}
			set
			{
				rightClassName = value;
			}
		}

		public string RightPropName
		{
			get
			{
				return rightPropName;
			}
			set
			{
				rightPropName = value;
			}
		}

		public AlfaClass Class
		{
			get { return curClass; }
		}

		public AlfaClass RightClass
		{
			get { return rightClass; }
		}

		public AlfaProperty Property
		{
			get { return curProperty; }
		}

		public AlfaProperty RightProperty
		{
			get { return rightProperty; }
		}

		/// <summary>
		/// Resolves the column through GetParentWithClass, so a reference property uses its owner's
		/// class rather than the referenced one. If no class is found on the ancestor chain, pWC is
		/// null and reading Class throws.
		/// </summary>
		public string ColumnName
		{
			get
			{
				AlfaSqlItem pWC = GetParentWithClass();
				return pWC.Class.DBFieldName(propName);
			}
		}

		public object UserData
		{
			set
			{
				userData = value;
			}
			get
			{
				return userData;
			}
		}

		/// <summary>
		/// The constructor links the new node under this one and sets its level; the child is
		/// returned for further setup.
		/// </summary>
		public AlfaSqlItem AddChild(SqlNodeType aType)
		{
			return new AlfaSqlItem(ms, this, aType);
		}

		/// <summary>
		/// Only the children list and the parent link change. The item's itemLevel and any former
		/// parent's children list are left as they were.
		/// </summary>
		public void AddChild(AlfaSqlItem anItem)
		{
			this.children.Add(anItem);
			anItem.parent = this;
		}

		/// <summary>
		/// Climbs from the parent to the nearest From or Where node and reports whether that node
		/// is From. It returns false when neither is on the chain or when there is no parent. A
		/// From node tests its own ancestors, not itself.
		/// </summary>
		public bool BelongsToFromTree()
		{
			if (parent == null)
				return false;

			AlfaSqlItem tmp = Parent;
			while (tmp.Type != SqlNodeType.From && tmp.Type != SqlNodeType.Where)
			{
				if (tmp.Parent != null)
					tmp = tmp.Parent;
				else
					return false;
			}

			return (tmp.Type == SqlNodeType.From);
		}

		/// <summary>
		/// Same climb as BelongsToFromTree; the first From or Where ancestor decides, so a node
		/// under both sees only the nearer one.
		/// </summary>
		public bool BelongsToWhereTree()
		{
			if (parent == null)
				return false;

			AlfaSqlItem tmp = Parent;
			while (tmp.Type != SqlNodeType.From && tmp.Type != SqlNodeType.Where)
			{
				if (tmp.Parent != null)
					tmp = tmp.Parent;
				else
					return false;
			}

			return (tmp.Type == SqlNodeType.Where);
		}


		/// <summary>
		/// Uses exact matching and applies to the whole subtree. propName and rightPropName are
		/// untouched, and a node whose name and right name both equal oldAlias has both replaced.
		/// </summary>
		public void ReplaceAlias(string oldAlias, string newAlias)
		{
			if (name == oldAlias)
				name = newAlias;
			if (rightClassName == oldAlias)
				rightClassName = newAlias;

			foreach (AlfaSqlItem ci in children)
				ci.ReplaceAlias(oldAlias, newAlias);
		}

		public AlfaSqlItemArray GetReferenceArrayPropertyList()
		{
			// Post-order: descendants are collected first, then this node if its own or its right
			// property is Reference2. The early returns keep a node that matches on both sides
			// from appearing twice.
			AlfaSqlItemArray ref_props = new AlfaSqlItemArray();

			foreach (AlfaSqlItem item in children)
			{
				ref_props.AddRange(item.GetReferenceArrayPropertyList());
			}

			if (curProperty != null && curProperty.Type == AlfaValueType.Reference2)
			{
				ref_props.Add(this);
				return ref_props;
			}

			if (rightProperty != null && rightProperty.Type == AlfaValueType.Reference2)
			{
				ref_props.Add(this);
				return ref_props;
			}

			return ref_props;
		}


		// set the class, reference properties pass the referenced class to their children
		public void SetClass(AlfaClass aClass)
		{
			// Only class and property nodes store a class; other node types pass aClass to their
			// children unchanged. Aliases are ignored here, unlike in SetAllClasses.
			String warnMsg = String.Empty; ;

			if (type == SqlNodeType.Class || type == SqlNodeType.Property)
			{
				curClass = aClass;

				if (propName != "")
				{
					// curClass must be non-null when propName is set. A missing property is logged
					// and raised as AlfaCoreException naming the class and the property.
					curProperty = curClass.GetProperty(propName);
					if (curProperty == null)
					{
						warnMsg = Tr.Translate("SQL Error: The property does not exist.") + "\r\n" + curClass.Name + "." + propName;
						LogHelper.WriteDebug(LogSubjects.Application, warnMsg);
						
						throw new AlfaCoreException(warnMsg);
					}
					if (curProperty.IsReference())
					{
						// Type info falls back to the property's own. Without any, the target
						// class cannot be found and an exception is raised. Only the first entry
						// is used as the target.
						if (typeInfo.Count == 0)
							typeInfo.Set(curProperty.TypeInfo);

						if (typeInfo.Count == 0)
						{
							warnMsg = Tr.Translate("SQL Error: The search property has no type info: ") + curClass.Name + "." + propName;
							LogHelper.WriteDebug(LogSubjects.Application, warnMsg);
							
							throw new AlfaCoreException(warnMsg);
						}

						curClass = ms.FindClassByName(typeInfo[0]);
						if (curClass == null)
						{
							warnMsg = Tr.Translate("SQL Error: The class does not exist.") + "\r\n" + typeInfo[0];
							LogHelper.WriteDebug(LogSubjects.Application, warnMsg);
							
							throw new AlfaCoreException(warnMsg);
						}

						// Reassigning aClass hands the referenced class to the children. Example:
						// for a path Customer then Name, Name is looked up in the referenced
						// class.
						aClass = curClass;
					}
					else
					{
						// A non-reference property keeps no class; code that needs one climbs with
						// GetFirstParentWithClass.
						curClass = null;
					}
				}
			}

			for (int i = 0; i < children.Count; i++)
			{
				children[i].SetClass(aClass);
			}
		}

		/// <summary>
		/// Builds a minimal class named after DataWorkbenchDef.MAIN_TABLE_REFS, with one String
		/// property A_KEY of size 1024. The resolvers use it when that alias has no class in the
		/// model. CreatePropertyHash is called after the property is added.
		/// </summary>
		public AlfaClass CreateDummyDataWorkbenchRefsClass()
		{
			AlfaClass dummyClass = new AlfaClass();
			dummyClass.Name = DataWorkbenchDef.MAIN_TABLE_REFS;
			dummyClass.TechName = dummyClass.Name;
			AlfaProperty dummyProp = new AlfaProperty();
			dummyProp.Name = "A_KEY";
			dummyProp.TechName = "A_KEY";
			dummyProp.Type = AlfaValueType.String;
			dummyProp.Size = 1024;
			dummyClass.Properties.Add(dummyProp);
			dummyClass.CreatePropertyHash();
			return dummyClass;
		}

		/// <summary>
		/// Alias-aware resolver: empty names take rootClass, and other names go through aliasList
		/// to a class name and then FindClassByName. An alias missing from the list raises
		/// AlfaCoreException. A name that resolves to no class falls back to the refs class only
		/// for DataWorkbenchDef.MAIN_TABLE_REFS.
		/// </summary>
		public void SetAllClasses(AlfaClass rootClass, SortedList aliasList)
		{
			// CREATE PATH TO PROPERTY BOTTOM UP, every node passes it's class to the child...

			switch (type)
			{
				case SqlNodeType.InnerJoin:
				case SqlNodeType.LeftJoin:
				case SqlNodeType.RightJoin:
				case SqlNodeType.FullJoin:
				case SqlNodeType.Class:
					if (name == "")
						curClass = rootClass;
					else
					{
						if (!aliasList.ContainsKey(name))
							throw new AlfaCoreException(Tr.Translate("SQL Error: The class name has not been used in the query.") + "\r\n" + name);

						curClass = ms.FindClassByName((string)aliasList[name]);

						if( curClass == null )
						{
							if (name == DataWorkbenchDef.MAIN_TABLE_REFS)
								curClass = CreateDummyDataWorkbenchRefsClass();
							else
								throw new AlfaCoreException(Tr.Translate("SQL Error: The class does not exist.") + "\r\n" + (string)aliasList[name]);
						}
					}
					break;
				case SqlNodeType.Property:
					if (name == "")
						curClass = rootClass;
					else
					{
						if (!aliasList.ContainsKey(name))
							throw new AlfaCoreException(Tr.Translate("SQL Error: The class name has not been used in the query.") + "\r\n" + name);

						curClass = ms.FindClassByName((string)aliasList[name]);

						if (curClass == null)
						{
							if (name == DataWorkbenchDef.MAIN_TABLE_REFS)
								curClass = CreateDummyDataWorkbenchRefsClass();
							else
								throw new AlfaCoreException(Tr.Translate("SQL Error: The class does not exist.") + "\r\n" + (string)aliasList[name]);
						}
					}

					// Property nodes keep their owning class in curClass. For a reference
					// property, only the rootClass passed to the children changes to the target
					// class. Example: Order.Customer with a child Name resolves Name against the
					// Customer class.
					if (propName != "")
					{
						curProperty = curClass.GetProperty(propName);
						if (curProperty == null)
							throw new AlfaCoreException(Tr.Translate("SQL Error: The property does not exist.") + "\r\n" + curClass.Name + "." + propName);

						if (curProperty.IsReference())
						{
							if (typeInfo.Count == 0)
								typeInfo.Set(curProperty.TypeInfo);

							if (typeInfo.Count == 0)
								throw new AlfaCoreException(Tr.Translate("SQL Error: The search property has no type info: ") + curClass.Name + "." + propName);

							// rootClass is the parameter, so the change reaches this node's
							// children only, not its siblings.
							rootClass = ms.FindClassByName(typeInfo[0]);

							if (rootClass == null)
								throw new AlfaCoreException(Tr.Translate("SQL Error: The class does not exist.") + "\r\n" + typeInfo[0]);
						}
					}

					// The right side resolves only through aliasList, with the same refs-class
					// fallback.
					if (rightClassName != "")
					{
						if (!aliasList.ContainsKey(rightClassName))
							throw new AlfaCoreException(Tr.Translate("SQL Error: The class name has not been used in the query.") + "\r\n" + rightClassName);

						rightClass = ms.FindClassByName((string)aliasList[rightClassName]);
						
						if (rightClass == null)
						{
							if (rightClassName == DataWorkbenchDef.MAIN_TABLE_REFS)
								rightClass = CreateDummyDataWorkbenchRefsClass();
							else
								throw new AlfaCoreException(Tr.Translate("SQL Error: The class does not exist.") + "\r\n" + (string)aliasList[rightClassName]);
						}
					}

					// The lookup uses rightClass, so rightPropName needs rightClassName set on the
					// same node.
					if (rightPropName != "")
					{
						rightProperty = rightClass.GetProperty(rightPropName);
						if (rightProperty == null)
							throw new AlfaCoreException(Tr.Translate("SQL Error: The property does not exist.") + "\r\n" + rightClass.Name + "." + rightPropName);
					}
					break;
			}

			// Every node type recurses, handing down rootClass as possibly replaced above.
			for (int i = 0; i < children.Count; i++)
			{
				children[i].SetAllClasses(rootClass, aliasList);
			}
		}

		/// <summary>
		/// Renders join conditions as text. A join prints its type name, the class behind the alias
		/// (with AS when the two differ), and children[0] as the ON part. And and Or use prefix
		/// form, and node types not listed give "". Example: two conditions under And render "(And
		/// c1 c2)".
		/// </summary>
		public string GetPlainTextFrom(SortedList aliasList)
		{
			string str = "";

			switch (Type)
			{
				case SqlNodeType.InnerJoin:
				case SqlNodeType.LeftJoin:
				case SqlNodeType.RightJoin:
				case SqlNodeType.FullJoin:
					if (name != (string)aliasList[name])
						str += " " + Type.ToString() + " " + aliasList[name] + " AS " + name + " ON ";
					else
						str += " " + Type.ToString() + " " + name + " ON ";
					str += children[0].GetPlainTextFrom(aliasList) + "\r\n";
					break;
				case SqlNodeType.And:
				case SqlNodeType.Or:
					str += "(" + Type.ToString();
					foreach (AlfaSqlItem s in this.Children)
					{
						str += " " + s.GetPlainTextFrom(aliasList);
					}
					str += ")";
					break;
				case SqlNodeType.Property:
					str = Image;
					break;
			}

			return str;

		}

		public string GetPlainTextWhere(SortedList aliasList, int level)
		{
			// Indents 8 spaces per level and drops dummy subtrees.
			if (IsDummy())
				return "";

			string str = "";
			string tmp = "";
			string rest = "";

			switch (Type)
			{

				case SqlNodeType.And:
				case SqlNodeType.Or:
					// The level grows only when the node will print its own parenthesis and is not
					// directly under a property. Non-logic children print one level deeper than
					// their logic parent.
					if (LogicWillBeInserted() && parent != null && parent.Type != SqlNodeType.Property)
						level++;
					int count = 0;
					string child = "";
					for (int i = 0; i < children.Count; i++)
					{
						AlfaSqlItem ci = children[i];
						
						if (ci.IsDummy()) continue;

						int level_child = level;

						if (!ci.Logic) level_child++;

						child = ci.GetPlainTextWhere(aliasList, level_child);
						rest += child;
						count++;
					}

					// A single surviving child is printed bare, without the operator line.
					// Example: an And at level 0 with no parent and conditions a and b gives "(
					// AND", a line break, each condition indented 8 spaces on its own line, then
					// ")".
					if (count > 1)
					{
						str += new string(' ', level * 8) + "( " + GetText();
						rest = "\r\n" + rest + new string(' ', level * 8) + ")\r\n";
					}

					str += rest;

					break;

				case SqlNodeType.Property:
					// A leaf, or a path tested with IS NULL or IS NOT NULL, renders alias.property
					// with the operator value. The UPPER or LOWER opener and the indent are added
					// only when the alias is non-empty. Example: alias p, Name, Upper and = 'x' at
					// level 1 give 8 spaces and "(UPPER p.Name) = 'x'".
					if (children.Count == 0 || op.Equals("IS NULL") || op.Equals("IS NOT NULL"))
					{
						string tmpOp = OperatorValue;
						tmp = name + "." + propName;

						if (this.stringCase == SqlStringCase.Upper)
						{
							tmp += ")";
							if (name != "")
								tmp = "(UPPER " + tmp;
						}

						if (this.stringCase == SqlStringCase.Lower)
						{
							tmp += ")";
							if (name != "")
								tmp = "(LOWER " + tmp;
						}

						if (name != "")
							tmp = new string(' ', level * 8) + tmp;

						tmp += tmpOp;

						str += tmp + "\r\n";
						return str;
					}

					else if (children.Count != 0 && parent.Type == SqlNodeType.Property)
					{
						// path expressions dont support parenthesis for names, otherwise it indicates a query function
						tmp = name + "." + propName;

						// if we belong to a type specification (if(xxx))
						tmp += this.GetTypeInfoPlainString();

						// A path segment under another property is written without indentation,
						// and its children's text follows it directly.
						for (int i = 0; i < children.Count; i++)
						{
							AlfaSqlItem ci = children[i];
							if (ci.IsDummy()) continue;
							rest += ci.GetPlainTextWhere(aliasList, level);
						}

						str += tmp + rest;
					}
					else
					{
						// At the top of a path, the case function is taken from the leaf reached
						// by following first children.
						tmp = name + "." + propName;
						AlfaSqlItem tmpItem = this;
						while (tmpItem.children.Count > 0)
							tmpItem = tmpItem.children[0];

						if (tmpItem.stringCase == SqlStringCase.Upper)
							tmp = "(UPPER " + tmp;

						if (tmpItem.stringCase == SqlStringCase.Lower)
							tmp = "(LOWER " + tmp;

						str = new string(' ', level * 8) + tmp;

						// if we belong to a type specification (if(xxx))
						str += this.GetTypeInfoPlainString();
						
						for (int i = 0; i < children.Count; i++)
						{
							AlfaSqlItem ci = children[i];
							if (ci.IsDummy()) continue;
							rest += ci.GetPlainTextWhere(aliasList, level);
						}

						str += rest;
					}

					break;
			}

			return str;
		}

		/// <summary>
		/// Same layout as the aliasList overload, but it writes into aStr and uses property names
		/// only. Names that are query keywords are put in double quotes.
		/// </summary>
		public void GetPlainTextWhere(ref string aStr, int level)
		{
			if (IsDummy())
				return;

			string str = "";
			string tmp = "";

			switch (Type)
			{

				case SqlNodeType.And:
				case SqlNodeType.Or:

					if (LogicWillBeInserted() && parent != null && parent.Type != SqlNodeType.Property)
						level++;

					int count = 0;
					string child = "";
					for (int i = 0; i < children.Count; i++)
					{
						AlfaSqlItem ci = children[i];

						if (ci.IsDummy()) continue;

						str = "";
						int level_child = level;

						if (!ci.Logic) level_child++;

						ci.GetPlainTextWhere(ref str, level_child);
						child += str;
						count++;
					}

					if (count > 1)
					{
						aStr += new string(' ', level * 8) + "( " + GetText();
						child = "\r\n" + child + new string(' ', level * 8) + ")\r\n";
					}

					aStr += child;

					break;

				case SqlNodeType.Property:
					// A leaf or null test produces one indented line: the quoted or plain name, an
					// optional UPPER or LOWER wrap, and the operator value.
					if (children.Count == 0 || op.Equals("IS NULL") || op.Equals("IS NOT NULL"))
					{
						string tmpOp = OperatorValue;

						if (AlfaSqlQuery.IsKeyWord(propName))
							tmp = "\"" + propName + "\"";
						else
							tmp = propName;

						if (this.stringCase == SqlStringCase.Upper)
							tmp = "(UPPER " + tmp + ")";

						if (this.stringCase == SqlStringCase.Lower)
							tmp = "(LOWER " + tmp + ")";

						tmp += tmpOp;

						aStr += new string(' ', level * 8) + tmp + "\r\n";
					}
					else
					{
						// A path produces the name and type info on the indented line, then a line
						// break and the children, which share this node's level.
						tmp = propName;
						if (AlfaSqlQuery.IsKeyWord(tmp))
							tmp = "\"" + propName + "\"";
						aStr += new string(' ', level * 8) + tmp;

						// if we belong to a type specification (if(xxx))
						aStr += this.GetTypeInfoPlainString();

						string rest = "";
						for (int i = 0; i < children.Count; i++)
						{
							AlfaSqlItem ci = children[i];
							if (ci.IsDummy()) continue;

							str = "";

							ci.GetPlainTextWhere(ref str, level);

							rest += str;
						}

						rest = "\r\n" + rest;

						aStr += rest;
					}

					break;
			}
		}

		/// <summary>
		/// Only property nodes print. level is raised on entry, so a first call with level 0
		/// indents 8 spaces. Traced for Customer with children Name and City and empty type info:
		/// "Customer ()(", then each child on its own line at 16 spaces with a comma after all but
		/// the last, then ")" at 8 spaces.
		/// </summary>
		public void GetPlainTextShow(ref string aStr, int level)
		{
			level = level + 1;
			string str;
			string tmp = "";

			//quickfix in case we do not specify a show statement
			if (type == SqlNodeType.Property)
			{
				tmp = propName;

				if (AlfaSqlQuery.IsKeyWord(tmp))
					tmp = "\"" + propName + "\"";

				aStr += new string(' ', level * 8) + tmp;


				if (children.Count == 0)
					return;

				// if we belong to a type specification (if(xxx))
				aStr += this.GetTypeInfoPlainString();

				aStr += "(\r\n";
				for (int i = 0; i < children.Count; i++)
				{
					AlfaSqlItem ci = children[i];

					str = "";
					ci.GetPlainTextShow(ref str, level);

					aStr += str;

					if (i < children.Count - 1)
						aStr += ",";

					aStr += "\r\n";
				}
				aStr += new string(' ', level * 8) + ")";

			}
		}

		/// <summary>
		/// Builds " (...)" from typeInfo by splitting each entry on spaces. The first word is
		/// printed, with ALL uppercased and keywords double-quoted; a second word is appended with
		/// no separator; further words are dropped. Example: ["Person", "all"] gives "
		/// (Person,ALL)" if Person is not a keyword, and empty type info gives " ()".
		/// </summary>
		public string GetTypeInfoPlainString()
		{
			string tmp = " (";
			if (typeInfo.Count > 0)
			{
				string name = "";
				for (int i = 0; i < typeInfo.Count; i++)
				{
					var typeInfo = this.typeInfo[i].Split(' ');
					if (typeInfo.Length > 0)
					{
						name = typeInfo[0];

						if (name.ToUpperInvariant().Equals("ALL"))
							tmp += "ALL";
						else if (AlfaSqlQuery.IsKeyWord(name))
							tmp += "\"" + name + "\"";
						else
							tmp += name;

						if (typeInfo.Length > 1)
						{
							tmp += typeInfo[1];
							if (i < this.typeInfo.Count - 1)
								tmp += ",";
						}
						else if (i < this.typeInfo.Count - 1)
							tmp += ",";
					}
				}
			}
			tmp += ")";
			return tmp;
		}

		/// <summary>
		/// A property leaf is not dummy, and a property with children is dummy when all of its
		/// children are. Any other node is dummy when it has no children or only dummy ones.
		/// Example: an And holding two empty Or nodes is dummy, and the plain-text writers skip it.
		/// </summary>
		public bool IsDummy()
		{
			if (type == SqlNodeType.Property)
			{
				// contains unknown class
				if (children.Count > 0)
				{
					for (int i = 0; i < children.Count; i++)
					{
						if (!children[i].IsDummy())
							return false;
					}
					return true;
				}

				return false;
			}

			// empty statement
			if (children.Count == 0)
				return true;

			// empty sub statement
			for (int i = 0; i < children.Count; i++)
			{
				if (!children[i].IsDummy())
					return false;
			}
			return true;
		}

		/// <summary>
		/// Counts the non-dummy children of an And or Or. Two or more means the plain-text writers
		/// open a parenthesised group and may add an indent level.
		/// </summary>
		public bool LogicWillBeInserted()
		{
			int count = 0;
			if (Logic)
			{
				for (int i = 0; i < children.Count; i++)
				{
					if (!children[i].IsDummy())
						count++;
				}
			}

			return (count > 1);
		}

		/// <summary>
		/// Class nodes give their first type-info entry or "". Properties prefix Image with the
		/// property path gathered above them. Logic nodes give AND or OR in capitals.
		/// </summary>
		public string GetText()
		{
			switch (type)
			{
				case SqlNodeType.Class:
					if (typeInfo.Count != 0)
						return typeInfo[0];
					break;
				case SqlNodeType.Property:
					string tmp = "";
					if (parent != null)
						tmp = parent.GetPathImage();
					return tmp + Image;
				case SqlNodeType.Or:
					return "OR";
				case SqlNodeType.And:
					return "AND";
			}
			return "";
		}

		/// <summary>
		/// Climbs through And and Or without adding to the path, and stops at the first node of
		/// another type. Example: for property Name under And under property Customer under Where,
		/// the prefix is "Customer.".
		/// </summary>
		public string GetPathImage()
		{
			switch (type)
			{
				case SqlNodeType.And:
				case SqlNodeType.Or:
					if (parent != null)
						return parent.GetPathImage();
					return "";
				case SqlNodeType.Property:
					if (propName == null)
						return "";
					if (parent != null)
						return parent.GetPathImage() + propName + ".";
					return propName + ".";
			}
			return "";
		}

		/// <summary>
		/// Pre-order list of the subtree, including this node.
		/// </summary>
		public void GetAllChildren(ref AlfaSqlItemArray anArray)
		{
			anArray.Add(this);
			for (int i = 0; i < children.Count; i++)
			{
				children[i].GetAllChildren(ref anArray);
			}
		}

		/// <summary>
		/// Builds join ON conditions. An alias equal to its class name is replaced by the table
		/// name from aQuery.GetTableName, while a real alias is kept. Without Reference2 on either
		/// side, the comparison is written as the column, the operator and either the right column
		/// or the first value, with no spaces around the operator.
		/// </summary>
		public void GetCompareText(ref string aText, AlfaSqlQuery aQuery, int count)
		{
			SortedList aliasList = aQuery.ClassAliasList;

			string className;
			string relationsClassName;

			switch (Type)
			{
				case SqlNodeType.Property:
					var name2 = name;
					if (name == (string)aliasList[name])
						name2 = aQuery.GetTableName(this.Class) ;

					className = name2;
					
					string rightName2 = this.rightClassName;
					if (rightClassName == (string)aliasList[rightClassName])
						rightName2 = aQuery.GetTableName(this.RightClass);

					relationsClassName = rightName2;

					string relationsAlias = "AAR_" + count.ToString();
					
					if (curProperty.Type != AlfaValueType.Reference2 &&
						( rightProperty == null || rightProperty.Type != AlfaValueType.Reference2 ) )
					{
						if (rightProperty != null)
						{
							aText += "(" + className + "." + curClass.DBFieldName(curProperty);
							aText += this.op;
							aText += relationsClassName + "." + rightClass.DBFieldName(rightProperty) + ") ";
						}
						else
						{
							// A value comparison with no value slots raises AlfaCoreException.
							if (val?.Count == 0)
							{
								throw new AlfaCoreException(Tr.Translate("Invalid Query"));
							}
							AlfaSqlItemValue tmp = val[0];
							aText += "(" + className + "." + curClass.DBFieldName(curProperty);
							aText += this.op;
							aText += tmp.Val + ") ";
						}
					}
					else
					{
						// Reference2 on either side joins through the relations alias "AAR_" plus
						// count. The climb assumes an enclosing join exists. If that join's name
						// matches this node's, the link is on this side; otherwise it is on the
						// right side, using REFSTR when that side's property is Reference2.
						AlfaSqlItem firstParentToInnerJoin = this;

						while (firstParentToInnerJoin.Type != SqlNodeType.InnerJoin
							&& firstParentToInnerJoin.Type != SqlNodeType.LeftJoin
							&& firstParentToInnerJoin.Type != SqlNodeType.RightJoin
							&& firstParentToInnerJoin.Type != SqlNodeType.FullJoin)
						{
							firstParentToInnerJoin = firstParentToInnerJoin.Parent;
						}

						if (firstParentToInnerJoin.Name == this.Name)	// name of relations are the right classname!!
						{
							string m1 = relationsAlias + ".TOREF = " + className + "." + curProperty.TechName;

							if (curProperty.Type == AlfaValueType.Reference2)
								m1 = relationsAlias + ".FROMREF = " + className + ".REFSTR";

							aText += "(" + m1 + ") ";
						}
						else
						{
							string m1 = relationsAlias + ".TOREF = " + relationsClassName + "." + rightProperty.TechName;
							if (rightProperty.Type == AlfaValueType.Reference2)
								m1 = relationsAlias + ".FROMREF = " + relationsClassName + ".REFSTR";

							aText += "(" + m1 + ") ";
						}
					}
					break;
				case SqlNodeType.And:
				case SqlNodeType.Or:
					// And and Or join their children with the enum name ("And" or "Or") and pass
					// the same count down, so Reference2 conditions in one group refer to one
					// relations alias.
					string tmpStr = "";
					foreach (AlfaSqlItem tmp in Children)
					{
						if (tmpStr != "")
							tmpStr = tmpStr + " " + Type.ToString() + " ";

						tmp.GetCompareText(ref tmpStr, aQuery, count);
					}

					aText += "(" + tmpStr + ") ";
					break;
			}
		}

		// change synchronously with AlfaSqlQuery.GetSearchText...
		public void GetSearchText(ref string aStr, AlfaSqlQuery aQuery)
		{
			// Writes a native SQL condition for this node into aStr. It reads curClass and
			// curProperty as SetAllClasses leaves them, with curClass as the owning class, and
			// expects the quoted values that SetParameters produces.
			SortedList aliasList = aQuery.ClassAliasList;

			string tmp = "";
			string className;

			switch (Type)
			{
				case SqlNodeType.Property:
					// if its the root, skip writing it
					if (parent == null)
						break;

					// Columns are qualified by the table name unless the node's alias differs from
					// its class name, in which case the alias is used.
					className = aQuery.GetTableName(curClass);
					if (aliasList.ContainsKey(name))
						if( name != (string)aliasList[name] )
							className = name;

					// Mandate masks: when compared with another class, the right column supplies
					// the bit position.
					if (curProperty.IsMandateMask)
					{
						string mandatemaskColumn = className + ".MANDATEMASK";

						if (RightClass != null)
						{
							string rightName = rightClassName;
							string rightAliasClass = aQuery.GetClassByAlias(rightName);
							if (rightName == rightAliasClass)
								rightName = aQuery.GetTableName(RightClass);

							aStr += " ((bitand(" + mandatemaskColumn + ",POWER(2," + rightName + "." + rightPropName + ")) <> 0) OR " + mandatemaskColumn + " IS NULL OR " + mandatemaskColumn + " = 1) ";
							break;
						}

						// The value is parsed as an integer after removing quotes, so a
						// non-numeric value makes int.Parse throw. Example: "'4'" gives 4 and the
						// condition "((bitand(T.MANDATEMASK,4) <> 0) OR T.MANDATEMASK IS NULL)"; 0
						// instead matches through LIKE '%' or IS NULL.
						int maskBit = int.Parse(val[0].Val.Replace("'", ""));

						if (maskBit == 0)
						{
							aStr += " (" + mandatemaskColumn + " like '%' OR " + mandatemaskColumn + " IS NULL) ";
							break;
						}
						else
						{
							aStr += " ((bitand(" + mandatemaskColumn + "," + maskBit.ToString() + ") <> 0) OR " + mandatemaskColumn + " IS NULL) ";
							break;
						}
					}

					// A comparison with another class's column is built by
					// GetSearchTextForRightClass.
					if (rightClassName != "")
					{
						aStr += GetSearchTextForRightClass(aQuery);
						break;
					}

					string column				= className + "." + curClass.DBFieldName(propName);
					// The translated variant is the column name plus "_" and the data culture's
					// string form.
					string columnWithTranslation = column + "_" + ms.DataCulture.ToString();

					AlfaClass refClass = null;
					// typeInfo[0] was filled by SetAllClasses for reference properties.
					if (curProperty.IsReference())
						refClass = ms.FindClassByName(typeInfo[0]);

					// A plain column with no path below it.
					if (children.Count == 0 && !curProperty.IsReference())
					{
						// no children, no reference property
						if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Path)
						{
							if (op.Equals("CONTAINSOR"))
							{
								var val_wo_ticks = val[0].Val;
								// Removes the first and last characters, expecting the quotes that
								// SetParameters puts around string values; the rest is split on
								// commas.
								val_wo_ticks = val_wo_ticks.Substring(1, val_wo_ticks.Length - 2);

								AlfaStrArray val_array = new AlfaStrArray(val_wo_ticks, ',');
								
								if (val_array.Count == 0)
								{
									throw new AlfaCoreException(Tr.Translate("The operation CONTAINSOR for string attributes does not allow empty values."));
								}
								else if (curProperty.Name.ToUpperInvariant() == "REFSTR")
								{
									// A property named REFSTR is compared with IN instead of the
									// list-membership patterns.
									aStr += column + " IN " + val_array.ToString_NativeSql();
									break;
								}

								else if (val_array.Count == 1)
								{
									// Four LIKE patterns match one item in a comma-separated
									// column: the whole value, the first item, a middle item or
									// the last item. Example for x: LIKE N'x', LIKE N'x,%', LIKE
									// N'%,x,%' and LIKE N'%,x', ORed inside parentheses. Each
									// pattern gets its own ESCAPE clause when one is defined.
									string _str = "( " + column + " LIKE N'" + val_array[0] + "' ";
									InsertEscapeStatementIfNeeded(aQuery, ref _str);
									aStr += _str + " OR ";
									_str = " " + column + " LIKE N'" + val_array[0] + ",%' ";
									InsertEscapeStatementIfNeeded(aQuery, ref _str);
									aStr += _str + " OR ";
									_str = " " + column + " LIKE N'%," + val_array[0] + ",%' ";
									InsertEscapeStatementIfNeeded(aQuery, ref _str);
									aStr += _str + " OR ";
									_str = " " + column + " LIKE N'%," + val_array[0] + "' ";
									InsertEscapeStatementIfNeeded(aQuery, ref _str);
									aStr += _str + ")";
									break;
								}
								else
								{
									// With several values, the four-pattern group is repeated for
									// each value and the groups are ORed together.
									aStr += " (";
									for (int a = 0; a < val_array.Count; a++)
									{
										string _str = "( " + column + " LIKE N'" + val_array[a] + "' ";
										InsertEscapeStatementIfNeeded(aQuery, ref _str);
										aStr += _str + " OR ";
										_str = " " + column + " LIKE N'" + val_array[a] + ",%' ";
										InsertEscapeStatementIfNeeded(aQuery, ref _str);
										aStr += _str + " OR ";
										_str = " " + column + " LIKE N'%," + val_array[a] + ",%' ";
										InsertEscapeStatementIfNeeded(aQuery, ref _str);
										aStr += _str + " OR ";
										_str = " " + column + " LIKE N'%," + val_array[a] + "' ";
										InsertEscapeStatementIfNeeded(aQuery, ref _str);
										aStr += _str + ")";

										if (a < val_array.Count - 1)
											aStr += " OR ";
									}

									aStr += ") ";
									break;
								}
							}
						}

						if (curProperty.Type == AlfaValueType.Text || curProperty.Type == AlfaValueType.Memo)
						{
							if (op.Equals("CONTAINSOR"))
							{
								var val_wo_ticks = val[0].Val;
								val_wo_ticks = val_wo_ticks.Substring(1, val_wo_ticks.Length - 2);

								AlfaStrArray val_array = new AlfaStrArray(val_wo_ticks, ',');

								if (val_array.Count == 0)
								{
									throw new AlfaCoreException(Tr.Translate("The operation CONTAINSOR for string attributes does not allow empty values."));
								}
								else
								{
									aStr += " (";
									for (int a = 0; a < val_array.Count; a++)
									{
										// Text and Memo: each value matches the whole column, the
										// value followed by ALFA_CHAR(13), the value preceded by
										// ALFA_CHAR(10), or both. The patterns are built from
										// ALFA_CONCAT and ALFA_CHAR tokens.
										var condition_a = "(" + column + " LIKE N'" + val_array[a] + "'";
										InsertEscapeStatementIfNeeded(aQuery, ref condition_a);
										condition_a += ")";
										aStr += "( " + condition_a + " OR ";
										var condition_1 = "(" + column + " LIKE N'" + val_array[a] + "' ALFA_CONCAT ALFA_CHAR(13) ALFA_CONCAT '%'";
										InsertEscapeStatementIfNeeded(aQuery, ref condition_1);
										condition_1 += ")";
										aStr += condition_1 + " OR ";
										var condition_2 = "(" + column + " LIKE N'%' ALFA_CONCAT ALFA_CHAR(10) ALFA_CONCAT N'" + val_array[a] + "' ALFA_CONCAT ALFA_CHAR(13) ALFA_CONCAT '%'";
										InsertEscapeStatementIfNeeded(aQuery, ref condition_2);
										condition_2 += ")";
										aStr += condition_2 + " OR ";
										var condition_3 = "(" + column + " LIKE N'%' ALFA_CONCAT ALFA_CHAR(10) ALFA_CONCAT N'" + val_array[a] + "'";
										InsertEscapeStatementIfNeeded(aQuery, ref condition_3);
										condition_3 += ")";
										aStr += condition_3 + ")";
										if (a < val_array.Count - 1)
											aStr += " OR ";
									}
									aStr += ") ";
									break;
								}
							}
						}

						if (curProperty.Type == AlfaValueType.String ||
							curProperty.Type == AlfaValueType.Path ||
							curProperty.Type == AlfaValueType.Text ||
							curProperty.Type == AlfaValueType.Memo
							)
						{
							// CONTAINS strips the quotes and reuses the text as a LIKE pattern, so
							// any wildcards the caller supplied stay active.
							if (op.Equals("CONTAINS"))
							{
								string val_wo_ticks = this.val[0].Val;
								val_wo_ticks = val_wo_ticks.Substring(1, val_wo_ticks.Length - 2);
								string _str = " " + column + " LIKE N'" + val_wo_ticks + "' ";
								InsertEscapeStatementIfNeeded(aQuery, ref _str);
								aStr += _str;
								break;
							}
						}

						
						// take the internal format of the database, i.e. char(1)
						AlfaStrArray values = new AlfaStrArray(val.Values);
						// values is a copy, so this conversion leaves the stored slots alone.
						GetInternalFormat(values, curProperty.Type);
						tmp = GetFormattedValueForNativeSql(values);

						// Boolean equality with 0 or FALSE also matches NULL. Example: "0" gives
						// "(T.FLAG = 0 OR T.FLAG IS NULL)".
						if (curProperty.Type == AlfaValueType.Boolean && op.Equals("="))
						{
							string val_wo_ticks = values[0].ToUpperInvariant();
							if (val_wo_ticks == "0" || val_wo_ticks == "FALSE")
							{
								aStr += " (" + column + " = " + val_wo_ticks + " OR " + column + " IS NULL) ";
								break;
							}
							else
							{
								aStr += " " + column + " = " + val_wo_ticks + " ";
								break;
							}
						}

						bool like        = tmp.IndexOf("'%'") != -1; // never search in client for '%'
						string searchCol = "";
						// The translated column is searched only when data is translated, the
						// property and class allow it, and the value is not the '%' wildcard
						// produced from an empty parameter.
						if (ms.IsDataTranslated && !like && curProperty.IsTranslatable && curClass.EnableInstanceTranslation)
							searchCol = columnWithTranslation;
						else
							searchCol = column;

						if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Path)
						{
							string strFunc = "";
							// An explicit Upper or Lower picks the matching function, and DontCare
							// falls back to upper only when match case is off. With an empty
							// function name the column is still put in parentheses, for example
							// "(T.NAME) = N'x'".
							switch (StringCase)
							{
								case SqlStringCase.Upper:
									{
										strFunc = ms.GetUpperFunctionName();
									}
									break;
								case SqlStringCase.Lower:
									{
										strFunc = ms.GetLowerFunctionName();
									}
									break;
								default:
									{
										if (!bMatchCase)
											strFunc = ms.GetUpperFunctionName();
									}
									break;
							}

							// Both the translated and the base column are tested. OR accepts a
							// match in either; for IS NULL, AND requires both to be empty.
							if (ms.IsDataTranslated && !like && curProperty.IsTranslatable && curClass.EnableInstanceTranslation)
							{
								aStr += "( " + strFunc + "(" + searchCol + ") " + op + " "  + tmp;
								InsertEscapeStatementIfNeeded(aQuery, ref aStr);
								if (op.Equals("IS NULL"))
									aStr += " AND " + strFunc + "(" + column  + ") " + op + " " + tmp;
								else
									aStr += " OR " + strFunc + "(" + column + ") " + op + " " + tmp;
								InsertEscapeStatementIfNeeded(aQuery, ref aStr);
								aStr += " ) ";
							}
							else
							{
								aStr += strFunc + "(" + searchCol + ") " + op + " " + tmp;
								InsertEscapeStatementIfNeeded(aQuery, ref aStr);
							}

							break;
						}
						else if (ms.IsDataTranslated && !like && curProperty.IsTranslatable && curClass.EnableInstanceTranslation)
						{
							// For non-string translatable columns, the text already in aStr is
							// wrapped inside the new parenthesis.
							aStr = "( " + aStr + searchCol + " " + op + " " + tmp;
							InsertEscapeStatementIfNeeded(aQuery, ref aStr);
							if (op.Equals("IS NULL"))
								aStr += " AND " + column + " " + op + " " + tmp;
							else
								aStr += " OR " + column + " " + op + " " + tmp;
							InsertEscapeStatementIfNeeded(aQuery, ref aStr);
							aStr += " ) ";
							break;
						}
						else
						{
							aStr += searchCol + " " + op + " " + tmp;
							InsertEscapeStatementIfNeeded(aQuery, ref aStr);
							break;
						}
					}
					else
					{
						// This branch handles a Reference or Reference2 property, or a property
						// with a path below it.
						if (op.Equals("IS NULL") || op.Equals("IS NOT NULL"))
						{
							if (curProperty.Type == AlfaValueType.Reference)
							{
								aStr += column + " " + op;
							}
							else
							{
								// A property that is not Reference tests for a relations-table row
								// with this property name and FROMREF equal to the row's REFSTR,
								// using NOT EXISTS or EXISTS.
								tmp = "(SELECT FROMREF FROM " + aQuery.GetRelationsTableName() + " WHERE PROPERTY = '" + propName + "' AND FROMREF = " + className + ".REFSTR " +
									aQuery.GetAuditStatement(" AND", "") + " )";

								if (op.Equals("IS NULL"))
									aStr += " NOT EXISTS " + tmp;
								else
									aStr += " EXISTS " + tmp;
							}
						}
						else if (op.Equals("IN") || op.Equals("NOT IN"))
						{
							// IN and NOT IN accept Reference properties only.
							if (curProperty.Type != AlfaValueType.Reference)
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} is not of type 'Reference'."), propName));
							}

							aStr += " " + column + " " + op + " " + GetFormattedValueForNativeSql(val.Values);
						}
						else
						{
							// With no resolved class, nothing is written for this node.
							if (curClass == null)
							{
								break;
							}

							// TYPEOF matches references whose text begins with the unquoted value
							// followed by a hyphen. Example: "'12'" gives "T.COL LIKE '12-%'".
							if (op.Equals("TYPEOF"))
							{
								if (curProperty.Type != AlfaValueType.Reference)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} is not of type 'Reference'."), propName));
								}
								string valStr = val[0].Val;
								valStr = valStr.Substring(1, valStr.Length - 2);
								aStr += column + " LIKE '" + valStr + "-%'";
							}
							else if (op.Equals("NOT TYPEOF"))
							{
								if (curProperty.Type != AlfaValueType.Reference)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} is not of type 'Reference'."), propName));
								}
								string valStr = val[0].Val;
								valStr = valStr.Substring(1, valStr.Length - 2);
								aStr += column + " NOT LIKE '" + valStr + "-%'";
							}
							else if (op.Equals("CONTAINS") || op.Equals("CONTAINSOR") || op.Equals("="))
							{
								// Requires IsSqlRelation. The quoted list is split into
								// references. A Reference column uses an IN list from
								// ToString_AQL; other types use a relations-table subquery where
								// FROMREF starts with the class Id and a hyphen and PROPERTY is
								// this name.
								if (!curProperty.IsSqlRelation)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} does not support AQL search"), propName));
								}

								string connector = " AND ";
								if (op.Equals("CONTAINSOR"))
									connector = " OR ";

								string valStr = val[0].Val;
								valStr = valStr.Substring(1, valStr.Length - 2);

								AlfaRefArray refs = new AlfaRefArray(valStr, ',');
								if (curProperty.Type == AlfaValueType.Reference)
								{
									aStr += column + " IN " + refs.ToString_AQL();
									break;
								}
								else
								{
									// TOREF terms are joined with AND for CONTAINS and =, and with
									// OR for CONTAINSOR. Example for refs a and b under
									// CONTAINSOR: "(TOREF = 'a' OR TOREF = 'b')".
									tmp = "(SELECT FROMREF FROM " + aQuery.GetRelationsTableName() +
										" WHERE FROMREF LIKE '" + curClass.Id.ToString() + "-%' AND PROPERTY = '" + propName + "' " +
										aQuery.GetAuditStatement(" AND", "") + " AND ";
									tmp += "(";
									for (int a = 0; a < refs.Count; a++)
									{
										if (a > 0)
											tmp += connector;
										tmp += "TOREF = '" + refs[a] + "'";
									}
									tmp += ")";
									tmp += ")";
									aStr += className + ".REFSTR IN " + tmp;
								}

								break;
							}
							else if (op.Equals("NOT CONTAINS") || op.Equals("NOT CONTAINSOR"))
							{
								// Mirror of the branch above using NOT IN, with the connector
								// chosen the same way.
								if (!curProperty.IsSqlRelation)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} does not support AQL search"), propName));
								}

								string connector = " AND ";
								if (op.Equals("NOT CONTAINSOR"))
									connector = " OR ";

								string valStr = val[0].Val;
								valStr = valStr.Substring(1, valStr.Length - 2);

								AlfaRefArray refs = new AlfaRefArray(valStr, ',');
								if (curProperty.Type == AlfaValueType.Reference)
								{
									aStr += column + " NOT IN " + refs.ToString_AQL();
									break;
								}
								else
								{
									// several classes can have the same attribute name, relations may contain that attribute name too, but the id will not occur...
									tmp = "(SELECT FROMREF FROM " + aQuery.GetRelationsTableName() +
										" WHERE FROMREF LIKE '" + curClass.Id.ToString() + "-%' AND PROPERTY ='" + propName + "' " +
										aQuery.GetAuditStatement(" AND", "") + " AND ";
									tmp += "(";
									for (int a = 0; a < refs.Count; a++)
									{
										if (a > 0)
											tmp += connector;
										tmp += "TOREF ='" + refs[a] + "'";
									}
									tmp += ")";
									tmp += ")";
									aStr += className + ".REFSTR NOT IN " + tmp;
								}

								break;
							}

							string str2 = "";

							// A path through a reference becomes a subquery into the referenced
							// class's table, nested one level deeper for Reference2 through the
							// relations table. str2 holds the closing parentheses for whatever was
							// opened.
							if (curProperty.Type == AlfaValueType.Reference2)
							{
								aStr += className + ".REFSTR IN (SELECT FROMREF FROM " + aQuery.GetRelationsTableName() + " WHERE FROMREF LIKE '" + curClass.Id.ToString() + "-%' AND PROPERTY ='" + propName + "' " +
										aQuery.GetAuditStatement(" AND ", "") + " AND TOREF IN (SELECT REFSTR FROM " + aQuery.GetTableName(refClass) + " WHERE ";
								str2 = "))";
							}
							else if (curProperty.Type == AlfaValueType.Reference)
							{
								aStr += className + "." + curClass.DBFieldName(propName) + " IN (SELECT REFSTR FROM " + aQuery.GetTableName(refClass) + " WHERE ";
								str2 = ")";
							}

							// Child conditions are generated recursively and ANDed inside the
							// subquery.
							for (int i = 0; i < children.Count; i++)
							{
								AlfaSqlItem ci = children[i];
								tmp = "";
								ci.GetSearchText(ref tmp, aQuery);

								if (i == 0)
									aStr += tmp;
								else
									aStr += " AND " + tmp;
							}

							aStr += str2;
						}
					}

					break;
				case SqlNodeType.And:
				case SqlNodeType.Or:
					// Joins the children with AND or OR inside one pair of parentheses, each child
					// writing into a fresh string.
					string connector1 = " OR ";
					if (Type == SqlNodeType.And)
						connector1 = " AND ";
					aStr += "(";
					for (int i = 0; i < children.Count; i++)
					{
						AlfaSqlItem ci = children[i];
						tmp = "";
						ci.GetSearchText(ref tmp, aQuery);
						if (i > 0)
							aStr += connector1;
						aStr += tmp;
					}
					aStr += ")";
					break;
			}

		}

		// change synchronously with AlfaSqlQuery.GetSearchText...
		// implementation for DB40
		public void GetSearchText40(ref string aStr, AlfaSqlQuery aQuery)
		{
			// This variant resolves columns through the nearest ancestor with a class instead of
			// through aliases, uses bMatchCase rather than StringCase for case handling, and adds
			// the referenced class's audit condition to path subqueries.
			string tmp = "";

			switch (Type)
			{
				case SqlNodeType.Property:
					// if its the root, skip writing it
					if (parent == null)
						break;

					// Starting from the parent gives the owning class for properties resolved by
					// SetClass, where curClass is null or the referenced class.
					AlfaSqlItem pWC = parent.GetParentWithClass();
					AlfaClass pWCClass = pWC.Class;

					if (curProperty.IsMandateMask)
					{
						// Only the value form exists here; there is no comparison with a right
						// class.
						string mandatemaskColumn = aQuery.GetTableName(pWC.Class) + ".MANDATEMASK";
						int maskBit = int.Parse(val[0].Val.Replace("'", ""));

						if (maskBit == 0)
						{
							aStr += " (" + mandatemaskColumn + " LIKE '%' OR " + mandatemaskColumn + " IS NULL) ";
							break;
						}
						else
						{
							aStr += " ((bitand(" + mandatemaskColumn + "," + maskBit.ToString() + ") <> 0) OR " + mandatemaskColumn + " IS NULL) ";
							break;
						}
					}
					else if (children.Count == 0 && !curProperty.IsReference())
					{
						// no children, no reference property
						string column = ColumnName;
						// ColumnName resolves the owner's column for this property.
						string columnWithTranslation = column + "_" + ms.DataCulture.ToString();

						if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Path)
						{
							// Here each value becomes a single LIKE without the N prefix, and a
							// single value is written without parentheses.
							if (op.Equals("CONTAINSOR"))
							{
								var val_wo_ticks = val[0].Val;
								val_wo_ticks = val_wo_ticks.Substring(1, val_wo_ticks.Length - 2);

								AlfaStrArray val_array = new AlfaStrArray(val_wo_ticks, ',');

								if (val_array.Count == 0)
								{
									throw new AlfaCoreException(Tr.Translate("The operation CONTAINSOR for string attributes does not allow empty values."));
								}
								else if (val_array.Count == 1)
								{
									string _str = " " + column + " LIKE '" + val_array[0] + "' ";
									InsertEscapeStatementIfNeeded(aQuery, ref _str);
									aStr += _str;
									break;
								}
								else
								{
									aStr += " (";
									for (int a = 0; a < val_array.Count; a++)
									{
										string _str = column + " LIKE '" + val_array[a] + "'";
										InsertEscapeStatementIfNeeded(aQuery, ref _str);
										aStr += _str;
										if (a < val_array.Count - 1)
											aStr += " OR ";
									}
									aStr += ") ";
									break;
								}
							}
						}

						if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Path)
						{
							if (op.Equals("CONTAINS"))
							{
								string value = this.val[0].Val;
								// The value keeps its quotes and is used as the pattern as it is.
								string _str = " " + column + " LIKE " + value + " ";
								InsertEscapeStatementIfNeeded(aQuery, ref _str);
								aStr += _str;
								break;
							}
						}

						// take the internal format of the database, i.e. char(1)
						AlfaStrArray values = new AlfaStrArray(val.Values);
						GetInternalFormat(values, curProperty.Type);
						tmp = GetFormattedValueForNativeSql(values);

						if ( curProperty.Type == AlfaValueType.Boolean && op.Equals("="))
						{
							string val_wo_ticks = values[0].ToUpperInvariant();
							if (val_wo_ticks == "0" || val_wo_ticks == "FALSE")
							{
								aStr += " (" + column + " = " + val_wo_ticks + " OR " + column + " IS NULL) ";
								break;
							}
							else
							{
								aStr += " " + column + " = " + val_wo_ticks + " ";
								break;
							}
						}

						bool like = tmp.IndexOf("'%'") != -1; // never search in client for '%'
						string searchCol = "";
						if (ms.IsDataTranslated && !like && curProperty.IsTranslatable && pWCClass.EnableInstanceTranslation)
							searchCol = columnWithTranslation;
						else
							searchCol = column;

						// With match case on, no case function is applied.
						if (bMatchCase)
						{
							if (ms.IsDataTranslated && !like && curProperty.IsTranslatable && pWCClass.EnableInstanceTranslation)
							{
								aStr = "( " + aStr + searchCol + " " + op + " " + tmp;
								aStr += " OR " + column + " " + op + " " + tmp;
								InsertEscapeStatementIfNeeded(aQuery, ref aStr);
								aStr += " ) ";
							}
							else
							{
								aStr += searchCol + " " + op + " " + tmp;
								InsertEscapeStatementIfNeeded(aQuery, ref aStr);
							}
						}
						else
						{
							// Case-insensitive: only String and Path columns get the upper
							// function, and not when searchCol equals "REFSTR". Memo compares as
							// it is, and other types ignore the flag.
							if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Memo || curProperty.Type == AlfaValueType.Path)
							{
								var strFunc = ms.GetUpperFunctionName();
								if (ms.IsDataTranslated && !like && curProperty.IsTranslatable && pWCClass.EnableInstanceTranslation)
								{
									if (!searchCol.Equals("REFSTR"))
									{
										if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Path)
											aStr += "( " + strFunc + "(" + searchCol + ") " + op + " " + tmp;
										else
											aStr += "(" + searchCol + " " + op + " " + tmp;
									}
									else
									{
										aStr += "(" + searchCol + " " + op + " " + tmp;
									}
									InsertEscapeStatementIfNeeded(aQuery, ref aStr);

									if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Path)
										aStr += " OR " + strFunc + "(" + column + ") " + op + " " + tmp;
									else
										aStr += " OR " + column + " " + op + " " + tmp;

									InsertEscapeStatementIfNeeded(aQuery, ref aStr);
									aStr += " ) ";
								}
								else
								{
									if (!searchCol.Equals("REFSTR"))
									{
										if (curProperty.Type == AlfaValueType.String || curProperty.Type == AlfaValueType.Path)
											aStr += strFunc + "(" + searchCol + ") " + op + " " + tmp;
										else
											aStr += " " + searchCol + " " + op + " " + tmp;
									}
									else
									{
										aStr += " " + searchCol + " " + op + " " + tmp;
									}

									InsertEscapeStatementIfNeeded(aQuery, ref aStr);
								}
							}
							else
							{
								aStr += searchCol + " " + op + " " + tmp;
							}
						}

						break;
					}
					else
					{
						if (op.Equals("IS NULL") || op.Equals("IS NOT NULL"))
						{
							// A Reference property gets a plain null test on the owner's column;
							// other types get an existence subquery on the relations table.
							if (curProperty.Type == AlfaValueType.Reference)
							{
								string column = aQuery.GetTableName(pWCClass) + "." + pWCClass.DBFieldName(curProperty);
								aStr += column + " " + op;
							}
							else
							{
								// checks whether the relations record is present or not!!!
								tmp = "(SELECT FROMREF FROM " + aQuery.GetRelationsTableName() +
									" WHERE FROMREF LIKE '" + pWCClass.Id.ToString() + "-%' AND PROPERTY = '" + propName + "' AND FROMREF = " +
									aQuery.GetTableName(pWCClass) + ".REFSTR" + aQuery.GetAuditStatement(" AND", "") + ")";

								if (op.Equals("IS NULL"))
									aStr += " NOT EXISTS " + tmp;
								else
									aStr += " EXISTS " + tmp;
							}
							break;
						}
						else if (op.Equals("IN") || op.Equals("NOT IN"))
						{
							// Same rule as in GetSearchText.
							if (curProperty.Type != AlfaValueType.Reference)
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} is not of type 'Reference'."), propName));
							}

							aStr += " " + ColumnName + " " + op + " " + GetFormattedValueForNativeSql(val.Values);
						}
						else
						{
							if (curClass == null)
							{
								break;
							}

							if (op.Equals("TYPEOF"))
							{
								if (curProperty.Type != AlfaValueType.Reference)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} is not of type 'Reference'."), propName));
								}
								string valStr = val[0].Val;
								valStr = valStr.Substring(1, valStr.Length - 2);

								string column = aQuery.GetTableName(pWCClass) + "." + pWCClass.DBFieldName(curProperty);
								aStr += column + " LIKE '" + valStr + "-%'";
							}
							else if (op.Equals("NOT TYPEOF"))
							{
								if (curProperty.Type != AlfaValueType.Reference)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} is not of type 'Reference'."), propName));
								}
								string valStr = val[0].Val;
								valStr = valStr.Substring(1, valStr.Length - 2);

								string column = aQuery.GetTableName(pWCClass) + "." + pWCClass.DBFieldName(curProperty);
								aStr += column + " NOT LIKE '" + valStr + "-%'";
							}
							else if (op.Equals("CONTAINS") || op.Equals("CONTAINSOR") || op.Equals("="))
							{
								if (!curProperty.IsSqlRelation)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} does not support AQL search."), propName));
								}

								string connector = " AND ";
								if (op.Equals("CONTAINSOR"))
									connector = " OR ";

								string valStr = val[0].Val; ;
								valStr = valStr.Substring(1, valStr.Length - 2);

								AlfaRefArray refs = new AlfaRefArray(valStr, ',');
								if (curProperty.Type == AlfaValueType.Reference)
								{
									string column = aQuery.GetTableName(pWCClass) + "." + pWCClass.DBFieldName(curProperty);
									aStr = column + " IN " + refs.ToString_AQL();
									break;
								}
								else
								{
									tmp = "(SELECT FROMREF FROM " + aQuery.GetRelationsTableName() +
										" WHERE FROMREF LIKE '" + pWCClass.Id.ToString() + "-%' AND PROPERTY = '" + propName + "' " +
										aQuery.GetAuditStatement(" AND", "") + " AND ";
									tmp += "(";
									for (int a = 0; a < refs.Count; a++)
									{
										if (a > 0)
											tmp += connector;
										tmp += "TOREF = '" + refs[a] + "'";
									}
									tmp += ")";
									tmp += ")";
									aStr += aQuery.GetTableName(pWCClass) + ".REFSTR IN " + tmp;
								}

								break;
							}
							else if (op.Equals("NOT CONTAINS") || op.Equals("NOT CONTAINSOR"))
							{
								if (!curProperty.IsSqlRelation)
								{
									throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} does not support AQL search."), propName));
								}

								string connector = " AND ";
								if (op.Equals("NOT CONTAINSOR"))
									connector = " OR ";

								string valStr = val[0].Val;
								valStr = valStr.Substring(1, valStr.Length - 2);

								AlfaRefArray refs = new AlfaRefArray(valStr, ',');
								if (curProperty.Type == AlfaValueType.Reference)
								{
									string column = aQuery.GetTableName(pWCClass) + "." + pWCClass.DBFieldName(curProperty);
									aStr = column + " NOT IN " + refs.ToString_AQL();
									break;
								}
								else
								{
									// several classes can have the same attribute name, relations may contain that attribute name too, but the id will not occur...
									tmp = "(SELECT FROMREF FROM " + aQuery.GetRelationsTableName() +
										" WHERE FROMREF LIKE '" + pWCClass.Id.ToString() + "-%' AND PROPERTY ='" + propName + "' " +
										aQuery.GetAuditStatement(" AND", "") + " AND ";
									tmp += "(";
									for (int a = 0; a < refs.Count; a++)
									{
										if (a > 0)
											tmp += connector;
										tmp += "TOREF ='" + refs[a] + "'";
									}
									tmp += ")";
									tmp += ")";
									aStr += aQuery.GetTableName(pWCClass) + ".REFSTR NOT IN " + tmp;
								}

								break;
							}


							string str2 = "";

							// The subquery targets the table of Class, which for a property
							// resolved by SetClass is the referenced class. Types other than
							// Reference2 take the single-level IN form.
							if (curProperty.Type == AlfaValueType.Reference2)
							{
								aStr += aQuery.GetTableName(pWCClass) + ".REFSTR IN (SELECT FROMREF FROM " + aQuery.GetRelationsTableName() +
										" WHERE FROMREF LIKE '" + pWCClass.Id.ToString() + "-%' AND PROPERTY ='" + propName + "' " +
										aQuery.GetAuditStatement(" AND", "") + " AND TOREF IN (SELECT REFSTR FROM " + aQuery.GetTableName(Class) + " WHERE ";
								str2 = "))";
							}
							else
							{
								aStr += aQuery.GetTableName(pWCClass) + "." + pWCClass.DBFieldName(propName) + " IN (SELECT REFSTR FROM " + aQuery.GetTableName(Class) + " WHERE ";
								str2 = ")";
							}

							string tmp1 = "";
							string tmp2 = "";
							for (int i = 0; i < children.Count; i++)
							{
								AlfaSqlItem ci = children[i];
								tmp = "";
								ci.GetSearchText40(ref tmp, aQuery);

								if (i == 0)
									tmp1 += tmp;
								else
									tmp1 += " AND " + tmp;
							}

							// When the referenced class has an audit condition, the children are
							// parenthesised and ANDed with it; otherwise they are written without
							// parentheses.
							tmp2 = aQuery.GetAuditStatement("", Class, "");
							if (tmp2 != "")
								aStr += "(" + tmp1 + ") AND " + tmp2;
							else
								aStr += tmp1;

							aStr += str2;
						}
					}

					break;
				case SqlNodeType.And:
				case SqlNodeType.Or:
					string connector1 = " OR ";
					if (type == SqlNodeType.And)
						connector1 = " AND ";
					aStr += "(";
					for (int i = 0; i < children.Count; i++)
					{
						AlfaSqlItem ci = children[i];
						tmp = "";
						ci.GetSearchText40(ref tmp, aQuery);
						if (i > 0)
							aStr += connector1;
						aStr += tmp;
					}
					aStr += ")";
					break;
			}

		}

		// AQL Supports searches between classes.
		protected string GetSearchTextForRightClass(AlfaSqlQuery aQuery)
		{
			// Builds a column-to-column comparison between two classes. SortedList returns null
			// for an unknown key, so an alias missing from aliasList means the current class on
			// the left and a plain class name on the right. A known alias that differs from its
			// class name qualifies the column; otherwise the DB table name does.
			SortedList aliasList = aQuery.ClassAliasList;

			AlfaClass leftClass = null;
			AlfaProperty leftProp = null;

			AlfaClass rightClass = null;
			AlfaProperty rightProp = null;

			string leftTableName = "";

			// find left class and property info
			string realClassName = (string) aliasList[name];
			if (realClassName == null)
			{
				// default to query class 
				leftTableName = curClass.DBTableName;
				leftClass = curClass;

				leftProp = leftClass.GetProperty(propName);
			}
			else
			{
				leftClass = ms.FindClassByName(realClassName);
				if (leftClass == null)
					throw new AlfaCoreException(String.Format(Tr.Translate("Cannot find the class {0}"), realClassName));

				leftProp = leftClass.GetProperty(propName);
				if (leftProp == null)
					throw new AlfaCoreException(String.Format(Tr.Translate("Cannot find the property {0}.{1}"), realClassName, propName));

				if (realClassName != name)
					leftTableName = name;
				else
					leftTableName = leftClass.DBTableName;
			}


			string rightTableName = "";

			// find right class and property info
			realClassName =(string) aliasList[rightClassName];
			if (realClassName == null)
			{
				rightClass = ms.FindClassByName(rightClassName);
				if (rightClass == null)
					throw new AlfaCoreException(String.Format(Tr.Translate("Cannot find the class {0}"), rightClassName));

				rightTableName = rightClass.DBTableName;
				
				rightProp = rightClass.GetProperty(rightPropName);
				if (rightProp == null)
					throw new AlfaCoreException(String.Format(Tr.Translate("Cannot find the property {0}.{1}"), rightClassName, rightPropName));
			}
			else
			{
				rightClass = ms.FindClassByName(realClassName);
				if (rightClass == null)
					throw new AlfaCoreException(String.Format(Tr.Translate("Cannot find the class {0}"), realClassName));

				rightProp = rightClass.GetProperty(rightPropName);
				if (rightProp == null)
					throw new AlfaCoreException(String.Format(Tr.Translate("Cannot find the property {0}.{1}"), realClassName, rightPropName));

				if (realClassName != rightClassName)
					rightTableName = rightClassName;
				else
					rightTableName = rightClass.DBTableName;
			}

			// Both properties must have the same type, and the left one must support SQL search;
			// otherwise AlfaCoreException quotes Image.
			if (leftProp.Type != rightProp.Type)
				throw new AlfaCoreException(String.Format(Tr.Translate("Incompatible data types in WHERE statement: {0}."), Image));

			if (!leftProp.SupportsSqlSearch())
				throw new AlfaCoreException(String.Format(Tr.Translate("The property does not support an SQL search: {0}."), Image));


			// String columns get the culture suffix when data is translated and the property and
			// class allow it.
			string leftCol			= leftClass.DBFieldName(leftProp);

			// translations...
			if (leftProp.Type == AlfaValueType.String)
			{		
				if (ms.IsDataTranslated && leftProp.IsTranslatable && leftClass.EnableInstanceTranslation )
					leftCol += "_" + ms.DataCulture.ToString();
			}

			string rightCol			= rightClass.DBFieldName(rightProp);
			if (rightProp.Type == AlfaValueType.String)
			{
				if (ms.IsDataTranslated && rightProp.IsTranslatable && rightClass.EnableInstanceTranslation)
					rightCol += "_" + ms.DataCulture.ToString();
			}

			string tmpStr = "";
			// Case-insensitive string comparisons wrap both sides in the upper function. Example:
			// "p.NAME = q.NAME" becomes " UPPER(p.NAME) = UPPER(q.NAME) " when that function is
			// named UPPER.
			if (leftProp.Type == AlfaValueType.String || leftProp.Type == AlfaValueType.Path)
			{
				if (!bMatchCase)
				{
					var strFunc = ms.GetUpperFunctionName();
					tmpStr = " " + strFunc + "(" + leftTableName + "." + leftCol + ") " + op + " " + strFunc + "(" + rightTableName + "." + rightCol + ") ";
				}
				else
					tmpStr = leftTableName + "." + leftCol + " " + op + " " + rightTableName + "." + rightCol;
			}
			else
			{
				tmpStr = leftTableName + "." + leftCol + " " + op + " " + rightTableName + "." + rightCol;
			}

			return tmpStr;
		}

		/// <summary>
		/// Converts the values into database form in place, switching on curProperty.Type. Boolean
		/// TRUE and FALSE in any case become 1 and 0. SYSDATE becomes today's local date as a
		/// quoted day/month/year with unpadded numbers. Time values lose their quotes, are parsed
		/// with AlfaDateTimeValue.GetTimeValue and are reformatted for the driver.
		/// </summary>
		protected void GetInternalFormat(AlfaStrArray values, AlfaValueType valType)
		{
			switch (this.curProperty.Type)
			{
				case AlfaValueType.Boolean:
					for (int i = 0; i < values.Count; i++)
					{
						if (values[i].ToUpperInvariant() == "TRUE")
							values[i] = "1";
						if (values[i].ToUpperInvariant() == "FALSE")
							values[i] = "0";
					}
					break;
				case AlfaValueType.Date:
				case AlfaValueType.Timestamp:
					for (int i = 0; i < values.Count; i++)
					{
						if (values[i].ToUpperInvariant() == "SYSDATE")
						{
							DateTime dt = DateTime.Now;
							values[i] = "'" + dt.Day + "/";
							values[i] += dt.Month + "/" + dt.Year + "'";
						}
					}
					break;
				case AlfaValueType.Time:
					for (int i = 0; i < values.Count; i++)
					{
						DateTime dt = AlfaDateTimeValue.GetTimeValue(values[i].Trim('\''));
						values[i] = AlfaSql.GetDateTimeSql(dt, ms.DatabaseDriver);
					}
					break;
			}
		}

		/// <summary>
		/// Text form used by OperatorValue. IN returns the first value in parentheses, because
		/// SetParameters has already joined the list into one string: "N'a',N'b'" gives
		/// "(N'a',N'b')". BETWEEN needs exactly two values, giving " 1 AND 5", and the LIKE and
		/// CONTAINS family needs exactly one. Other operators take the first value without a
		/// leading space. When the counts do not fit, the result is "".
		/// </summary>
		protected string GetFormattedValue(AlfaStrArray values)
		{
			string str = "";

			if ( op.Equals("IN") || op.Equals("NOT IN"))
			{
				if (values.Count > 0)
					return "(" + values[0] + ")";
				else
					return "()";
			}
			else if (op.Equals("BETWEEN") || op.Equals("NOT BETWEEN"))
			{
				if (values.Count == 2)
				{
					str += " " + values[0] + " AND " + values[1];
				}
			}
			else if (op.Equals("LIKE") || op.Equals("NOT LIKE") || op.Equals("CONTAINS") || op.Equals("CONTAINSOR") || op.Equals("NOT CONTAINS"))
			{
				if (values.Count == 1)
				{
					str += " " + values[0];
				}
			}
			else if( val.Count > 0 )
			{
				str = values[0];
			}

			return str;
		}

		/// <summary>
		/// Native SQL form. For IN, the whole list text is uppercased when the comparison is
		/// case-insensitive on a String, Path or Text property other than REFSTR. Quoted literals
		/// get the N prefix. Example: "'abc'" on a String property with match case off becomes the
		/// upper function applied to N'abc'.
		/// </summary>
		protected string GetFormattedValueForNativeSql(AlfaStrArray values)
		{
			string str = "";

			if (op.Equals("IN") || op.Equals("NOT IN"))
			{
				if (values.Count > 0)
				{
					str = "(" + values[0] + ")";

					if (stringCase == SqlStringCase.Upper || !bMatchCase)
					{
						if (this.Property != null)
						{
							if ((this.Property.Type == AlfaValueType.String)
								|| (this.Property.Type == AlfaValueType.Path)
								|| (this.Property.Type == AlfaValueType.Text))
							{
								if (!propName.Equals("REFSTR"))
									str = str.ToUpper(CultureInfo.InvariantCulture);
							}
						}
					}

					return str;
				}
				else
				{
					return "()";
				}
			}
			else if (op.Equals("BETWEEN") || op.Equals("NOT BETWEEN"))
			{
				if (values.Count == 2)
				{
					// Only the first value is checked for a leading quote; both bounds then get N.
					if (values[0].Length > 0 && values[0][0] == '\'')
					{
						str += " N" + values[0] + " AND N" + values[1];
					}
					else
					{
						str += " " + values[0] + " AND " + values[1];
					}
				}
			}
			else if (val.Count > 0)
			{
				if (values[0].Length > 0 && values[0][0] == '\'')
				{
					str = "N" + values[0];
				}
				else
				{
					str = values[0];
				}

				var strFunc = ms.GetUpperFunctionName();

				if (stringCase == SqlStringCase.Upper || !bMatchCase)
				{
					if (this.Property != null)
					{
						if ((this.Property.Type == AlfaValueType.String) 
							|| (this.Property.Type == AlfaValueType.Path)
							|| (this.Property.Type == AlfaValueType.Text))
						{
							if( !propName.Equals("REFSTR") )
								str = strFunc + "(" + str + ")";
						}
					}
				}
			}


			return str;
		}

		// find the item without class, class is set in a recursive call (sets the class of this item as aClass)
		internal AlfaSqlItem FindItemByPath(AlfaStrArray aPath, int offset)
		{
			// Class nodes and other non-property nodes pass offset through unchanged, so only
			// property nodes consume path segments. Example: ["Customer","Name"] matches a
			// Customer property at offset 0, then its child Name at offset 1; that is the last
			// segment, so Name is returned.
			if (type == SqlNodeType.Class)
			{
				// find recursive in children
				for (int i = 0; i < children.Count; i++)
				{
					AlfaSqlItem tmp = children[i].FindItemByPath(aPath, offset);
					if (tmp != null)
						return tmp;
				}
				return null;
			}

			if (type == SqlNodeType.Property)
			{
				if (PropName != aPath[offset])
					return null;

				// when the path item is found in the property chain
				if (offset == aPath.Count - 1)
					return this;

				// find recursive in children
				for (int i = 0; i < children.Count; i++)
				{
					AlfaSqlItem tmp = children[i].FindItemByPath(aPath, offset + 1);
					if (tmp != null)
						return tmp;
				}
				return null;
			}

			// search recursive in other nodes
			for (int i = 0; i < children.Count; i++)
			{
				AlfaSqlItem tmp = children[i].FindItemByPath(aPath, offset);
				if (tmp != null)
					return tmp;
			}

			return null;
		}


		internal AlfaSqlItem FindItemByPath_Ext(AlfaStrArray aPath, int offset)
		{
			switch(type)
			{
				case SqlNodeType.Class:
					// Here a class node must match its alias and consumes a segment, so paths
					// start with the alias. Example: ["p","Customer","Name"].
					if (name != aPath[offset])
						return null;

					// find recursive in children
					for (int i = 0; i < children.Count; i++)
					{
						AlfaSqlItem tmp = children[i].FindItemByPath_Ext(aPath, offset + 1);
						if (tmp != null)
							return tmp;
					}
					break;
				case SqlNodeType.Property:
					if (propName != aPath[offset])
						return null;

					// when the path item is found in the property chain
					if (offset == aPath.Count - 1)
						return this;

					// find recursive in children
					for (int i = 0; i < children.Count; i++)
					{
						AlfaSqlItem tmp = children[i].FindItemByPath_Ext(aPath, offset + 1);
						if (tmp != null)
							return tmp;
					}
					break;
				default:
					// search recursive in other nodes
					for (int i = 0; i < children.Count; i++)
					{
						AlfaSqlItem tmp = children[i].FindItemByPath_Ext(aPath, offset);
						if (tmp != null)
							return tmp;
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// Checks the given item first, then its ancestors; returns null when none of them has a
		/// class.
		/// </summary>
		internal AlfaSqlItem GetFirstParentWithClass(AlfaSqlItem anItem)
		{
			while (anItem != null)
			{
				if (anItem.curClass != null)
					return anItem;

				anItem = anItem.parent;
			}
			return null;
		}


		/// <summary>
		/// For a reference property, the node's own class can be the referenced one, so the search
		/// starts at the parent. Example: a property Customer under class node Order, resolved by
		/// SetClass, holds the Customer class, and this returns the Order node.
		/// </summary>
		internal AlfaSqlItem GetParentWithClass()
		{
			if (curProperty != null)
			{
				if (curProperty.Type == AlfaValueType.Reference || curProperty.Type == AlfaValueType.Reference2)
					return GetFirstParentWithClass(parent);
			}

			return GetFirstParentWithClass(this);
		}

		/// <summary>
		/// Recursive climb to the node that has no parent.
		/// </summary>
		internal AlfaSqlItem GetRootNode()
		{
			if (parent == null)
				return this;
			else
				return parent.GetRootNode();
		}

		/// <summary>
		/// Collects the leaves in left-to-right order; a node without children, such as an empty
		/// And, counts as a leaf.
		/// </summary>
		internal void GetLeafItems(AlfaSqlItemArray items)
		{
			if (children.Count == 0)
			{
				items.Add(this);
				return;
			}

			for (int i = 0; i < children.Count; i++)
			{
				children[i].GetLeafItems(items);
			}
		}

		internal void CheckSelectItem()
		{
		}

	}
}
