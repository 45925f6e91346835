/*
 * Typed list of ADIF_ImportEntry items, searched linearly by temporary table name, import table
 * name or name, with a helper that builds a name not yet in use.
 */
using System;
using System.Collections;
using System.Globalization;

using QuanoLix;

namespace AlfaCore
{
  public class ADIF_ImportEntryArray: QuanoLix.AlfaObjectArray
  {
    #region Construction

    public ADIF_ImportEntryArray() : base(2)
    {
    }

    public ADIF_ImportEntryArray( int aSize) : base( aSize) {}

    #endregion

    #region Public Properties

    public new ADIF_ImportEntry this[int index]
    {
      get
      {
        return (ADIF_ImportEntry)base[index];
      }
      set
      {
        base[index] = value;
      }
    }

    /// <summary>
    /// Returns the first entry whose TempDBTable equals aName with no case folding, or null when
    /// none matches; FindByImportTableName below works the same on ImportTable.
    /// </summary>
    public ADIF_ImportEntry FindByDBTableName( string aName)
    {
      for ( int i=0; i<Count; i++)
      {
        if ( this[i].TempDBTable.Equals( aName))
        {
          return this[i];
        }
      }
      return null;
    }
    
    public ADIF_ImportEntry FindByImportTableName( string aName)
    {
      for ( int i=0; i<Count; i++)
      {
        if ( this[i].ImportTable.Equals( aName))
        {
          return this[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Returns aPrefix when no entry has that Name; otherwise tries aPrefix_1, aPrefix_2 and so on
    /// and returns the first unused one. With "Import" and "Import_1" present, the prefix "Import"
    /// gives "Import_2".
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
    /// Returns the first exact match on Name, or null.
    /// </summary>
    public ADIF_ImportEntry FindByName( string aName)
    {
      for ( int i=0; i<Count; i++)
      {
        if ( this[i].Name == aName) return this[i];
      }
      return null;
    }

    #endregion

  } // ADIF_ImportEntryArray
}
