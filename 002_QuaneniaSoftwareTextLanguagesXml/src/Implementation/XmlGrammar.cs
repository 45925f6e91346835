/*
 * Supplies the callbacks an LL parser uses for XML-style markup: error-recovery routines that skip
 * ahead to chosen token ids, predicates that inspect the look-ahead, handlers that reshape AST
 * matches, and reporters that emit parse errors with exact text ranges. The shared state is the
 * XmlParserContext held in the parser state's CustomData, whose ElementStack records open
 * elements. InitializeParserContext must run before the others, since each method that needs the
 * context returns early or answers false when it is absent. PushElement and CloseElement keep the
 * stack in step with start and end tags, the end-tag predicates check it, and CompleteDocument
 * drains it at the end.
 */
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Products.Text.Addons.Xml;
using QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;
using QuaneniaSoftware.Text.RegularExpressions;
using QuaneniaSoftware.Text.Scanning;
using System;
using System.Collections.Generic;
using System.Linq;
using LLParserSR = QuaneniaSoftware.Products.Text.LLParser.SR;
using LLParserSRName = QuaneniaSoftware.Products.Text.LLParser.SRName;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
  public class XmlGrammar : Grammar
  {
    private IParserErrorResult RecoverToContent(IParserState e)
    {
      // Skips tokens until one of these seven ids is reached, then tells the parser to go on
      // rather than fail.
      e.TokenReader.AdvanceTo(new int[7]
      {
        12007,
        12016,
        12028,
        12019,
        12030,
        12025,
        12022
      });
      return ParserErrorResults.Continue;
    }

    private IParserErrorResult RecoverToTag(IParserState e)
    {
      // Same recovery pattern as RecoverToContent, with a smaller set of four stop tokens.
      e.TokenReader.AdvanceTo(new int[4]
      {
        12019,
        12025,
        12022,
        12034
      });
      return ParserErrorResults.Continue;
    }

    private IParserErrorResult RecoverToAttribute(IParserState e)
    {
      // Stops at either of two token ids; ReportMissingNameError and ReportAttributeNameError call
      // this and ignore its result.
      e.TokenReader.AdvanceTo(new int[2]
      {
        12008,
        12011
      });
      return ParserErrorResults.Continue;
    }

    private void RemoveTrailingMatch(IParserState e)
    {
      // With fewer than two matches nothing is removed, so a single match is always kept.
      if (((IList<IAstNodeMatch>) e.AstNodeBuilder.Matches).Count >= 2)
      {
        string n = ((IList<IAstNodeMatch>) e.AstNodeBuilder.Matches)[0].Node.Value;
        // The last match is kept when the first match's node value begins with the string resource
        // 350; a null value does not block removal.
        if (n != null && n.StartsWith(StringResources.Qpz(350), StringComparison.Ordinal))
          return;
        ((IList<IAstNodeMatch>) e.AstNodeBuilder.Matches).RemoveAt(((ICollection<IAstNodeMatch>) e.AstNodeBuilder.Matches).Count - 1);
      }
    }

    private bool IsSingleCharacterLookAhead(IParserState e)
    {
      IToken lookAheadToken = e.TokenReader.LookAheadToken;
      int id = lookAheadToken.Id;
      // True only for token id 12008 of length 1; any other id gives false whatever its length.
      if (id == 12008)
        return lookAheadToken.Length == 1;
      return false;
    }

    private bool IsMatchingEndTag(IParserState e)
    {
      // Applies only when the look-ahead is id 12016 and the token two ahead is 12015 or 12017;
      // otherwise the answer is false.
      if (e.CustomData is XmlParserContext customData && e.TokenReader.LookAheadToken.Id == 12016)
      {
        IToken lookAheadToken1 = e.TokenReader.GetLookAheadToken(2);
        if (lookAheadToken1.Id == 12015 || lookAheadToken1.Id == 12017)
        {
          // The name is trimmed before the ordinal comparison with the top of the stack. An id
          // 12017 token never matches here.
          if (lookAheadToken1.Id == 12015 && customData.ElementStack.Peek().Value == e.TokenReader.GetTokenText(lookAheadToken1).Trim())
            return true;
          // On a mismatch the innermost open element is popped and reported as not closed, so
          // repeated calls unwind the stack one level at a time.
          IAstNode iastNode = customData.ElementStack.Pop();
          e.ReportError(new ParseError(ParseErrorLevel.Error, SR.GetString(SRName.ParseErrorTagNotClosed), new TextPositionRange(e.TokenReader.OffsetToPosition(iastNode.StartOffset.Value), e.TokenReader.OffsetToPosition(iastNode.EndOffset.Value))));
        }
      }
      return false;
    }

    private bool IsUnmatchedEndTag(IParserState e)
    {
      if (e.CustomData is XmlParserContext customData && e.TokenReader.LookAheadToken.Id == 12016)
      {
        IToken lookAheadToken = e.TokenReader.GetLookAheadToken(2);
        if (lookAheadToken.Id == 12015 || lookAheadToken.Id == 12017)
        {
          // For id 12017 the name stays null, so the loop below can only match a stacked node
          // whose Value is null.
          string a = lookAheadToken.Id == 12015 ? e.TokenReader.GetTokenText(lookAheadToken).Trim() : (string) null;
          IAstNode iastNode = (IAstNode) null;
          foreach (IAstNode elementStack in customData.ElementStack)
          {
            if (elementStack.Value == a)
            {
              iastNode = elementStack;
              break;
            }
          }
          // A name found somewhere on the stack is not unmatched: false is returned, with an error
          // only when it is not the innermost element. True means no open element carries that
          // name.
          if (iastNode != null)
          {
            string str = customData.ElementStack.Peek().Value;
            if (a != str)
              e.ReportError(new ParseError(ParseErrorLevel.Error, SR.GetString(SRName.ParseErrorExpectingEndTag, str), lookAheadToken.PositionRange));
            return false;
          }
          return true;
        }
      }
      return false;
    }

    private void CompleteDocument(IParserState e)
    {
      if (!(e.CustomData is XmlParserContext customData))
        return;
      // Elements still open are each reported, and then the root-element count is skipped.
      if (customData.ElementStack.Count > 0)
      {
        while (customData.ElementStack.Count > 0)
        {
          IAstNode iastNode = customData.ElementStack.Pop();
          e.ReportError(new ParseError(ParseErrorLevel.Error, SR.GetString(SRName.ParseErrorTagNotClosed), new TextPositionRange(e.TokenReader.OffsetToPosition(iastNode.StartOffset.Value), e.TokenReader.OffsetToPosition(iastNode.EndOffset.Value))));
        }
      }
      else
      {
        IAstNode rootNode = e.AstNodeBuilder.RootNode;
        if (rootNode != null)
        {
          int num = 0;
          Element elemRef = (Element) null;
          if (rootNode.HasChildren)
          {
            foreach (IAstNode child in (IEnumerable<IAstNode>) rootNode.Children)
            {
              if (child.Id == 15004)
              {
                elemRef = child as Element;
                if (elemRef != null)
                {
                  ++num;
                  // Counting stops at 2, so num is 0, 1 or 2. One root element gives no error.
                  if (num > 1)
                    break;
                }
              }
            }
          }
          switch (num)
          {
            case 0:
              e.ReportError(new ParseError(ParseErrorLevel.Error, SR.GetString(SRName.ParseErrorNoRootElement), new TextPositionRange(e.TokenReader.OffsetToPosition(e.TokenReader.Offset))));
              break;
            case 2:
              // The error covers the name of the second root found, starting one character after
              // its start offset. For example, start 40 and name "item" give offsets 41 to 45.
              e.ReportError(new ParseError(ParseErrorLevel.Error, SR.GetString(SRName.ParseErrorMultipleRootElements), new TextPositionRange(e.TokenReader.OffsetToPosition(elemRef.StartOffset.Value + 1), e.TokenReader.OffsetToPosition(elemRef.StartOffset.Value + 1 + (elemRef.Name ?? string.Empty).Length))));
              break;
          }
        }
      }
      // Any error in the list, including ones reported earlier in the parse, marks the document as
      // not well formed.
      if (!e.ParseErrors.Any<IParseError>())
        return;
      customData.IsWellFormed = false;
    }

    private void InitializeParserContext(IParserState e)
    {
      e.CustomData = (object) new XmlParserContext();
    }

    private void CloseElement(IParserState e)
    {
      if (!(e.CustomData is XmlParserContext customData))
        return;
      if (customData.ElementStack.Count <= 0)
        return;
      IAstNodeMatch iastNodeMatch = ((IList<IAstNodeMatch>) e.AstNodeBuilder.Matches)[((ICollection<IAstNodeMatch>) e.AstNodeBuilder.Matches).Count - 1];
      // A last match whose label differs from string resource 1700 closes the innermost element at
      // once.
      if (!(iastNodeMatch.Label == StringResources.Qpz(1700)))
      {
        customData.ElementStack.Pop();
        return;
      }
      if (!iastNodeMatch.Node.HasChildren)
        return;
      IAstNode node = iastNodeMatch.Node.Children[0];
      // Only a first child with id 15006 is adjusted; for a non-empty range its start moves
      // forward one character.
      if (node != null && node.Id != 15006)
        node = (IAstNode) null;
      if (node != null && node.StartOffset.HasValue && node.EndOffset.HasValue && node.StartOffset.Value < node.EndOffset.Value)
        node.StartOffset = new int?(node.StartOffset.Value + 1);
      IAstNode lastChild = iastNodeMatch.Node.Children[iastNodeMatch.Node.Children.Count - 1];
      if (lastChild == null || lastChild == node)
        return;
      // A last child that is not an end-tag node (id 15007) is replaced by null in the child list
      // and the stack is left unchanged.
      if (lastChild.Id != 15007)
      {
        iastNodeMatch.Node.Children[iastNodeMatch.Node.Children.Count - 1] = (IAstNode) null;
        return;
      }
      // The first child's end is stretched to at least the start of the end-tag child, so it
      // covers any gap between them.
      if (node != null && node.EndOffset.HasValue && lastChild.StartOffset.HasValue)
        node.EndOffset = new int?(Math.Max(node.EndOffset.Value, lastChild.StartOffset.Value));
      if (!lastChild.StartOffset.HasValue || !lastChild.EndOffset.HasValue)
        return;
      string str1 = customData.ElementStack.Peek().Value;
      string str2;
      // Offsets inside the snapshot are read from it directly; otherwise the merged buffer reader
      // is used with a length that never goes below zero.
      if (lastChild.StartOffset.Value >= 0 && lastChild.EndOffset.Value <= e.Snapshot.Length)
      {
        ITextSnapshot snapshot = e.Snapshot;
        TextRange textRange = new TextRange(lastChild.StartOffset.Value, lastChild.EndOffset.Value);
        str2 = snapshot.GetSubstring(textRange);
      }
      else
      {
        ITextBufferReader mergedBufferReader = e.Snapshot.GetMergedBufferReader();
        int length = Math.Max(0, lastChild.EndOffset.Value - lastChild.StartOffset.Value);
        str2 = mergedBufferReader.GetSubstring(lastChild.StartOffset.Value, length);
      }
      // Two leading characters and one trailing character are cut when the resource strings match,
      // so text of length 10 with both becomes 7 before trimming.
      if (str2.StartsWith(StringResources.Qpz(1742), StringComparison.Ordinal))
        str2 = str2.Substring(2);
      if (str2.EndsWith(StringResources.Qpz(1750), StringComparison.Ordinal))
        str2 = str2.Substring(0, str2.Length - 1);
      string str3 = str2.Trim();
      // The innermost element is popped only when its name equals the end-tag text exactly; a
      // mismatch leaves the stack as it was.
      if (string.Compare(str1, str3, StringComparison.Ordinal) != 0)
        return;
      customData.ElementStack.Pop();
    }

    private void ExtendNodeToLookAhead(IParserState e)
    {
      if (e.TokenReader.LookAheadToken == null)
        return;
      // The latest match labelled with string resource 1686 is the node to extend.
      IAstNodeMatch iastNodeMatch = e.AstNodeBuilder.Matches.LastOrDefault<IAstNodeMatch>((Func<IAstNodeMatch, bool>) (n => n.Label == StringResources.Qpz(1686)));
      if (iastNodeMatch == null || iastNodeMatch.Node == null)
        return;
      int? endOffset = iastNodeMatch.Node.EndOffset;
      // The end only grows: with end 10 and look-ahead start 14 it becomes 14, while an end of 14
      // or more is kept.
      if (endOffset.HasValue && endOffset.Value >= e.TokenReader.LookAheadToken.StartOffset)
        return;
      iastNodeMatch.Node.EndOffset = new int?(e.TokenReader.LookAheadToken.StartOffset);
    }

    private void ReportEndTagEndDelimiterError(IParserState e)
    {
      // The check reads the snapshot character at the current token's start offset.
      int offset = e.TokenReader.Token.StartOffset;
      // No error is reported when the token already sits on '>' or its offset lies outside the
      // snapshot; a token at the snapshot end still gets the error.
      if (offset < 0 || offset > e.Snapshot.Length || (offset < e.Snapshot.Length && e.Snapshot[offset] == '>'))
        return;
      e.ReportError(new ParseError(ParseErrorLevel.Error, LLParserSR.GetString(LLParserSRName.ParseErrorExpected, SR.GetString(SRName.TerminalEndTagEndDelimiterErrorAlias)), e.TokenReader.Token.PositionRange));
    }

    private void ReportEndTagTextError(IParserState e)
    {
      // The error range runs from the token's end to one character past it, clamped to the
      // snapshot length; a token ending at 20 in a 20-character snapshot gives the empty range 20
      // to 20.
      e.ReportError(new ParseError(ParseErrorLevel.Error, LLParserSR.GetString(LLParserSRName.ParseErrorExpected, SR.GetString(SRName.TerminalEndTagTextErrorAlias)), new TextPositionRange(e.TokenReader.OffsetToPosition(e.TokenReader.Token.EndOffset), e.TokenReader.OffsetToPosition(Math.Min(e.Snapshot.Length, e.TokenReader.Token.EndOffset + 1)))));
    }

    private void ReportStartTagNameError(IParserState e)
    {
      // Uses the same one-character range after the current token as ReportEndTagTextError.
      e.ReportError(new ParseError(ParseErrorLevel.Error, LLParserSR.GetString(LLParserSRName.ParseErrorExpected, SR.GetString(SRName.TerminalStartTagNameErrorAlias)), new TextPositionRange(e.TokenReader.OffsetToPosition(e.TokenReader.Token.EndOffset), e.TokenReader.OffsetToPosition(Math.Min(e.Snapshot.Length, e.TokenReader.Token.EndOffset + 1)))));
    }

    private void PushElement(IParserState e)
    {
      if (!(e.CustomData is XmlParserContext customData))
        return;
      // The third match's node is taken as the element; at least three matches must be present.
      customData.ElementStack.Push(((IList<IAstNodeMatch>) e.AstNodeBuilder.Matches)[2].Node);
    }

    private IParserErrorResult ReportStartTagEndDelimiterError(IParserState e)
    {
      // The error is placed on the look-ahead token, and NoReport is returned once this message
      // has been reported.
      e.ReportError(new ParseError(ParseErrorLevel.Error, LLParserSR.GetString(LLParserSRName.ParseErrorExpected, SR.GetString(SRName.TerminalStartTagEndDelimiterErrorAlias)), e.TokenReader.LookAheadToken.PositionRange));
      return ParserErrorResults.NoReport;
    }

    private void ReportMissingNameError(IParserState e)
    {
      // The expected text comes from string resource 1756; recovery then skips to the attribute
      // stop tokens.
      e.ReportError(new ParseError(ParseErrorLevel.Error, LLParserSR.GetString(LLParserSRName.ParseErrorExpected, StringResources.Qpz(1756)), e.TokenReader.Token.PositionRange));
      this.RecoverToAttribute(e);
    }

    private void ReportAttributeNameError(IParserState e)
    {
      int offset = e.TokenReader.Token.StartOffset;
      // Whitespace or an offset outside the snapshot suppresses both the error and the recovery.
      if (offset >= 0 && offset < e.Snapshot.Length && !char.IsWhiteSpace(e.Snapshot[offset]))
      {
        e.ReportError(new ParseError(ParseErrorLevel.Error, LLParserSR.GetString(LLParserSRName.ParseErrorExpected, SR.GetString(SRName.TerminalStartTagAttributeNameErrorAlias)), e.TokenReader.Token.PositionRange));
        this.RecoverToAttribute(e);
      }
    }

    private void ReportUnexpectedEndTag(IParserState e)
    {
      if (!(e.CustomData is XmlParserContext customData))
        return;
      // With open elements the message names the innermost one; otherwise it names the node of the
      // second match as an end tag that was not expected.
      if (customData.ElementStack.Count > 0)
      {
        string str = customData.ElementStack.Peek().Value;
        e.ReportError(new ParseError(ParseErrorLevel.Error, SR.GetString(SRName.ParseErrorExpectingEndTag, str), e.TokenReader.Token.PositionRange));
      }
      else
      {
        string str = ((IList<IAstNodeMatch>) e.AstNodeBuilder.Matches)[1].Node.Value;
        e.ReportError(new ParseError(ParseErrorLevel.Error, SR.GetString(SRName.ParseErrorNotExpectingEndTag, str), e.TokenReader.Token.PositionRange));
      }
    }
  }
}
