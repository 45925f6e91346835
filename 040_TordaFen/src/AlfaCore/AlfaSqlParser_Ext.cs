/*
 * Parses the text of an object query into an AlfaSqlQuery_Ext, building a tree of AlfaSqlItem
 * nodes under a search root plus lists of show and sort properties and a set of flags. CreateQuery
 * or CreateQueryEx trims the text, creates a fresh query held in a field and calls Parse, which
 * pulls tokens from an AlfaSqlScanner in a fixed order: version marker, optional locale, FIND,
 * optional joins, optional WHERE, then trailing clauses in any order. Every parsing step shares
 * the currentToken cursor and the query field, and each leaves the cursor either on the last token
 * it consumed or on the first token it did not, which its caller must advance or dispatch. Any
 * exception raised while parsing is rethrown by CreateQuery as an AlfaCoreException naming the
 * statement, clause, token and line.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace AlfaCore
{
    /// <summary>
    /// Stateful parser: each parse overwrites the scanner, query, cursor and error fields, so one
    /// instance handles one statement at a time, and the parsing methods only work after
    /// CreateQuery or CreateQueryEx has created the query they write into.
    /// </summary>
    public class AlfaSqlParser_Ext : AlfaSqlParser
    {
        /// <summary>
        /// Created afresh in Parse and closed in its finally block; PeekNextToken on it lets
        /// CreatePropertyItem look ahead without consuming a token.
        /// </summary>
        private AlfaSqlScanner scanner;
        /// <summary>
        /// Model source handed to every AlfaSqlQuery_Ext this parser creates.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Query under construction, replaced on each CreateQuery or CreateQueryEx call; it is
        /// returned only when parsing completes, because Error always throws.
        /// </summary>
        private AlfaSqlQuery_Ext query;
        /// <summary>
        /// Shared cursor holding the token most recently returned by the scanner; every parsing
        /// step reads it and Error quotes its value and line number.
        /// </summary>
        private AlfaSqlToken currentToken;
        /// <summary>
        /// When false, CheckValueType and the property-type checks in ParseCompareExpression and
        /// WhereRightPart are skipped.
        /// </summary>
        private bool bTypeCheck;
        /// <summary>
        /// LCID of the thread culture at the time the parser was constructed.
        /// </summary>
        private int cultureId;
        /// <summary>
        /// Name of the clause being parsed, set by Parse before each clause and passed to Error by
        /// CreateQuery so the message names that clause; it is not reset between parses.
        /// </summary>
        private string errBlock = "";

        /// <summary>
        /// Full text of the statement being parsed, placed at the top of every error message.
        /// </summary>
        private string statementToParse = "";

        /// <summary>
        /// Keeps the model source for the queries created later and records the current thread
        /// culture's LCID.
        /// </summary>
        public AlfaSqlParser_Ext(AlfaModelSource aSource)
        {
            ms = aSource;
            cultureId = Thread.CurrentThread.CurrentCulture.LCID;
        }
        /// <summary>
        /// This is set from AlfaSqlQuery object.
        /// </summary>
        public bool TypeCheck
        {
            get
            {
                return bTypeCheck;
            }
            set
            {
                // Read by the type checks during parsing; changing it afterwards does not affect a
                // query already built.
                bTypeCheck = value;
            }
        }
        /// <summary>
        /// This method extracts any instruction blocks from the query text.
        /// </summary>
        /// <param name="aQueryText"></param>
        /// <returns></returns>
        public string ExtractInstructions(string aQueryText)
        {
            // Receives the cleaned block text from the static overload; stays empty when no
            // complete block is found.
            string s = "";
            aQueryText = ExtractInstructions(aQueryText, ref s);
            // Instructions on the query are only overwritten when a block was found; the query
            // field must already exist, which CreateQuery ensures by creating it before calling
            // this.
            if (s != "")
            {
                query.Instructions = s;
            }
            return aQueryText;
        }

        /// <summary>
        /// This method extracts any instruction blocks from the query text.
        /// </summary>
        /// <param name="aQueryText">This is a reference to the query.</param>
        /// <param name="anInstrString">This is the chunk of code found in that query.</param>
        /// <returns>This is the altered query text (instructions removed) that has been passed. The reference type has had the instructions added.</returns>
        public static string ExtractInstructions(string aQueryText, ref string anInstrString)
        {
            // Both tags are matched ignoring case, and the end tag is searched only from the start
            // tag onward, so text without an end tag after the start tag is returned unchanged.
            string sStartTag = "instructions";
            string sEndTag = "endofinstructions";
            int startTag = aQueryText.IndexOf(sStartTag, 0, StringComparison.OrdinalIgnoreCase);
            if (startTag != -1)
            {
                int endTag = aQueryText.IndexOf(sEndTag, startTag, StringComparison.OrdinalIgnoreCase);
                if (endTag != -1)
                {
                    // For "A instructions x endofinstructions B" the start tag is at 2, so the
                    // body starts at 2 + 12 = 14; with the end tag at 17 its length is 17 - 2 - 12
                    // = 3, giving " x ".
                    anInstrString = aQueryText.Substring(startTag + sStartTag.Length, endTag - startTag - sStartTag.Length);
                    // Removes everything from the start tag through the end of the end tag; in the
                    // example 17 - 2 + 17 = 32 characters go from index 2, leaving "A  B" with
                    // both surrounding spaces kept.
                    aQueryText = aQueryText.Remove(startTag, endTag - startTag + sEndTag.Length);
                    // The block text is split into entries by AlfaStrArray.Set, then each entry is
                    // trimmed and the empty ones dropped.
                    AlfaStrArray instr = new AlfaStrArray();
                    instr.Set(anInstrString);
                    // Walking backwards keeps the indices still to be visited valid while RemoveAt
                    // shifts later entries down.
                    for (int i = instr.Count - 1; i >= 0; i--)
                    {
                        instr[i] = instr[i].Trim();
                        if (instr[i] == "")
                        {
                            instr.RemoveAt(i);
                        }
                    }
                    // Entries are rejoined with CRLF, so the result has no blank entries and no
                    // leading or trailing whitespace on any entry.
                    anInstrString = instr.ToString("\r\n");
                }
            }
            // When either tag is missing the text comes back untouched and anInstrString keeps
            // whatever the caller passed in.
            return aQueryText;
        }

        /// <summary>
        /// Creates an AlfaSqlQuery_Ext object for the given query text.
        /// </summary>
        /// <param name="aQueryText"></param>
        /// <returns></returns>
        public override AlfaSqlQuery CreateQuery(string aQueryText)
        {
            // CR and LF are stripped from both ends first, then any remaining whitespace, so blank
            // lines and spaces around the statement never reach the scanner.
            aQueryText = aQueryText.Trim(new char[] { '\r', '\n' }).Trim();
            // A new query replaces any earlier one, so the returned object belongs to this call
            // only.
            query = new AlfaSqlQuery_Ext(ms);
            try
            {
                // Textual extraction runs before scanning, so an instructions block anywhere in
                // the text is stored on the query and removed before Parse sees the rest.
                aQueryText = ExtractInstructions(aQueryText);
                Parse(aQueryText);
            }
            catch (Exception ex)
            {
                // Every failure, whatever its exception type, is rethrown through Error as an
                // AlfaCoreException whose message carries the statement, the clause named by
                // errBlock and the token at which parsing stopped; the return below is reached
                // only on success.
                Error(errBlock, ex.Message);
            }
            return query;
        }

        /// <summary>
        /// Creates an AlfaSqlQuery_Ext object for the given query text without extracting the instruction blocks.
        /// </summary>
        /// <param name="aQueryText"></param>
        /// <returns></returns>
        public AlfaSqlQuery CreateQueryEx(string aQueryText)
        {
            // Trimmed as in CreateQuery, but instruction blocks stay in the text and are left to
            // Parse, whose loop handles an Instructions token through ParseInstructions.
            aQueryText = aQueryText.Trim(new char[] { '\r', '\n' }).Trim();
            query = new AlfaSqlQuery_Ext(ms);
            try
            {
                Parse(aQueryText);
            }
            catch (Exception ex)
            {
                // Failures are wrapped the same way as in CreateQuery.
                Error(errBlock, ex.Message);
            }
            return query;
        }

        // This method is the actual parser.
        public override void Parse(string aQueryText)
        {
            // A copy of the thread culture is kept so the outer finally block can restore it on
            // every path.
            CultureInfo savedCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                // en-GB is forced while parsing, so culture-dependent conversions such as
                // int.Parse in ParseLocale and DateTime.Parse in ParseAuditTime behave alike
                // whatever the caller's culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                // Stored before scanning so Error can include the whole statement even when the
                // very first token fails.
                statementToParse = aQueryText;

                scanner = new AlfaSqlScanner();
                try
                {
                    // UngetDepth is set from the text length before Setup hands the text to the
                    // scanner.
                    scanner.UngetDepth = aQueryText.Length;
                    scanner.Setup(aQueryText);

                    // An empty statement fails here, before the version check.
                    if (!NextToken())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERNONEXTTOKEN);
                    // The header order is fixed: each step expects currentToken on its own first
                    // token and leaves the cursor on the token after the part it consumed.
                    ParseVersion(); // expects BRIRITOR_QUERY_500
                    ParseLocale(); // expects here a LOCAL_SQL statement, if any.

                    // errBlock is set before each clause so a failure reported by CreateQuery
                    // names it; the version and locale steps run before it is first set here.
                    errBlock = "FIND";
                    ParseFind(); // expects FIND ClassName AS alias
                    errBlock = "JOIN";
                    // Joins and WHERE are optional; both return without consuming anything when
                    // their keyword is absent.
                    ParseJoinBlock();
                    errBlock = "WHERE";
                    ParseWhere();

                    bool b;
                    // Trailing clauses may appear in any order and may repeat; the loop ends when
                    // the scanner reports end of input.
                    while (currentToken.EOF == false)
                    {
                        b = false;
                        // List clauses (SHOW, SORT, SUBCLASSES, INSTRUCTIONS) stop on the first
                        // token they do not use, which this switch then dispatches; single-value
                        // clauses and flags leave their last token current, so those cases advance
                        // with NextToken themselves.
                        switch (currentToken.Type)
                        {
                            case SqlTokenType.Show:
                                errBlock = "SHOW";
                                ParseShow();
                                break;
                            case SqlTokenType.Sort:
                                errBlock = "SORT";
                                ParseSort();
                                break;
                            case SqlTokenType.Instructions:
                                errBlock = "INSTRUCTION";
                                ParseInstructions();
                                break;
                            case SqlTokenType.XML:
                                // ParseXml reads the rest of the text and ends with an Eof token,
                                // so Parse returns here when that token reports EOF; errBlock is
                                // only set otherwise.
                                ParseXml();
                                if (currentToken.EOF)
                                    return;
                                errBlock = "XML";
                                break;
                            case SqlTokenType.Subclasses:
                                errBlock = "SUBCLASSES";
                                ParseSubclasses();
                                break;
                            case SqlTokenType.Repeat:
                                errBlock = "REPEAT";
                                // REPEAT, AUTODSINFO and DISTINCT are bare flags: each sets a
                                // query property and moves on.
                                if (query != null)
                                    query.RepeatValues = true;
                                // Running out of tokens after a flag is a normal finish, not an
                                // error.
                                if (!NextToken())
                                    return;
                                break;
                            case SqlTokenType.AutoDSInfo:
                                errBlock = "AUTODSINFO";
                                if (query != null)
                                    query.AutoDSInfo = true;
                                if (!NextToken())
                                    return;
                                break;
                            case SqlTokenType.EscapeChar:
                                errBlock = "ESCAPECHAR";
                                // The escape character, mandate mask, record limit and audit time
                                // each read exactly one value token; the NextToken after each
                                // moves past that value.
                                this.ParseEscapeChar();
                                if (!NextToken())
                                    return;
                                break;
                            case SqlTokenType.Mandates:
                                errBlock = "RTMANDATEMASK";
                                this.ParseMandates();
                                if (!NextToken())
                                    return;
                                break;
                            case SqlTokenType.MaxRecCount:
                                errBlock = "MAXRECCOUNT";
                                this.ParseMaxRecCount();
                                if (!NextToken())
                                    return;
                                break;
                            case SqlTokenType.Distinct:
                                errBlock = "DISTINCT";
                                if (query != null)
                                    query.Distinct = true;
                                if (!NextToken())
                                    return;
                                break;
                            case SqlTokenType.AuditTime:
                                this.errBlock = "AUDITTIME";
                                this.ParseAuditTime();
                                if (!NextToken())
                                {
                                    return;
                                }
                                break;
                            default:
                                // Any other token, including a token a list clause stopped on that
                                // is not itself a clause keyword, ends parsing with
                                // E_PARSERINVALIDTOKEN.
                                b = true;
                                break;
                        }
                        if (b)
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                    }
                }
                finally
                {
                    // Closed on every path, including the early returns and exceptions above.
                    scanner.Close();
                }
            }
            finally
            {
                // Restored after the scanner is closed, so the caller's culture is back even when
                // parsing throws.
                Thread.CurrentThread.CurrentCulture = savedCulture;
            }
        }

        /// <summary>
        /// IsIdentifier, IsParameter, IsBooleanValue and IsNumber read flags on the current token
        /// and never advance the cursor.
        /// </summary>
        protected bool IsIdentifier()
        {
            return currentToken.Identifier;
        }

        protected bool IsParameter()
        {
            return currentToken.Param;
        }

        protected bool IsBooleanValue()
        {
            return currentToken.Boolean;
        }

        protected bool IsNumber()
        {
            return currentToken.Number;
        }

        protected bool NextToken()
        {
            currentToken = scanner.GetNextToken();
            // The end-of-input token is still stored in currentToken, so after a false result
            // callers see that token rather than the previous one.
            return currentToken.EOF ? false : true;
        }

        protected void Error(string block, string err)
        {
            string errMessage = err + "\r\n";
            errMessage += "at " + currentToken.Value + "\r\n";
            errMessage += "in Line: " + currentToken.LineNumber.ToString();
            // An empty block name drops the "Error in ... statement" line.
            if (block != "")
            {
                errMessage = "Error in " + block + " statement:\r\n" + errMessage;
            }

            errMessage = statementToParse + "\r\n" + errMessage;

            // Always throws, so no caller continues after calling it.
            throw new AlfaCoreException(errMessage);
        }

        /// <summary>
        /// Produces the same message and exception type as the overload above, built from block and
        /// err.
        /// </summary>
        protected void Error(AlfaError anError, string block, string err)
        {
            string errMessage = err + "\r\n";
            errMessage += "at " + currentToken.Value + "\r\n";
            errMessage += "in Line: " + currentToken.LineNumber.ToString();

            if (block != "")
            {
                errMessage = "Error in " + block + " statement:\r\n" + errMessage;
            }

            errMessage = statementToParse + "\r\n" + errMessage;

            throw new AlfaCoreException(errMessage);
        }

        protected SqlNodeType CreateNodeType(SqlTokenType t)
        {
            // Maps the four join keywords and the two logical operators to tree node types; every
            // other token maps to Unknown.
            switch (t)
            {
                case SqlTokenType.InnerJoin:
                    return SqlNodeType.InnerJoin;
                case SqlTokenType.LeftJoin:
                    return SqlNodeType.LeftJoin;
                case SqlTokenType.RightJoin:
                    return SqlNodeType.RightJoin;
                case SqlTokenType.FullJoin:
                    return SqlNodeType.FullJoin;
                case SqlTokenType.Or:
                    return SqlNodeType.Or;
                case SqlTokenType.And:
                    return SqlNodeType.And;
                default:
                    return SqlNodeType.Unknown;
            }
        }
        /// <summary>
        /// This creates a property item, using SqlStringCase.DontCare as the default case type.
        /// </summary>
        /// <param name="currentItem"></param>
        /// <returns></returns>
        protected AlfaSqlItem CreatePropertyItem(AlfaSqlItem currentItem)
        {
            // Delegates with DontCare as the case rule.
            return CreatePropertyItem(currentItem, SqlStringCase.DontCare);
        }

        /// <summary>
        /// This creates a property item, providing how we want the case handled during comparison.
        /// </summary>
        /// <param name="currentItem"></param>
        /// <param name="caseType"></param>
        /// <returns></returns>
        protected AlfaSqlItem CreatePropertyItem(AlfaSqlItem currentItem, SqlStringCase caseType)
        {
            // A null parent is rejected before any child is added.
            if (currentItem == null)
            {
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDITEM);
            }

            // The property node is attached before its name is checked, so an exception further
            // down leaves it in the partly built tree.
            AlfaSqlItem retItem = currentItem.AddChild(SqlNodeType.Property);

            // The token is split on dots: for "p.Address.City" this item gets Name "p" and
            // PropName "Address", and the loop below adds a child Property node with PropName
            // "City", which becomes the returned item.
            AlfaStrArray tmp = new AlfaStrArray(currentToken.Value, '.');
            if (tmp.Count < 2)
            {
                // An unqualified name such as "City" gets the value stored at index 0 of
                // ClassAliasList as its first part; with no entry registered yet, the name must be
                // qualified.
                if (query.ClassAliasList.Count == 0)
                {
                    throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, Tr.Translate("You must enter the complete name for the property."));
                }
                tmp.Insert(0, (string)query.ClassAliasList.GetByIndex(0));
            }
            retItem.Name = tmp[0];
            retItem.PropName = tmp[1];
            int i;
            for (i = 2; i < tmp.Count; i++)
            {
                retItem = CreateNodeItem(retItem, SqlNodeType.Property);
                retItem.PropName = tmp[i];
            }

            // Peeking keeps a following operator unconsumed; each "(" starts a type list, as in
            // "p.Owner(Company,Person).Name", whose identifiers are added to TypeInfo of the
            // current deepest item.
            while (scanner.PeekNextToken().Type == SqlTokenType.LeftPar)
            {
                // The first NextToken consumes "(" and the second reads the first type name, which
                // must be an identifier.
                NextToken();
                if (!NextToken() || !IsIdentifier())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                retItem.TypeInfo.Add(currentToken.Value);
                // Further type names must each follow a comma; the loop exits on the first
                // non-comma token, which must be ")".
                while (NextToken() && currentToken.Type == SqlTokenType.Comma)
                {
                    if (!NextToken() || !IsIdentifier())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                    retItem.TypeInfo.Add(currentToken.Value);
                }
                if (currentToken.Type != SqlTokenType.RightPar)
                    throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, Tr.Translate("A closing parenthesis is required."));
                // The type list must be followed by "." and a dotted identifier, whose parts each
                // become a further Property child, so the chain keeps growing downwards.
                if (!NextToken() || currentToken.Type != SqlTokenType.Dot)
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN, Tr.Translate("Invalid token. '.' is expected."));
                if (!NextToken() || !IsIdentifier())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                tmp = new AlfaStrArray(currentToken.Value, '.');
                for (i = 0; i < tmp.Count; i++)
                {
                    retItem = CreateNodeItem(retItem, SqlNodeType.Property);
                    retItem.PropName = tmp[i];
                }
            }

            // The case rule is set on the returned deepest item only; currentToken is left on the
            // last identifier of the path, so callers advance before reading the operator.
            retItem.StringCase = caseType;
            return retItem;
        }

        /// <summary>
        /// Attaches a child of the given type; only Class nodes take their Name from the current
        /// token, other types are left for the caller to name.
        /// </summary>
        protected AlfaSqlItem CreateNodeItem(AlfaSqlItem currentItem, SqlNodeType aType)
        {
            AlfaSqlItem retItem = null;
            if (currentItem == null)
            {
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDITEM);
            }
            retItem = currentItem.AddChild(aType);
            if (aType == SqlNodeType.Class)
            {
                retItem.Name = currentToken.Value;
            }
            return retItem;
        }

        /// <summary>
        /// Validates the current value token against a property's declared type and throws
        /// E_PARSERINVALIDTYPE on a mismatch.
        /// </summary>
        protected void CheckValueType(AlfaValueType propType)
        {
            // With type checking off every token is accepted.
            if (!bTypeCheck)
                return;
            switch (propType)
            {
                case AlfaValueType.String:
                    // Strings accept a single-quoted literal or a parameter.
                    if (currentToken.Type != SqlTokenType.SQString && currentToken.Type != SqlTokenType.Param)
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                    break;
                case AlfaValueType.Real:
                    if (!IsNumber())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                    break;
                case AlfaValueType.Boolean:
                    // Booleans pass two filters: the token must be a number, boolean, identifier
                    // or quoted string, and its text must then be a boolean token or true, false,
                    // 1 or 0 in any case; an identifier "yes" passes the first and fails the
                    // second, and the number 2 fails the second.
                    if (!IsNumber() && !IsBooleanValue() && currentToken.Type != SqlTokenType.Id && currentToken.Type != SqlTokenType.SQString)
                    {
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                    }
                    string val = currentToken.Value;
                    val = val.ToLowerInvariant();

                    if (!IsBooleanValue() && val != "true" && val != "false" && val != "1" && val != "0")
                    {
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                    }
                    break;
                case AlfaValueType.DateTime:
                    // Dates may be given as a quoted string, a parameter or the SysDate token.
                    if (currentToken.Type != SqlTokenType.SQString && currentToken.Type != SqlTokenType.Param && currentToken.Type != SqlTokenType.SysDate)
                    {
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                    }
                    break;
                default:
                    // Any other property type fails whenever type checking is enabled.
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
            }
        }

        protected void ParseVersion()
        {
            // The first token's value must match this marker exactly, including case.
            if (currentToken.Value != "BRIRITOR_QUERY_500")
                throw new AlfaSqlParserException(AlfaError.E_PARSERSUPPORTEDVERSION);

            // The result is not checked; a statement holding only the marker reaches ParseFind on
            // an end-of-input token and fails there with E_PARSERINVALIDFINDSTMT.
            NextToken(); // move to next token
        }

        protected void ParseLocale()
        {
            // Optional: without a Locale keyword nothing is consumed.
            if (currentToken.Type != SqlTokenType.Locale)
                return;
            NextToken();

            // The value must scan as a number and is converted by int.Parse under the en-GB
            // culture set in Parse, so a value that is not a whole number within int range throws
            // and is reported through CreateQuery.
            if (currentToken.Type != SqlTokenType.FPNumber && currentToken.Type != SqlTokenType.Number)
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDLOCALE);

            if (query != null)
                query.Locale = int.Parse(currentToken.Value);

            NextToken(); // move to next token
        }

        protected void ParseFind()
        {
            // FIND is mandatory and must come straight after the header.
            if (currentToken.Type != SqlTokenType.Find)
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDFINDSTMT);

            if (!NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN, Tr.Translate("Invalid FIND statement."));
            // An optional DISTINCT after FIND sets the same flag as the trailing DISTINCT clause.
            if (currentToken.Type == SqlTokenType.Distinct)
            {
                query.Distinct = true;
                // The class name must be an identifier whether or not DISTINCT is present.
                if (!NextToken() || !IsIdentifier())
                    Error(AlfaError.E_PARSERINVALIDIDENTIFIER, "", "Invalid FIND statement.");
            }
            else
                if (!IsIdentifier())
                Error(AlfaError.E_PARSERINVALIDIDENTIFIER, "", "Invalid FIND statement.");

            if (query != null)
            {
                // The search root is the top node of the tree; its Name becomes the alias when one
                // is given, while TypeInfo keeps the class name.
                query.CreateSearchRoot();
                query.SearchRoot.Name = currentToken.Value;
                query.SearchRoot.TypeInfo.Add(currentToken.Value);
                // Aliases map alias to class name: "FIND Person AS p" adds p -> Person and names
                // the root "p"; without AS, Person -> Person is added and the root keeps the class
                // name.
                if (NextToken() && currentToken.Type == SqlTokenType.As)
                {
                    if (!NextToken() || !IsIdentifier())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                    query.ClassAliasList.Add(currentToken.Value, query.SearchRoot.Name);
                    query.SearchRoot.Name = currentToken.Value;
                    // With an alias the cursor moves past it here; without one the NextToken in
                    // the condition above already moved past the class name, so both paths leave
                    // the next clause current.
                    NextToken(); // move on
                }
                else
                {
                    query.ClassAliasList.Add(query.SearchRoot.Name, query.SearchRoot.Name);
                }
            }
        }

        protected void ParseJoinBlock()
        {
            // Optional: returns untouched unless the current token starts a join.
            if (currentToken.Type != SqlTokenType.InnerJoin && currentToken.Type != SqlTokenType.LeftJoin &&
                currentToken.Type != SqlTokenType.RightJoin && currentToken.Type != SqlTokenType.FullJoin)
                return;

            if (query != null && query.SearchRoot != null)
            {
                // All joins hang under one From node that is a child of the search root.
                AlfaSqlItem currentItem = CreateNodeItem(query.SearchRoot, SqlNodeType.From);
                while (currentToken.Type == SqlTokenType.InnerJoin || currentToken.Type == SqlTokenType.LeftJoin
                    || currentToken.Type == SqlTokenType.RightJoin || currentToken.Type == SqlTokenType.FullJoin)
                {
                    AlfaSqlItem join = null;
                    // Each join becomes a child of From whose node type matches its keyword.
                    join = CreateNodeItem(currentItem, CreateNodeType(currentToken.Type));

                    if (!NextToken() || !IsIdentifier())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                    join.Name = currentToken.Value;
                    if (!NextToken())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                    if (currentToken.Type == SqlTokenType.As)
                    {
                        if (!NextToken() || !IsIdentifier())
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                        // Alias names must be unique across the query, the FIND alias included:
                        // joining Address as p after FIND Person AS p throws E_PARSERINVALIDALIAS.
                        if (query.ClassAliasList.ContainsKey(currentToken.Value))
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDALIAS);
                        query.ClassAliasList.Add(currentToken.Value, join.Name);
                        join.Name = currentToken.Value;
                        if (!NextToken())
                            throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                    }
                    else
                    {
                        // Without AS the class name itself is registered and must not clash, so
                        // one class can appear twice only if at least one occurrence has an alias.
                        if (query.ClassAliasList.ContainsKey(join.Name))
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDALIAS, Tr.Translate("The alias name has already been defined: ") + "\"" + join.Name + "\".");
                        query.ClassAliasList.Add(join.Name, join.Name);
                    }
                    // ON is required and is followed by a single comparison or a parenthesized
                    // AND/OR group.
                    if (currentToken.Type != SqlTokenType.On)
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDEXPRESSION, Tr.Translate("Operator ON expected"));
                    if (!NextToken())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                    ParseCompareExpression(join);
                    // ParseCompareExpression leaves the cursor on the last token of the condition,
                    // so this moves to the next join keyword or the following clause.
                    NextToken(); // move to next token
                }
            }
        }

        protected void ParseCompareExpression(AlfaSqlItem anItem)
        {
            // A join comparison is a property, an operator, then either another Class.Property or
            // a quoted string, for example "p.Id = a.OwnerId".
            if (IsIdentifier())
            {
                AlfaSqlItem currentItem = CreatePropertyItem(anItem);
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDEXPRESSION);
                switch (currentToken.Type)
                {
                    case SqlTokenType.Like:
                        // LIKE keeps the token's own text padded with spaces, while the comparison
                        // signs are stored as scanned.
                        currentItem.Operator = " " + currentToken.Value + " ";
                        break;
                    case SqlTokenType.EqualSign:
                    case SqlTokenType.MoreSign:
                    case SqlTokenType.LessSign:
                    case SqlTokenType.NotEqualSign:
                    case SqlTokenType.LessEqualSign:
                    case SqlTokenType.MoreEqualSign:
                        currentItem.Operator = currentToken.Value;
                        break;
                    default:
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDEXPRESSION, Tr.Translate("Unexpected Operator"));
                }
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                if (IsIdentifier())
                {
                    // An identifier on the right becomes a column reference split by
                    // SetItemRightPart rather than a value; any token other than an identifier or
                    // quoted string is reported as E_PARSERUNEXPECTEDEOF.
                    SetItemRightPart(currentItem, currentToken);
                }
                else
                    if (currentToken.Type == SqlTokenType.SQString)
                {
                    // With type checking on, a string literal is only allowed against a String
                    // property.
                    if (currentItem.Property != null && bTypeCheck && currentItem.Property.Type != AlfaValueType.String)
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                    string s = "";
                    if (currentToken.Type == SqlTokenType.SQString)
                        s = "'";
                    // Literals are stored with their single quotes restored, so the token value
                    // abc is added as 'abc'.
                    currentItem.Value.Add(s + currentToken.Value + s);
                }
                else
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
            }
            else
                if (currentToken.Type == SqlTokenType.LeftPar)
            {
                // Groups use prefix form: the logical operator comes directly after "(", as in
                // "(AND p.Id = a.OwnerId p.Type = 'X')", and each following comparison becomes a
                // child of that operator node.
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                if (currentToken.Type != SqlTokenType.And && currentToken.Type != SqlTokenType.Or)
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDEXPRESSION, Tr.Translate("Logical operator expected."));
                AlfaSqlItem logicalOp = CreateNodeItem(anItem, CreateNodeType(currentToken.Type));
                // Each iteration advances to the next comparison's first token; a nested group
                // recurses and leaves the cursor on its own ")", so the loop only stops on the
                // matching one.
                while (NextToken() && currentToken.Type != SqlTokenType.RightPar)
                {
                    this.ParseCompareExpression(logicalOp);
                }
                // End of input before the closing parenthesis throws here.
                if (currentToken.Type != SqlTokenType.RightPar)
                    throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, Tr.Translate("Right parenthesis is missing"));
            }
            else
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
        }

        protected void SetItemRightPart(AlfaSqlItem anItem, AlfaSqlToken aToken)
        {
            string s = aToken.Value;
            string[] arr = s.Split('.');
            // Exactly two dot-separated parts are required: "a.OwnerId" sets RightClassName "a"
            // and RightPropName "OwnerId", while "OwnerId" or "a.b.c" throw.
            if (arr.Length != 2)
                throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, string.Format(Tr.Translate("The current token {0} doesn't match pattern <Class>.<Property>."), aToken.Value));
            anItem.RightClassName = arr[0];
            anItem.RightPropName = arr[1];
        }

        protected void ParseWhere()
        {
            if (currentToken.Type != SqlTokenType.Where)
                return;
            // Without a search root, wheres stays null and ParseExpression rejects it with
            // E_PARSERINVALIDITEM.
            AlfaSqlItem wheres = null;
            if (query != null && query.SearchRoot != null)
            {
                wheres = CreateNodeItem(query.SearchRoot, SqlNodeType.Where);
            }
            if (!NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
            // A single expression follows WHERE; several conditions must be combined in an AND or
            // OR group.
            ParseExpression(wheres);
            // Moves past the last token of the expression to the first trailing clause.
            NextToken();
        }

        protected void ParseExpression(AlfaSqlItem currentItem)
        {
            // All items are built under this parent, which must exist.
            if (currentItem == null)
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDITEM);
            AlfaSqlItem item = null;
            switch (currentToken.Type)
            {
                case SqlTokenType.Id:
                // A Distinct token is also accepted as the start of a property path here.
                case SqlTokenType.Distinct:
                    item = CreatePropertyItem(currentItem);
                    if (!NextToken())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                    // The cursor is already on the operator, so WhereRightPart is told not to
                    // advance first.
                    this.WhereRightPart(item, false);
                    break;
                case SqlTokenType.LeftPar:
                    if (!NextToken())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                    // Prefix logical group, as in "(OR p.Age < 18 p.Age > 65)", where each
                    // condition becomes a child of the OR node; nested groups recurse through the
                    // same loop.
                    if (currentToken.Type == SqlTokenType.And || currentToken.Type == SqlTokenType.Or)
                    {
                        AlfaSqlItem oper = CreateNodeItem(currentItem, CreateNodeType(currentToken.Type));
                        while (NextToken() && currentToken.Type != SqlTokenType.RightPar)
                        {
                            this.ParseExpression(oper);
                        }
                        if (currentToken.Type != SqlTokenType.RightPar)
                            throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, Tr.Translate("Right parenthesis is missing"));
                        break;
                    }
                    // A case wrapper such as "(UPPER p.Name)" marks the property item Upper or
                    // Lower for comparison; the cursor ends on ")", so WhereRightPart is told to
                    // advance to the operator.
                    if (currentToken.Type == SqlTokenType.Upper || currentToken.Type == SqlTokenType.Lower)
                    {
                        SqlStringCase caseType = (currentToken.Type == SqlTokenType.Upper) ? SqlStringCase.Upper : SqlStringCase.Lower;
                        if (!NextToken())
                            throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                        if (this.IsIdentifier())
                        {
                            item = CreatePropertyItem(currentItem, caseType);
                        }
                        else
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                        if (!NextToken())
                            throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                        if (currentToken.Type != SqlTokenType.RightPar)
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                        WhereRightPart(item, true);
                        break;
                    }
                    // Otherwise the parentheses just enclose one expression, parsed in place under
                    // the same parent, and the token after it must be ")".
                    this.ParseExpression(currentItem);
                    NextToken();
                    if (currentToken.Type != SqlTokenType.RightPar)
                        throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, Tr.Translate("Right parenthesis is missing"));
                    break;
                default:
                    // This case throws AlfaCoreException rather than AlfaSqlParserException;
                    // CreateQuery wraps both the same way.
                    throw new AlfaCoreException(Tr.Translate("Invalid Token"));
            }
        }

        protected void WhereRightPart(AlfaSqlItem currentItem, bool bGetNextToken)
        {
            // Advances only when the caller left the cursor on a closing parenthesis instead of
            // the operator.
            if (bGetNextToken && !NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
            // IS NULL and IS NOT NULL are handled by IsExpression and take no leading NOT.
            if (currentToken.Type == SqlTokenType.Is)
            {
                this.IsExpression(currentItem);
                return;
            }
            bool bNot = false;
            // NOT is recorded here and applied only by CONTAINS, CONTAINSOR, TYPEOF, LIKE, IN and
            // BETWEEN; before a comparison sign it is rejected further down.
            if (currentToken.Type == SqlTokenType.Not)
            {
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                bNot = true;
            }
            if (currentToken.Type == SqlTokenType.Contains || currentToken.Type == SqlTokenType.ContainsOR)
            {
                string sf = "CONTAINS";
                if (currentToken.Type == SqlTokenType.ContainsOR)
                {
                    sf = "CONTAINSOR";
                }
                // With type checking on, CONTAINS and CONTAINSOR need a reference property.
                if (currentItem != null && currentItem.Property != null && bTypeCheck)
                {
                    if (!currentItem.Property.IsReference())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                }
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                // An identifier operand becomes a column reference with the keyword appended to
                // Operator; a literal operand must be a quoted string, a parameter or a number.
                if (this.IsIdentifier())
                {
                    currentItem.Operator += sf;
                    this.SetItemRightPart(currentItem, currentToken);
                }
                else
                    if (currentToken.Type != SqlTokenType.SQString && !this.IsParameter() && currentToken.Type != SqlTokenType.Number)
                    {
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                    }
                    else
                    {
                        if (currentItem != null)
                        {
                            if (currentItem.Property != null && bTypeCheck && !currentItem.Property.IsReference())
                                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                            string q = "";
                            if (currentToken.Type == SqlTokenType.SQString)
                                q = "'";
                            // A negated operator is rebuilt from "NOT " plus the keyword, so
                            // "p.Tags NOT CONTAINS 'x'" gives Operator "NOT CONTAINS" and Value
                            // 'x'; without NOT the keyword is appended to Operator.
                            if (bNot)
                                currentItem.Operator = "NOT ";
                            currentItem.Operator += sf;
                            currentItem.Value.Add(q + currentToken.Value + q);
                        }
                    }
                return;
            }
            // TYPEOF needs a reference property under type checking and takes a quoted string or
            // parameter, stored the same way as CONTAINS values.
            if (currentToken.Type == SqlTokenType.TypeOf)
            {
                string sm = "TYPEOF";
                if (currentItem != null && currentItem.Property != null && bTypeCheck && !currentItem.Property.IsReference())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                if (currentToken.Type != SqlTokenType.SQString && !this.IsParameter())
                {
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                }
                else
                {
                    if (currentItem != null)
                    {
                        if (currentItem.Property != null && bTypeCheck && !currentItem.Property.IsReference())
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                        string s = "";
                        if (currentToken.Type == SqlTokenType.SQString)
                            s = "'";
                        if (bNot)
                            currentItem.Operator = "NOT ";
                        currentItem.Operator += sm;
                        currentItem.Value.Add(s + currentToken.Value + s);
                    }
                }
                return;
            }
            // LIKE requires a String property under type checking; the pattern may be a
            // Class.Property reference, a quoted string or a parameter.
            if (currentToken.Type == SqlTokenType.Like)
            {
                if (currentItem != null && currentItem.Property != null && bTypeCheck && currentItem.Property.Type != AlfaValueType.String)
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                if (this.IsIdentifier())
                {
                    this.SetItemRightPart(currentItem, currentToken);
                }
                else
                    if (currentToken.Type != SqlTokenType.SQString && !this.IsParameter())
                    {
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                    }
                    else
                    {
                        if (currentItem != null)
                        {
                            if (currentItem.Property != null && bTypeCheck && currentItem.Property.Type != AlfaValueType.String)
                                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                            string s = "";
                            if (currentToken.Type == SqlTokenType.SQString)
                                s = "'";
                            if (bNot)
                                currentItem.Operator = "NOT ";
                            // "p.Name NOT LIKE 'A%'" yields Operator "NOT LIKE" and Value 'A%'.
                            currentItem.Operator += "LIKE";
                            currentItem.Value.Add(s + currentToken.Value + s);
                        }
                    }
                return;
            }
            // IN and BETWEEN receive the NOT flag and build their operator text themselves.
            if (currentToken.Type == SqlTokenType.In)
            {
                this.InExpression(currentItem, bNot);
                return;
            }

            if (currentToken.Type == SqlTokenType.Between)
            {
                this.BetweenExpression(currentItem, bNot);
                return;
            }
            // NOT is not allowed before a comparison sign.
            if (bNot)
            {
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
            }
            switch (currentToken.Type)
            {
                // Equality accepts the widest range of operands: booleans, Class.Property
                // references, quoted strings, parameters, numbers and SysDate.
                case SqlTokenType.EqualSign:
                case SqlTokenType.NotEqualSign:
                    currentItem.Operator = currentToken.Value;
                    if (!NextToken())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                    // Boolean tokens are stored as scanned, with no type check.
                    if (this.IsBooleanValue())
                    {
                        currentItem.Value.Add(currentToken.Value);
                    }
                    else
                        if (this.IsIdentifier())
                    {
                        this.SetItemRightPart(currentItem, currentToken);
                    }
                    else
                        if (currentToken.Type != SqlTokenType.SQString && !this.IsParameter() && !this.IsBooleanValue() && !this.IsNumber() && currentToken.Type != SqlTokenType.SysDate)
                    {
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                    }
                    else
                    {
                        if (currentItem != null)
                        {
                            if (currentItem.Property != null && bTypeCheck)
                            {
                                // For String properties only quoted strings and parameters pass;
                                // other types go through CheckValueType, so "p.Age = 'x'" fails
                                // for a Real property while "p.Age = 5" is stored as Value 5.
                                if (currentItem.Property.Type == AlfaValueType.String)
                                {
                                    if (currentToken.Type != SqlTokenType.SQString && !this.IsParameter())
                                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTYPE);
                                }
                                else
                                    CheckValueType(currentItem.Property.Type);
                            }
                            string s = "";
                            // Quoted strings get their quotes back; every other token is stored as
                            // its raw text.
                            if (currentToken.Type == SqlTokenType.SQString)
                                s = s + "'" + currentToken.Value + "'";
                            else
                                s += currentToken.Value;
                            currentItem.Value.Add(s);
                        }
                    }
                    break;
                // Ordering signs accept references, numbers, quoted strings and SysDate, but not
                // parameters or booleans.
                case SqlTokenType.MoreSign:
                case SqlTokenType.LessSign:
                case SqlTokenType.LessEqualSign:
                case SqlTokenType.MoreEqualSign:
                    currentItem.Operator = currentToken.Value;
                    if (!NextToken())
                        throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                    if (this.IsIdentifier())
                    {
                        this.SetItemRightPart(currentItem, currentToken);
                    }
                    else
                        if (!this.IsNumber() && currentToken.Type != SqlTokenType.SQString && currentToken.Type != SqlTokenType.SysDate)
                    {
                        throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                    }
                    else
                    {
                        // Type checking here always goes through CheckValueType, so for a DateTime
                        // property a quoted string or SysDate passes and a number fails.
                        if (currentItem != null && currentItem.Property != null && bTypeCheck)
                            this.CheckValueType(currentItem.Property.Type);
                        string s = "";
                        if (currentToken.Type == SqlTokenType.SQString)
                            s = "'" + currentToken.Value + "'";
                        else
                            s = currentToken.Value;
                        if (currentItem != null)
                            currentItem.Value.Add(s);
                    }
                    break;
                default:
                    // Any token that is not one of the recognised operators is rejected.
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
            }
        }

        protected void IsExpression(AlfaSqlItem currentItem)
        {
            // Reads the token after IS, which must be NULL or NOT followed by NULL.
            if (!NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
            if (currentToken.Type == SqlTokenType.Null)
            {
                if (currentItem != null)
                {
                    // The operator text replaces anything stored before, and no value is added.
                    currentItem.Operator = "IS NULL";
                }
            }
            else
                if (currentToken.Type == SqlTokenType.Not)
            {
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                if (currentToken.Type != SqlTokenType.Null)
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                if (currentItem != null)
                {
                    currentItem.Operator = "IS NOT NULL";
                }
            }
            else
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
        }

        protected void InExpression(AlfaSqlItem currentItem, bool bNot)
        {
            // The list must open with "(" directly after IN.
            if (!NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
            if (currentToken.Type != SqlTokenType.LeftPar)
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);

            string sl = "";
            // Now we should expect powerbuilder style of in expression. Ex. In ('something1', 'something2', 10000)
            while (true)
            {
                // Every token up to ")" is appended to one string in scan order with no added
                // spacing and with quotes restored on quoted strings; a nested "(" is rejected,
                // and end of input before ")" throws.
                if (!NextToken())
                    throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
                if (currentToken.Type == SqlTokenType.LeftPar)
                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
                if (currentToken.Type == SqlTokenType.RightPar)
                    break;
                string s = "";
                if (currentToken.Type == SqlTokenType.SQString)
                    s += "'";
                s += currentToken.Value;
                if (currentToken.Type == SqlTokenType.SQString)
                    s += "'";
                sl += s;
            }
            // The whole list goes into a single Value entry; negation sets Operator to "NOT IN",
            // otherwise "IN" is appended to Operator.
            if (currentItem != null)
            {
                if (bNot)
                    currentItem.Operator = "NOT ";
                currentItem.Operator += "IN";
                currentItem.Value.Add(sl);
            }
        }

        protected void BetweenExpression(AlfaSqlItem currentItem, bool bNot)
        {
            string sl = "";
            // The operator text is prepared first as "BETWEEN" or "NOT BETWEEN".
            if (bNot)
                sl = "NOT ";
            sl += "BETWEEN";
            if (!NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDENDOFSTMT, Tr.Translate("Unexpected end of statement in the BETWEEN statement."));

            AlfaStrArray sArr = new AlfaStrArray(2);
            // Left Part...
            string s = "";
            // Each bound is any single token, quoted again if it was a single-quoted string;
            // bounds are not type-checked.
            if (currentToken.Type == SqlTokenType.SQString)
                s += "'";
            s += currentToken.Value;
            if (currentToken.Type == SqlTokenType.SQString)
                s += "'";
            if (!NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);
            // The two bounds must be separated by AND.
            if (currentToken.Type != SqlTokenType.And)
                throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDTOKEN);
            sArr.Add(s);
            s = "";
            if (!NextToken())
                throw new AlfaSqlParserException(AlfaError.E_PARSERUNEXPECTEDEOF);

            if (currentToken.Type == SqlTokenType.SQString)
                s += "'";
            s += currentToken.Value;
            if (currentToken.Type == SqlTokenType.SQString)
                s += "'";
            // For "p.Age BETWEEN 18 AND 65" the item gets "BETWEEN" appended to Operator and its
            // Value set from the two entries 18 and 65.
            sArr.Add(s);

            if (currentItem != null)
            {
                currentItem.Operator += sl;
                currentItem.Value.Set(sArr);
            }
        }

        protected void ParseInstructions()
        {
            // Token values are concatenated into query.Instructions with no separator until the
            // end keyword or end of input; double-quoted strings get their quotes back.
            while (NextToken())
            {
                if (currentToken.Type == SqlTokenType.Eof)
                    break;
                if (currentToken.Type == SqlTokenType.EndOfInstructions)
                {
                    // Leaves the token after the end keyword current for the Parse loop.
                    NextToken(); // skip it
                    return;
                }
                if (query != null)
                {
                    if (currentToken.Type == SqlTokenType.DQString)
                        query.Instructions += "\"" + currentToken.Value + "\"";
                    else
                        query.Instructions += currentToken.Value;
                }
            }
        }

        protected void ParseXml()
        {
            // Reads the remaining text straight from the scanner, bypassing tokenization, and
            // hands it to the query as XML.
            string s = scanner.ReadToEnd().Trim();
            // Replacing the cursor with an end-of-input token stops the Parse loop.
            currentToken = new AlfaSqlToken(SqlTokenType.Eof, null, 0); // so we can say we reach to the end of file
            // Blank XML is ignored.
            if (query == null || s == "")
                return;
            query.ReadXml(s);
        }

        protected void ParseSort()
        {
            // Properties are read until the first non-identifier, which is either DESC or the next
            // clause.
            while (NextToken() && IsIdentifier())
            {
                if (query != null && query.SearchRoot != null)
                {
                    // "SORT p.Name" with p registered for Person adds a sort property for class
                    // Person and property Name with ClassAlias "p"; an unqualified name takes the
                    // value at index 0 of ClassAliasList as its first part.
                    AlfaStrArray tmp = new AlfaStrArray(currentToken.Value, '.');
                    if (tmp.Count < 2)
                    {
                        if (query.ClassAliasList.Count == 0)
                        {
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDSORTPROP, string.Format(Tr.Translate("Invalid Sort property {0}"), currentToken.Value));
                        }
                        tmp.Insert(0, query.ClassAliasList.GetByIndex(0) as string);
                    }
                    // GetClassByAlias resolves the first part; ClassAlias is kept only when it
                    // differs from the resolved class name.
                    string realClass = query.GetClassByAlias(tmp[0]);
                    AlfaQueryProperty prop = new AlfaQueryProperty(realClass, tmp[1]);
                    if (realClass != tmp[0])
                    {
                        prop.ClassAlias = tmp[0];
                    }
                    query.SortProperties.Add(prop);
                }
            }
            // DESC applies to the whole sort, not to one property, and is only read after the
            // list; the cursor is then moved past it.
            if (currentToken.Type == SqlTokenType.Desc)
            {
                if (query != null)
                    query.SortOrder = SqlSortOrder.Descending;
                NextToken();
            }
        }

        protected void ParseSubclasses()
        {
            // Collects identifiers until the first other token, which is left current for the
            // Parse loop.
            while (NextToken() && IsIdentifier())
            {
                if (query != null)
                    query.SubClasses.Add(currentToken.Value);
            }
        }

        protected void ParseMandates()
        {
            // Exactly one number follows; the Parse loop advances past it, and a value outside int
            // range makes Int32.Parse throw.
            if (!NextToken() || !IsNumber())
                throw new AlfaCoreException(Tr.Translate("Number expected."));
            if (query != null)
                query.Mandates = Int32.Parse(currentToken.Value);
        }

        protected void ParseMaxRecCount()
        {
            // Same one-number form as ParseMandates, stored as the record limit.
            if (!NextToken() || !IsNumber())
                throw new AlfaCoreException(Tr.Translate("Number expected."));
            if (query != null)
                query.MaxRecCount = Int32.Parse(currentToken.Value);
        }

        protected void ParseAuditTime()
        {
            // The value must be a single-quoted string.
            if (!NextToken() || currentToken.Type != SqlTokenType.SQString)
                throw new AlfaCoreException(Tr.Translate("A string of type DateTime is required. The string must be in single quotes."));
            if (query != null)
            {
                // en-GB day-before-month order is used, with the long time pattern set to hours,
                // minutes, seconds and milliseconds.
                DateTimeFormatInfo preciseTimeFormat = new CultureInfo("en-GB").DateTimeFormat;
                preciseTimeFormat.LongTimePattern = "HH:mm:ss.fff";
                try
                {
                    query.AuditTime = DateTime.Parse(currentToken.Value, preciseTimeFormat);
                }
                catch (Exception ex)
                {
                    // The original parse error is logged at debug level before a message without
                    // its details is thrown.
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new AlfaCoreException(Tr.Translate("Invalid audit date format"));
                }
            }
        }

        protected void ParseEscapeChar()
        {
            // The token after the keyword must be exactly one character long; that character
            // becomes the escape character.
            if (!NextToken() || currentToken.Value.Length != 1)
                throw new AlfaCoreException(Tr.Translate("Only 1 character is allowed."));
            if (query != null)
                query.EscapeChar = currentToken.Value[0];
        }

        protected void ParseShow()
        {
            AlfaQueryProperty prop = null;
            // Each iteration handles one token; any token not listed ends SHOW and is left current
            // for the Parse loop.
            while (NextToken())
            {
                switch (currentToken.Type)
                {
                    case SqlTokenType.Id:
                        if (query != null && query.SearchRoot != null)
                        {
                            // Resolved as in SORT: "SHOW p.Name" adds property Name of p's class
                            // with ClassAlias "p".
                            AlfaStrArray tmp = new AlfaStrArray(currentToken.Value, '.');
                            if (tmp.Count < 2)
                            {
                                if (query.ClassAliasList.Count == 0)
                                {
                                    throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDSORTPROP, string.Format(Tr.Translate("Invalid Show property {0}"), currentToken.Value));
                                }
                                tmp.Insert(0, query.ClassAliasList.GetByIndex(0) as string);
                            }
                            string realClass = query.GetClassByAlias(tmp[0]);
                            prop = new AlfaQueryProperty(realClass, tmp[1]);
                            if (realClass != tmp[0])
                            {
                                prop.ClassAlias = tmp[0];
                            }
                            query.ShowProperties.Add(prop);
                        }
                        break;
                    case SqlTokenType.DQString:
                        // A double-quoted string after a property sets the display name of the
                        // most recently added property, aggregates included; one before any
                        // property is ignored.
                        if (prop == null)
                            break;
                        prop.ShowName = currentToken.Value;
                        break;
                    case SqlTokenType.Count:
                    case SqlTokenType.Sum:
                    case SqlTokenType.Avg:
                    case SqlTokenType.Max:
                    case SqlTokenType.Min:
                        // The function name is the token type's name upper-cased, so a Sum token
                        // gives "SUM".
                        string sFunc = currentToken.Type.ToString().ToUpperInvariant();
                        // Aggregates take the form FUNC(property) with a single property inside
                        // the parentheses.
                        if (!NextToken() || currentToken.Type != SqlTokenType.LeftPar)
                            throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, Tr.Translate("Left parenthesis expected."));
                        if (!NextToken() || !IsIdentifier())
                            throw new AlfaSqlParserException(AlfaError.E_PARSERINVALIDIDENTIFIER);
                        if (query != null && query.SearchRoot != null)
                        {
                            AlfaStrArray tmp = new AlfaStrArray(currentToken.Value, '.');
                            if (tmp.Count < 2)
                            {
                                if (query.ClassAliasList.Count == 0)
                                {
                                    throw new AlfaSqlParserException(AlfaError.E_PARSERPROPERTYNAME, Tr.Translate("Name of Show property can be ambiguous."));
                                }
                                tmp.Insert(0, query.ClassAliasList.GetByIndex(0) as string);
                            }
                            string realClass = query.GetClassByAlias(tmp[0]);
                            prop = new AlfaQueryProperty(realClass, tmp[1]);
                            if (realClass != tmp[0])
                            {
                                prop.ClassAlias = tmp[0];
                            }
                            prop.Function = sFunc;
                            query.ShowProperties.Add(prop);
                        }
                        // The cursor ends on ")", and the next loop iteration reads past it.
                        if (!NextToken() || currentToken.Type != SqlTokenType.RightPar)
                            throw new AlfaSqlParserException(AlfaError.E_PARSERTOKENEXPECTED, Tr.Translate("Right parenthesis expected."));
                        break;
                    default:
                        return;
                }
            }
        }
    }
}
