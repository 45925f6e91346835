namespace QuaneniaSoftware.Text.Languages.Xml.Implementation {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Xml.Schema;
  using QuaneniaSoftware.Products;
  using QuaneniaSoftware.Text;
  using QuaneniaSoftware.Text.Languages.Xml.Implementation;
  using QuaneniaSoftware.Text.Lexing;
  using QuaneniaSoftware.Text.Implementation;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;

  /// <summary>
  /// Represents a syntax language definition for Xml.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  public class XmlSyntaxLanguage : SyntaxLanguage, IEditorDocumentTextChangeEventSink {
    /// <summary>
    /// The token ID found at a quote that follows the caret within an attribute value.
    /// </summary>
    private const int AttributeValueTokenId = 12014;

    /// <summary>
    /// Notifies that the specified document is changed.
    /// </summary>
    void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e) {
      this.OnDocumentTextChanged(editor, e);
    }

    /// <summary>
    /// Notifies that the specified document is about to change.
    /// </summary>
    void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e) {
      this.OnDocumentTextChanging(editor, e);
    }

    /// <summary>
    /// Builds an <see cref="IXmlContext"/> object.
    /// </summary>
    /// <param name="editor">The target <see cref="IEditorView"/>.</param>
    /// <param name="offset">The offset before which to build the context.</param>
    internal static IXmlContext GetContextAt(IEditorView editor, int offset) {
      XmlContextFactory xcf = new XmlContextFactory();
      return xcf.CreateContext(new TextSnapshotOffset(editor.CurrentSnapshot, offset));
    }

    /// <summary>
    /// Checks whether a completion prompt session is already active before requesting one.
    /// </summary>
    /// <param name="editor">The target <see cref="IEditorView"/>.</param>
    internal static void RequestCompletion(IEditorView editor) {
      if (!(editor.SyntaxEditor.IntelliPrompt.Sessions.Contains(IntelliPromptSessionTypes.Completion))) {
        editor.IntelliPrompt.RequestCompletionSession();
      }
    }

    private static AssemblyLicenseType licensedAssemblyType;

    /// <summary>
    /// Called after the document has changed.
    /// </summary>
    /// <param name="editor">The <see cref="SyntaxEditor"/> that is handling the event.</param>
    /// <param name="e">An <see cref="EditorSnapshotChangedEventArgs"/> that contains the event data.</param>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    protected virtual void OnDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e) {
      // Only text typed into the active view is handled; programmatic edits, changes made from
      // other views and deletions (null TypedText) never open prompts or auto-complete tags.
      if ((editor != null) && (e != null) && (e.TextChange != null) && (e.TextChange.Source == editor.ActiveView) && (e.TypedText != null)) {
        switch (e.TypedText) {
          case "=": {
            IToken token = editor.ActiveView.GetReader().Token;
            // After "=" the token at the caret must already be in the Value lexical state, so an
            // "=" typed in content or comments does not open a completion list.
            if ((token != null) && (token.LexicalStateId == XmlLexicalStates.Value)) {
              XmlSyntaxLanguage.RequestCompletion(editor.ActiveView);
            }
            break;
          }

          case ":": {
            IToken token = editor.ActiveView.GetReader().Token;
            // A colon may start a namespace-qualified name either in a tag or in an attribute
            // value, so both lexical states open completion.
            if ((token != null) && ((token.LexicalStateId == XmlLexicalStates.Tag) || (token.LexicalStateId == XmlLexicalStates.Value))) {
              XmlSyntaxLanguage.RequestCompletion(editor.ActiveView);
            }
            break;
          }

          case ">":
          case "/": {
            // The end-tag auto-completer is optional; when the language has none, typing ">" or
            // "/" does nothing here.
            this.GetXmlEndTagAutoCompleter() ?.AutoComplete(editor.ActiveView);
            break;
          }

          default: {
            // Handle code insight for complete quoted attribute values
            var reader = editor.ActiveView.GetReader();
            // The reader sits at the caret, so the peeked character is the one just after the
            // typed text.
            char ch = reader.PeekCharacter();
            if ((ch == '"') || (ch == '\'')) {
              IToken token = reader.Token;
              // The quote just after the caret must belong to an attribute value token; quotes in
              // element content are ignored.
              if ((token != null) && (token.Id == AttributeValueTokenId)) {
                // Stepping back over the typed character lets the next peek see whatever came
                // before it.
                reader.ReadCharacterReverse();
                // Matching quotes on both sides means the value is closed, for example typing "a"
                // into "" inside name="" gives name="a" and opens completion.
                if (reader.PeekCharacterReverse() == ch) {
                  XmlSyntaxLanguage.RequestCompletion(editor.ActiveView);
                  // Returning here skips the closing-tag check, which only applies when no quote
                  // follows the caret.
                  return;
                }
              }
            } else if ((e.TypedText.Length == 1) && Char.IsLetter(e.TypedText[0])) {
              // Handle code insight for closing tags (e.g. "</" or "</div" or "</div >")
              if ((ch == '>') || Char.IsWhiteSpace(ch)) {
                IToken token = reader.Token;
                if (token != null) {
                  int tokenId = token.Id;
                  // A closing-tag name being typed is followed by whitespace or "&gt;", so the
                  // token at the caret is either whitespace or the tag name.
                  if ((tokenId == XmlLexicalTokenTypes.Whitespace) || (tokenId == XmlLexicalTokenTypes.TagName)) {
                    token = reader.ReadTokenReverse();
                    // A single-character tag delimiter here is expected to be the opening "&lt;"
                    // of the end tag being typed.
                    if ((token != null) && (token.Id == XmlLexicalTokenTypes.TagDelimiter) && (token.Length == 1)) {
                      token = reader.PeekTokenReverse();
                      if ((token != null) && (token.Id == XmlLexicalTokenTypes.Whitespace)) {
                        // The reader is stepped forward again before the next token is peeked.
                        reader.ReadToken();// Move past whitespace
                        if (Char.IsWhiteSpace(ch)) {
                          // When the character after the caret is whitespace, a second step also
                          // moves past that whitespace token.
                          reader.ReadToken();// move past the whitespace we've typed as well
                        }
                        token = reader.PeekToken();
                        if (token != null) {
                          switch (token.Id) {
                            case XmlLexicalTokenTypes.TagName:
                            case XmlLexicalTokenTypes.TagDelimiter:
                              // Completion opens only if the next token is a tag name or
                              // delimiter; anything else leaves the prompt closed.
                              XmlSyntaxLanguage.RequestCompletion(editor.ActiveView);
                              break;
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// Called before the document is about to change.
    /// </summary>
    /// <param name="editor">The <see cref="SyntaxEditor"/> that is handling the event.</param>
    /// <param name="e">An <see cref="EditorSnapshotChangingEventArgs"/> that contains the event data.</param>
    protected virtual void OnDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e) {
    }

  }
}
