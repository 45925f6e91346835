namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;
	using System.Xml.Schema;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using QuaneniaSoftware.Text.RegularExpressions;
	using QuaneniaSoftware.Text.Utility;
	
	/// <summary>Represents a validator which checks parsing rules in Xml.</summary>
	public class XmlValidator : IXmlValidator
	{
		#region Fields
		private string fDtdPath;
		private XmlValidationMode fMode;
		private CharClass fWordChars;
		#endregion
		
		#region Constructors and Destructor
		
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlValidator"/> class.
		/// </summary>
		public XmlValidator() : base()
		{
			this.fMode = XmlValidationMode.Schema;
		}
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Builds an error range from a zero-based position; an empty position falls back to the
		/// document start.
		/// </summary>
		private IParseError CreateParseError(IParseRequest request, TextPosition position, string message)
		{
			if (position.IsEmpty)
				position = new TextPosition(0, 0, false);
			
			// Make relative to the reader position since the XML reader is using the text buffer reader's peek() and jumps to the offset to read.
			// In that case, it's assuming zero-based positions since a text buffer reader "up for validation" could only be in its current state
			// if all valid transformations were relative to it (in order to accommodate an edit transaction).  So, XML doesn't know about the
			// offset of the text reader within the document and as such, it returns positions that don't account for that offset (since normally
			// at any given moment the text buffer reader's offset is zero).  Here we need to adjust the positions to be relative to the document
			// and not to the reader.
			var readerPositionDelta = request.TextBufferReader != null ? request.TextBufferReader.PositionDelta : TextPosition.Zero;
			// The column shift applies only on the first line, where the reader's starting column
			// still offsets XML's columns.
			if ((position.Line == 0) && (readerPositionDelta.Character > 0))
				position = new TextPosition(position.Line, Math.Max(0, position.Character + readerPositionDelta.Character), false);
			// When the reader starts several lines in, only the line is shifted; the column stays
			// because it is measured from that later line's start. Example: delta line 3, error
			// line 5 gives line 8.
			if (readerPositionDelta.Line > 0)
				position = new TextPosition(Math.Max(0, position.Line + readerPositionDelta.Line), position.Character, false);
			
			// Fix failed positions produced by the XML reader...
			TextPosition endPosition = position;
			if (request.Snapshot != null)
			{
				// Push and Pop in finally restore the shared reader's offset, since the caller
				// keeps reading from it after validation.
				request.TextBufferReader.Push();
				try
				{
					// The XML reader often returns a position somewhere in the middle of a text when shouldn't be there.
					// We use the text buffer reader to format the text into something we'd expect to see without precise validation positioning.
					request.TextBufferReader.Offset = request.Snapshot.PositionToOffset(position);
					// Extends the range over the word at the error so the squiggle covers a name,
					// not a single point.
					while (this.WordChars.Contains(request.TextBufferReader.Peek()))
					{
						request.TextBufferReader.Read();
						endPosition = request.TextBufferReader.Position;
					}
					// A position not on a word character still gets a one-character range, so the
					// error is never zero-width.
					if (endPosition == position)
						endPosition = new TextPosition(position.Line, position.Character + 1, false);
				}
				finally
				{
					request.TextBufferReader.Pop();
				}
			}
			
			return new ParseError(ParseErrorLevel.Error, message, new TextPositionRange(position, endPosition));
		}
		
		/// <summary>
		/// Creates the XmlReader from the specified TextReader.
		/// </summary>
		/// <param name="reader">The TextReader to process.</param>
		/// <param name="settings">The XmlReaderSettings to use.</param>
		/// <param name="context">The optional XmlNamespaceManager for namespace resolution.</param>
		/// <returns>An XmlReader for the text.</returns>
		protected virtual System.Xml.XmlReader CreateXmlReader(TextReader reader, XmlReaderSettings settings, System.Xml.XmlParserContext context)
		{
			return System.Xml.XmlReader.Create(reader, settings, context);
		}
		
		private System.Xml.XmlParserContext  CreateXmlParserContext(ISyntaxLanguage syntaxLanguage)
		{
			var resolver = (syntaxLanguage != null ? syntaxLanguage.GetService<IXmlSchemaResolver>() : null);
			if ((resolver != null) && (resolver.DefaultNamespacePrefixMappings != null) && (resolver.DefaultNamespacePrefixMappings.Count > 0))
			{
				var nameTable = new NameTable();
				var nsMgr = new XmlNamespaceManager(nameTable);
				foreach (var kvp in resolver.DefaultNamespacePrefixMappings)
					nsMgr.AddNamespace(kvp.Key, kvp.Value);
				
				return new System.Xml.XmlParserContext(nameTable, nsMgr, null, System.Xml.XmlSpace.Default);
			}
			
			return null;
		}
		
		/// <summary>
		/// Gets or sets the path where the DTD is stored during validation.
		/// </summary>
		/// <value>The path where the DTD is stored during validation.</value>
		/// <remarks>This property can be useful in cases where the current working directory is somehow mismatched to the context of the language.
		/// At times the language will need to resolve local DTD files and will use this <see cref="DtdPath"/> property to do so.</remarks>
		public string DtdPath
		{
			get
			{
				return this.fDtdPath;
			}
			set
			{
				this.fDtdPath = value;
			}
		}
		
		/// <summary>
		/// Gets whether the validation event args results in a parse error.
		/// </summary>
		/// <param name="e">The <see cref="ValidationEventArgs"/> instance containing the event data.</param>
		/// <returns><c>true</c> if the validation event args results in a parse error; otherwise, <c>false</c>.</returns>
		protected virtual bool IsValidationExceptionAllowed(ValidationEventArgs e)
		{
			return true;
		}

		/// <summary>
		/// Gets or sets the validation mode.
		/// </summary>
		/// <value>The validation mode.</value>
		public XmlValidationMode Mode
		{
			get
			{
				return this.fMode;
			}
			set
			{
				this.fMode = value;
			}
		}
		
		/// <summary>
		/// Validation stays None unless the mode and a resolver's schema set turn it on; Schema
		/// mode with no schema set therefore skips validation entirely.
		/// </summary>
		XmlReaderSettings CreateXmlReaderSettings(ISyntaxLanguage syntaxLanguage)
		{
			var settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.None;
			
			switch (this.fMode)
			{
				case XmlValidationMode.Schema:
				case XmlValidationMode.SchemaWithDtd:
					var resolver = (syntaxLanguage != null ? syntaxLanguage.GetService<IXmlSchemaResolver>() : null);
					if (resolver != null)
					{
						if (resolver.SchemaSet != null)
						{
							settings.ValidationType = ValidationType.Schema;
							settings.Schemas = resolver.SchemaSet;
						}
					}
					break;
				case XmlValidationMode.Dtd:
					settings.ValidationType = ValidationType.DTD;
					break;
			}
			
			switch (this.fMode)
			{
				case XmlValidationMode.Schema:
					// DTDs are ignored in plain Schema mode so a DOCTYPE does not trigger DTD
					// loading.
					settings.DtdProcessing = DtdProcessing.Ignore;
					break;
				case XmlValidationMode.SchemaWithDtd:
				case XmlValidationMode.Dtd:
					settings.DtdProcessing = DtdProcessing.Parse;
					break;
			}
			
			return settings;
		}
		
		/// <summary>
		/// Gets a regular expression for <c>\w</c> that also retains embedded dots, dashes, and colons for use with tokenization.
		/// </summary>
		/// <value>The regular expression for <c>\w</c> that also retains embedded dots, dashes, and colons for use with tokenization.</value>
		CharClass WordChars
		{
			get
			{
				// Built lazily once; word characters plus '-', ':' and '.' so qualified and dotted
				// names stay whole.
				if (this.fWordChars != null)
					return this.fWordChars;
				this.fWordChars = new CharClass();
				this.fWordChars.AddRange(CharClass.Word);
				this.fWordChars.Add('-');
				this.fWordChars.Add(':');
				this.fWordChars.Add('.');
				return this.fWordChars;
			}
		}
		
		/// <summary>
		/// Validates the specified request and AST produced by the parser.
		/// </summary>
		/// <param name="request">The <see cref="IParseRequest"/> that produced the <paramref name="ast"/>.</param>
		/// <param name="ast">The <see cref="IAstNode"/> root element of the AST to validate.</param>
		/// <returns>A list of <see cref="IParseError"/> instances generated during validation.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public IEnumerable<IParseError> Validate(IParseRequest request, IAstNode ast)
		{
			if (request == null)
				throw new ArgumentNullException("request");
			
			// Ensure that the request contains a reader which points to the text being parsed
			if (request.TextBufferReader == null)
				return null;
			
			using (var reader = request.TextBufferReader.AsTextReader())
			{
				if (reader != null)
				{
					var parseErrors = new List<IParseError>();
					
					// Create event handler to collect schema validation errors
					ValidationEventHandler eventHandler = (object sender, ValidationEventArgs e) =>
					{
						var exception = e.Exception;
						if ((exception != null) && (this.IsValidationExceptionAllowed(e)))
						{
							parseErrors.Add(this.CreateParseError(request, new TextPosition(exception.LineNumber - 1, exception.LinePosition - 1, false), exception.Message));
						}
					};

					var settings = this.CreateXmlReaderSettings(request.Language);
					// With no validation configured nothing is read, and an empty list is
					// returned.
					if ((settings != null) && (settings.ValidationType != ValidationType.None))
					{
						// Validate the document
						settings.ValidationEventHandler += eventHandler;
						var parserContext = this.CreateXmlParserContext(request.Language);

						string currentDir = null;

						var mode = this.fMode;
						if ((mode == XmlValidationMode.SchemaWithDtd) || (mode == XmlValidationMode.Dtd))
						{
							var dtdPath = this.fDtdPath;
							if (!String.IsNullOrEmpty(dtdPath))
							{
								try
								{
									// The working directory is swapped so relative DTD references
									// resolve against DtdPath; failures to switch just leave it
									// unchanged.
									if (Directory.Exists(dtdPath))
									{
										currentDir = Directory.GetCurrentDirectory();
										Directory.SetCurrentDirectory(dtdPath);
									}
								}
								catch(ArgumentException) { }
								catch(DirectoryNotFoundException) { }
								catch(FileNotFoundException) { }
								catch(IOException) { }
								catch(NotSupportedException) { }
								catch(System.Security.SecurityException) { }
								catch(UnauthorizedAccessException) { }
							}
						}
						
						try
						{
							var xmlReader = CreateXmlReader(reader, settings, parserContext);
							if (xmlReader != null)
								while (xmlReader.Read());
						}
						catch (XmlException ex)
						{
							// Protect against infinitely long validation errors returns when parsing a really long XML Schema or Dtd (whitespace-only or absent content)

							string message = ex.Message;

							if (message != null)
							{
								// Messages containing this phrase are dropped as general errors;
								// others are flattened to one line.
								if (message.IndexOf("valid data as expected", System.StringComparison.Ordinal) == -1)
								{
									// Remove line returns which can make the error appear too long
									message = message.Replace('\r', ' ');
									message = message.Replace('\n', ' ');

									// Truncate the message at the last marker (assuming a child validation error is not the expected cause)
									int periodIndex = message.LastIndexOf(" '", System.StringComparison.Ordinal);
									if (periodIndex != -1)
										message = message.Substring(0, periodIndex + 1);
								}
								else
								{
									// Do not log a general validation errors...only those where an important cause exists
									message = null;
								}
							}

							if (!String.IsNullOrEmpty(message))
								parseErrors.Add(this.CreateParseError(request, new TextPosition(ex.LineNumber - 1, ex.LinePosition - 1, false), message));
						}
						catch
						{
						}
						finally
						{
							// The handler is detached because the settings object may be reused
							// and would otherwise keep collecting into this list.
							settings.ValidationEventHandler -= eventHandler;
						}

						// Restored only when it was changed above; restore failures are ignored
						// and leave the process directory at DtdPath.
						if (!String.IsNullOrEmpty(currentDir))
						{
							try
							{
								Directory.SetCurrentDirectory(currentDir);
							}
							catch(ArgumentException) { }
							catch(DirectoryNotFoundException) { }
							catch(FileNotFoundException) { }
							catch(IOException) { }
							catch(NotSupportedException) { }
							catch(System.Security.SecurityException) { }
						}
					}
					
					return parseErrors;
				}
			}
			
			// Null here means the reader could not be turned into a text reader, distinct from an
			// empty error list.
			return null;
		}
		#endregion
	}
}
