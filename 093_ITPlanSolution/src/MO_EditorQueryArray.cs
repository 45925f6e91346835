/*
 * A typed wrapper over the base object array whose indexer casts each stored item to
 * MO_EditorQuery. The parameterless constructor passes 2 as the base size.
 */
using System;
using QuanoLix;

namespace ITPlanSolution
{
  public class MO_EditorQueryArray : AlfaObjectArray
  { 
    public MO_EditorQueryArray():base(2)
    { 
    }

    public MO_EditorQueryArray( int aSize ):base(aSize)
    { 
    }

    public new MO_EditorQuery this[Int32 index]
    {
      get { return (MO_EditorQuery) base[ index ]; }
      set { base[ index ] = value; }
    }
  }
}
