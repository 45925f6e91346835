/*
 * Turns the text of a versioned, SQL-like query language into an AlfaSqlQuery_Std object. The text
 * has a header (version marker, optional locale, FIND class), then an optional WHERE condition,
 * then any mix of SHOW, SORT, INSTRUCTIONS, XML, SUBCLASSES and option clauses. CreateQuery makes
 * a fresh query and calls Parse, which drives a one-token lookahead from an AlfaSqlScanner. Every
 * helper reads and advances the shared currentToken field and writes into the shared query field.
 * WHERE and version 5 SHOW are parsed by mutually recursive helpers that add child nodes to
 * AlfaSqlItem trees; the other clauses set flat values on the query. Errors are raised as
 * exceptions, so parsing stops at the first failed check.
 */
using System;
using System.Data;
using System.Threading;
using System.Globalization;
using QuanoLix;
using System.Collections.Generic;

using Microsoft.SqlServer;
using Microsoft.SqlServer.Server;

namespace AlfaCore
{
    /// <summary>
    /// All parsing state lives in instance fields (scanner, query, currentToken, version) that each
    /// CreateQuery call overwrites, so an instance works on one query at a time.
    /// </summary>
    public class AlfaSqlParser_Std : AlfaSqlParser
    {
        /// <summary>
        /// Parse creates a new scanner on each call and closes it in its finally block; ParseXml
        /// and ShowOperator also call it directly, to read the rest of the text or to peek one
        /// token ahead.
        /// </summary>
        private AlfaSqlScanner scanner = null;

        /// <summary>
        /// Model source handed to each new AlfaSqlQuery_Std that CreateQuery creates.
        /// </summary>
        private AlfaModelSource ms = null;
        /// <summary>
        /// Query being filled in by the current parse; most helpers test it for null before writing
        /// to it.
        /// </summary>
        private AlfaSqlQuery_Std query = null;
        /// <summary>
        /// One-token lookahead: the token the scanner returned most recently. Every helper inspects
        /// it, and NextToken replaces it.
        /// </summary>
        private AlfaSqlToken currentToken = default;

        /// <summary>
        /// When false, CheckValueType and the property-type tests in WhereRightPart accept any
        /// value; it is set through TypeCheck.
        /// </summary>
        private bool bTypeCheck = false;

        // The logged in user's culture id.
        private int cultureId;
        /// <summary>
        /// Starts at 5, but ParseVersion sets it or throws on every parse. It then selects the
        /// select-tree step in CreateQuery, the class syntax in Expression and the SHOW grammar in
        /// ParseShow.
        /// </summary>
        private int version = 5;


        public AlfaSqlParser_Std(AlfaModelSource aSource)
        {
            this.ms = aSource;
            // Captures the LCID of the thread culture at construction time, before any Parse call
            // switches the thread to en-GB.
            this.cultureId = Thread.CurrentThread.CurrentCulture.LCID;
        }


        public bool TypeCheck
        {
            get { return this.bTypeCheck; }
            set { this.bTypeCheck = value; }
        }


        /// <summary>
        /// Creates a AlfaSqlQuery object from a query text. See class AlfaSqlQuery for a description of its interface.
        /// </summary>
        /// <param name="aQueryText">The query text.</param>
        /// <returns>A AlfaSqlQuery object</returns>
        public override AlfaSqlQuery CreateQuery(string aQueryText)
        {
            // Strips leading and trailing carriage returns and line feeds, then other whitespace;
            // Parse repeats the same trim.
            aQueryText = aQueryText.Trim(new char[]{'\r', '\n'}).Trim();
            // A new query object per call, so a query returned earlier is not changed by later
            // parses.
            this.query = new AlfaSqlQuery_Std(this.ms);
            this.Parse(aQueryText);

            // Only version 4 queries get CreateSelectTree after parsing; version 5 queries build
            // their select tree while SHOW is parsed, in ParseShow_5.
            if (this.version == 4)
            {
                this.query.CreateSelectTree();
            }

            return this.query;
        }


        /// <summary>
        /// Parses the query text.
        /// </summary>
        /// <param name="aQueryText">The query text.</param>
        public override void Parse(string aQueryText)
        {
            // A clone of the caller's culture is kept so that the outer finally block can restore
            // it even when parsing throws.
            CultureInfo linCult = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                // Culture-sensitive parsing during the parse, such as Int32.Parse in ParseMandates
                // and ParseMaxRecCount, follows en-GB rules whatever the caller's culture is.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                aQueryText = aQueryText.Trim(new char[] { '\r', '\n' }).Trim();
                this.scanner = new AlfaSqlScanner();
                try
                {
                    // Sized from the text length, which bounds how many non-empty tokens the text
                    // can yield.
                    this.scanner.UngetDepth = aQueryText.Length;
                    this.scanner.Setup(aQueryText);

                    //FIRST WE NEED VERSION
                    if (!this.NextToken())
                    {
                        //VERSION, FIND or INSTRUCTIONS Must be included
                        this.Error("", "No VERSION information");
                    }

                    // Reads the token fetched just above and throws unless its text is exactly one
                    // of the two version markers.
                    this.ParseVersion();

                    //NOW WE CAN GET FIND if it for some reason where locale between (BRIRITOR_QUERY_500, NEXT_TO_COME, FIND...
                    if (!this.NextToken())
                    {
                        //FIND or INSTRUCTIONS Must be included
                        this.Error("", "No FIND statement");
                    }

                    // A locale clause may sit between the version and FIND. ParseLocale consumes
                    // its number token, and the token fetched after it must then be FIND.
                    if (currentToken.Type == SqlTokenType.Locale)
                    {
                        this.ParseLocale();
                        if (!this.NextToken())
                        {
                            //FIND or INSTRUCTIONS Must be included
                            this.Error("", "No FIND statement");
                        }
                    }

                    //FIND
                    if (this.currentToken.Type != SqlTokenType.Find)
                    {
                        this.Error("", "No FIND statement");
                    }

                    // errorBlock names the clause parsed last, and ErrorInvalidToken uses it as a
                    // label. For example, a stray token right after the FIND class is reported as
                    // "Error in FIND statement".
                    string errorBlock = "FIND";
                    // ParseFind leaves the class name as the current token, so the NextToken below
                    // moves past it. A query that ends right after the class is complete and
                    // valid.
                    this.ParseFind();

                    if (!this.NextToken())
                    {
                        return;
                    }
                    //WHERE
                    if (this.currentToken.Type == SqlTokenType.Where)
                    {
                        // ParseWhere leaves currentToken on the last token of the condition, so
                        // another NextToken is needed to reach the next clause.
                        this.ParseWhere();
                        errorBlock = "WHERE";
                        if (!this.NextToken())
                        {
                            return;
                        }
                    }

                    //SHOW or SORT or EOF
                    while (!this.currentToken.EOF)
                    {
                        // Clause parsers come in two kinds. SHOW, SORT, INSTRUCTIONS, XML and
                        // SUBCLASSES read ahead and leave currentToken on the first token after
                        // their clause, so only an EOF check follows them. REPEAT, AUTODSINFO,
                        // DISTINCT and the value clauses consume only their own tokens, so
                        // NextToken is called here to reach the next clause. Clauses may come in
                        // any order and may repeat.
                        switch (this.currentToken.Type)
                        {
                            case SqlTokenType.Show:
                                this.ParseShow();
                                if (this.currentToken.EOF)
                                {
                                    return;
                                }
                                // Set after the clause has been parsed, so that a token rejected
                                // by the default branch is blamed on the clause just before it.
                                errorBlock = "SHOW";
                                break;

                            case SqlTokenType.Sort:
                                this.ParseSort();
                                if (this.currentToken.EOF)
                                {
                                    return;
                                }
                                errorBlock = "SORT";
                                break;

                            case SqlTokenType.Instructions:
                                this.ParseInstructions();
                                if (this.currentToken.EOF)
                                {
                                    return;
                                }
                                errorBlock = "INSTRUCTION";
                                break;

                            case SqlTokenType.XML:
                                this.ParseXml();
                                if (this.currentToken.EOF)
                                {
                                    return;
                                }
                                errorBlock = "XML";
                                break;

                            case SqlTokenType.Subclasses:
                                this.ParseSubclasses();
                                if (this.currentToken.EOF)
                                {
                                    return;
                                }
                                errorBlock = "SUBCLASSES";
                                break;

                            case SqlTokenType.Repeat:
                                // Flag keywords such as REPEAT take no argument; they only switch
                                // a property on the query.
                                if (this.query != null)
                                {
                                    this.query.RepeatValues = true;
                                }
                                if (!this.NextToken())
                                {
                                    return;
                                }
                                errorBlock = "REPEATE";
                                break;

                            case SqlTokenType.AutoDSInfo:
                                if (this.query != null)
                                {
                                    this.query.AutoDSInfo = true;
                                }
                                if (!this.NextToken())
                                {
                                    return;
                                }
                                errorBlock = "AUTODSINFO";
                                break;

                            case SqlTokenType.EscapeChar:
                                // Here the label is set before the clause parser runs, but these
                                // parsers throw their own exceptions. The label therefore matters
                                // only when a later token is rejected.
                                errorBlock = "ESCAPECHAR";
                                this.ParseEscapeChar();
                                if (!this.NextToken())
                                {
                                    return;
                                }
                                break;

                            case SqlTokenType.Mandates:
                                errorBlock = "RTMANDATEMASK";
                                this.ParseMandates();
                                if (!this.NextToken())
                                {
                                    return;
                                }
                                break;

                            case SqlTokenType.MaxRecCount:
                                errorBlock = "MAXRECCOUNT";
                                this.ParseMaxRecCount();
                                if (!this.NextToken())
                                {
                                    return;
                                }
                                break;

                            case SqlTokenType.AuditTime:
                                errorBlock = "AUDITTIME";
                                this.ParseAuditTime();
                                if (!this.NextToken())
                                {
                                    return;
                                }
                                break;

                            case SqlTokenType.Distinct:
                                if (this.query != null)
                                {
                                    this.query.Distinct = true;
                                }
                                if (!this.NextToken())
                                {
                                    return;
                                }
                                errorBlock = "DISTINCT";
                                break;

                            default:
                                // Any token that does not start a known clause ends the parse,
                                // with an error naming the last clause.
                                this.ErrorInvalidToken(errorBlock);
                                return;
                        }
                    }

                    this.ErrorInvalidToken(errorBlock);
                }
                finally
                {
                    // Closing the scanner in finally releases it whether the parse completes,
                    // returns early or throws.
                    scanner.Close();
                }
            }
            finally
            {
                // Restores the caller's culture on every exit path, including exceptions from the
                // scanner or the clause parsers.
                Thread.CurrentThread.CurrentCulture = linCult;
            }
        }


        /// <summary>
        /// This predicate and the ones below test flags the scanner set on the current token; they
        /// look at no other state.
        /// </summary>
        protected bool IsIdentifier()
        {
            return this.currentToken.Identifier;
        }


        protected bool IsParameter()
        {
            return this.currentToken.Param;
        }


        protected bool IsBooleanValue()
        {
            return this.currentToken.Boolean;
        }


        protected bool IsNumber()
        {
            return this.currentToken.Number;
        }

        protected bool IsMoreLess()
        {
            return this.currentToken.MoreLess;
        }

        /// <summary>
        /// On end of input currentToken still holds the EOF token, so callers can test
        /// currentToken.EOF after a false return.
        /// </summary>
        protected bool NextToken()
        {
            this.currentToken = this.scanner.GetNextToken();
            return !this.currentToken.EOF;
        }


        /// <summary>
        /// The message quotes the rejected token's text, for example Invalid token "xyz".
        /// </summary>
        protected void ErrorInvalidToken(string block)
        {
            this.Error(block, "Invalid token \"" + this.currentToken.Value + "\".");
        }


        protected void ErrorEof(string block)
        {
            this.Error(block, "Unexpected EOF.");
        }


        /// <summary>
        /// Always labelled WHERE; in this file it is reached only from the value checks on WHERE
        /// conditions.
        /// </summary>
        protected void ErrorValueTypeMismatch()
        {
            this.Error("WHERE", "Value type mismatch: " + this.currentToken.Value + ".");
        }


        protected void Error(string block, string err)
        {
            string linMsg = err + "\r\n" + "Line: " + this.currentToken.LineNumber.ToString();
            if (block != "")
            {
                linMsg = "Error in " + block + " statement:\r\n" + linMsg;
            }

            throw new AlfaCoreException(linMsg);
        }


        /// <summary>
        /// Adds a Property node named after the current token below currentItem. When currentItem
        /// is not a logical node, an "and" node is inserted first and the property goes under it,
        /// rather than directly under a non-logical item.
        /// </summary>
        protected AlfaSqlItem CreatePropertyItem(AlfaSqlItem currentItem)
        {
            AlfaSqlItem linItem;

            if (currentItem == null)
            {
                this.Error("WHERE", "Null current item.");
                // Error throws, so this return only satisfies the method's return path.
                return null;
            }

            if (currentItem.Logic == false)
            {
                currentItem = currentItem.AddChild(SqlNodeType.And);
                currentItem.Name = "and";
            }

            string linPropName = this.currentToken.Value;
            linItem = currentItem.AddChild(SqlNodeType.Property);
            linItem.Name = linPropName;
            linItem.PropName = linPropName;

            return linItem;
        }


        /// <summary>
        /// Checks that the current value token fits the property's type, and only when type
        /// checking is on. Each case rejects a mismatch through ErrorValueTypeMismatch, and types
        /// outside the listed cases are always rejected.
        /// </summary>
        protected void CheckValueType(AlfaValueType propType)
        {
            if (this.bTypeCheck == false)
            {
                return;
            }

            switch (propType)
            {
                case AlfaValueType.String: {
                    if ((this.currentToken.Type != SqlTokenType.SQString) && (this.currentToken.Type != SqlTokenType.Param))
                    {
                        this.ErrorValueTypeMismatch();
                    }
                    break;
                }

                // Real accepts only tokens the scanner flagged as numbers.
                case AlfaValueType.Real: {
                    if (this.IsNumber() == false)
                    {
                        this.ErrorValueTypeMismatch();
                    }
                    break;
                }

                // Two tests apply. First, the token must be a number, boolean, identifier or
                // quoted string. Second, its text must be a boolean token or, ignoring case, true,
                // false, 1 or 0. So 'TRUE' passes, while the number 2 passes the first test and
                // fails the second.
                case AlfaValueType.Boolean: {
                    if ((this.IsNumber() == false) &&
                        (this.IsBooleanValue() == false) &&
                        (this.currentToken.Type != SqlTokenType.Id) &&
                        (this.currentToken.Type != SqlTokenType.SQString))
                    {
                        this.ErrorValueTypeMismatch();
                    }

                    string linValue = this.currentToken.Value;
                    linValue = linValue.ToLowerInvariant();
                    if ((this.IsBooleanValue() == false) &&
                        (linValue != "true") &&
                        (linValue != "false") &&
                        (linValue != "1") &&
                        (linValue != "0"))
                    {
                        this.ErrorValueTypeMismatch();
                    }
                    break;
                }

                case AlfaValueType.Integer: {
                    if ((this.currentToken.Type != SqlTokenType.SQString) && (this.currentToken.Type != SqlTokenType.Param))
                    {
                        this.ErrorValueTypeMismatch();
                    }
                    break;
                }

                default: {
                    this.ErrorValueTypeMismatch();
                    break;
                }
            }
        }

        /// <summary>
        /// Compares the token text exactly and case-sensitively with the two markers; any other
        /// text throws.
        /// </summary>
        protected void ParseVersion()
        {

            if (this.currentToken.Value == "BRIRITOR_QUERY_400")
            {
                this.version = 4;
            }
            else if (this.currentToken.Value == "BRIRITOR_QUERY_500")
            {
                this.version = 5;
            }
            else
            {
                this.Error("", "Invalid version info");
            }
        }


        /// <summary>
        /// Requires a number token right after the locale keyword and consumes it; the value is not
        /// stored on the query here.
        /// </summary>
        protected void ParseLocale()
        {
            if (this.NextToken() == false || this.currentToken.Type != SqlTokenType.Number)
                this.Error("", "Invalid information for the locale.");

            AlfaSqlQuery_Std lcQ = this.query;
        }

        /// <summary>
        /// Reads the class name after FIND, accepting an optional DISTINCT first, and makes it the
        /// name and first TypeInfo entry of a new search root. It leaves currentToken on the class
        /// name.
        /// </summary>
        protected void ParseFind()
        {
            if (!this.NextToken())
            {
                this.Error("", "Invalid FIND statement.");
            }

            if (this.currentToken.Type == SqlTokenType.Distinct)
            {
                // Sets the same flag as the standalone DISTINCT clause in Parse's loop.
                this.query.Distinct = true;
                if (!this.NextToken() || !this.IsIdentifier())
                {
                    this.Error("", "Invalid FIND statement.");
                }
            }
            else if (!this.IsIdentifier())
            {
                this.Error("", "Invalid FIND statement.");
            }

            if (this.query != null) 
            {
                this.query.CreateSearchRoot();
                // TypeInfo is cast to List<string>, so the root's TypeInfo must be a List<string>
                // for the class name to be recorded.
                this.query.SearchRoot.Name = this.currentToken.Value;
                //into typeinfo of the rootitem
                ((List<string>)this.query.SearchRoot.TypeInfo).Add(this.currentToken.Value);
            }
        }


        /// <summary>
        /// A WHERE condition takes one of two forms. It is either a parenthesised group handed to
        /// WhereOperator, or a bare property followed by its expression, such as WHERE name = 'x'.
        /// Both forms hang their nodes under the search root.
        /// </summary>
        protected void ParseWhere()
        {
            if (!this.NextToken())
            {
                this.Error("WHERE", "Unexpected EOF");
            }

            // The opening parenthesis is consumed here, so WhereOperator starts by reading the
            // token after it.
            if (this.currentToken.Type == SqlTokenType.LeftPar)
            {
                AlfaSqlItem rootItem = null;
                if (this.query != null && this.query.SearchRoot != null)
                {
                    rootItem = this.query.SearchRoot;
                }

                this.WhereOperator(rootItem);
                return;
            }

            if (!this.IsIdentifier())
            {
                this.ErrorInvalidToken("WHERE");
                return;
            }

            AlfaSqlItem item = null;
            if (this.query != null && this.query.SearchRoot != null)
            {
                item = this.CreatePropertyItem(this.query.SearchRoot);
            }

            this.Expression(item);
        }


        /// <summary>
        /// Parses the inside of a group whose '(' is already consumed. The group holds one of three
        /// things: and/or with operands, an upper/lower wrapper, or a single property condition
        /// closed by ')'. For (and (a = 1) (b = 2)), it adds an and node to currentItem and leaves
        /// the two conditions to WhereOperands.
        /// </summary>
        protected void WhereOperator(AlfaSqlItem currentItem)
        {
            if (!this.NextToken())
            {
                this.Error("WHERE", "Unexpected EOF");
            }

            if (this.currentToken.Type == SqlTokenType.And || this.currentToken.Type == SqlTokenType.Or)
            {
                AlfaSqlItem item = null;
                if (currentItem != null)
                {
                    // The node type and the node name both follow the token, giving and/And or
                    // or/Or.
                    SqlNodeType nodeType = this.currentToken.Type == SqlTokenType.And ? SqlNodeType.And : SqlNodeType.Or;
                    item = currentItem.AddChild(nodeType);
                    item.Name = this.currentToken.Type == SqlTokenType.And ? "and" : "or";
                }

                this.WhereOperands(item, true);
                return;
            }

            // An upper or lower wrapper gives the property item a string case; WhereCaseExpression
            // consumes the rest of the group.
            if (this.currentToken.Type == SqlTokenType.Upper || this.currentToken.Type == SqlTokenType.Lower)
            {
                SqlStringCase strCase = 
                    (this.currentToken.Type == SqlTokenType.Upper ? SqlStringCase.Upper : SqlStringCase.Lower);
                this.WhereCaseExpression(currentItem, strCase);
                return;
            }

            if (!this.IsIdentifier())
            {
                this.ErrorInvalidToken("WHERE");
                return;
            }

            AlfaSqlItem item2 = null;
            if (currentItem != null)
            {
                // Error throws, so item2 is non-null past this point whenever currentItem was set.
                item2 = this.CreatePropertyItem(currentItem);
                if (item2 == null)
                {
                    this.Error("WHERE", "Error creating property item.");
                }
            }

            // Passes true because the comparison operator has not been read yet.
            this.WhereRightPart(item2, true);

            // The condition must be followed by the ')' that closes this group.
            if (!this.NextToken())
            {
                this.ErrorEof("WHERE");
            }

            if (this.currentToken.Type != SqlTokenType.RightPar)
            {
                this.ErrorInvalidToken("WHERE");
            }
        }

        /// <summary>
        /// Handles groups such as (upper name) = 'X' after '(' and 'upper' were read. The operand
        /// and its ')' come first, then the comparison, which is applied to the property item the
        /// operand created.
        /// </summary>
        protected void WhereCaseExpression(AlfaSqlItem currentItem, SqlStringCase caseType)
        {
            AlfaSqlItem linItem = null;
            this.WhereCaseOperand(currentItem, caseType, ref linItem);

            if (!this.NextToken())
            {
                this.ErrorEof("WHERE");
            }
            if (this.currentToken.Type != SqlTokenType.RightPar)
            {
                this.ErrorInvalidToken("WHERE");
            }

            this.WhereRightPart(linItem, true);
        }

        /// <summary>
        /// Recurses for nested wrappers such as (upper (lower name)), and each level reads its own
        /// ')'. Because caseType is replaced at each level, the innermost wrapper's case is the one
        /// stored: lower in that example.
        /// </summary>
        protected void WhereCaseOperand(AlfaSqlItem currentItem, SqlStringCase caseType, ref AlfaSqlItem item)
        {
            if (!this.NextToken())
            {
                this.ErrorEof("WHERE");
            }

            if (this.currentToken.Type == SqlTokenType.LeftPar)
            {
                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }
                if (this.currentToken.Type != SqlTokenType.Upper && this.currentToken.Type != SqlTokenType.Lower)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                caseType = (this.currentToken.Type == SqlTokenType.Upper ? SqlStringCase.Upper : SqlStringCase.Lower);
                this.WhereCaseOperand(currentItem, caseType, ref item);

                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }
                if (this.currentToken.Type != SqlTokenType.RightPar)
                {
                    this.ErrorInvalidToken("WHERE");
                }
                // The nested call has already created the property item through the ref parameter,
                // so this level creates none.
                return;
            }
            else
            {
                if (!this.IsIdentifier())
                {
                    this.ErrorInvalidToken("WHERE");
                }
            }

            // Exactly one property item is created, at the innermost level. It carries the string
            // case that applies at that level.
            if (currentItem != null)
            {
                item = this.CreatePropertyItem(currentItem);
                if (item == null)
                {
                    this.Error("WHERE", "Error creating property item.");
                    return;
                }

                item.StringCase = caseType;
            }
        }


        /// <summary>
        /// Parses one operand of an and/or group: either a nested '(' group or a property with its
        /// expression. bGetNextToken is false when the caller has already read the operand's first
        /// token.
        /// </summary>
        protected void WhereOperand(AlfaSqlItem currentItem, bool bGetNextToken)
        {
            if (bGetNextToken)
            {
                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }
            }

            if (this.currentToken.Type == SqlTokenType.LeftPar)
            {
                this.WhereOperator(currentItem);
                return;
            }

            if (!this.IsIdentifier())
            {
                this.ErrorInvalidToken("WHERE");
            }

            AlfaSqlItem item = null;
            if (currentItem != null)
            {
                item = this.CreatePropertyItem(currentItem);
                if (item == null)
                {
                    this.Error("WHERE", "Error creating property item.");
                }
            }

            this.Expression(item);
        }


        /// <summary>
        /// Loops by recursion over the operands. After each operand the next token is read: ')'
        /// ends the group, and anything else starts the next operand, so the recursive call passes
        /// false to avoid skipping it. Recursion depth grows by one per operand.
        /// </summary>
        protected void WhereOperands(AlfaSqlItem currentItem, bool bGetNextToken)
        {
            this.WhereOperand(currentItem, bGetNextToken);

            if (!this.NextToken())
            {
                this.ErrorEof("WHERE");
            }

            if (this.currentToken.Type == SqlTokenType.RightPar)
            {
                return;
            }

            this.WhereOperands(currentItem, false);
        }


        /// <summary>
        /// Parses what follows a property name. This is either a class restriction in parentheses
        /// followed by a nested operand, or a comparison that WhereRightPart handles with the
        /// operator token already current.
        /// </summary>
        protected void Expression(AlfaSqlItem currentItem)
        {
            if (!this.NextToken())
            {
                this.ErrorEof("WHERE");
            }

            // For owner (Person) (name = 'x'), Person is recorded in owner's TypeInfo. The nested
            // condition is then built beneath the owner item, through WhereOperand, WhereOperator
            // and CreatePropertyItem.
            if (this.currentToken.Type == SqlTokenType.LeftPar)
            {
                // is the next tokens are className inside registerd type for the currentItem
                if(version == 4) 
                {
                    if (!this.NextToken())
                    {
                        this.ErrorEof("WHERE");
                    }
                    if (!this.IsIdentifier())
                    {
                        this.ErrorInvalidToken("WHERE");
                    }

                    //into typeinfo of the item
                    if (currentItem != null)
                    {
                        string className = this.currentToken.Value;
                        ((List<string>)currentItem.TypeInfo).Add(className);
                    }

                    if (!this.NextToken())
                    {
                        this.ErrorEof("WHERE");
                    }
                    if (this.currentToken.Type != SqlTokenType.RightPar)
                    {
                        this.ErrorInvalidToken("WHERE");
                    }
                }
                if(version == 5) 
                {
                    // Version 5 allows a comma-separated list, including ALL and SUBCLASSES
                    // entries, which ClassNameList reads up to ')'.
                    this.ClassNameList(currentItem);
                }
                this.WhereOperand(currentItem, true);
                return;
            }

            // Passes false because the operator token is already current.
            this.WhereRightPart(currentItem, false);
        }


        /// <summary>
        /// Parses the operator and value of one condition and stores them in currentItem's Operator
        /// and Value. IS is tested before NOT so that IS NOT NULL reaches IsExpression. A leading
        /// NOT is accepted only before CONTAINS, CONTAINSOR, TYPEOF, LIKE, IN and BETWEEN, and it
        /// is prefixed to the operator text.
        /// </summary>
        protected void WhereRightPart(AlfaSqlItem currentItem, bool bGetNextToken)
        {
            if (bGetNextToken)
            {
                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }
            }

            if (this.currentToken.Type == SqlTokenType.Is)
            {
                this.IsExpression(currentItem);
                return;
            }

            bool bNot = false;
            if (this.currentToken.Type == SqlTokenType.Not)
            {
                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }
                bNot = true;
            }


            // CONTAINS and CONTAINSOR take a quoted string or a parameter. With type checking on,
            // the property must be a reference.
            if (this.currentToken.Type == SqlTokenType.Contains ||
                this.currentToken.Type == SqlTokenType.ContainsOR)
            {
                string op = "CONTAINS";
                if (this.currentToken.Type == SqlTokenType.ContainsOR)
                {
                    op = "CONTAINSOR";
                }

                if (currentItem != null && currentItem.Property != null && this.bTypeCheck && currentItem.Property.IsReference() == false)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }

                if (this.currentToken.Type != SqlTokenType.SQString && this.IsParameter() == false)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                if (currentItem != null)
                {
                    if (currentItem.Property != null && this.bTypeCheck && currentItem.Property.IsReference() == false)
                    {
                        this.ErrorValueTypeMismatch();    
                    }

                    // Quoted string values keep their single quotes in the stored value, while
                    // parameters are stored bare. For example, CONTAINS 'abc' stores 'abc' with
                    // its quotes.
                    string linValOper = "";
                    if (this.currentToken.Type == SqlTokenType.SQString)
                    {
                        linValOper = "'";
                    }

                    // With NOT the stored operator becomes, for example, NOT CONTAINS.
                    if (bNot)
                    {
                        currentItem.Operator = "NOT ";
                    }
                    currentItem.Operator += op;
                    currentItem.Value.Add(linValOper + this.currentToken.Value + linValOper);
                }
                return;
            }


            // TYPEOF follows the same rules as CONTAINS: a reference property under type checking,
            // and a quoted string or a parameter as its value.
            if (this.currentToken.Type == SqlTokenType.TypeOf)
            {
                string op = "TYPEOF";

                if (currentItem != null && currentItem.Property != null && this.bTypeCheck && currentItem.Property.IsReference() == false)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }

                if (this.currentToken.Type != SqlTokenType.SQString && this.IsParameter() == false)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                if (currentItem != null)
                {
                    if (currentItem.Property != null && this.bTypeCheck && currentItem.Property.IsReference() == false)
                    {
                        this.ErrorValueTypeMismatch();
                    }

                    string linValOper = "";
                    if (this.currentToken.Type == SqlTokenType.SQString)
                    {
                        linValOper = "'";
                    }

                    if (bNot)
                    {
                        currentItem.Operator = "NOT ";
                    }
                    currentItem.Operator += op;
                    currentItem.Value.Add(linValOper + this.currentToken.Value + linValOper);
                }
                return;
            }


            // LIKE needs a string property when type checking is on. For example, NOT LIKE 'ab%'
            // stores the operator NOT LIKE and the value 'ab%' with its quotes.
            if (this.currentToken.Type == SqlTokenType.Like)
            {
                if (currentItem != null && currentItem.Property != null && this.bTypeCheck && currentItem.Property.Type != AlfaValueType.String)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                if (!this.NextToken())
                {
                    this.ErrorEof("WHERE");
                }

                if (this.currentToken.Type != SqlTokenType.SQString && this.IsParameter() == false)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                if (currentItem != null)
                {
                    if (currentItem.Property != null && this.bTypeCheck && currentItem.Property.Type != AlfaValueType.String)
                    {
                        this.ErrorValueTypeMismatch();
                    }

                    string linValOper = "";
                    if (this.currentToken.Type == SqlTokenType.SQString)
                    {
                        linValOper = "'";
                    }

                    if (bNot)
                    {
                        currentItem.Operator = "NOT ";
                    }
                    currentItem.Operator += "LIKE";

                    currentItem.Value.Add(linValOper + this.currentToken.Value + linValOper);
                }

                return;
            }


            if (this.currentToken.Type == SqlTokenType.In)
            {
                this.InExpression(currentItem, bNot);
                return;
            }

            if (this.currentToken.Type == SqlTokenType.Between)
            {
                this.BetweenExpression(currentItem, bNot);
                return;
            }

            // Plain comparison operators cannot be negated, so a NOT that reaches this point is an
            // error.
            if (bNot)
            {
                this.ErrorInvalidToken("WHERE");
            }

            switch (this.currentToken.Type)
            {
                // The equal and not-equal operators accept a quoted string, parameter, boolean or
                // number, and the operator is stored as the token's own text.
                case SqlTokenType.EqualSign:
                case SqlTokenType.NotEqualSign:
                {
                    string linOper = this.currentToken.Value;
                    if (!this.NextToken())
                    {
                        this.ErrorEof("WHERE");
                    }
                    if (this.currentToken.Type != SqlTokenType.SQString && 
                        this.IsParameter() == false && 
                        this.IsBooleanValue() == false && 
                        this.IsNumber() == false)
                    {
                        this.ErrorInvalidToken("WHERE");
                    }

                    if (currentItem != null)
                    {
                        // A string property accepts only a quoted string or a parameter; every
                        // other property type goes through CheckValueType.
                        if (currentItem.Property != null && this.bTypeCheck)
                        {
                            if (currentItem.Property.Type == AlfaValueType.String)
                            {
                                if ((this.currentToken.Type != SqlTokenType.SQString && this.IsParameter() == false))
                                {
                                    this.ErrorValueTypeMismatch();
                                }
                            }
                            else
                            {
                                this.CheckValueType(currentItem.Property.Type);
                            }
                        }

                        // Numbers and booleans are stored bare and everything else is quoted. So =
                        // 42 stores 42 and = 'abc' stores 'abc', and here a parameter token is
                        // also wrapped in single quotes, unlike in CONTAINS or LIKE.
                        string linValue = "";
                        if (this.IsNumber() == true || this.IsBooleanValue() == true)
                        {
                            linValue += this.currentToken.Value;
                        }
                        else
                        {
                            linValue += "'" + this.currentToken.Value + "'";
                        }
                        currentItem.Operator = linOper;
                        currentItem.Value.Add(linValue);
                    }
                    return;
                }

                // Ordering comparisons accept only numbers or quoted strings, not parameters or
                // booleans. For example, < 10 stores 10 and >= 'b' stores 'b' with its quotes.
                case SqlTokenType.LessSign:
                case SqlTokenType.LessEqualSign:
                case SqlTokenType.MoreSign:
                case SqlTokenType.MoreEqualSign:
                {
                    string linOper = this.currentToken.Value;
                    if (!this.NextToken())
                    {
                        this.ErrorEof("WHERE");
                    }
                    if (this.IsNumber() == false && this.currentToken.Type != SqlTokenType.SQString)
                    {
                        this.ErrorInvalidToken("WHERE");
                    }

                    if (currentItem != null && currentItem.Property != null && this.bTypeCheck)
                    {
                        this.CheckValueType(currentItem.Property.Type);
                    }
                    string linValue = "";
                    if (this.IsNumber() == false)
                    {
                        linValue += "'";
                    }
                    linValue += this.currentToken.Value;

                    if (this.IsNumber() == false)
                    {
                       linValue += "'";
                    }

                    if (currentItem != null)
                    {
                        currentItem.Operator = linOper;
                        currentItem.Value.Add(linValue);
                    }
                    return;
                }

                default: {
                    break;
                }
            }

            // Reached only when the token is none of the known operators.
            this.ErrorInvalidToken("WHERE");
        }


        /// <summary>
        /// Handles IS NULL and IS NOT NULL; both overwrite Operator and add no value.
        /// </summary>
        protected void IsExpression(AlfaSqlItem currentItem)
        {
            if (!this.NextToken()) 
            {
                this.ErrorEof("WHERE");
            }

            if (this.currentToken.Type == SqlTokenType.Null)
            {
                if (currentItem != null)
                {
                    currentItem.Operator = "IS NULL";
                }
                return;
            }

            if (this.currentToken.Type == SqlTokenType.Not)
            {
                if (!this.NextToken()) 
                {
                    this.ErrorEof("WHERE");
                }
                if (this.currentToken.Type != SqlTokenType.Null)
                {
                    this.ErrorInvalidToken("WHERE");
                }

                if (currentItem != null)
                {
                    currentItem.Operator = "IS NOT NULL";
                }
                return;
            }

            this.ErrorInvalidToken("WHERE");
        }


        /// <summary>
        /// Reads a parenthesised value list. Every token up to ')' is appended in order with no
        /// delimiter added, quoted strings keeping their single quotes, and the whole list is
        /// stored as a single Value entry.
        /// </summary>
        protected void InExpression(AlfaSqlItem currentItem, bool bNot)
        {
            if (!this.NextToken()) 
            {
                this.ErrorEof("WHERE");
            }

            if (this.currentToken.Type != SqlTokenType.LeftPar)
            {
                this.ErrorInvalidToken("WHERE");
            }

            string linList = "";
            while (true)
            {
                if (!this.NextToken())
                {
                    // A nested '(' and end of input raise AlfaSqlParserException with an error
                    // code instead of going through Error, so these messages carry no line number.
                    throw new AlfaSqlParserException(AlfaError.clErrInvalidToken);
                }

                if (this.currentToken.Type == SqlTokenType.LeftPar)
                {
                    throw new AlfaSqlParserException(AlfaError.clErrLeftParInInListExpr);
                }

                if (this.currentToken.Type == SqlTokenType.RightPar)
                {
                    break;
                }

                string linValue = "";
                if (this.currentToken.Type == SqlTokenType.SQString)
                {
                    linValue += "'";
                }
                linValue += this.currentToken.Value;
                if (this.currentToken.Type == SqlTokenType.SQString)
                {
                    linValue += "'";
                }
                linList += linValue;
            }

            if (currentItem != null)
            {
                if (bNot)
                {
                    currentItem.Operator = "NOT ";
                }
                currentItem.Operator += "IN";
                currentItem.Value.Add(linList);
            }
        }

        /// <summary>
        /// Reads BETWEEN low AND high, where each bound may be any token and quoted strings keep
        /// their quotes. BETWEEN 1 AND 5 replaces Value with the two entries 1 and 5 through Set,
        /// and appends BETWEEN or NOT BETWEEN to Operator.
        /// </summary>
        protected void BetweenExpression(AlfaSqlItem currentItem, bool bNot)
        {
            string linOp = "";
            if (bNot)
            {
                linOp = "NOT ";
            }
            linOp += "BETWEEN";

            if (!this.NextToken()) 
            {
                this.ErrorEof("WHERE");
            }

            AlfaStrArray linValList = new AlfaStrArray(2);
            string  linValue = "";
            if (this.currentToken.Type == SqlTokenType.SQString)
            {
                linValue += "'";
            }
            linValue += this.currentToken.Value;
            if (this.currentToken.Type == SqlTokenType.SQString)
            {
                linValue += "'";
            }
            if (!this.NextToken())
            {
                this.ErrorEof("WHERE");
            }
            // The And token here is the separator between the two bounds, not a logical operator.
            if (this.currentToken.Type != SqlTokenType.And)
            {
                this.ErrorInvalidToken("WHERE");
            }
            linValList.Add(linValue);

            linValue = "";
            if (!this.NextToken())
            {
                this.ErrorEof("WHERE");
            }
            if (this.currentToken.Type == SqlTokenType.SQString)
            {
                linValue += "'";
            }
            linValue += this.currentToken.Value;
            if (this.currentToken.Type == SqlTokenType.SQString)
            {
                linValue += "'";
            }
            linValList.Add(linValue);

            if (currentItem != null)
            {
                currentItem.Operator += linOp;
                currentItem.Value.Set(linValList);
            }
        }


        /// <summary>
        /// Collects sort properties up to the first non-identifier, then accepts an optional DESC,
        /// and leaves currentToken on the next clause's token. Each name must be a single segment:
        /// name is accepted, while owner.name splits into two parts on '.' and throws.
        /// </summary>
        protected void ParseSort()
        {
			while(this.NextToken())
			{
				if(!this.IsIdentifier())
					break;

                if (this.query != null && this.query.SearchRoot != null)
                {
                    AlfaStrArray linList = new AlfaStrArray(this.currentToken.Value, '.');
                    if (linList.Count != 1)
                    {
                        throw new AlfaCoreException(String.Format(Tr.Translate("Invalid Sort property {0}"), this.currentToken.Value));
                    }

                    // Each sort property is bound to the search root's class name.
                    AlfaQueryProperty linProp = new AlfaQueryProperty();
                    linProp.ClassName = this.query.SearchRoot.Name;
                    linProp.Name = this.currentToken.Value;
                    this.query.SortProperties.Add(linProp);
                }
			}

			if(this.currentToken.Type == SqlTokenType.Desc)
            {
                if (this.query != null)
                {
                    this.query.SortOrder = SqlSortOrder.Descending;
                }
                // Moves past DESC so that Parse sees the token of the next clause.
                this.NextToken();
            }
        }


		/// <summary>
		/// Copies raw token texts into query.Instructions, with no separators, until the
		/// end-of-instructions token or end of input. Double-quoted strings get their quotes back.
		/// On the end marker it advances once more so that Parse sees the next clause.
		/// </summary>
		protected void ParseInstructions()
		{
			while(this.NextToken())
			{
				if(this.currentToken.Type == SqlTokenType.Eof)
					break;
                if (this.currentToken.Type == SqlTokenType.EndOfInstructions)
                {
                    this.NextToken();
                    return;
                }

                if (this.query != null)
                {
                    if (this.currentToken.Type == SqlTokenType.DQString)
                    {
                        this.query.Instructions += "\"" + this.currentToken.Value + "\"";
                    }
                    else
                    {
                        this.query.Instructions += this.currentToken.Value;
                    }
                }
            }
        }


        /// <summary>
        /// XML must be the last clause. The rest of the text is read off the scanner and not stored
        /// here, and a fresh EOF token makes Parse return.
        /// </summary>
        protected void ParseXml()
        {
            this.scanner.ReadToEnd();
            this.currentToken = new AlfaSqlToken(SqlTokenType.Eof, null, 0);
        }


        /// <summary>
        /// Adds the identifiers after SUBCLASSES to query.SubClasses; the first non-identifier is
        /// left for Parse.
        /// </summary>
        protected void ParseSubclasses()
        {
            while (this.NextToken())
            {
                if (this.IsIdentifier() == false)
                {
                    break;
                }

                if (this.query != null)
                {
                    this.query.SubClasses.Add(this.currentToken.Value);
                }
            }
        }


		/// <summary>
		/// Chooses the SHOW grammar by version. Because ParseVersion accepts only 4 or 5, one of
		/// the two branches always runs.
		/// </summary>
		protected void ParseShow()
		{
            if (this.version == 4)
            {
                this.ParseShow_4();
            }
            else if (this.version == 5)
            {
                this.ParseShow_5();
            }
        }


        /// <summary>
        /// Version 4 SHOW: a flat list of search root properties that stops at the first token
        /// failing the identifier test. A double-quoted string token reached by the loop sets the
        /// ShowName of the property added just before it.
        /// </summary>
        protected void ParseShow_4()
        {
            AlfaQueryProperty linShowProp = null;
			while(this.NextToken())
			{
                if (!this.IsIdentifier())
					break;

                if (this.query != null && this.query.SearchRoot != null)
                {
                    if (this.currentToken.Type == SqlTokenType.DQString && linShowProp != null)
                    {
                        linShowProp.ShowName = this.currentToken.Value;
                    }
                    else
                    {
                        // Dotted paths are accepted here, unlike in SORT; the token text is passed
                        // whole to AlfaQueryProperty.
                        AlfaStrArray linList = new AlfaStrArray(this.currentToken.Value, '.');
                        if (linList.Count < 1)
                        {
                            throw new AlfaCoreException(String.Format(Tr.Translate("Invalid Show property {0}"), this.currentToken.Value));
                        }

                        linShowProp = new AlfaQueryProperty(this.query.SearchRoot.Name, this.currentToken.Value);
                        this.query.ShowProperties.Add(linShowProp);
                    }
                }
            }
        }


        /// <summary>
        /// Reads one number into query.Mandates. Int32.Parse throws FormatException or
        /// OverflowException when the token text is not an int within range.
        /// </summary>
        protected void ParseMandates()
        {
            if (this.NextToken() == false || this.IsNumber() == false)
            {
                throw new AlfaCoreException(Tr.Translate("Number expected."));
            }

            if (this.query != null)
            {
                this.query.Mandates = Int32.Parse(this.currentToken.Value);
            }
        }


        /// <summary>
        /// Reads one number into query.MaxRecCount, parsed the same way as in ParseMandates.
        /// </summary>
        protected void ParseMaxRecCount()
        {
            if (this.NextToken() == false || this.IsNumber() == false)
            {
                throw new AlfaCoreException(Tr.Translate("Number expected."));
            }

            if (this.query != null)
            {
                this.query.MaxRecCount = Int32.Parse(this.currentToken.Value);
            }
        }


        /// <summary>
        /// Requires a single-quoted string and parses it with en-GB date rules (day before month),
        /// with the long time pattern replaced by one that includes milliseconds. Any parse failure
        /// is logged and replaced by one AlfaCoreException message.
        /// </summary>
        protected void ParseAuditTime()
        {
            if (this.NextToken() == false || this.currentToken.Type != SqlTokenType.SQString)
            {
                throw new AlfaCoreException(Tr.Translate("A string of type DateTime is required. The string must be in single quotes."));
            }

            if (this.query != null)
            {
                DateTimeFormatInfo dateFormat = new CultureInfo("en-GB").DateTimeFormat;
                dateFormat.LongTimePattern = "HH:mm:ss.fff";
                try
                {
                    this.query.AuditTime = DateTime.Parse(this.currentToken.Value, dateFormat);
                }
                catch (Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc);
                    throw new AlfaCoreException(Tr.Translate("Invalid audit date format"));
                }
            }
        }


        /// <summary>
        /// Accepts any token whose text is exactly one character, and stores that character as
        /// EscapeChar.
        /// </summary>
        protected void ParseEscapeChar()
        {
            if (this.NextToken() == false || this.currentToken.Value.Length != 1)
            {
                throw new AlfaCoreException(Tr.Translate("Only 1 character is allowed."));
            }

            if (this.query != null)
            {
                this.query.EscapeChar = this.currentToken.Value[0];
            }
        }


        /// <summary>
        /// Version 5 SHOW builds a tree under a new select root and then calls CheckSelectItem on
        /// that root. A SHOW keyword at end of input adds nothing.
        /// </summary>
        protected void ParseShow_5()
        {
            if (!this.NextToken())
            {
                return;
            }

            AlfaSqlItem linItem = null;
            if (this.query != null)
            {
                linItem = this.query.CreateSelectRoot();
            }

            this.ShowExp(linItem);

            this.query.SelectRoot.CheckSelectItem();
        }


        /// <summary>
        /// Dispatches on the current token: '(' opens a group for ShowOperator, and any other token
        /// must be a property name.
        /// </summary>
        protected void ShowExp(AlfaSqlItem currentItem)
        {
            if (this.currentToken.Type == SqlTokenType.LeftPar)
            {
                if (!this.NextToken())
                {
                    this.ErrorEof("SHOW");
                }
                this.ShowOperator(currentItem);
            }
            else
            {
                this.ShowOperand(currentItem);
            }
        }


        /// <summary>
        /// Parses properties up to ')' and checks that it is there. A comma after ')' is skipped,
        /// and the token after the group becomes current.
        /// </summary>
        protected void ShowOperator(AlfaSqlItem currentItem)
        {
            this.ShowOperands(currentItem);
            if (this.currentToken.Type != SqlTokenType.RightPar)
            {
                this.ErrorInvalidToken("SHOW");
            }
            // PeekNextToken looks ahead without consuming, so the comma is taken only when it is
            // present.
            if(this.scanner.PeekNextToken().Type == SqlTokenType.Comma)
                this.NextToken();
            this.NextToken();
        }


        /// <summary>
        /// Adds a Property child named after the current token, then lets ShowExpression read what
        /// follows it.
        /// </summary>
        protected void ShowOperand(AlfaSqlItem currentItem)
        {
            if (!this.IsIdentifier())
            {
                this.ErrorInvalidToken("SHOW");
            }

            AlfaSqlItem item = null;
            if (this.query != null)
            {
                item = currentItem.AddChild(SqlNodeType.Property);
                item.Name = this.currentToken.Value;
                item.PropName = this.currentToken.Value;
            }
            this.ShowExpression(item);
        }


        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the loop runs while the token is neither a keyword
        /// nor ')', or while it is a comma.
        /// </summary>
        protected void ShowOperands(AlfaSqlItem currentItem)
        {
            while (this.currentToken.KeyWord == false && this.currentToken.Type != SqlTokenType.RightPar || this.currentToken.Type == SqlTokenType.Comma)
            {
                this.ShowOperand(currentItem);
            }
        }


        /// <summary>
        /// Reads the token after a property. A keyword or ')' ends the property and stays current,
        /// except a comma. '(' starts a class list and a nested group beneath this property. Any
        /// other token, such as a comma, is skipped. In (name, age), the comma after name is
        /// skipped so age is current, and after age the ')' is left for ShowOperator.
        /// </summary>
        protected void ShowExpression(AlfaSqlItem currentItem)
        {
            if (this.NextToken() == false)
            {
                return;
            }

            if (this.currentToken.KeyWord || this.currentToken.Type == SqlTokenType.RightPar)
            {
                if (this.currentToken.Type != SqlTokenType.Comma)
                {
                    return;
                }
            }

            // For owner (Person) (name, age), Person goes into owner's TypeInfo, and name and age
            // become children of owner.
            if (this.currentToken.Type == SqlTokenType.LeftPar)
            {
                // is the next tokens are className inside registerd type for the currentItem
                this.ClassNameList(currentItem);

                if(!this.NextToken())
                {
                    this.ErrorEof("SHOW");
                }
                this.ShowExp(currentItem);
                return;
            }

            this.NextToken();
        }


        /// <summary>
        /// Reads class entries up to ')' with commas between them. ClassNameListItem advances past
        /// each entry, so the token after it must be ',' or ')'.
        /// </summary>
        protected void ClassNameList(AlfaSqlItem currentItem)
        {
            while (true)
            {
                if (!this.NextToken())
                {
                    this.ErrorEof("SHOW");
                }

                if (this.IsIdentifier())
                {
                    this.ClassNameListItem(currentItem);
                }

                if (this.currentToken.Type == SqlTokenType.RightPar)
                {
                    break;
                }
                else if (this.currentToken.Type != SqlTokenType.Comma)
                {
                    this.ErrorInvalidToken("SHOW");
                }
            }
        }


        /// <summary>
        /// Records one class entry in currentItem's TypeInfo: ALL or a class name, optionally
        /// followed by SUBCLASSES, stored as Person SUBCLASSES or ALL SUBCLASSES. SUBCLASSES with
        /// no class before it throws.
        /// </summary>
        protected void ClassNameListItem(AlfaSqlItem currentItem)
        {
            string classname = "";

            if (this.currentToken.Type == SqlTokenType.All)
            {
                classname = "ALL";
                if (!this.NextToken())
                {
                    this.ErrorEof("SHOW");
                }
            }
            else
            {
                if (this.currentToken.Type == SqlTokenType.Id)
                {
                    classname = this.currentToken.Value;

                    if (!this.NextToken())
                    {
                        this.ErrorEof("SHOW");
                    }
                }
            }

            if (this.currentToken.Type == SqlTokenType.Subclasses)
            {
                if (classname == "")
                {
                    this.ErrorInvalidToken("SHOW");
                }
                else
                {
                    classname += " SUBCLASSES";

                    if (!this.NextToken())
                    {
                        this.ErrorEof("SHOW");
                    }
                }
            }

            //into typeinfo of the item
            if (currentItem != null)
            {
                ((List<string>)currentItem.TypeInfo).Add(classname);
            }

        }
		

    }
}
