/*
 * Typed list of ADIF_Range objects with lookup by name and generation of a range name not yet in
 * use.
 */
using System;
using System.Collections;
using System.Globalization;

namespace AlfaCore
{
  public class ADIF_RangeArray: QuanoLix.AlfaObjectArray
  {
    #region Construction

    public ADIF_RangeArray() : base(2)
    {
    }

    public ADIF_RangeArray(int aSize) : base( aSize) {}

    #endregion

    #region Public Properties

    public new ADIF_Range this[int index]
    {
      get
      {
        return (ADIF_Range)base[index];
      }
      set
      {
        base[index] = value;
      }
    }

    /// <summary>
    /// Returns aPrefix if unused, else the first free name among aPrefix_1, aPrefix_2 and so on;
    /// names are compared case-sensitively here.
    /// </summary>
    public string GetUniqueName( string aPrefix)
    {
      Hashtable aNames = new Hashtable();
      for ( int i=0; i<Count; i++)
      {
        aNames[this[i].Name] = this[i];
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
    /// Returns the first range whose Name equals aStr, ignoring case under the invariant culture,
    /// or null.
    /// </summary>
    public ADIF_Range FindByName( string aStr)
    {
      for ( int i=0; i<Count; i++)
      {
        if ( this[i].Name.Equals( aStr, StringComparison.InvariantCultureIgnoreCase)) return this[i];
      }
      return null;
    }

    #endregion

  } // ADIF_RangeArray
}
