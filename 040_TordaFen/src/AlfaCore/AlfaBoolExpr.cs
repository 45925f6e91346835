/*
 * Represents one node of a boolean expression tree. A leaf carries a string in Value, and an inner
 * node carries an operator with left and right subtrees. Create turns an AEMF_ExprToken token type
 * into an operator node, and CreateBoolVar makes leaves. The copy constructor duplicates a whole
 * tree, so callers can hand out a copy and keep their own.
 */
using System.Text;
using QuanoLix;

namespace AlfaCore 
{
  internal class AEMF_BoolExpr 
  {
  /// <summary>
  /// LEAF marks a node that holds only Value. NONE is what Create falls back to for token types it
  /// does not map, and such a type yields no node at all.
  /// </summary>
  public enum BOP
  {
    NONE, LEAF, AND, OR, NOT, EQUALS, IN_LIST,
    BEGINS_WITH, ENDS_WITH, CONTAINS, EMPTY,
    GREATER_THAN, GREATER_THAN_OR_EQUAL, LESS_THAN, LESS_THAN_OR_EQUAL
  };

    /// <summary>
    /// Meaningful only on leaves; operator nodes built by Create keep the empty default.
    /// </summary>
    public string Value = "";
  private BOP _op;                 // Binary Operator like AND, OR or a leaf
  private AEMF_BoolExpr _left;        // Left  operand is a subtree or a leaf
  private AEMF_BoolExpr _right;       // Right operand

  private AEMF_BoolExpr(BOP op, AEMF_BoolExpr left, AEMF_BoolExpr right) 
  {
    _op = op;
    _left = left;
    _right = right;
  }

  private AEMF_BoolExpr(string aValue) 
  {
    _op = BOP.LEAF;
    _left = null;
    _right = null;
    Value = aValue;
  }

  public BOP Op 
  {
    get 
    {
      return _op;
    }
    set 
    {
      _op = value;
    }
  }

  public AEMF_BoolExpr Left 
  {
    get 
    {
      return _left;
    }
    set 
    {
      _left = value;
    }
  }

  public AEMF_BoolExpr Right 
  {
    get 
    {
      return _right;
    }
    set 
    {
      _right = value;
    }
  }

    // WARNING! We have the responsibility for left and right
    public static AEMF_BoolExpr Create(AEMF_ExprToken.TokenType aType, 
      AEMF_BoolExpr left, AEMF_BoolExpr right = null) 
    {
      BOP tmp = BOP.NONE;
      switch (aType) 
      {
        case AEMF_ExprToken.TokenType.AND: 
          tmp = BOP.AND;
          break;
        case AEMF_ExprToken.TokenType.BEGINS_WITH: 
          tmp = BOP.BEGINS_WITH;
          break;
        case AEMF_ExprToken.TokenType.CONTAINS: 
          tmp = BOP.CONTAINS;
          break;
        case AEMF_ExprToken.TokenType.EMPTY: 
          tmp = BOP.EMPTY;
          break;
        case AEMF_ExprToken.TokenType.ENDS_WITH: 
          tmp = BOP.ENDS_WITH;
          break;
        case AEMF_ExprToken.TokenType.EQUALS: 
          tmp = BOP.EQUALS;
          break;
        case AEMF_ExprToken.TokenType.GREATER_THAN:
          tmp = BOP.GREATER_THAN;
          break;
        case AEMF_ExprToken.TokenType.GREATER_THAN_OR_EQUAL:
          tmp = BOP.GREATER_THAN_OR_EQUAL;
          break;
        case AEMF_ExprToken.TokenType.IN: 
          tmp = BOP.IN_LIST;
          break;
        case AEMF_ExprToken.TokenType.LESS_THAN:
          tmp = BOP.LESS_THAN;
          break;
        case AEMF_ExprToken.TokenType.LESS_THAN_OR_EQUAL:
          tmp = BOP.LESS_THAN_OR_EQUAL;
          break;
        case AEMF_ExprToken.TokenType.OR: 
          tmp = BOP.OR;
          break;
        // The single unary token type becomes NOT, and callers pass only a left operand because
        // right defaults to null.
        case AEMF_ExprToken.TokenType.UNARY_OP: 
          tmp = BOP.NOT;
          break;
      }
    
      // A token type the switch does not list leaves tmp at NONE, so null comes back instead of a
      // node and callers must check the result.
      return (tmp == BOP.NONE) ? null : new AEMF_BoolExpr(tmp, left, right);
    }

    /// <summary>
    /// Leaves are built only here, since the string constructor is private.
    /// </summary>
    public static AEMF_BoolExpr CreateBoolVar(string str) 
    {
      return new AEMF_BoolExpr(str);
    }
  
  // WARNING! We have the responsibility for left and right
    public AEMF_BoolExpr(AEMF_BoolExpr other) 
    {
      _op = other._op;
      // Recurses into each non-null child, so the copy shares no node with the original and later
      // changes to one tree leave the other unchanged.
      _left = (other._left == null) ? null : new AEMF_BoolExpr(other._left);
      _right = (other._right == null) ? null : new AEMF_BoolExpr(other._right);
      Value = new StringBuilder(other.Value).ToString();
    }
    public bool IsLeaf() 
    {
      return _op == BOP.LEAF;
    }
    public bool IsAtomic() 
    {
      // True for a leaf or for NOT directly over a leaf, for example NOT(x). It is false for NOT(a
      // AND b) or for any AND/OR node.
      return IsLeaf() || ((_op == BOP.NOT) && (_left.IsLeaf()));
    }
  }
}
