using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

/// <summary>Represents parse data for the XML language.</summary>
public class XmlParseData : LLParseData, IXmlParseData, ILLParseData, IParseData, IParseErrorProvider
{
	/// <summary>
	/// Set by the parser base from the parse errors together with the parser context's own flag.
	/// </summary>
	private bool isWellFormed;

	/// <summary>Gets a value that indicates whether the parse tree produced during the parse operation is well-formed XML.</summary>
	public bool IsWellFormed
	{
		get
		{
			return isWellFormed;
		}
		set
		{
			isWellFormed = value;
		}
	}
}
