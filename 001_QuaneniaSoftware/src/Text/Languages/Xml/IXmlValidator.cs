using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Provides validation of a parsed XML document.</summary>
	public interface IXmlValidator
	{
		/// <summary>Validates the document of the parse request and returns the errors found.</summary>
		/// <param name="request">The parse request whose text is validated.</param>
		/// <param name="ast">The root node of the parse tree.</param>
		IEnumerable<IParseError> Validate(IParseRequest request, IAstNode ast);
	}
}
