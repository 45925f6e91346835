/*
 * Records connections between references, keeps them in a typed collection, and defines string
 * values for check-in status. ObjectConnectionArray keeps ObjectConnection items in its base
 * array, reached through an ArrayList cast; Find looks up by conRef, Adjoin skips items whose
 * endpoints already exist, and GetConnectionReferences gathers conRef values.
 */
using System;
using System.Collections;
using QuanoLix;
using ITPlanSolution;

namespace ITPlanSolution
{
  public class ObjectConnection
  {
    public AlfaReference conRef = AlfaReference.Empty;
    public AlfaReference fromRef = AlfaReference.Empty;
    public AlfaReference toRef = AlfaReference.Empty;

    // GetConnectedTo()-functions only !
    public AlfaReference fromCompRef = AlfaReference.Empty;
    public AlfaReference toCompRef = AlfaReference.Empty;

    public ObjectConnection (AlfaReference aConRef, AlfaReference aFromRef, AlfaReference aToRef)
    {
      conRef = aConRef;
      fromRef = aFromRef;
      toRef = aToRef;
    }
  }

  // ObjectConnectionArray defines an array of ObjectConnection
  public class ObjectConnectionArray : AlfaObjectArray
  {
    public ObjectConnectionArray () : base (4) {}
    public ObjectConnectionArray (int aSize) : base (aSize) {}

    public new ObjectConnection this[int index]
    {
      // The cast throws InvalidCastException if the stored element is not an ObjectConnection.
      get {return (ObjectConnection)(((ArrayList)this)[index]);}
      set {((ArrayList)this)[index] = value;}
    }

    // Find ***
    public ObjectConnection Find (AlfaReference aConRef)
    {
      // Linear scan returning the first match, or null when no element has that conRef.
      for (int i = 0; i < Count; i++)
        if (this[i].conRef.Equals (aConRef)) return this[i];
      return null;
    }

    // Adjoin
    public void Adjoin (ObjectConnection aCon)
    {
      // Duplicates are judged by the from/to pair alone, so a connection with a new conRef but the
      // same endpoints is silently not added.
      for (int i = 0; i < Count; i++) if (this[i].fromRef.Equals (aCon.fromRef) && this[i].toRef.Equals (aCon.toRef)) return;
      Add (aCon);
    }

    public AlfaCore.AlfaRefArray GetConnectionReferences ()
    {
      AlfaCore.AlfaRefArray result = new AlfaCore.AlfaRefArray ();
      for (int i = 0; i < Count; i++) result.Adjoin (this[i].conRef);
      return result;
    }
  }
  public class CheckInStatus
  {
    public const String Empty = "";
    public const String CheckedIn = "CheckedIn";
    public const String Withdrawn = "Withdrawn";
  }
}
