/*
 * Typed list of ADIF_Attribute entries on top of AlfaObjectArray, with lookup by column or
 * property name and generation of a column name not yet in use.
 */
using System;
using System.Collections;
using System.Globalization;

namespace AlfaCore
{
  public class ADIF_AttributeArray: QuanoLix.AlfaObjectArray
  {
    #region Construction

    public ADIF_AttributeArray() : base(2)
    {
    }

    public ADIF_AttributeArray( int aSize) : base( aSize) {}

    #endregion

    #region Public Properties

    /// <summary>
    /// The setter clears this list, then adds the elements of the given list in order.
    /// </summary>
    public ADIF_AttributeArray Attributes
    {
      get
      {
        return this;
      }
      set
      {
        this.Clear();
        for ( int i=0; i<value.Count; i++)
        {
          this.Add( value[i]);
        }
      }
    }

    /// <summary>
    /// Casts the stored element, so an element of another type throws InvalidCastException.
    /// </summary>
    public new ADIF_Attribute this[int index]
    {
      get
      {
        return (ADIF_Attribute)base[index];
      }
      set
      {
        base[index] = value;
      }
    }

    /// <summary>
    /// Returns aPrefix if no entry has exactly that Column, else the first free aPrefix_k for k =
    /// 1, 2, and so on; with columns "Name" and "Name_1", the prefix "Name" gives "Name_2".
    /// Matching here is case-sensitive.
    /// </summary>
    public string GetUniqueName( string aPrefix)
    {
      Hashtable aNames = new Hashtable();
      for ( int i=0; i<Count; i++)
      {
        aNames[this[i].Column] = this[i];
      }
      if ( aNames[aPrefix] == null)
      {
        return aPrefix;
      }
      int k = 1;
      while (true)
      {
        string aName = aPrefix+"_"+k.ToString( CultureInfo.InvariantCulture);
        if ( aNames[aName] == null)
        {
          return aName;
        }
        k++;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the first entry whose Column equals aStr, ignoring case under the invariant culture,
    /// or null.
    /// </summary>
    public ADIF_Attribute FindByColumn( string aStr)
    {
      for ( int i=0; i<Count; i++)
      {
        if ( this[i].Column.Equals( aStr, StringComparison.InvariantCultureIgnoreCase)) return this[i];
      }
      return null;
    }

    public ADIF_Attribute FindByProperty( string aStr)
    {
      for ( int i=0; i<Count; i++)
      {
        if ( this[i].PropertyName.Equals( aStr, StringComparison.InvariantCultureIgnoreCase)) return this[i];
      }
      return null;
    }

    #endregion

  } // ADIF_AttributeArray
}
