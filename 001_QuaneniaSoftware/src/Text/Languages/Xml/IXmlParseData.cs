using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Provides the parse data that the XML parser produces.</summary>
	public interface IXmlParseData : ILLParseData, IParseData, IParseErrorProvider
	{
		/// <summary>Gets a value that indicates whether the parse tree produced during the parse operation is well-formed XML.</summary>
		bool IsWellFormed { get; }
	}
}
