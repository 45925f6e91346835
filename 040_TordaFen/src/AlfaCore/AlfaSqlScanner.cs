/*
 * Splits query text into typed tokens and compares stored instances with their in-memory copies.
 * The scanner reads characters from its base stream, skips white space and '#' comments, collects
 * each lexeme in a shared char buffer and wraps it in a token. The token constructor looks up
 * identifiers and parameters in one lazily built keyword table that is shared by all tokens, so a
 * word such as "where" becomes a keyword type. Setup must run before any scan because it creates
 * the buffer. Separately, the timestamp manager reads an instance from the database and sets the
 * instance's state from the database copy's update time and the memory copy's update time.
 */
#nullable disable
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{

// ********************************************************
// AlfaSqlScanner
// ********************************************************
public class AlfaSqlScanner: AlfaScannerStream
{
/// <summary>
/// Holds the characters of the lexeme being built. It is a struct, so it is always changed through
/// this field; a copy would take the changes instead. It has no array until Setup calls Create.
/// </summary>
private AlfaTokenBuffer tokBuffer;
/// <summary>
/// Starts at 1 and goes up once per '\r' read, so "\r\n" counts as one line. Every token and every
/// error message carries it.
/// </summary>
private int lineNumber= 1;
/// <summary>
/// The last character read. A NUL here makes EOF true, which is why each scan first sets it to
/// '\x01'.
/// </summary>
private Char currChar = '\x01';

public AlfaSqlScanner()
{}

public override void Setup(string aString)
{
// The buffer is sized after the base setup because it depends on Length. Twice the input length is
// the most characters any single lexeme can append.
base.Setup(aString);
tokBuffer.Create(this.Length * 2);
}

public override void Setup(Stream aStream, Encoding anEncoding)
{
base.Setup(aStream, anEncoding);
tokBuffer.Create(this.Length * 2);
}

/// <summary>
/// Also ends input at a NUL character, even before the stream itself runs out.
/// </summary>
public bool EOF
{
get { return base.EOF || (this.currChar == '\x00'); }
}

private void AddToBuffer(Char c)
{
tokBuffer.AddChar(c);
}

/// <summary>
/// Always throws, with the translated message and the current line number appended.
/// </summary>
private void Error(String anError)
{
throw new AlfaCoreException(Tr.Translate("SQL Scanner: ") + anError+
"\r\n " + Tr.Translate("Line: ")+ this.lineNumber.ToString() );
}

public AlfaSqlToken PeekNextToken()
{
  // save the position in the stream
	int pos = this.Position;
  // The line count is saved as well, because scanning may count '\r' characters that the peek must
  // not keep.
  int line = this.lineNumber;

  AlfaSqlToken nx = this.GetNextToken();

  // restore the position in the stream
	this.Unget(this.Position - pos);
  this.lineNumber = line;
	return nx;
}

public AlfaSqlToken GetNextToken()
{
  // Each call starts a fresh lexeme. The value of each token is copied into a new string, so
  // reusing the buffer does not change tokens already returned.
  tokBuffer.Reset();

  this.currChar = '\x01';

  if (!this.EOF)
  {
    // Skip white space and match line number
	  while (!this.EOF)
	  {
      this.currChar = this.GetNextChar();
			if (Char.IsWhiteSpace(this.currChar))
			{
			  if (this.currChar == '\r') this.lineNumber++;
			} else
			if (this.currChar == ('#') )
      {
        this.currChar = this.GetNextChar();
        while ((this.currChar != '\r') && !this.EOF) this.currChar = this.GetNextChar();
        // A comment that reaches end of input leaves nothing to scan, so the Eof token is returned
        // below.
        if (this.EOF) break;
        this.Unget();
      } else
				{
				  this.Unget();
					break;
				}
		}

    if (this.EOF) {return new AlfaSqlToken(SqlTokenType.Eof,null, this.lineNumber);}

    // Rereads the character the skip loop pushed back; it is the first character of the token.
    this.currChar = this.GetNextChar();
    this.tokBuffer.AddChar(this.currChar);

    // see what the token is
    switch (this.currChar)
    {
      case ',': 
        return new AlfaSqlToken(SqlTokenType.Comma,
                                new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                               ,this.lineNumber);

      case ';': 
        return new AlfaSqlToken(SqlTokenType.SemiColumn,
                                new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                               ,this.lineNumber);

      case '.': 
        return new AlfaSqlToken(SqlTokenType.Dot,
                                new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                               ,this.lineNumber);
      
      case '(': 
        return new AlfaSqlToken(SqlTokenType.LeftPar,
                                new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                               ,this.lineNumber);

      case ')': 
        return new AlfaSqlToken(SqlTokenType.RightPar,
                                new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                               ,this.lineNumber);
      
      case '=': 
        return new AlfaSqlToken(SqlTokenType.EqualSign,
                                new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                               ,this.lineNumber);
      
      // Needs one character of lookahead. For ">=" the token is MoreEqualSign; for ">5" the '5' is
      // pushed back, the token is MoreSign and '5' starts the next token.
      case '>':
        this.currChar = this.GetNextChar();
        if (this.currChar == '=')
        {
          this.tokBuffer.AddChar(this.currChar);
          return new AlfaSqlToken(SqlTokenType.MoreEqualSign
                                 ,new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        } else
        {
          this.Unget();
          return new AlfaSqlToken(SqlTokenType.MoreSign
                                 ,new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        }
      
      // "<=" gives LessEqualSign, "<>" gives NotEqualSign, and anything else is pushed back,
      // giving LessSign.
      case '<':
        this.currChar = this.GetNextChar();
        if (this.currChar == '=')
        {
          this.tokBuffer.AddChar(this.currChar);
          return new AlfaSqlToken(SqlTokenType.LessEqualSign
                                 ,new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        } else
        if (this.currChar == '>')
        {
          this.tokBuffer.AddChar(this.currChar);
          return new AlfaSqlToken(SqlTokenType.NotEqualSign
                                 ,new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        } else
        {
          this.Unget();
          return new AlfaSqlToken(SqlTokenType.LessSign
                                 ,new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        }
      
      // The '@' or ':' prefix stays in the value, followed by letters, digits, '_' and '.'. For
      // example ":a.b" gives the value ":a.b". Because of the prefix, the keyword lookup in the
      // token constructor does not match ":find".
      case '@':
      case ':':
	      while(!this.EOF)
	      {
		      this.currChar= this.GetNextChar();
		      if (!Char.IsLetterOrDigit(this.currChar)
            && this.currChar != '_'
            && this.currChar != '.')
		      {
            this.Unget();
            break;
          }
		      tokBuffer.AddChar(this.currChar);
		      }
		   
          return new AlfaSqlToken(SqlTokenType.Param
                                 ,new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
      
      case '\"':
        // Drops the opening quote so the value holds only the quoted text. There is no escape, and
        // a '\r' inside the quotes still counts a line.
        this.tokBuffer.Reset();
        Boolean okay1 = false;
        while (!this.EOF)
        {
          this.currChar = this.GetNextChar();
          if (this.currChar == '\"')
          {
            okay1 = true;
            break;
          }
          this.tokBuffer.AddChar(this.currChar);
          if (this.currChar == ('\r')) this.lineNumber++;
        }

        if (okay1)
          return new AlfaSqlToken(SqlTokenType.DQString,
                                  new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        else
        {
          this.Error("Unterminated double quoted string.");
          return new AlfaSqlToken(SqlTokenType.Junk,"",this.lineNumber);
        }
      
      
      // Inside single quotes a doubled quote is kept doubled: 'it''s' gives it''s, so the value
      // can be put back into SQL between quotes. A lone quote is only known to close the string
      // once the next character is read, which is then pushed back.
      case '\'':
        this.tokBuffer.Reset();
        Boolean okay2 = false;
        Boolean gotQuote=false;
        while (!this.EOF)
        {
          this.currChar = this.GetNextChar();
          if (this.currChar == '\'') 
          {
            // A quote at the very end of the input closes the string unless a lone quote was
            // pending. For example, "'ab'" at the end gives ab, while "'ab''" at the end is
            // unterminated.
            if (this.Position == this.Length)
            {
              if (gotQuote) break;
              okay2 = true;
              break;
            }

            if (!gotQuote) {gotQuote = true; continue;}

            // The append after this if also runs for the quote, so each doubled pair is stored as
            // two quotes.
            this.tokBuffer.AddChar('\'');
            gotQuote = false;
          }
          else
          if (gotQuote) {this.Unget(); okay2=true; break;}

  
          this.tokBuffer.AddChar(this.currChar);
          if (this.currChar == ('\r')) this.lineNumber++;
        }

        if (okay2)
          return new AlfaSqlToken(SqlTokenType.SQString,
                                  new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        else
        {
          this.Error("Unterminated single quoted string.");
          return new AlfaSqlToken(SqlTokenType.Junk,"",this.lineNumber);
        }

         
      default:
        // Letters, digits, '_', '.', '/' and '\\' continue an identifier, so "t.col" or "a/b" is
        // one Id. The keyword lookup uses the whole lexeme, so "WHERE" matches but "t.where" stays
        // an Id.
        if (Char.IsLetter(this.currChar) || this.currChar == '_')
        {
	      while (!this.EOF)
	      {
		      this.currChar = this.GetNextChar();

		      if (!(Char.IsLetterOrDigit(this.currChar)
            || this.currChar == '_' || this.currChar == '.'
            || this.currChar == '/' || this.currChar == '\\'))
		      {
            this.Unget();
		        break;
		      }
		      tokBuffer.AddChar(this.currChar);
		      }

          return new AlfaSqlToken(SqlTokenType.Id,
                                  new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count)
                                 ,this.lineNumber);
        }
		    else
        if (Char.IsDigit(this.currChar) || this.currChar == '-')
	      while (!this.EOF)
	      { 
		      this.currChar = this.GetNextChar();
		      if (!(Char.IsDigit(this.currChar)
            || this.currChar == '+' || this.currChar == '.'
            || this.currChar == ',' || this.currChar == 'e'
            || this.currChar == 'E' ))
		      {
            this.Unget();
            break;
          }
		      this.tokBuffer.AddChar(this.currChar);
		      }
		    else
        {
          Error("Invalid token.");
          return new AlfaSqlToken(SqlTokenType.Junk,"",this.lineNumber);
        }


        String lexeme = new String(this.tokBuffer.Buffer,0,this.tokBuffer.Count);
				double floatValue = 0;
        CultureInfo prevCultInfo = Thread.CurrentThread.CurrentCulture;

        SqlTokenType tokType = SqlTokenType.Number;

        try
        {
          // Parses under en-GB, so '.' is the decimal mark and ',' is the group separator.
          // NumberStyles.Any accepts both, so "1,000" becomes 1000. The finally block restores the
          // caller's culture.
          Thread.CurrentThread.CurrentCulture= new CultureInfo("en-GB");
          floatValue = Double.Parse(lexeme, NumberStyles.Any);
          Int32 trunc = (Int32) floatValue;
          // Normalises the text. "2.0" becomes the Number "2", while "2.5" becomes the FPNumber
          // "2.5", formatted while en-GB is still current.
          if (floatValue - trunc != 0)
          {
	          tokType = SqlTokenType.FPNumber;
            lexeme = floatValue.ToString();
          }
          else
            lexeme = trunc.ToString();

        }
        catch (Exception exc)
        {
          // Parse failures such as "-" or "1e" are rethrown through Error. The finally block still
          // restores the culture first.
          Error(exc.Message);
        }
        finally
        {
          Thread.CurrentThread.CurrentCulture = prevCultInfo;
        }
      
        return new AlfaSqlToken(tokType,lexeme,this.lineNumber);
		}
  }
          
  // Reached only when input was already at its end on entry.
  return new AlfaSqlToken(SqlTokenType.Eof, null, this.lineNumber);
}
}

// ********************************************************
// AlfaSqlToken
// ********************************************************
public struct AlfaSqlToken
{
private SqlTokenType type;
private string val;
private int lineNumber;
    
/// <summary>
/// Built once, on first use, even when several threads ask at the same time. All tokens share it.
/// </summary>
private static System.Lazy<SqlTokenLookupTable> _lookupTable = new System.Lazy<SqlTokenLookupTable>(LazyThreadSafetyMode.ExecutionAndPublication);
private static SqlTokenLookupTable lookupTable {get {return _lookupTable.Value;} }

public AlfaSqlToken(SqlTokenType aType, string aValue, int aLineNumber)
{
this.type= aType;
this.val= aValue;
this.lineNumber = aLineNumber;

// Only Id and Param values are looked up. ListEnd means "not a keyword", and any other result
// replaces the type while the value keeps its original case. Eof tokens carry null and are never
// looked up.
if (type == SqlTokenType.Id || type == SqlTokenType.Param)
{
	SqlTokenType t = AlfaSqlToken.lookupTable.KeyWord(this.val.ToString());
	if (t != SqlTokenType.ListEnd) this.type = t;
}

}

public static SqlTokenLookupTable LookupTable{get{ return AlfaSqlToken.lookupTable;}}

public SqlTokenType Type{get{return this.type;}}

public string Value{get{return this.val;}}

public int LineNumber{get{return this.lineNumber;}}

public bool EOF{get{return type== SqlTokenType.Eof;}}

public bool Identifier{get{return type == SqlTokenType.DQString||type == SqlTokenType.Id;}}

/// <summary>
/// A range check over the enum, so it depends on the declared order of SqlTokenType from Locale to
/// Current_User.
/// </summary>
public bool KeyWord{get{return type >= SqlTokenType.Locale && type <= SqlTokenType.Current_User;}}

public bool Param{get{return type == SqlTokenType.Param;}}

public bool Boolean
{get
{
	// A parameter may hold any value, so it counts as boolean. Among identifiers, only "true" or
	// "false" in any case counts.
	if (type == SqlTokenType.Param) return true;
	if (type != SqlTokenType.Id) return false;
	string lexeme = this.val;
	lexeme = lexeme.ToLowerInvariant();
	return lexeme == "true" || lexeme == "false";
}
}


public bool Number
{get
{
	// As with Boolean, a parameter counts as a possible number.
	if (type == SqlTokenType.Param) return true;
  return type == SqlTokenType.Number
  || type == SqlTokenType.FPNumber;
}
}

public bool MoreLess{get{return type == SqlTokenType.MoreSign || type == SqlTokenType.LessSign;}}
}

// ********************************************************
// AlfaTokenBuffer
// ********************************************************
public struct AlfaTokenBuffer
{
private int count;
private Char[] buffer;    

public int Count{get{return this.count;}}

public Char[] Buffer{get{return this.buffer;}}

public void Create(int aLength)
{
  // Fixes the capacity. The count is reset so a reused buffer starts empty.
  this.buffer = new Char[aLength];
  this.Reset();
}

public void Reset()
{
  // Only the count is reset; old characters stay in the array but fall outside Count.
  this.count=0;
}

public void AddChar(Char c)
{
// No growth: adding past the array length throws IndexOutOfRangeException.
this.buffer[this.count]=c;
this.count++;
}
}

public class SqlTokenLookupTable : SortedList
{
public SqlTokenLookupTable(): base()
{
    // Keys are lower case because KeyWord and IsKeyWord lower-case their input before looking it
    // up. Adding a key twice makes SortedList throw ArgumentException.
    this.Add("locale_id"           ,SqlTokenType.Locale);
    this.Add("find"                ,SqlTokenType.Find);
    this.Add("where"               ,SqlTokenType.Where);
    this.Add("show"                ,SqlTokenType.Show);
    this.Add("sort"                ,SqlTokenType.Sort);
    this.Add("instructions"        ,SqlTokenType.Instructions);
    this.Add("endofinstructions"   ,SqlTokenType.EndOfInstructions);
    this.Add("query_xml"           ,SqlTokenType.XML);
    this.Add("subclasses"          ,SqlTokenType.Subclasses);
    this.Add("and"                 ,SqlTokenType.And);
    this.Add("or"                  ,SqlTokenType.Or);
    this.Add("is"                  ,SqlTokenType.Is);
    this.Add("not"                 ,SqlTokenType.Not);
    this.Add("null"                ,SqlTokenType.Null);
    this.Add("like"                ,SqlTokenType.Like);
    this.Add("contains"            ,SqlTokenType.Contains);
    this.Add("containsor"          ,SqlTokenType.ContainsOR);
    this.Add("typeof"              ,SqlTokenType.TypeOf);
    this.Add("in"                  ,SqlTokenType.In);
    this.Add("between"             ,SqlTokenType.Between);
    this.Add("upper"               ,SqlTokenType.Upper);
    this.Add("lower"               ,SqlTokenType.Lower);
    this.Add("desc"                ,SqlTokenType.Desc);
    this.Add("repeat"              ,SqlTokenType.Repeat);
    this.Add("escapechar"          ,SqlTokenType.EscapeChar);
    this.Add("autodsinfo"          ,SqlTokenType.AutoDSInfo);
    this.Add("rtmandatemask"       ,SqlTokenType.Mandates);
    this.Add("maxreccount"         ,SqlTokenType.MaxRecCount);
    this.Add("execinstr"           ,SqlTokenType.ExecuteInstructions);
    this.Add("all"                 ,SqlTokenType.All);
    this.Add("distinct"            ,SqlTokenType.Distinct);
    this.Add("audittime"           ,SqlTokenType.AuditTime);
    this.Add("on"                  ,SqlTokenType.On);
    this.Add("as"                  ,SqlTokenType.As);
    this.Add("innerjoin"           ,SqlTokenType.InnerJoin);
    this.Add("fulljoin"            ,SqlTokenType.FullJoin);
    this.Add("leftjoin"            ,SqlTokenType.LeftJoin);
    this.Add("rightjoin"           ,SqlTokenType.RightJoin);
    this.Add("aql_min"             ,SqlTokenType.Min);
    this.Add("aql_max"             ,SqlTokenType.Max);
    this.Add("aql_sum"             ,SqlTokenType.Sum);
    this.Add("aql_avg"             ,SqlTokenType.Avg);
    this.Add("aql_count"           ,SqlTokenType.Count);
    this.Add("sysdate"             ,SqlTokenType.SysDate);
    this.Add("current_user"        ,SqlTokenType.Current_User);
}

/// <summary>
/// Case-insensitive lookup. For example "Where" becomes "where", which gives Where. ListEnd is the
/// sentinel returned for a word that is not a keyword.
/// </summary>
public SqlTokenType KeyWord(string aWord)
{
aWord = aWord.ToLowerInvariant();
if (!this.Contains(aWord)) return SqlTokenType.ListEnd;
int i = this.IndexOfKey(aWord);
return (SqlTokenType) this.GetByIndex(i);
}

public bool IsKeyWord(string aWord)
{
aWord = aWord.ToLowerInvariant();
return this.Contains(aWord);
}

}
// ********************************************************
// AlfaInstTimestamp
// ********************************************************
public class AlfaInstTimestamp
{
private AlfaReference aRef;
private AlfaInstTSState state;
private DateTime current = DateTime.MinValue;
private DateTime lastUpdate = DateTime.MinValue;

public AlfaInstTimestamp(AlfaReference aReference)
{
 this.aRef = aReference;
 // Stays NotFound until the manager sets a state.
 this.state = AlfaInstTSState.NotFound;
}

public AlfaInstTSState State
{
get { return this.state; }
set { this.state = value; }
}

public DateTime Current
{
get { return current; }
set { current = value; }
}

public DateTime LastUpdate
{
get { return lastUpdate; }
set { lastUpdate = value; }
}
}

// ********************************************************
// AlfaInstTSManager
// ********************************************************
public class AlfaInstTSManager
{
private AlfaModelSource ms;

public AlfaInstTSManager(AlfaModelSource aMS)
{
ms = aMS;
}

/// <summary>
/// One entry per reference, in the same order. An entry is null where GetTimestamp returns null.
/// </summary>
public ArrayList GetTimestamps(AlfaRefArray aRefs)
{
ArrayList result = new ArrayList(aRefs.Count);
for (int i = 0; i < aRefs.Count; i++)
	result.Add(this.GetTimestamp(aRefs[i]));

return result;
}

/// <summary>
/// Gives null when the class id is unknown or the instance is not in memory. It gives NotFound when
/// the database has no such instance, and otherwise UnChanged or Changed.
/// </summary>
public AlfaInstTimestamp GetTimestamp(AlfaReference aReference)
{
AlfaDatabase db = ms.DB;
AlfaClass c = ms.FindClassById(aReference.ClassId);
if (c == null) return null;

// A new cursor is made for each call; the database copy is read before memory is checked.
AlfaDbClassCursor pCur = db.CreateClassCursor(c);
AlfaInstance dbi = pCur.ReadInstance(aReference);
AlfaInstTimestamp result = new AlfaInstTimestamp(aReference);

if (dbi == null) {result.State = AlfaInstTSState.NotFound; return result;}

AlfaInstance memI = ms.FindInstanceInMemory(aReference);
// This check comes after the database read, so an instance missing from both places gives NotFound
// rather than null.
if (memI == null) return null;

// Get timestamps
result.LastUpdate = memI.LastUpdate;
// LastUpdate is taken from the in-memory instance and Current from the database instance.
result.Current    = dbi.LastUpdate;

// Only exact equality counts as UnChanged. A database time that is earlier or later than the
// memory time both give Changed.
if (result.Current.CompareTo(result.LastUpdate) == 0)
   result.State = AlfaInstTSState.UnChanged;
else
   result.State = AlfaInstTSState.Changed;

return result;
}
}
} // End of namespace
