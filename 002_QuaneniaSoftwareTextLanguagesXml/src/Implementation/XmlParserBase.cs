using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

/// <summary>Represents a base parser for the XML language.</summary>
public abstract class XmlParserBase : LLParserBase
{
	/// <summary>Initializes a new instance of the <see cref="XmlParserBase" /> class.</summary>
	/// <param name="grammar">The <see cref="T:QuaneniaSoftware.Text.Parsing.LLParser.Implementation.Grammar" /> that describes the language to parse.</param>
	protected XmlParserBase(Grammar grammar)
		: base(grammar)
	{
	}

	/// <summary>Creates <see cref="T:QuaneniaSoftware.Text.Parsing.IParseData" /> for the specified <see cref="T:QuaneniaSoftware.Text.Parsing.LLParser.IParserState" /> instance.</summary>
	/// <param name="request">Contains information about the parse request.</param>
	/// <param name="state">The current <see cref="T:QuaneniaSoftware.Text.Parsing.LLParser.IParserState" />.</param>
	/// <returns><see cref="T:QuaneniaSoftware.Text.Parsing.IParseData" /> that contains information about the parse operation.</returns>
	protected override IParseData CreateParseData(IParseRequest request, IParserState state)
	{
		if (request == null)
		{
			throw new ArgumentNullException(StringResources.Qpz(5134));
		}

		if (state == null)
		{
			throw new ArgumentNullException(StringResources.Qpz(5152));
		}

		XmlParseData xmlParseData = new XmlParseData();
		// A document is well-formed only when the parser reported no errors.
		xmlParseData.IsWellFormed = !state.ParseErrors.Any();
		if (xmlParseData.IsWellFormed)
		{
			// The validator runs only on well-formed input; its errors go into state after this
			// flag is computed, so they do not clear IsWellFormed.
			Validate(request, state);
		}

		// Parse data is initialized after validation so that errors reported by the validator are
		// included.
		InitializeParseData(xmlParseData, state);
		XmlParserContext xmlParserContext = state.CustomData as XmlParserContext;
		if (xmlParserContext != null)
		{
			// The context can clear the flag but never set it; when CustomData is not an
			// XmlParserContext, the error-based value stands.
			xmlParseData.IsWellFormed &= xmlParserContext.IsWellFormed;
		}

		return xmlParseData;
	}

	/// <summary>Initializes the state of the parser.</summary>
	/// <param name="state">The <see cref="T:QuaneniaSoftware.Text.Parsing.LLParser.IParserState" /> associated with this parse operation.</param>
	/// <param name="request">Contains information about the parse request.</param>
	/// <remarks>Derived classes can override this method to modify or add to a parser's initial state before parsing occurs.</remarks>
	protected override void InitializeParserState(IParserState state, IParseRequest request)
	{
		base.InitializeParserState(state, request);
		if (state != null)
		{
			// A single id of -1 is marked as untargetable for parse errors.
			state.UntargetableParseErrorTokenIds = new int[1] { -1 };
		}
	}

	/// <summary>Performs a post-validation operation.</summary>
	/// <param name="request">Contains information about the parse request.</param>
	/// <param name="state">The <see cref="T:QuaneniaSoftware.Text.Parsing.LLParser.IParserState" />.</param>
	protected virtual void Validate(IParseRequest request, IParserState state)
	{
		if (request == null)
		{
			throw new ArgumentNullException(StringResources.Qpz(5134));
		}

		if (state == null)
		{
			throw new ArgumentNullException(StringResources.Qpz(5152));
		}

		if (request.TextBufferReader == null || request.Language == null)
		{
			return;
		}

		// Validation is optional and is skipped silently when the language registers no
		// IXmlValidator.
		IXmlValidator service = ((IServiceLocator)request.Language).GetService<IXmlValidator>();
		if (service == null)
		{
			return;
		}

		IAstNode rootNode = null;
		if (state.AstNodeBuilder != null)
		{
			rootNode = state.AstNodeBuilder.RootNode;
		}

		// The root node may be null when no AST builder is present; the validator receives it as
		// is.
		IEnumerable<IParseError> errors = service.Validate(request, rootNode);
		if (errors == null)
		{
			return;
		}

		foreach (IParseError item in errors)
		{
			// A null collection or null entries from the validator are ignored rather than
			// reported.
			if (item != null)
			{
				state.ReportError(item);
			}
		}
	}
}
