/*
 * Holds the parts of a Briritor query (class, join, where, show, sort and options) and turns them
 * into query text in GetQuery. Its static helpers substitute placeholders in SQL strings, format
 * dates and numbers, and build IN, OR and search expressions. Instances are serialized to an
 * AlfaBuffer or a binary stream. PutIntoBuffer and PutIntoStream write the type tag first, and the
 * CreateObject factories read that tag to pick the class before GetFromBuffer or GetFromStream
 * reads the remaining fields in the same order. A non-empty join raises the version header to 500,
 * whether it comes from the Join setter or from loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.IO;

using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaSql : DrabeDexObject
	{
		/// <summary>
		/// Used for real numbers, date literals and date search values: the "d" format of this
		/// culture gives a day-first short date, and its decimal separator is a point.
		/// </summary>
		private static readonly CultureInfo EnGbCultureInfo = CultureInfo.ReadOnly(new CultureInfo("en-GB"));
		/// <summary>
		/// Used only to format the parsed int and double values in CreateSearchItem.
		/// </summary>
		private static readonly CultureInfo EnUsCultureInfo = CultureInfo.ReadOnly(new CultureInfo("en-US"));

		/// <summary>
		/// Written first by both Put methods and read back by the CreateObject factories to choose
		/// the class to build. In this file it is only ever set by this initializer.
		/// </summary>
		protected SqlObjectType type = AlfaCore.SqlObjectType.None;
		/// <summary>
		/// First line of GetQuery's text. GetVersion parses the number after the prefix.
		/// SetVersion5, the Join setter and both loaders change it to the 500 form.
		/// </summary>
		protected string version = "BRIRITOR_QUERY_400";

		/// <summary>
		/// Emitted as the second line of the query text and serialized like every other field.
		/// </summary>
		protected string locale = "LOCALE_ID 1033";
		protected string findClass = "";
		protected string show = "";
		protected string sort = "";
		protected string where = "";
		protected string joinStatement = "";
		protected bool bSubClasses = false;
		/// <summary>
		/// Parameter pairs filled through SetParam. They are serialized, but GetQuery does not emit
		/// them.
		/// </summary>
		protected AlfaNameValueCollection parameters = new AlfaNameValueCollection();
		protected bool bMatchCase = false;
		protected bool bSqlSyntax = false;
		/// <summary>
		/// -1 means no limit, and GetQuery then writes no MAXRECCOUNT line.
		/// </summary>
		protected int maxRecCount = -1;
		protected bool bUniqueRows = false;
		protected bool bIgnoreRights = false;
		protected bool bRegular = false;
		protected SqlSortOrder sortOrder = SqlSortOrder.None;
		protected bool bDistinct = false;
		/// <summary>
		/// 0 means no RTMANDATEMASK line in the query text.
		/// </summary>
		protected int mandates = 0;
		protected string instructions = "";
		protected bool bAutoDSInfo = false;
		/// <summary>
		/// '\0' means no escape character. EscapeCharDefined tests this, and the query gets
		/// ESCAPECHAR and like-items get ESCAPE only when it is set.
		/// </summary>
		protected char escapeChar = '\0';
		/// <summary>
		/// MinValue means no audit time: GetQuery omits AUDITTIME, and the Put methods write an
		/// empty string in its place.
		/// </summary>
		protected DateTime auditTime = DateTime.MinValue;
		protected AQLExecutionType executionType = AQLExecutionType.OnTransactionEnd;
		protected bool bExecuteInstructions = true;

		/// <summary>
		/// Used by the CreateObject factories to build an empty instance before loading its fields.
		/// </summary>
		internal AlfaSql()
		{
		}

		/// <summary>
		/// Where and join stay empty, so the version stays at the 400 form until Join or
		/// SetVersion5 changes it.
		/// </summary>
		public AlfaSql(string aClassName, string aShow, string aSort, bool aSubClasses)
		{
			this.findClass = aClassName;
			this.show = aShow;
			this.sort = aSort;
			this.bSubClasses = aSubClasses;
		}

		public AlfaSql(string aClassName, string aShow, string aSort) :
			this(aClassName, aShow, aSort, false)
		{
		}

		public AlfaSql(string aClassName, string aShow) :
			this(aClassName, aShow, "", false)
		{
		}

		public AQLExecutionType ExecutionType
		{
			get
			{
				return this.executionType;
			}

			set
			{
				this.executionType = value;
			}
		}

		public bool ExecuteInstructions
		{
			get
			{
				return this.bExecuteInstructions;
			}

			set
			{
				this.bExecuteInstructions = value;
			}
		}

		public char EscapeChar
		{
			get
			{
				return this.escapeChar;
			}

			set
			{
				this.escapeChar = value;
			}
		}

		public bool EscapeCharDefined
		{
			get
			{
				return this.escapeChar != '\0';
			}
		}

		public int Mandates
		{
			get
			{
				return this.mandates;
			}

			set
			{
				this.mandates = value;
			}
		}

		public string Instructions
		{
			get
			{
				return this.instructions;
			}

			set
			{
				this.instructions = value;
			}
		}

		public SqlObjectType Type
		{
			get
			{
				return this.type;
			}
		}

		public bool IgnoreRights
		{
			get
			{
				return this.bIgnoreRights;
			}

			set
			{
				this.bIgnoreRights = value;
			}
		}

		public SqlSortOrder SortOrder
		{
			get
			{
				return this.sortOrder;
			}

			set
			{
				this.sortOrder = value;
			}
		}

		public bool Regular
		{
			get
			{
				return this.bRegular;
			}

			set
			{
				this.bRegular = value;
			}
		}

		public string Class
		{
			get
			{
				return this.findClass;
			}

			set
			{
				this.findClass = value;
			}
		}

		public string Show
		{
			get
			{
				return this.show;
			}

			set
			{
				this.show = value;
			}
		}

		public string Sort
		{
			get
			{
				return this.sort;
			}

			set
			{
				this.sort = value;
			}
		}

		public string Where
		{
			get
			{
				return this.where;
			}

			set
			{
				this.where = value;
			}

		}

		public string Join
		{
			get
			{
				return this.joinStatement;
			}

			set
			{
				this.joinStatement = value;

				// Setting an empty join does not lower the version back to 400.
				if (this.joinStatement != "")
				{
					this.version = "BRIRITOR_QUERY_500";
				}
			}
		}

		public Func<string, bool> ShouldSplitInOperatorExpression { get; set; }

		public void SetVersion5()
		{
			this.version = "BRIRITOR_QUERY_500";
		}

		/// <summary>
		/// Strips the prefix and parses the rest, so "BRIRITOR_QUERY_500" gives 500. If the rest is
		/// not an integer, the exception is logged at debug level and 0 is returned.
		/// </summary>
		public int GetVersion()
		{
			var sVersion = version.Replace("BRIRITOR_QUERY_", "");
			var iVersion = 0;

			try
			{
				iVersion = int.Parse(sVersion);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}

			return iVersion;
		}

		public bool SubClasses
		{
			get
			{
				return this.bSubClasses;
			}

			set
			{
				this.bSubClasses = value;
			}
		}

		public AlfaNameValueCollection Parameters
		{
			get
			{
				return this.parameters;
			}
		}

		public bool MatchCase
		{
			get
			{
				return this.bMatchCase;
			}

			set
			{
				this.bMatchCase = value;
			}
		}

		public bool SqlSyntax
		{
			get
			{
				return this.bSqlSyntax;
			}

			set
			{
				this.bSqlSyntax = value;
			}
		}

		public int MaxRecCount
		{
			get
			{
				return this.maxRecCount;
			}

			set
			{
				this.maxRecCount = value;
			}
		}

		public bool Distinct
		{
			get
			{
				return this.bDistinct;
			}

			set
			{
				this.bDistinct = value;
			}
		}

		public bool UniqueRows
		{
			get
			{
				return this.bUniqueRows;
			}

			set
			{
				this.bUniqueRows = value;
			}
		}

		public bool AutoDSInfo
		{
			get
			{
				return this.bAutoDSInfo;
			}

			set
			{
				this.bAutoDSInfo = value;
			}
		}

		public DateTime AuditTime
		{
			get
			{
				return this.auditTime;
			}

			set
			{
				this.auditTime = value;
			}
		}

		/// <summary>
		/// Wraps the single base reference in a one-item array and passes an empty collection of
		/// caller parameters.
		/// </summary>
		public static string GetParametrizedSql(IAlfaContext aCntx, string anSql, AlfaReference aBaseRef, AlfaReference aContextRef)
		{
			return AlfaSql.GetParametrizedSql(aCntx.ModelSource, anSql, new AlfaRefArray() { aBaseRef }, aContextRef, new NameValueCollection());
		}

		public static string GetParametrizedSql(AlfaModelSource aMS, string anSql, AlfaReference aBaseRef, AlfaReference aContextRef, NameValueCollection anArray = null)
		{
			// A null collection becomes an empty one, so the main overload can read Count without
			// a check.
			if (anArray == null)
			{
				anArray = new NameValueCollection();
			}

			return AlfaSql.GetParametrizedSql(aMS, anSql, new AlfaRefArray() { aBaseRef }, aContextRef, anArray);
		}

		public static string GetParametrizedSql(AlfaModelSource aMS, string anSql, AlfaRefArray aBaseRefs, AlfaReference aContextRef)
		{
			return AlfaSql.GetParametrizedSql(aMS, anSql, aBaseRefs, aContextRef, new NameValueCollection());
		}

		/// <summary>
		/// Returns 13 placeholder names, each in its colon form and then its @ form, for 26 entries
		/// in total.
		/// </summary>
		public static AlfaStrArray GetStandardParameters()
        {
			AlfaStrArray array = new AlfaStrArray();
			array.Add(":BASE");
			array.Add("@BASE");
			array.Add(":CONTEXT");
			array.Add("@CONTEXT");
			array.Add(":CURRENT_USER");
			array.Add("@CURRENT_USER");
			array.Add(":CURRENT_PROFILE");
			array.Add("@CURRENT_PROFILE");
			array.Add(":CURRENT_MANDATE");
			array.Add("@CURRENT_MANDATE");
			array.Add(":CURRENT_CULTURE");
			array.Add("@CURRENT_CULTURE");
			array.Add(":NOW");
			array.Add("@NOW");
			array.Add(":ALFA_SERVER_URL");
			array.Add("@ALFA_SERVER_URL");
			array.Add(":ALIASNAME");
			array.Add("@ALIASNAME");
			array.Add(":ALIASCAPTION");
			array.Add("@ALIASCAPTION");
			array.Add(":BASES");
			array.Add("@BASES");
			array.Add(":CURRENT_THEME");
			array.Add("@CURRENT_THEME");
			array.Add(":WORKSPACES");
			array.Add("@WORKSPACES");
			return array;
        }

		/// <summary>
		/// Replaces placeholders in a fixed order: server URLs, the culture marker, base
		/// references, context, user and profile, mandate, culture, dates, alias, theme,
		/// workspaces, and finally the caller's pairs. Most of these are plain substring
		/// replacements. Reference placeholders go through ParseSql, which also resolves property
		/// paths. When bCheckNumericParam is set, each caller value that is not numeric must appear
		/// only inside single quotes, or CheckNumericParam throws. An empty input returns "" at
		/// once.
		/// </summary>
		public static string GetParametrizedSql(AlfaModelSource aMS, string anSql, AlfaRefArray aBaseRefs, AlfaReference aContextRef, NameValueCollection anArray, bool bCheckNumericParam = false)
		{
			if (anSql == "")
			{
				return "";
			}

			var curUserRef = AlfaReference.Empty;
			var curProfile = AlfaReference.Empty;

			AlfaUser curUser = aMS.User;

			if (curUser != null)
			{
				curUserRef = curUser.Reference;

				if (curUser.CurrentProfile != null)
				{
					curProfile = curUser.CurrentProfile.Reference;
				}
			}

			var webServerUrl = aMS.GetWebServer();
			// The URL is wrapped in single quotes so it lands in the SQL as a string literal.
			var webServerUrlStr = "'" + webServerUrl + "'";
			anSql = anSql.Replace(":ALFA_SERVER_URL", webServerUrlStr);
			anSql = anSql.Replace("@ALFA_SERVER_URL", webServerUrlStr);

			var restServerUrl = aMS.GetRestServer();
			var restServerUrlStr = "'" + restServerUrl + "'";
			anSql = anSql.Replace(":ALFA_REST_URL", restServerUrlStr);
			anSql = anSql.Replace("@ALFA_REST_URL", restServerUrlStr);

			if ((aMS.DataCulture != AlfaMultiCultureManager.Invariant)
				&& ((int)aMS.DataCulture != -1))
			{
				anSql = anSql.Replace("/*CULTURE_CODE*/", "_" + aMS.DataCulture);
			}
			else
			{
				anSql = anSql.Replace("/*CULTURE_CODE*/", "");
			}

			// Each non-empty reference i fills ":BASEi" and "@BASEi". Placeholders of empty
			// references are left in the text unchanged.
			for (int i = 0, n = aBaseRefs.Count; i < n; i++)
			{
				if (!aBaseRefs[i].IsEmpty)
				{
					anSql = ParseSql(aMS, anSql, ":BASE" + i, aBaseRefs[i]);
					anSql = ParseSql(aMS, anSql, "@BASE" + i, aBaseRefs[i]);

					// The bare name is filled only when there is exactly one reference. The
					// indexed names are done first because ParseSql finds ":BASE" inside ":BASE0"
					// and would treat the rest of that token as a property path.
					if (i == 0 && aBaseRefs.Count == 1)
					{
						anSql = ParseSql(aMS, anSql, ":BASE", aBaseRefs[i]);
						anSql = ParseSql(aMS, anSql, "@BASE", aBaseRefs[i]);
					}
				}
			}

			// With an empty context, the context placeholders stay in the text.
			if (!aContextRef.IsEmpty)
			{
				anSql = ParseSql(aMS, anSql, ":CONTEXT", aContextRef);
				anSql = ParseSql(aMS, anSql, "@CONTEXT", aContextRef);
			}

			// Always run. Without a user or a current profile, AlfaReference.Empty is substituted.
			anSql = ParseSql(aMS, anSql, ":CURRENT_USER", curUserRef);
			anSql = ParseSql(aMS, anSql, "@CURRENT_USER", curUserRef);
			anSql = ParseSql(aMS, anSql, ":CURRENT_PROFILE", curProfile);
			anSql = ParseSql(aMS, anSql, "@CURRENT_PROFILE", curProfile);

			// With a zero mask, the mandate placeholders are left untouched.
			if (aMS.Context.UserMandateMask != 0)
			{
				anSql = anSql.Replace(":CURRENT_MANDATE", aMS.Context.UserMandateMask.ToString());
				anSql = anSql.Replace("@CURRENT_MANDATE", aMS.Context.UserMandateMask.ToString());
			}

			anSql = anSql.Replace(":CURRENT_CULTURE", aMS.DataCulture.ToString());
			anSql = anSql.Replace("@CURRENT_CULTURE", aMS.DataCulture.ToString());

			// GetDateSql gives a date-only literal, while :NOW below also carries the time and
			// milliseconds.
			anSql = anSql.Replace(":TODAY", GetDateSql(System.DateTime.Today, aMS.DatabaseDriver));
			anSql = anSql.Replace("@TODAY", GetDateSql(System.DateTime.Today, aMS.DatabaseDriver));

			anSql = anSql.Replace(":NOW", GetDateTimeSql(System.DateTime.Now, aMS.DatabaseDriver));
			anSql = anSql.Replace("@NOW", GetDateTimeSql(System.DateTime.Now, aMS.DatabaseDriver));

			anSql = UpdateAliasParams(aMS, anSql);
			anSql = UpdateCurrentThemeParams(aMS, anSql);
			anSql = UpdateWorkspacesParams(aMS, anSql);

			// Caller keys are sorted and then replaced from last to first, so a key sorts after
			// any key that is its prefix and is replaced first. With ":P" and ":P1", ":P1" goes
			// first; otherwise replacing ":P" would turn ":P1" into the value followed by "1".
			AlfaStrArray parameterNames = new AlfaStrArray();
			for (int i = 0, n = anArray.Count; i < n; i++)
			{
				var itemKey = anArray.GetKey(i);
				parameterNames.Add(itemKey);
			}

			parameterNames.Sort();
			for (int i = parameterNames.Count - 1; i >= 0; i--)
			{
				var key = parameterNames[i];
				var val = anArray[key];

				// Checked before the replacement, while the key is still present in the text.
				if (bCheckNumericParam)
					AlfaSql.CheckNumericParam(anSql, key, val);

				anSql = anSql.Replace(key, val);
			}

			return anSql;
		}

		/// <summary>
		/// Returns at once if the value parses as an invariant-culture number. Otherwise every
		/// occurrence of the name must have a quote directly before and after it. With ":ID" set to
		/// "abc", "X = ':ID'" passes but "X = :ID" throws. An occurrence at the very start or end
		/// of the text counts as unquoted.
		/// </summary>
		public static void CheckNumericParam(string aSql, string aParamName, string aParamVal)
		{
			double val;
			if (double.TryParse(Convert.ToString(aParamVal, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out val))
				return;

			int paramNameLen = aParamName.Length;
			int pos = 0;

			while (pos < aSql.Length)
			{
				int startIdx = aSql.IndexOf(aParamName, pos);

				if (startIdx == -1)
					return;

				if (!(startIdx > 0 && startIdx + paramNameLen < aSql.Length &&
					aSql[startIdx - 1] == '\'' && aSql[startIdx + paramNameLen] == '\''))
				{
					throw new AlfaSystemException(string.Format(Tr.Translate("The numeric parameter value {0} = {1} contains non-numeric digits"),
						aParamName, aParamVal));
				}

				pos = startIdx + paramNameLen;
			}
		}

		public static string ParseSql(AlfaModelSource aMS, string anSql, string aParamStr, AlfaReference aRef)
		{
			// replace the occurrences of the parameters
			anSql = anSql.Replace("\r\n", "\n");

			while (true)
			{
				var startIdx = anSql.IndexOf(aParamStr, 0);

				if (startIdx == -1)
				{
					break;
				}

				for (int iParam = startIdx; iParam < anSql.Length; iParam++)
				{
					var len = anSql.Length;

					if (iParam == len - 1 ||
						anSql[iParam] == ' ' ||
						anSql[iParam] == ')' ||
						anSql[iParam] == '\n' ||
						(anSql[iParam] == '-' && iParam < len - 1 && anSql[iParam + 1] == '-') ||
						(anSql[iParam] == '/' && iParam < len - 1 && anSql[iParam + 1] == '*')
					   )
					{
						string param;

						if (anSql[iParam] == ' ' ||
							anSql[iParam] == ')' ||
							anSql[iParam] == '\n' ||
							anSql[iParam] == '-' ||
							anSql[iParam] == '/')
						{
							param = anSql.Substring(startIdx, iParam - startIdx);
						}
						else
						{
							param = anSql.Substring(startIdx, iParam - startIdx + 1);
						}

						string replacement;

						// The bare name becomes the quoted reference itself.
						if (param == aParamStr)
						{
							replacement = "'" + aRef + "'";
						}
						else
						{
							// Skips the name and one separator character, so ":CONTEXT.Owner"
							// looks up "Owner" on the reference.
							var prop = param.Substring(aParamStr.Length + 1);
							var val = aMS.GetValue(aRef, prop);

							if (val == null || !val.Defined())
							{
								// A missing or undefined value becomes the literal 'x'.
								replacement = "'x'";
							}
							else
							{
								switch (val.Type)
								{
									case AlfaValueType.Reference:
										replacement = "'" + val + "'";
										break;
									case AlfaValueType.ReferenceArray:
										AlfaRefArray refs = ((AlfaRefCValue)val).Datum;
										replacement = "'" + refs.ToCommaString() + "'";
										break;
									case AlfaValueType.Date:
										// Only Date values use the date literal; any other type,
										// DateTime included, goes to the default quoted text.
										var sqlParamValStr = GetDateSql(((AlfaDateTimeValue)val).Datum, aMS.DatabaseDriver);
										replacement = sqlParamValStr;
										break;
									case AlfaValueType.String:
									case AlfaValueType.Text:
										// Text values get the N prefix and doubled single quotes,
										// so O'B becomes N'O''B'.
										replacement = "N'" + val.ToString().Replace("'", "''") + "'";
										break;
									default:
										replacement = "'" + val.ToString().Replace("'", "''") + "'";
										break;
								}
							}
						}

						anSql = anSql.Remove(startIdx, param.Length);
						anSql = anSql.Insert(startIdx, replacement);
						break;
					}
				}
			}

			anSql = anSql.Replace("\n", "\r\n");

			return anSql;
		}

		/// <summary>
		/// Only exact matches count; a name followed by a property path or an index is not a system
		/// parameter.
		/// </summary>
		public static bool IsSystemParameter(string aParamName)
		{
			return (aParamName == ":BASE"                   ||
				aParamName == ":CONTEXT"                ||
				aParamName == ":CURRENT_USER"           ||
				aParamName == ":CURRENT_PROFILE"        ||
				aParamName == ":TODAY"                  ||
				aParamName == ":NOW"                    ||
				aParamName == ":CURRENT_MANDATE"		||
				aParamName == ":CURRENT_CULTURE"		||
				aParamName == ":ALFA_SERVER_URL"        ||
				aParamName == "@BASE"                   ||
				aParamName == "@CONTEXT"                ||
				aParamName == "@CURRENT_USER"           ||
				aParamName == "@CURRENT_PROFILE"        ||
				aParamName == "@TODAY"                  ||
				aParamName == "@NOW"                    ||
				aParamName == "@CURRENT_MANDATE"		||
				aParamName == "@CURRENT_CULTURE"		||
				aParamName == "@ALFA_SERVER_URL"        ||
				aParamName == ":BASES"                  ||
				aParamName == "@BASES");
		}

		/// <summary>
		/// If the indexer returns null for the name, the pair is added; otherwise the existing
		/// value is overwritten.
		/// </summary>
		public void SetParam(string aParamName, string aParamValue)
		{
			if (this.parameters[aParamName] != null)
			{
				this.parameters[aParamName] = aParamValue;
			}
			else
			{
				this.parameters.Add(aParamName, aParamValue);
			}
		}

		/// <summary>
		/// Builds the text line by line: version, locale, FIND (DISTINCT if set) class, join,
		/// WHERE, SHOW with one indented item per line, then SORT items joined by spaces. Optional
		/// lines follow for escape char, mandates, record limit, instructions, AUTODSINFO and audit
		/// time. For class "Doc", show "A,B" and sort "A", the SHOW block is followed by "SORT A".
		/// Sub-classes, match case and sort order are not written into the text.
		/// </summary>
		public string GetQuery()
		{
			string queryStr;

			if (Distinct)
			{
				queryStr = $"{version}\r\n{locale}\r\nFIND DISTINCT {findClass}\r\n";
			}
			else
			{
				queryStr = $"{version}\r\n{locale}\r\nFIND {findClass}\r\n";
			}

			if (this.joinStatement != "")
			{
				queryStr += this.joinStatement + "\r\n";
			}

			if (this.where != "")
			{
				queryStr = queryStr + "WHERE " + this.where + "\r\n";
			}

			if (this.show != "")
			{
				queryStr += "SHOW\r\n";

				AlfaStrArray a = new AlfaStrArray(this.show, ',');

				for (int i = 0; i < a.Count; i++)
				{
					queryStr = queryStr + "      " + a[i] + "\r\n";
				}
			}

			if (this.sort != "")
			{
				queryStr += "SORT ";

				AlfaStrArray a = new AlfaStrArray(this.sort, ',');

				for (int i = 0; i < a.Count; i++)
				{
					if (i > 0)
					{
						queryStr += " ";
					}

					queryStr += a[i];
				}
			}

			// Always appended, so it ends the SORT line when there is one and adds an empty line
			// when there is not.
			queryStr += "\r\n";

			if (this.EscapeCharDefined)
			{
				queryStr = queryStr + "ESCAPECHAR '" + this.escapeChar + "'\r\n";
			}

			if (this.Mandates != 0)
			{
				queryStr = queryStr + "RTMANDATEMASK " + this.Mandates + "\r\n";
			}

			if (this.MaxRecCount != -1)
			{
				queryStr = queryStr + "MAXRECCOUNT " + this.MaxRecCount + "\r\n";
			}

			if (this.Instructions != "")
			{
				queryStr += AlfaSqlQuery.GetInstructionsTextBlock(this.Instructions);
			}

			if (this.AutoDSInfo)
			{
				queryStr += "AUTODSINFO\r\n";
			}

			if (auditTime != DateTime.MinValue)
			{
				queryStr += "AUDITTIME '" + auditTime.ToString(AlfaSqlQuery.GetAuditTimeInfo()) + "'\r\n";
			}

			return queryStr;
		}

		/// <summary>
		/// Doubles single quotes and turns '*' wildcards into '%', so "O'B*" becomes "O''B%".
		/// </summary>
		public static string GetSqlString(string aStr)
		{
			aStr = aStr.Replace("'", "''");
			aStr = aStr.Replace("*", "%");

			return aStr;
		}

		public static string GetRealNumberSql(double aNum)
		{
			return aNum.ToString(EnGbCultureInfo);
		}

		/// <summary>
		/// aType is not read here; every driver gets the same quoted day-first date.
		/// </summary>
		public static string GetDateSql(DateTime aDate, AlfaDbDriverType aType)
		{
			var strDate = aDate.ToString("d", EnGbCultureInfo);

			return "'" + strDate + "'";
		}

		/// <summary>
		/// Oracle and PostgreSQL get three-digit milliseconds after a point. Other drivers get the
		/// unpadded milliseconds after a colon, so 7 ms gives ".007" in the first case and ":7" in
		/// the second.
		/// </summary>
		public static string GetDateTimeSql(DateTime aDate, AlfaDbDriverType aType)
		{
			var strDate = aDate.ToString("d", EnGbCultureInfo);

			if (aType == AlfaDbDriverType.Oracle || aType == AlfaDbDriverType.PostgreSQL)
			{
				strDate = strDate + " " + aDate.ToString("HH:mm:ss") + "." + aDate.Millisecond.ToString("D3");
			}
			else
			{
				strDate = strDate + " " + aDate.ToString("HH:mm:ss") + ":" + aDate.Millisecond.ToString();
			}

			return "'" + strDate + "'";
		}

		public static string GetDbDateTime(AlfaDbDriverType aType)
		{
			if (aType == AlfaDbDriverType.SqlServer)
			{
				return "GETDATE()";
			}
			else
			{
				return "sysdate";
			}
		}

		/// <summary>
		/// The SqlServer text ends with a trailing space. Other drivers get an expression built on
		/// sysdate.
		/// </summary>
		public static string GetDbDateTime(int delayMins, AlfaDbDriverType aType)
		{
			if (aType == AlfaDbDriverType.SqlServer)
			{
				return $"DATEADD(minute, {delayMins}, GETDATE()) ";
			}
			else
			{
				return $"sysdate + (1/1440 * {delayMins})";
			}
		}

		/// <summary>
		/// Runs a one-row query for the server's current time. If the query or the read fails, the
		/// error is logged and the local machine time taken at entry is returned.
		/// </summary>
		public static DateTime GetCurrentDbDateTime_AsDateTime(AlfaModelSource ms)
		{
			DateTime retVal = System.DateTime.Now;

			try
			{
				AlfaDbDriverType dbType = ms.Alias.DatabaseDriver;

				string sqlSelect = "";
				if (dbType == AlfaDbDriverType.Oracle)
				{
					sqlSelect = "SELECT SYSDATE AS A_CURRENT_DATE FROM DUAL";
				}
				else
				{
					sqlSelect = "SELECT GETDATE() AS A_CURRENT_DATE";
				}

				retVal = ms.GetDataSetSql(sqlSelect).GetDate(0, "A_CURRENT_DATE");
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, ex.Message, ex);
			}

			return retVal;
		}

		/// <summary>
		/// Builds a prefix-form OR with one equality per value: the values "a" and "b" give "(OR P
		/// = 'a' P = 'b')". Values go in as given, and an empty list gives "(OR)".
		/// </summary>
		public static string GetEqualORSql(string aPropName, AlfaStrArray values)
		{
			var s = "(OR";

			for (int i = 0; i < values.Count; i++)
			{
				s = s + " " + aPropName + " = '" + values[i] + "'";
			}

			s = s + ")";

			return s;
		}

		public static string GetLikeORSql(string aPropName, AlfaStrArray values)
		{
			var s = "(OR";

			for (int i = 0; i < values.Count; i++)
			{
				s = s + " " + aPropName + " LIKE '" + values[i] + "'";
			}

			s = s + ")";

			return s;
		}

		/// <summary>
		/// Appends each comma-separated item with itself in double quotes as its alias, so "A,B"
		/// gives A "A",B "B".
		/// </summary>
		public static string CreateColumnAliases(string aStr)
		{
			AlfaStrArray A = new AlfaStrArray(aStr, ',');
			StringBuilder sb = new StringBuilder(aStr.Length * 3);

			for (int i = 0; i < A.Count; i++)
			{
				if (i != 0)
				{
					sb.Append(",");
				}

				sb.Append(A[i]);
				sb.Append(" ");
				sb.Append("\"" + A[i] + "\"");
			}

			return sb.ToString();
		}

		/// <summary>
		/// An empty query falls back to a version 500 FIND on the class, or throws naming anAttr
		/// when the class is empty as well. A non-empty query without the Briritor marker is
		/// rejected as native SQL. Anything else is returned unchanged.
		/// </summary>
		public static string GetSqlForBuilder(string aSql, string aClassName, string anAttr)
		{
			if (aSql == "")
			{
				if (aClassName != "")
				{
					aSql = "BRIRITOR_QUERY_500 FIND " + aClassName;
				}
				else
				{
					throw new AlfaException(string.Format(Tr.Translate("The Briritor query cannot be defined because the {0} attribute is not defined."), anAttr));
				}
			}
			else if (!aSql.Contains("BRIRITOR_QUERY_"))
			{
				throw new AlfaCoreException(Tr.Translate("Cannot build query containing native SQL."));
			}

			return aSql;
		}

		/// <summary>
		/// Null, blank or line-break-only input passes. Native SQL is rejected when bAQL is set,
		/// and otherwise must be a SELECT. AQL is validated by building a query from it; the result
		/// is discarded, and any parser exception reaches the caller.
		/// </summary>
		public static void CheckSql(AlfaModelSource ms, string aSql, bool bAQL = false)
		{
			if (string.IsNullOrEmpty(aSql))
			{
				return;
			}

			var trimmedSql = aSql.Trim();
			if (trimmedSql == "")
			{
				return;
			}

			trimmedSql = trimmedSql.Trim('\r', '\n');
			if (trimmedSql == "")
			{
				return;
			}

			if (!AlfaSqlParser.IsAQL(trimmedSql))
			{
				if (bAQL)
				{
					throw new AlfaCoreException(Tr.Translate("Only BRIRITOR_QUERY_500 statements in AQL are allowed."));
				}
				else if (!NativeSqlParser.IsSelectStatement(trimmedSql, ms))
				{
					throw new AlfaCoreException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
				}
			}
			else
			{
				AlfaSqlParser.GetParser(trimmedSql, ms).CreateQuery(trimmedSql);
			}
		}

		/// <summary>
		/// In SQL-syntax mode, the name and the raw text are joined as they are. Strings are
		/// quote-escaped and become "=" when exact, or "like" with '*' mapped to '%' otherwise:
		/// name N and "ab*" give "N like 'ab%'". Int and double values are parsed with the current
		/// culture, so bad input throws. Dates keep only the date part. Any other type returns aStr
		/// unchanged.
		/// </summary>
		public string CreateSearchItem(string aName, string aStr, Type aType, bool bExact)
		{
			if (bSqlSyntax)
			{
				return aName + " " + aStr;
			}

			if (aType == typeof(string))
			{
				aStr = aStr.Replace("'", "''");

				if (bExact)
				{
					aStr = aName + " = '" + aStr + "'";
				}
				else
				{
					aStr = aStr.Replace("*", "%");
					aStr = aName + " like '" + aStr + "'";

					if (this.EscapeCharDefined)
					{
						aStr = aStr + " ESCAPE '" + this.escapeChar + "'";
					}
				}

				return aStr;
			}
			else if (aType == typeof(int))
			{
				var intVal = int.Parse(aStr);
				aStr = aName + " = " + intVal.ToString(EnUsCultureInfo);

				return aStr;
			}
			else if (aType == typeof(double))
			{
				var dblVal = double.Parse(aStr);
				aStr = aName + " = " + dblVal.ToString(EnUsCultureInfo);

				return aStr;
			}
			else if (aType == typeof(DateTime))
			{
				var dtVal = DateTime.Parse(aStr);
				aStr = aName + " = '" + dtVal.ToString("d", EnGbCultureInfo) + "'";

				return aStr;
			}

			return aStr;
		}

		/// <summary>
		/// bSqlSyntax is not consulted here. Number and date formatting failures are logged and
		/// give "". Unsupported value types throw.
		/// </summary>
		public string CreateSearchItem(string aName, AlfaValue aVal, bool bExact)
		{
			var valType = aVal.Type;

			switch (valType)
			{
				case AlfaValueType.String:
					{
						string aStr = aVal.ToString();
						aStr = aStr.Replace("'", "''");

						if (bExact)
						{
							aStr = aName + " = '" + aStr + "'";
						}
						else
						{
							aStr = aStr.Replace("*", "%");
							aStr = aName + " like '" + aStr + "'";

							if (this.EscapeCharDefined)
							{
								aStr = aStr + " ESCAPE '" + this.escapeChar + "'";
							}
						}

						return aStr;
					}

				case AlfaValueType.Text:
					{
						string aStr = aVal.ToString();
						aStr = aStr.Replace("'", "''");

						if (bExact)
						{
							aStr = aName + " = '" + aStr + "'";
						}
						else
						{
							aStr = aStr.Replace("*", "%");
							aStr = aName + " like '" + aStr + "'";

							if (this.EscapeCharDefined)
							{
								aStr = aStr + " ESCAPE '" + this.escapeChar + "'";
							}
						}

						return aStr;
					}

				case AlfaValueType.Integer:
					{
						var val = ((AlfaIntValue)aVal).Datum;

						try
						{
							return aName + " = " + val.ToString(EnUsCultureInfo);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
							return "";
						}
					}
				case AlfaValueType.Real:
					{
						double val = ((AlfaRealValue)aVal).Datum;

						try
						{
							return aName + " = " + val.ToString(EnUsCultureInfo);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
							return "";
						}
					}
				case AlfaValueType.Date:
				case AlfaValueType.DateTime:
					{
						DateTime val = ((AlfaDateTimeValue)aVal).Datum;

						try
						{
							return aName + " = '" + val.ToString("d", EnGbCultureInfo) + "'";
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
							return "";
						}
					}

				case AlfaValueType.Reference:
					{
						AlfaReference val = ((AlfaRefValue)aVal).Datum;

						return aName + " = '" + val + "'";
					}

				case AlfaValueType.Boolean:
					{
						bool aBool = ((AlfaBoolValue)aVal).Datum;

						if (aBool)
						{
							return aName + " = 1";
						}

						// False also matches rows where the column is NULL: "(OR F = 0 F IS
						// NULL)".
						return "(OR " + aName + " = 0 " + aName + " IS NULL)";
					}

				default:
					throw new AlfaCoreException(Tr.Translate("Invalid value type."));
			}
		}

		/// <summary>
		/// Reads the fields in the order PutIntoBuffer writes them, starting after the type tag,
		/// which CreateObjectFromBuffer has already consumed. A change to this order must be made
		/// in all four serialization methods at once.
		/// </summary>
		public virtual void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
		{
			this.version = aBuffer.GetString();
			this.locale = aBuffer.GetString();
			this.executionType = (AQLExecutionType)aBuffer.GetInt();
			this.findClass = aBuffer.GetString();
			this.show = aBuffer.GetString();
			this.sort = aBuffer.GetString();
			this.where = aBuffer.GetString();
			this.joinStatement = aBuffer.GetString();
			this.bSubClasses = aBuffer.GetBoolean();
			this.bAutoDSInfo = aBuffer.GetBoolean();
			this.escapeChar = aBuffer.GetChar();
			// Cleared first so that loaded pairs replace any existing ones rather than adding to
			// them.
			this.parameters.Clear();
			this.parameters.GetFromBuffer(aBuffer);
			this.maxRecCount = aBuffer.GetInt();
			this.bMatchCase = aBuffer.GetBoolean();
			this.bSqlSyntax = aBuffer.GetBoolean();
			this.bUniqueRows = aBuffer.GetBoolean();
			this.bIgnoreRights = aBuffer.GetBoolean();
			this.bRegular = aBuffer.GetBoolean();
			this.sortOrder = (SqlSortOrder)aBuffer.GetInt();
			this.bDistinct = aBuffer.GetBoolean();
			this.mandates = aBuffer.GetInt();
			this.instructions = aBuffer.GetString();
			string strAuditTime = aBuffer.GetString();

			// An empty string is the serialized form of "no audit time". A string that fails to
			// parse is logged, and the previous auditTime value is kept.
			if (strAuditTime == "")
			{
				auditTime = System.DateTime.MinValue;
			}
			else
			{
				try
				{
					this.AuditTime = DateTime.Parse(strAuditTime, AlfaSqlQuery.GetAuditTimeInfo());
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
				}
			}

			// A loaded join forces the 500 version, even when the stored version string says
			// otherwise.
			if (this.joinStatement != "")
			{
				this.version = "BRIRITOR_QUERY_500";
			}
		}

		/// <summary>
		/// Writes the type tag first, then the same field sequence that GetFromBuffer reads.
		/// </summary>
		public virtual void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
		{
			aBuffer.Put((int)this.type);
			aBuffer.Put(this.version);
			aBuffer.Put(this.locale);
			aBuffer.Put((int)this.executionType);
			aBuffer.Put(this.findClass);
			aBuffer.Put(this.show);
			aBuffer.Put(this.sort);
			aBuffer.Put(this.where);
			aBuffer.Put(this.joinStatement);
			aBuffer.Put(this.bSubClasses);
			aBuffer.Put(this.bAutoDSInfo);
			aBuffer.Put(this.escapeChar);
			this.parameters.PutIntoBuffer(aBuffer);
			aBuffer.Put(this.maxRecCount);
			aBuffer.Put(this.bMatchCase);
			aBuffer.Put(this.bSqlSyntax);
			aBuffer.Put(this.bUniqueRows);
			aBuffer.Put(this.bIgnoreRights);
			aBuffer.Put(this.bRegular);
			aBuffer.Put((int)this.sortOrder);
			aBuffer.Put(this.bDistinct);
			aBuffer.Put(this.mandates);
			aBuffer.Put(this.instructions);
			String strAuditTime = "";

			if (auditTime != System.DateTime.MinValue)
			{
				strAuditTime = this.AuditTime.ToString(AlfaSqlQuery.GetAuditTimeInfo());
			}

			aBuffer.Put(strAuditTime);
		}

		/// <summary>
		/// Stream counterpart of PutIntoBuffer, with an identical field order, read back by
		/// CreateObjectFromStream and GetFromStream.
		/// </summary>
		public virtual void PutIntoStream(System.IO.BinaryWriter aWriter)
		{
			aWriter.Write((int)this.type);
			aWriter.Write(this.version);
			aWriter.Write(this.locale);
			aWriter.Write((int)this.executionType);
			aWriter.Write(this.findClass);
			aWriter.Write(this.show);
			aWriter.Write(this.sort);
			aWriter.Write(this.where);
			aWriter.Write(this.joinStatement);
			aWriter.Write(this.bSubClasses);
			aWriter.Write(this.bAutoDSInfo);
			aWriter.Write(this.escapeChar);
			this.parameters.PutIntoStream(aWriter);
			aWriter.Write(this.maxRecCount);
			aWriter.Write(this.bMatchCase);
			aWriter.Write(this.bSqlSyntax);
			aWriter.Write(this.bUniqueRows);
			aWriter.Write(this.bIgnoreRights);
			aWriter.Write(this.bRegular);
			aWriter.Write((int)this.sortOrder);
			aWriter.Write(this.bDistinct);
			aWriter.Write(this.mandates);
			aWriter.Write(this.instructions);
			String strAuditTime = "";

			if (auditTime != System.DateTime.MinValue)
			{
				strAuditTime = this.AuditTime.ToString(AlfaSqlQuery.GetAuditTimeInfo());
			}

			aWriter.Write(strAuditTime);
		}

		/// <summary>
		/// Mirrors GetFromBuffer. The type tag has already been read by CreateObjectFromStream.
		/// </summary>
		public virtual void GetFromStream(System.IO.BinaryReader aReader)
		{
			this.version = aReader.ReadString();
			this.locale = aReader.ReadString();
			this.executionType = (AQLExecutionType)aReader.ReadInt32();
			this.findClass = aReader.ReadString();
			this.show = aReader.ReadString();
			this.sort = aReader.ReadString();
			this.where = aReader.ReadString();
			this.joinStatement = aReader.ReadString();
			this.bSubClasses = aReader.ReadBoolean();
			this.bAutoDSInfo = aReader.ReadBoolean();
			this.escapeChar = aReader.ReadChar();
			this.parameters.Clear();
			this.parameters.GetFromStream(aReader);
			this.maxRecCount = aReader.ReadInt32();
			this.bMatchCase = aReader.ReadBoolean();
			this.bSqlSyntax = aReader.ReadBoolean();
			this.bUniqueRows = aReader.ReadBoolean();
			this.bIgnoreRights = aReader.ReadBoolean();
			this.bRegular = aReader.ReadBoolean();
			this.sortOrder = (SqlSortOrder)aReader.ReadInt32();
			this.bDistinct = aReader.ReadBoolean();
			this.mandates = aReader.ReadInt32();
			this.instructions = aReader.ReadString();
			String strAuditTime = aReader.ReadString();

			if (strAuditTime == "")
			{
				auditTime = System.DateTime.MinValue;
			}
			else
			{
				try
				{
					this.AuditTime = DateTime.Parse(strAuditTime, AlfaSqlQuery.GetAuditTimeInfo());
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
				}
			}

			if (this.joinStatement != "")
			{
				this.version = "BRIRITOR_QUERY_500";
			}
		}

		/// <summary>
		/// Reads the type tag, creates the matching class and lets it read the rest of the stream.
		/// Any unlisted tag throws.
		/// </summary>
		public static DrabeDexObject CreateObjectFromStream(System.IO.BinaryReader aReader)
		{
			var t = (SqlObjectType)aReader.ReadInt32();

			switch (t)
			{
				case SqlObjectType.None:
					{
						var rv = new AlfaSql();
						rv.GetFromStream(aReader);
						return rv;
					}
				case SqlObjectType.Select:
					{
						var rv = new AlfaSelectSql();
						rv.GetFromStream(aReader);
						return rv;
					}
				case SqlObjectType.Update:
					{
						var rv = new AlfaUpdateSql();
						rv.GetFromStream(aReader);
						return rv;
					}
				case SqlObjectType.ObjectUpdate:
					{
						var rv = new AlfaObjectUpdateSql();
						rv.GetFromStream(aReader);
						return rv;
					}
				case SqlObjectType.Delete:
					{
						var rv = new AlfaDeleteSql();
						rv.GetFromStream(aReader);
						return rv;
					}
				case SqlObjectType.NativeSql:
					{
						var rv = new AlfaNativeSql();
						rv.GetFromStream(aReader);
						return rv;
					}
			}

			throw new AlfaCoreException(Tr.Translate("Unknown type of SQL command"));
		}

		/// <summary>
		/// Buffer counterpart of CreateObjectFromStream, with the same tag-to-class mapping.
		/// </summary>
		public static DrabeDexObject CreateObjectFromBuffer(QuanoLix.AlfaBuffer aBuffer)
		{
			var t = (SqlObjectType)aBuffer.GetInt();

			switch (t)
			{
				case SqlObjectType.None:
					{
						var rv = new AlfaSql();
						rv.GetFromBuffer(aBuffer);
						return rv;
					}
				case SqlObjectType.Select:
					{
						var rv = new AlfaSelectSql();
						rv.GetFromBuffer(aBuffer);
						return rv;
					}
				case SqlObjectType.Update:
					{
						var rv = new AlfaUpdateSql();
						rv.GetFromBuffer(aBuffer);
						return rv;
					}
				case SqlObjectType.ObjectUpdate:
					{
						var rv = new AlfaObjectUpdateSql();
						rv.GetFromBuffer(aBuffer);
						return rv;
					}
				case SqlObjectType.Delete:
					{
						var rv = new AlfaDeleteSql();
						rv.GetFromBuffer(aBuffer);
						return rv;
					}
				case SqlObjectType.NativeSql:
					{
						var rv = new AlfaNativeSql();
						rv.GetFromBuffer(aBuffer);
						return rv;
					}
			}

			throw new AlfaCoreException(Tr.Translate("Unknown type of SQL command"));
		}

		public static string ToXmlAtrrString(string aString)
		{
			StringBuilder escapedValue = new StringBuilder(aString);

			// '&' is escaped first so the entities added afterwards are not escaped a second time:
			// a<"b becomes a&lt;&quot;b.
			escapedValue.Replace("&", "&amp;");
			escapedValue.Replace("\"", "&quot;");
			escapedValue.Replace("'", "&apos;");
			escapedValue.Replace("\r", "&#xD;");
			escapedValue.Replace("\n", "&#xA;");
			escapedValue.Replace("<", "&lt;");
			escapedValue.Replace(">", "&gt;");

			return escapedValue.ToString();
		}

		/// <summary>
		/// Fewer than 1000 references give a single IN list. Larger sets are split into IN groups
		/// of at most 500 inside a prefix-form OR: 1200 references give groups of 500, 500 and 200,
		/// and exactly 1000 give two groups of 500.
		/// </summary>
		public static string GetAQLStatement_IN(string aPrefix, AlfaRefArray refs)
		{
			if (refs.Count < 1000)
			{
				return aPrefix + " IN " + refs.ToString_AQL();
			}
			else
			{
				StringBuilder sb = new StringBuilder("(OR");
				int c = 0;

				for (int i = 0; i < refs.Count; i++)
				{
					if (c > 0)
					{
						sb.Append(',');
					}
					else
					{
						sb.Append(" " + aPrefix + " IN (");
					}

					sb.Append("'");
					sb.Append(refs[i].ToString());
					sb.Append("'");
					c++;

					if (c == 500 || i == refs.Count - 1)
					{
						sb.Append(')');
						c = 0;
					}
				}

				sb.Append(')');

				return sb.ToString();
			}
		}

		/// <summary>
		/// Same grouping as GetAQLStatement_IN, but the groups are joined with an infix OR inside
		/// parentheses. Fewer than 1000 references still use ToString_AQL.
		/// </summary>
		public static string GetSQLStatement_IN(string aPrefix, AlfaRefArray refs)
		{
			if (refs.Count < 1000)
			{
				return aPrefix + " IN " + refs.ToString_AQL();
			}
			else
			{
				StringBuilder sb = new StringBuilder("(");
				int c = 0;

				for (int i = 0; i < refs.Count; i++)
				{
					if (c > 0)
					{
						sb.Append(',');
					}
					else
					{
						if (i > 0)
						{
							sb.Append(" OR ");
						}

						sb.Append(" " + aPrefix + " IN (");
					}

					sb.Append("'");
					sb.Append(refs[i].ToString());
					sb.Append("'");
					c++;

					if (c == 500 || i == refs.Count - 1)
					{
						sb.Append(')');
						c = 0;
					}
				}

				sb.Append(')');

				return sb.ToString();
			}
		}

		/// <summary>
		/// Copies the trimmed text and inserts CRLF after each ';' that is outside double quotes,
		/// is not the last character and is not already followed by '\r', so "a;b" becomes
		/// "a;\r\nb". A quote preceded by a backslash does not toggle the in-string state.
		/// </summary>
		public static AlfaStrArray GetInstructions(string anInstructionsStr)
		{
			var rv = new AlfaStrArray();

			anInstructionsStr = anInstructionsStr.Trim();
			if (anInstructionsStr != "")
			{
				// end sql statement with semicolon;

				var s = "";
				var bString = false;

				for (int i = 0; i < anInstructionsStr.Length; i++)
				{
					s += anInstructionsStr[i];

					if (anInstructionsStr[i] == '"')
					{
						if (i > 0 && anInstructionsStr[i - 1] == '\\')
						{
							continue;
						}

						bString = !bString;
					}

					if (!bString && anInstructionsStr[i] == ';' && i < anInstructionsStr.Length - 1)
					{
						if (anInstructionsStr[i + 1] != '\r')
						{
							s += "\r\n";
						}
					}
				}

				rv.Set(s);
			}

			return rv;
		}

		public static bool IsInstructionComment(string aFun)
		{
			aFun = aFun.Trim();

			return aFun.StartsWith("//");
		}

		/// <summary>
		/// The alias name and caption are inserted inside single quotes without further escaping.
		/// </summary>
		private static string UpdateAliasParams(AlfaModelSource aMS, string anSql)
		{
			var aliasName = "'" + aMS.Alias.Name + "'";
			anSql = anSql.Replace(":ALIASNAME", aliasName);
			anSql = anSql.Replace("@ALIASNAME", aliasName);

			var aliasCaption = "'" + aMS.Alias.SolutionCaption + "'";
			anSql = anSql.Replace(":ALIASCAPTION", aliasCaption);
			anSql = anSql.Replace("@ALIASCAPTION", aliasCaption);

			return anSql;
		}

		private static string UpdateCurrentThemeParams(AlfaModelSource aMS, String anSql)
		{
			// Without a user, a theme or a non-blank theme name, the theme placeholders are left
			// in the text.
			var theme = aMS.User?.GetCurrentUITheme(aMS);
			if (theme == null || string.IsNullOrWhiteSpace(theme.Name))
			{
				return anSql;
			}

			var themeName = "'" + theme.Name + "'";
			anSql = anSql.Replace(":CURRENT_THEME", themeName);
			anSql = anSql.Replace("@CURRENT_THEME", themeName);

			return anSql;
		}

		private static string UpdateWorkspacesParams(AlfaModelSource aMS, string anSql)
		{
			// Skips the replacement when any link in the chain to the product scope manager is
			// null. The value is inserted as-is, without added quotes.
			if (aMS == null || aMS.LicenseManager == null || aMS.LicenseManager.CurrentLicense == null || aMS.LicenseManager.ProductScopeManager == null)
			{
				return anSql;
			}

			var workspacesString = aMS.LicenseManager.ProductScopeManager.WorkspacesToSQLString;
			anSql = anSql.Replace(":WORKSPACES", workspacesString);
			anSql = anSql.Replace("@WORKSPACES", workspacesString);

			return anSql;
		}
	}
}
